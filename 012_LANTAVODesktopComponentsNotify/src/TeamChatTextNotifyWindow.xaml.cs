using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService.Account;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Components.Notify
{
    /// <summary>
    /// 团队文字客服待接手提醒: lists the chats waiting to be taken over (user and wait time) above
    /// the taskbar; "TakeOver" raises TakeOverClicked, whose handler takes the first of
    /// waitTakeOverList.
    /// </summary>
    public partial class TeamChatTextNotifyWindow : WindowBase
    {
        /// <summary>
        /// 待接手列表, in the order the caller gave it
        /// </summary>
        public List<TeamChatNotifyInfo> waitTakeOverList = new List<TeamChatNotifyInfo>();

        /// <summary>
        /// True while waitTakeOverList holds any item: the caller then shows the window, else closes it.
        /// </summary>
        public bool isShow;

        public event EventHandler TakeOverClicked;

        public TeamChatTextNotifyWindow(Window owner)
        {
            InitializeComponent();
            this.Owner = owner;
            this.Left = SystemParameters.WorkArea.Right;
            //高度随列表变化, 底边始终停在任务栏上方
            this.SizeChanged += (s, e) => this.Top = SystemParameters.WorkArea.Bottom - 10 - this.ActualHeight;
        }

        public void ShowTeamChatTextNotifyWindow(List<TeamChatNotifyInfo> list)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                waitTakeOverList = new List<TeamChatNotifyInfo>(list);
                icWaitTakeOver.ItemsSource = waitTakeOverList;
                isShow = waitTakeOverList.Count > 0;
            }));
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            System.Media.SystemSounds.Exclamation.Play();

            var right = SystemParameters.WorkArea.Right;
            DoubleAnimation daLeft = new DoubleAnimation();
            daLeft.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            daLeft.From = right;
            daLeft.To = right - this.ActualWidth;
            this.BeginAnimation(LeftProperty, daLeft);
        }

        private void btnTakeOver_Click(object sender, RoutedEventArgs e)
        {
            if (TakeOverClicked != null)
                TakeOverClicked(this, EventArgs.Empty);
        }
    }
}
