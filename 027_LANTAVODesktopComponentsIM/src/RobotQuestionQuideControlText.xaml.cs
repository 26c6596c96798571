/*
 * Shows one clickable question line inside a guide card. It keeps the RobotQuestionQuideInfo it
 * was built from and the parent card's start and end dates, so a click handler can read them from
 * the sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 智能机器人快捷导引
    /// </summary>
    public partial class RobotQuestionQuideControlText : UserControl
    {
        public event System.EventHandler RobotQuestionQuideTextClick;

        /// <summary>
        /// Public so that handlers further up can read the clicked item's data from the sender.
        /// </summary>
        public LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo _robotQuestionQuideInfo;
        public string topParentStartDate = "";
        public string topParentEndDate = "";

        public RobotQuestionQuideControlText()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 根据组件对象创建表单组件
        /// </summary>
        /// <param name="robotQuestionQuideInfo"></param>
        public RobotQuestionQuideControlText(LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo robotQuestionQuideInfo,string topParentStartDate,string topParentEndDate,bool isView)
            : this()
        {
            this._robotQuestionQuideInfo = robotQuestionQuideInfo;
            this.topParentStartDate = topParentStartDate;
            this.topParentEndDate = topParentEndDate;
            //标题
            this.tbContent.Text = robotQuestionQuideInfo.nameShow;
            this.tbContent.ToolTip = robotQuestionQuideInfo.nameShow;
            //默认显示
            this.isVisiblity(isView);
        }


        public void isVisiblity(bool isView)
        {
            // Collapsed rather than Hidden, so hidden rows take no space in the card's list.
            this.tbContent.Visibility = isView ? Visibility.Visible : Visibility.Collapsed;
        }

        private void tbContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.RobotQuestionQuideTextClick != null)
            {
                // Raises the event with this control as sender instead of the TextBlock; the outer
                // controls forward that sender unchanged.
                this.RobotQuestionQuideTextClick(this, e);
            }
        }

    }
}
