/*
 * Shows a sub-question prompt titled with the guide's descShow and adds one
 * RobotSubQuestionQuideControlText row for each child guide item. Each row's click is re-raised as
 * RobotSubQuestionQuideTextClick with the row as sender, so handlers get the chosen child and its
 * dates. The send time is taken from EsCloudDateTimeService when rows are loaded. Width reaches
 * the rows only through WindowsSizeChanged, since this control's own size-change handler does
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class RobotSubQuestionQuideControl : UserControl
    {
        public event EventHandler RobotSubQuestionQuideTextClick;
        private DateTime _sendTime;

        public RobotSubQuestionQuideControl()
        {
            InitializeComponent();
        }
        //問題提醒、洽詢詢問選項
        public RobotSubQuestionQuideControl(RobotQuestionQuideInfo robotQuestionQuideInfo, String topParentStartDate, string topParentEndDate)
            : this()
        {
            _sendTime = LANTAVO.Desktop.RestfulService.EsCloudDateTimeService.Instence().Now;
            txbTitle.Text = robotQuestionQuideInfo.descShow;
            // A null children list leaves the title with no rows, and an empty list has the same
            // result.
            if (robotQuestionQuideInfo.children != null)
            {
                foreach (var questionQuideInfo in robotQuestionQuideInfo.children)
                {
                    RobotSubQuestionQuideControlText control = new RobotSubQuestionQuideControlText(questionQuideInfo, topParentStartDate, topParentEndDate);
                    //指派事件
                    control.RobotSubQuestionQuideTextClick += this.Contnet_RobotSubQuestionQuideTextClick;
                    spContent.Children.Add(control);
                }
            }
        }

        //初始化問題提醒、洽詢詢問選項
        public void Initial(LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo robotQuestionQuideInfo, String topParentStartDate, string topParentEndDate)
        {
            // Repeats the constructor's setup for a control made without arguments; new rows are
            // added after existing ones and the send time is replaced.
            _sendTime = LANTAVO.Desktop.RestfulService.EsCloudDateTimeService.Instence().Now;
            txbTitle.Text = robotQuestionQuideInfo.descShow;
            if (robotQuestionQuideInfo.children != null)
            {
                foreach (var questionQuideInfo in robotQuestionQuideInfo.children)
                {
                    RobotSubQuestionQuideControlText control = new RobotSubQuestionQuideControlText(questionQuideInfo, topParentStartDate, topParentEndDate);
                    //指派事件
                    control.RobotSubQuestionQuideTextClick += this.Contnet_RobotSubQuestionQuideTextClick;
                    spContent.Children.Add(control);
                }
            }
        }
        
        //內容點擊
        private void Contnet_RobotSubQuestionQuideTextClick(object sender, EventArgs e)
        {
            // Passes the row through as sender; with no subscriber the click is dropped.
            if (RobotSubQuestionQuideTextClick != null)
                this.RobotSubQuestionQuideTextClick(sender, e);
        }

        //大小進行調整
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        //處理視窗大小變更
        public void WindowsSizeChanged(double newWidth)
        {
            // This control's width changes, and each row is resized to match.
            this.Width = newWidth;
            foreach (UIElement child in spContent.Children)
            {
                // Children that are not a FrameworkElement have no Width and are left alone.
                FrameworkElement row = child as FrameworkElement;
                if (row != null)
                    row.Width = newWidth;
            }
        }

        public DateTime CurrentSendTime
        {
            get
            {
                // Default DateTime until the loading constructor or Initial has run.
                return _sendTime; 
            }
        }

    }
}
