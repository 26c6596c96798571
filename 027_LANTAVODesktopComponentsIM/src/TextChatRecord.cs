/*
 * Text-chat record that adds current-chat and transfer flags to UserChatRecord, plus a one-shot
 * 30-second timer. StartTimer arms or re-arms the timer, and when it elapses the timer is disposed
 * and IgnoreTimerUp is raised. StopTimer cancels and disposes it, so the next StartTimer builds a
 * fresh timer.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using System;
using System.Timers;

namespace LANTAVO.Desktop.Components.IM
{
	public class TextChatRecord : UserChatRecord
	{
		private Timer _timer;

		/// <summary>
		/// 构建会话窗口与当前登陆用户的聊天记录
		/// </summary>
		/// <param name="toUserId"></param>
		private TextChatRecord(string fromUserId, string toUserId)
			: base(fromUserId, toUserId)
		{

		}

		/// <summary>
		/// 构建会话窗口与当前登陆用户的聊天记录，包含是否消息能够路由给虚拟分机的参数
		/// </summary>
		/// <param name="toUserId"></param>
		/// <param name="isVirtualAccount"></param>
		public TextChatRecord(string fromUserId, string toUserId, bool isVirtualAccount)
			: base(fromUserId, toUserId, isVirtualAccount)
		{

		}

		public bool IsCurrentChat { get; set; }

		internal bool IsTransferChat { get; set; }

		/// <summary>
		/// 需要初始化转接消息记录
		/// </summary>
		internal bool NeedInitTransferRecordMessage { get; set; }

		public event EventHandler IgnoreTimerUp;

		/// <summary>
		/// Order matters: the record is saved through OnDataChanged while it still belongs to the
		/// old user, then ToUserId changes, the cached JID is cleared and ExcuteCheck runs.
		/// </summary>
		public override void ChangeToUserId(string toUserId, bool isVirtualAccount)
		{
			IsVirtualAccount = isVirtualAccount;
			OnDataChanged();//客服转换前先保存现在的聊天记录
			ToUserId = toUserId;
			ToUserJid = null;
			ExcuteCheck();
		}

		public void StartTimer()
		{
			var timer = _timer;
			if (timer == null)
			{
				timer = new Timer()
				{
					Interval = 30000,
					AutoReset = false
				};
				timer.Elapsed += TimerUp;
				_timer = timer;
			}
			// Setting Interval on a running System.Timers.Timer resets its countdown, so calling
			// StartTimer again restarts the full 30 seconds.
			timer.Interval = 30000;
			timer.Start();
		}

		/// <summary>
		/// Elapsed runs on a thread-pool thread, so IgnoreTimerUp handlers are not on the UI
		/// thread.
		/// </summary>
		private void TimerUp(object sender, ElapsedEventArgs e)
		{
			StopTimer();
			if (IgnoreTimerUp != null)
			{
				IgnoreTimerUp(this, new EventArgs());
			}
		}

		public void StopTimer()
		{
			var timer = _timer;
			if (timer != null)
			{
				// The field is cleared first, so a later StartTimer creates a new timer instead of
				// reusing the disposed one.
				_timer = null;
				timer.Elapsed -= TimerUp;
				timer.Stop();
				timer.Dispose();
			}
		}

	}
}
