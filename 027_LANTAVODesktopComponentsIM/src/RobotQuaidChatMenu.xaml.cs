/*
 * Shows a row of robot instruction buttons, an optional "all" section and an optional smart
 * question list column, and passes clicks on to its host through three events. Initial rebuilds
 * the buttons from an instruction list. Each child's click is re-raised as
 * ReferenceRobotQuaidClick with the child's sender, so the host can read the instruction number
 * from that button's Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.RestfulService.Robot.Model;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RobotQuaidChatMenu.xaml 的交互逻辑
    /// </summary>
    public partial class RobotQuaidChatMenu : UserControl
    {
        int robotQuaidCount = 0;
        /// <summary>
        /// Public copy of the last value passed to ShowSmartQuestionList.
        /// </summary>
        public bool hasSmartQuestionList = false;
        public RobotQuaidChatMenu()
        {
            InitializeComponent();
            // The popup starts closed and column 0 stays hidden until ShowSmartQuestionList widens
            // it to 100 pixels.
            this.robotQuaidpopup.IsOpen = false;
            this.gridCol0.Width = new GridLength(0, GridUnitType.Pixel);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        public event EventHandler ReferenceAllQuaidClick;
        public event EventHandler ReferenceRobotQuaidClick;
        public event EventHandler ReferenceSmartQuestionListClick;
        public void Initial(RobotInstructionInfo instruction)
        {
            // Existing buttons are cleared first, so repeated calls replace the buttons instead of
            // adding to them.
            this.spRobotQuaid.Children.Clear();
            robotQuaidCount = 0;
            foreach (RobotInstructionDetail insDetail in instruction.list)
            { 
                RobotQuaidChatMenuControl rqc = new RobotQuaidChatMenuControl();
                rqc.RobotQuaidNum = insDetail.num;
                rqc.RobotQuaidKeyWord = insDetail.keyWord;
                rqc.RobotQuaidLeadWord = insDetail.leadWord;
                rqc.ReferenceRobotQuaidButtonClick += new EventHandler(Rqc_ReferenceRobotQuaidButtonClick);
                this.spRobotQuaid.Children.Add(rqc);
                robotQuaidCount++;
                // The check comes after the add, so at most ten buttons are created: a list of 12
                // entries shows the first 10.
                if (robotQuaidCount >= 10)
                {
                    return;
                }
            }
        }
        public void ShowAlllQuaid(bool hasShowAlllQuaid)
        {
            if (hasShowAlllQuaid)
            {
                this.spAllQuaid.Visibility = Visibility.Visible;
            }
            else
            {
                this.spAllQuaid.Visibility = Visibility.Collapsed;
            }
        }
        public void ShowSmartQuestionList(bool hasSmartQuestionList)
        {
            this.hasSmartQuestionList = hasSmartQuestionList;
            if (hasSmartQuestionList)
            {
                this.gridCol0.Width = new GridLength(100, GridUnitType.Pixel);
            }
            else
            {
                this.gridCol0.Width = new GridLength(0, GridUnitType.Pixel);
            }
        }
        private void Rqc_ReferenceRobotQuaidButtonClick(object sender, EventArgs e)
        {
            if (ReferenceRobotQuaidClick != null)
            {
                ReferenceRobotQuaidClick(sender, EventArgs.Empty);
            }
        }

        private void btnAllQuaid_Click(object sender, RoutedEventArgs e)
        {
            // Opening is queued at ApplicationIdle priority, so the popup opens after the current
            // click has finished processing, not during it.
            this.Dispatcher.BeginInvoke(new Action(() => { this.robotQuaidpopup.IsOpen = true; }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void btnSmartQuestionList_Click(object sender, RoutedEventArgs e)
        {
            if (ReferenceSmartQuestionListClick != null)
            {
                ReferenceSmartQuestionListClick(sender, EventArgs.Empty);
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ReferenceAllQuaidClick != null)
            {
                ReferenceAllQuaidClick(sender, EventArgs.Empty);
            }
            // Marks the routed event handled so parent elements do not also receive this
            // mouse-down.
            e.Handled = true;
        }
    }
}
