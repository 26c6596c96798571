/*
 * One instruction button: the host sets the three public fields, Loaded copies them into the
 * button's Tag, tooltip and label, and a mouse-down on the button raises
 * ReferenceRobotQuaidButtonClick with the button as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RobotQuaidChatMenuControl.xaml 的交互逻辑
    /// </summary>
    public partial class RobotQuaidChatMenuControl : UserControl
    {
        public RobotQuaidChatMenuControl()
        {
            InitializeComponent();
        }
        public string RobotQuaidNum;
        public string RobotQuaidKeyWord = "";
        public string RobotQuaidLeadWord = "";
        public event EventHandler ReferenceRobotQuaidButtonClick;

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size newsize = e.NewSize;
            if (e.WidthChanged)//获取改变后的消息控件的宽度
            {
                double width = newsize.Width;
                // Keeps a 5-pixel margin: a width of 120 gives a 115-pixel button, and any width
                // under 5 gives 0.
                this.btnRobotQuaid.Width = width >= 5 ? width - 5 : 0;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The fields are copied only here, so changing them after Loaded does not update the
            // display.
            this.btnRobotQuaid.Tag = RobotQuaidNum;
            this.btnRobotQuaid.ToolTip = RobotQuaidLeadWord;
            this.labRobotQuaid.Text = RobotQuaidKeyWord;
        }

        private void btnRobotQuaid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ReferenceRobotQuaidButtonClick!=null)
            {
                ReferenceRobotQuaidButtonClick(sender, EventArgs.Empty);
            }
        }
    }
}
