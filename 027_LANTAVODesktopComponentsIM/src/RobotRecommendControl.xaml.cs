/*
 * Shows a titled list of knowledge-base entries, one RobotRecommendControlText row per KbInfo, and
 * re-raises each row's click as its own RobotRecommendTextClick. The clicked row, not this
 * control, is passed on as sender, so handlers can read its kbId and kbDesc. The send time is
 * stamped from EsCloudDateTimeService whenever content is loaded, and width changes to this
 * control are pushed down to every row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class RobotRecommendControl : UserControl
    {
        public event EventHandler RobotRecommendTextClick;
        private DateTime _sendTime;

        public RobotRecommendControl()
        {
            InitializeComponent();
        }
        //問題提醒、洽詢詢問選項
        public RobotRecommendControl(LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo robotQuestionQuideInfo, String topParentStartDate, string topParentEndDate, List<LANTAVO.Desktop.RestfulService.KnowledgeBase.Model.KbInfo> kbInfoList)
            : this()
        {
            _sendTime = LANTAVO.Desktop.RestfulService.EsCloudDateTimeService.Instence().Now;
            // Title is built from the ForYou resource, the guide's nameShow, a full-width comma
            // and the ClickViewInfo resource; a resource that is not found adds nothing to the
            // text.
            txbTitle.Text = TryFindResource("ForYou") as String + robotQuestionQuideInfo.nameShow + "，"+ TryFindResource("ClickViewInfo");
            foreach (var kbInfo in kbInfoList)
            {
                RobotRecommendControlText control = new RobotRecommendControlText(robotQuestionQuideInfo, topParentStartDate, topParentEndDate, kbInfo.id.ToString(), kbInfo.title);
                //指派事件
                control.RobotRecommendTextClick += this.Contnet_RobotRecommendTextClick;
                spContent.Children.Add(control);
            }
        }

        //初始化問題提醒、洽詢詢問選項
        public void Initial(LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo robotQuestionQuideInfo, String topParentStartDate, string topParentEndDate, List<LANTAVO.Desktop.RestfulService.KnowledgeBase.Model.KbInfo> kbInfoList)
        {
            // Repeats the loading constructor's setup for a control made with the parameterless
            // one; rows are appended after any already present and the send time is overwritten.
            _sendTime = LANTAVO.Desktop.RestfulService.EsCloudDateTimeService.Instence().Now;
            txbTitle.Text = TryFindResource("ForYou") as String + robotQuestionQuideInfo.nameShow + "，" + TryFindResource("ClickViewInfo");
            foreach (var kbInfo in kbInfoList)
            {
                RobotRecommendControlText control = new RobotRecommendControlText(robotQuestionQuideInfo, topParentStartDate, topParentEndDate, kbInfo.id.ToString(), kbInfo.title);
                //指派事件
                control.RobotRecommendTextClick += this.Contnet_RobotRecommendTextClick;
                spContent.Children.Add(control);
            }
        }

        //內容點擊
        private void Contnet_RobotRecommendTextClick(object sender, EventArgs e)
        {
            // Does nothing when no subscriber is attached.
            if (RobotRecommendTextClick != null)
                this.RobotRecommendTextClick(sender, e);
        }
        //處理視窗大小變更
        public void WindowsSizeChanged(double newWidth)
        {
            this.Width = newWidth;
        }

        //大小進行調整
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size newSize = e.NewSize;
            // Only width changes are handled: each RobotRecommendControlText child gets the same
            // width through its WindowsSizeChanged, and children of other types are skipped.
            if (e.WidthChanged)
            {
                double newWidth = newSize.Width;
                this.Width = newWidth;
                //尺寸變化通知RobotRecommendControlText
                foreach (var children in spContent.Children)
                {
                    if ((children as RobotRecommendControlText) != null)
                    {
                        ((RobotRecommendControlText)children).WindowsSizeChanged(this.Width);
                    }
                }
            }
        }

        /// <summary>
        /// Time recorded when rows were last loaded, or the default DateTime if neither the loading
        /// constructor nor Initial has run.
        /// </summary>
        public DateTime CurrentSendTime
        {
            get
            {
                return _sendTime;
            }
        }
    }
}
