/*
 * Displays one knowledge-base entry as a clickable line whose text and tooltip are both kbDesc.
 * The guide info, the two top-parent dates and kbId are kept in public fields, so a handler of
 * RobotRecommendTextClick can read them from the sender. A left mouse press raises the event with
 * this row as sender. Width is set either by the row's own size change or by the parent through
 * WindowsSizeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class RobotRecommendControlText : UserControl
    {
        #region 變數宣告
        public LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo _robotQuestionQuideInfo;
        public String topParentStartDate = "", topParentEndDate = "", kbId = "", kbDesc = "";
        #endregion

        #region 自定義事件
        public event EventHandler RobotRecommendTextClick;
        #endregion

        #region 自定義方法
        public RobotRecommendControlText()
        {
            InitializeComponent();
        }
        //問題提醒、洽詢詢問
        public RobotRecommendControlText(LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo robotQuestionQuideInfo, String topParentStartDate, string topParentEndDate, string kbId, string kbDesc) : this()
        {
            _robotQuestionQuideInfo = robotQuestionQuideInfo;
            this.topParentStartDate = topParentStartDate;
            this.topParentEndDate = topParentEndDate;
            this.kbId = kbId;
            this.kbDesc = kbDesc;
            // A single assignment sets both text and tooltip, so the full description is also
            // available on hover.
            tbContent.ToolTip = tbContent.Text = kbDesc;
        }

        private void tbContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscriber the press is ignored.
            if (RobotRecommendTextClick != null)
                RobotRecommendTextClick(this, e);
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
