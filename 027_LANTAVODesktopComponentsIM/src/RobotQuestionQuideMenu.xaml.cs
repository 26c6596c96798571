/*
 * Lays out guide cards side by side in a paged strip with left and right arrows. The constructor
 * builds a RobotQuestionQuideControl for every info and keeps them all in
 * RobotQuestionQuideControlList, but only the first limitShowCount go into the panel. Each arrow
 * moves firstIndex by one, and RefreshViewInfo rebuilds the panel from that index and then lets
 * CheckNextButton enable or grey each arrow. SetWidth narrows the page to two cards. Clicks from
 * any card's rows are forwarded unchanged through RobotQuestionQuideTextClick, and CurrentSendTime
 * returns the time read at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 智能机器人快捷导引
    /// </summary>
    public partial class RobotQuestionQuideMenu : UserControl
    {
        public event System.EventHandler RobotQuestionQuideTextClick;

        /// <summary>
        /// 当前展示的智能机器人快捷导引列表
        /// </summary>
        List<RobotQuestionQuideControl> RobotQuestionQuideControlList;

        //标示当前最左侧的下标
        int firstIndex = 0;
        //标示最多点击可展示4个智能机器人快捷导引
        int limitShowCount = 4;
        //标示当前消息的发送时间当有新消息发送时需要移除未点击的智能机器人快捷导引
        DateTime _sendTime;

        public RobotQuestionQuideMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 根据组件对象创建表单组件
        /// </summary>
        /// <param name="robotQuestionQuideInfoList"></param>
        /// <param name="defineSmartQuestionWidth">定制化智能问答的显示宽度为645</param>
        public RobotQuestionQuideMenu(List<LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo> robotQuestionQuideInfoList, bool defineSmartQuestionWidth = false)
            : this()
        {
            // Read once here; CurrentSendTime returns this value.
            _sendTime = EsCloudDateTimeService.Instence().Now;
            firstIndex = 0;
            // The list is created before the null check, so after this constructor it is never
            // null, even when the grid is hidden.
            RobotQuestionQuideControlList = new List<RobotQuestionQuideControl>();
            this.spQuestionQuide.Children.Clear();
            int nums = 0;
            // A null list hides the whole grid. An empty list leaves the grid visible with no
            // cards and both arrows collapsed.
            if (robotQuestionQuideInfoList == null)
            {
                this.gd.Visibility = Visibility.Collapsed;
                return;
            }
            // The default width fits four cards per page; the narrow 645 layout shows three.
            this.Width = 860;
            if (defineSmartQuestionWidth)
            {
                this.Width = 645;
                limitShowCount = 3;
            }
            foreach (LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo info in robotQuestionQuideInfoList)
            {
                RobotQuestionQuideControl robotQuestionQuideControl = new RobotQuestionQuideControl(info);
                robotQuestionQuideControl.RobotQuestionQuideTextClick += RqqC_RobotQuestionQuideTextClick;
                robotQuestionQuideControl.Margin = new Thickness(0, 0, 12, 0);
                //每一个智能机器人快捷导引都存储面板片元
                RobotQuestionQuideControlList.Add(robotQuestionQuideControl);

                //只添加限定范围内的智能机器人快捷导引
                if (nums < limitShowCount)
                {
                    // Cards past the first page are created and wired for click forwarding now,
                    // but they only enter the panel when paging reaches them.
                    this.spQuestionQuide.Children.Add(robotQuestionQuideControl);
                }
                nums++;
            }
            // Arrows appear only when the cards do not fit on one page: with 4 per page, 4 cards
            // hide them and 5 show them.
            if (RobotQuestionQuideControlList.Count <= limitShowCount)
            {
                this.spL.Visibility = Visibility.Collapsed;
                this.spR.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.spL.Visibility = Visibility.Visible;
                this.spR.Visibility = Visibility.Visible;
            }
            CheckNextButton();
        }
        /// <summary>
        /// 设置宽度
        /// </summary>
        /// <param name="width"></param>
        public void SetWidth(double width)
        {
            // The strip and the arrows are rebuilt here with the new count of two.
            this.Width = width;
            // Unlike the constructor, this keeps firstIndex, so the new two-card page starts at
            // the card that is already leftmost.
            this.limitShowCount = 2;
            if (RobotQuestionQuideControlList == null)
            {
                return;
            }
            // For example, 3 cards under the page of two now show the arrows, where a page of four
            // hid them.
            Visibility arrows = RobotQuestionQuideControlList.Count <= limitShowCount ? Visibility.Collapsed : Visibility.Visible;
            this.spL.Visibility = arrows;
            this.spR.Visibility = arrows;
            RefreshViewInfo();
        }
        /// <summary>
        /// 当前消息的发送时间当有新消息发送时需要移除未点击的智能机器人快捷导引
        /// </summary>
        public DateTime CurrentSendTime { get { return _sendTime; } }

        /// <summary>
        /// 根据当前的下标进行左右切换的当前状况控制
        /// </summary>
        private void CheckNextButton()
        {
            // At the first card the left arrow is disabled and drawn in grey.
            if (firstIndex == 0)
            {//最左侧边界条件
                this.spL.IsEnabled = false;
                this.nextBorL.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FFE6E6E6") as Brush;
                this.nextL.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#FFB3B3B3") as Brush;
            }
            else
            {
                this.spL.IsEnabled = true;
                this.nextBorL.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FF488FFF") as Brush;
                this.nextL.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#FFE6F0FF") as Brush;
            }

            // The right arrow is disabled once the page reaches the last card: with 6 cards and 4
            // per page, firstIndex 2 gives 2 + 4 = 6, so paging stops there.
            if (firstIndex + limitShowCount >= RobotQuestionQuideControlList.Count)
            {//最右侧边界条件
                this.spR.IsEnabled = false;
                this.nextBorR.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FFE6E6E6") as Brush;
                this.nextR.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#FFB3B3B3") as Brush;
            }
            else
            {
                this.spR.IsEnabled = true;
                this.nextBorR.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FF488FFF") as Brush;
                this.nextR.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#FFE6F0FF") as Brush;
            }

        }

        /// <summary>
        /// 刷新当前的视图内容
        /// </summary>
        private void RefreshViewInfo()
        {
            // The same card instances are removed and added again rather than recreated, so each
            // card keeps its expand state and click subscription.
            this.spQuestionQuide.Children.Clear();

            // Example: with firstIndex 1 and 4 per page, this shows cards 1 to 4. Paging stays in
            // range because CheckNextButton disables the right arrow at the last page; the cap at
            // the card count covers a menu with fewer cards than SetWidth's page of two.
            for (int lastIndex = firstIndex; lastIndex < Math.Min(firstIndex + limitShowCount, RobotQuestionQuideControlList.Count); lastIndex++)
            {
                this.spQuestionQuide.Children.Add(RobotQuestionQuideControlList[lastIndex]);
            }

            CheckNextButton();
        }

        private void RqqC_RobotQuestionQuideTextClick(object sender, EventArgs e)
        {
            if (RobotQuestionQuideTextClick != null)
            {
                // Forwards the original row as sender, so the menu's subscribers receive the
                // clicked RobotQuestionQuideControlText.
                RobotQuestionQuideTextClick(sender, e);
            }
        }
        /// <summary>
        /// 左侧看下一个智能机器人快捷导引
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void nextL_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moves the page one card to the left; RefreshViewInfo then redraws the panel and
            // rechecks both arrows.
            firstIndex--;
            RefreshViewInfo();
        }
        /// <summary>
        /// 右侧侧看下一个智能机器人快捷导引
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void nextR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moves the page one card to the right, which drops the leftmost card and adds the
            // next one at the right end.
            firstIndex++;
            RefreshViewInfo();
        }
    }
}
