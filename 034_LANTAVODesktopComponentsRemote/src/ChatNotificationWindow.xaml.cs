/*
 * Shows a chat alert that slides in from the right edge of the screen's work area, plays a sound,
 * records an operation log entry, and slides back out. The constructor stores the title, message
 * and user id and looks up the shared remote service. On load, the bottom edge is placed at
 * TopFrom and the window is animated leftward. Opening the details hands this user's queued
 * messages from the service's chatNotify map to a RemoteOptionWindow. It then drops that user's
 * entry and clears ChatNotifyList before animating the alert off screen and closing it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Core.Services.Record;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Communication;
using log4net;
using System.Linq;
using System.Runtime.InteropServices;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.RestfulService;
namespace LANTAVO.Desktop.Components.Remote
{
    public partial class ChatNotificationWindow : WindowBase
    {
        /// <summary>
        /// Taken from the application property "remoteService" as a RemoteControl, so it is null if
        /// that property is absent or of another type; the click and close handlers use it without
        /// a check.
        /// </summary>
        public IRemoteService RemoteService;
        public string _UserId;
        public string _Title;
        public string _Msg;
        /// <summary>
        /// Vertical position of the window's bottom edge, read on Loaded, so it must be set before
        /// the window is shown.
        /// </summary>
        public double TopFrom { get; set; }

        public ChatNotificationWindow()
        {
            InitializeComponent();
        }
        public ChatNotificationWindow(string title, string msg, string userId)
        {
            ResourceDictionary langRd = new ResourceDictionary();
            langRd.Source = new Uri("/LANTAVO.Desktop.Components.Remote;component/Resources/Language/zh_CN.xaml", UriKind.Relative);
            // Replaces the first merged application dictionary, before InitializeComponent
            // resolves resources; this throws if the application has no merged dictionaries.
            Application.Current.Resources.MergedDictionaries[0] = langRd;

            InitializeComponent();
            this.tblTitle.Text = title;
            _UserId = userId;
            _Title = title;
            _Msg = msg;
            this.Loaded += ChatNotificationWindow_Loaded;
            RemoteService = Application.Current.Properties["remoteService"] as RemoteControl;
        }

        /// <summary>
        /// 从rtf读取富文本，并显示
        /// </summary>
        /// <param name="richTextBox">RichTextBox控件</param>
        /// <param name="rtf">富文本内容</param>
        public static void LoadFromRTF(RichTextBox richTextBox, string rtf)
        {
            // Both null and empty strings are rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(rtf))
            {
                throw new ArgumentNullException();
            }

            // The range spans the whole document, so loading into it replaces all existing
            // content.
            TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(rtf);
                    // Flush pushes the written text into the stream before the rewind, so Load
                    // sees the full RTF.
                    writer.Flush();

                    stream.Seek(0, SeekOrigin.Begin);
                    range.Load(stream, DataFormats.Rtf);
                }
            }
        }

        private void ChatNotificationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            AddOperationLog("Chat", "ChatNotification");
            ChatNotificationWindow notificationWindow = sender as ChatNotificationWindow;
            if (notificationWindow != null)
            {
                // Forces a layout pass so ActualHeight and ActualWidth hold measured sizes.
                UpdateLayout();
                SystemSounds.Exclamation.Play();
                double workRight = SystemParameters.WorkArea.Right;
                // With TopFrom 1040 and a height of 120, Top becomes 920, so the window sits just
                // above that edge.
                notificationWindow.Top = notificationWindow.TopFrom - notificationWindow.ActualHeight;
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                // With a work-area right edge of 1920 and a width of 300, Left moves from 1920 to
                // 1620 over 500 ms, ending flush with the right edge.
                doubleAnimation.From = workRight;
                doubleAnimation.To = workRight - notificationWindow.ActualWidth;
                notificationWindow.BeginAnimation(WindowBase.LeftProperty, doubleAnimation);

            }
        }
        private void AddOperationLog(string content, string type)
        {
            try
            {
                IRecordService recordService = new RecordService();
                // Stays null when no "loginLog" property exists, and LoginId is then logged as
                // null.
                LoginLog loginLog = null;
                if (Application.Current.Properties.Contains("loginLog"))
                {
                    loginLog = (Application.Current.Properties["loginLog"]) as LoginLog;
                    // Stamps the shared login record's exit time as a side effect of every logged
                    // operation.
                    loginLog.ExitTime = DateTime.Now.ToString();
                }
                OperateLog operateLog = new OperateLog
                {
                    UserId = ApplicationContext.Current.UserId,
                    OperateContent = content,
                    OperateId = Guid.NewGuid().ToString("N"),
                    OperateTime = DateTime.Now.ToString(),
                    OperateType = type,
                    LoginId = loginLog == null ? null : loginLog.LoginId
                };
                recordService.RecordOperateLog(operateLog);
            }
            catch (Exception ex)
            {
                // Any failure in building or sending the log goes to the "Shell" logger and is
                // swallowed, so the notification still appears.
                log4net.LogManager.GetLogger("Shell").Error(ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs the action synchronously on the window's UI thread, which the animation callbacks
        /// started from thread-pool tasks need in order to touch the window.
        /// </summary>
        private static void Invoke(Window win, Action a)
        {
            win.Dispatcher.Invoke(a, new object[0]);
        }

        private void tblMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the message text acts like the details button; the null event arguments are
            // not read there.
            btnDetail_Click(this, null);
        }

        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            RemoteOptionWindow win = new RemoteOptionWindow();
            win.GetUserId = _UserId;
            win.GetTitle = _Title;
            win._message = new List<string>();
            
            // With no queued entry for this user, only the message this window was built with is
            // shown.
            if (!RemoteService.chatNotify.ContainsKey(_UserId))
            {
                win._message.Add(_Msg);
            }
            else
            {
                //一个用户发了多次聊天信息
                foreach (KeyValuePair<string, List<string>> item in RemoteService.chatNotify)
                {
                    // Matches any key containing _UserId as a substring; if several match, the
                    // last one visited supplies the list, assigned by reference.
                    if (item.Key.Contains(_UserId))
                    {
                        win._message = item.Value;
                    }
                }
            }
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.Show();
            // The user's queue is dropped only after the details window has received its list.
            RemoteService.chatNotify.Remove(_UserId);
            RemoteService.ChatNotifyList.Clear();

            double workRight = SystemParameters.WorkArea.Right;
            Task.Factory.StartNew(() => Invoke(this, () =>
            {

                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                doubleAnimation.Completed += (s, a) =>
                {
                    Close();
                };

                // Reverses the entrance animation: from flush with the right edge back to fully
                // past it, then Close runs on completion.
                doubleAnimation.From = workRight - this.ActualWidth;
                doubleAnimation.To = workRight;
                this.BeginAnimation(ChatNotificationWindow.LeftProperty, doubleAnimation);

            }));
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
            double workRight = SystemParameters.WorkArea.Right;
            Task.Factory.StartNew(() => Invoke(this, () =>
            {
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                doubleAnimation.Completed += (s, a) =>
                {
                    Close();
                };

                doubleAnimation.From = workRight - this.ActualWidth;
                doubleAnimation.To = workRight;
                this.BeginAnimation(ChatNotificationWindow.LeftProperty, doubleAnimation);
            }));
            // Closing also discards this user's queued messages and the whole ChatNotifyList, as
            // opening the details does.
            RemoteService.chatNotify.Remove(_UserId);
            RemoteService.ChatNotifyList.Clear();
        }
    }
}
