/*
 * Builds one guide card from a RobotQuestionQuideInfo: a title, an image from imgUrl or a default
 * picture, and one RobotQuestionQuideControlText row per child. Every row is given the card's own
 * startDate and endDate and starts visible only if it is among the first five. A more toggle shows
 * or hides the rows past the fifth. Row clicks are raised again through the card's
 * RobotQuestionQuideTextClick with the clicked row still as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 智能机器人快捷导引
    /// </summary>
    public partial class RobotQuestionQuideControl : UserControl
    {
        public event System.EventHandler RobotQuestionQuideTextClick;
       
        /// <summary>
        /// Holds the state of the more toggle; false means rows after the fifth are collapsed.
        /// </summary>
        bool isExpand=false;//默认展示5条
        string topParentStartDate = "";
        string topParentEndDate = "";

        public RobotQuestionQuideControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 根据组件对象创建表单组件
        /// </summary>
        /// <param name="robotQuestionQuideInfo"></param>
        public RobotQuestionQuideControl(LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo robotQuestionQuideInfo)
            : this()
        {
            //标题
            this.txbTitle.Text = robotQuestionQuideInfo.nameShow;
            this.txbTitle.ToolTip = robotQuestionQuideInfo.nameShow;

            int num = 0;

            // With no children the card keeps only its title: the dates, the image choice and the
            // more toggle keep their defaults.
            if (robotQuestionQuideInfo.children == null) return;

            topParentStartDate = robotQuestionQuideInfo.startDate;
            topParentEndDate = robotQuestionQuideInfo.endDate;
            try
            {
                if (robotQuestionQuideInfo.imgUrl != null && robotQuestionQuideInfo.imgUrl != "")
                {//图片展示
                    this.ShowImage(robotQuestionQuideInfo.imgUrl, robotQuestionQuideInfo.id);
                }
                else
                {//默认图片
                    this.ShowDefaultImage();
                }
            }
            catch {
                // Any exception while starting the image load falls back to the default picture.
                this.ShowDefaultImage();
            }
            
            //内容
            foreach ( LANTAVO.Desktop.RestfulService.Robot.Model.RobotQuestionQuideInfo info in robotQuestionQuideInfo.children)
            {
                // num < 5 makes rows 0 to 4 visible and collapses the rest; with 7 children, rows
                // 5 and 6 start hidden.
                RobotQuestionQuideControlText robotQuestionQuideControlText = new RobotQuestionQuideControlText(info, topParentStartDate, topParentEndDate, num < 5);
                robotQuestionQuideControlText.RobotQuestionQuideTextClick += Contnet_RobotQuestionQuideTextClick;
                this.spContent.Children.Add(robotQuestionQuideControlText);
                num++;
            }

            //如果超过5则需要进行折叠处理
            if (robotQuestionQuideInfo.children.Count > 5)
            {
                this.spMore.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed, so the toggle's space stays in the layout even
                // when five or fewer rows make it unneeded.
                this.spMore.Visibility = Visibility.Hidden;
            }

        }

        void ShowImage(string imgUrl,int id)
        {
            // The id is passed as text together with the URL; the two image elements are switched
            // as soon as this call returns.
            LoadUIImageHelper.LoadAdUriImageByTempFile(this.img, imgUrl, id.ToString(), this.Dispatcher, null, "RobotQuestionQuideControl", false);
            this.imgdefault.Visibility = Visibility.Hidden;
            this.img.Visibility = Visibility.Visible;
        }

        void ShowImage(BitmapImage bi)
        {
            this.img.Source = bi;
            this.imgdefault.Visibility = Visibility.Hidden;
            this.img.Visibility = Visibility.Visible;
        }

        void ShowDefaultImage()
        {
            this.imgdefault.Visibility = Visibility.Visible;
            this.img.Visibility = Visibility.Hidden;
        }

        //向上层传事件
        void Contnet_RobotQuestionQuideTextClick(object sender, EventArgs e)
        {
            // The sender is passed on unchanged, so subscribers get the clicked
            // RobotQuestionQuideControlText and not this card.
            if (this.RobotQuestionQuideTextClick != null)
            {
                this.RobotQuestionQuideTextClick(sender, e);
            }
        }

        //展示或关闭更多
        private void txbMore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //改变当前状态
            this.isExpand = !this.isExpand;
            this.txbMore.Text = this.isExpand ? this.TryFindResource("CloseMore") as string : this.TryFindResource("OpenMore") as string;
            
            // Collapsing skips the first five rows so they stay visible and hides every later row;
            // expanding makes every row visible. With 8 rows, collapsing hides rows 5 to 7.
            int num = 0;
            foreach (var a in this.spContent.Children)
            {
                if (a is RobotQuestionQuideControlText)
                {
                    string str = (a as RobotQuestionQuideControlText).Name;
                    if (!this.isExpand && num < 5)
                    {
                        num++;
                        continue;
                    }
                    else
                    {
                        (a as RobotQuestionQuideControlText).isVisiblity(this.isExpand);
                    }
                }
            }
        }

    }
}
