/*
 * A feedback dialog that asks whether the robot's answer helped. Each of its three buttons stores
 * "N", "S" or "Y" in isHelpful and closes the dialog, and only "Y" gives a true result.
 */
using LANTAVO.Desktop.Components.Core;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// SingleChatRobotHelpfulWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SingleChatRobotHelpfulWindow : WindowBase
    {
        public string isHelpful = "";
        public SingleChatRobotHelpfulWindow()
        {
            InitializeComponent();
            this.initData();

        }

        private void initData()
        {
            UserSession session = ChatConst.CurrentUser;
            // Any language other than zh-CN or zh-TW, including null, stacks the buttons
            // vertically in a taller window, each 645 pixels wide, the sum of the three horizontal
            // widths.
            if ("zh-CN"!=session.Language && "zh-TW" !=session.Language)
            {
                this.Height = 210;
                this.spbtn.Orientation = Orientation.Vertical;
                this.btnNHelp.Width = 210 + 210 + 225;
                this.btnSHelp.Width = 210 + 210 + 225;
                this.btnYHelp.Width = 210 + 210 + 225;

            }
            else
            {
                this.Height = 145;
                spbtn.Orientation = Orientation.Horizontal;
                this.btnNHelp.Width = 210;
                this.btnSHelp.Width = 210;
                this.btnYHelp.Width = 225;
            }

        }


        private void btnNHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isHelpful = "N";
                this.DialogResult = false;
        }

        private void btnSHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // "N" and "S" both give a false result, so callers must read isHelpful to tell them
            // apart; closing the window any other way leaves it empty.
            isHelpful = "S";
            this.DialogResult = false;
        }

        private void btnYHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                //用有帮助
                isHelpful = "Y";
                this.DialogResult = true;
        }
    }
}
