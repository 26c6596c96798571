/*
 * Displays one child guide item as a clickable line whose text and tooltip come from nameShow. The
 * guide item and the top-parent start and end dates are kept in public fields, so a handler of
 * RobotSubQuestionQuideTextClick can read them from the sender. A left mouse press raises that
 * event with this row as sender. Width follows either the row's own size change or the parent's
 * WindowsSizeChanged call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class RobotSubQuestionQuideControlText : UserControl
    {
        #region 變數宣告
        public LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo _robotQuestionQuideInfo;
        public String topParentStartDate = "", topParentEndDate ="";
        #endregion

        #region 自定義事件
        public event EventHandler RobotSubQuestionQuideTextClick;
        #endregion

        #region 自定義方法
        public RobotSubQuestionQuideControlText()
        {
            InitializeComponent();
        }
        //問題提醒、洽詢詢問
        public RobotSubQuestionQuideControlText(LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo robotQuestionQuideInfo, String topParentStartDate, string topParentEndDate): this()
        {
            _robotQuestionQuideInfo = robotQuestionQuideInfo;
            this.topParentStartDate = topParentStartDate;
            this.topParentEndDate = topParentEndDate;
            // A single assignment sets both text and tooltip from the item's nameShow.
            tbContent.ToolTip =  tbContent.Text = robotQuestionQuideInfo.nameShow;
        }

        private void tbContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscriber the press has no effect.
            if (RobotSubQuestionQuideTextClick != null)
                this.RobotSubQuestionQuideTextClick(this, e);
        }
        #endregion

        #region Window & Windows Event Function - UserControl_SizeChanged
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size newSize = e.NewSize;
            if (e.WidthChanged)
            {
                double newWidth = newSize.Width;
                this.Width = newWidth;
            }
        }
        public void WindowsSizeChanged(double newWidth)
        {
            this.Width = newWidth;
        }

        #endregion

    }
}
