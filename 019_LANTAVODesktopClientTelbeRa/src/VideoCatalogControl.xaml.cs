/*
 * Displays one chapter of a course catalogue with its position label and a download button. The
 * button appears only when the chapter lists courseware addresses, and clicking it downloads each
 * comma-separated address in turn.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Mall;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// VideoCatalogControl.xaml 的交互逻辑
    /// </summary>
    public partial class VideoCatalogControl : UserControl
    {
        public VideoCatalogControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 课程目录详细信息
        /// </summary>
        CourseDetail CourseDetailData
        {
            get;
            set;
        }
        /// <summary>
        /// 排序
        /// </summary>
        string Index
        {
            // Index has no separate storage: it reads and writes the Text of the index element.
            get { return this.index.Text; }
            set { this.index.Text = value; }
        }
        /// <summary>
        /// The click handler reads CourseDetailData, so BindingData has to run before the button is
        /// used. An address made only of whitespace counts as none and hides the button.
        /// </summary>
        public void BindingData(CourseDetail data, string index)
        {
            this.Index = index;
            this.CourseDetailData = data;
            this.cName.Text = CourseDetailData.ChapterName;
            this.cName.ToolTip = CourseDetailData.ChapterName;

            if (!string.IsNullOrWhiteSpace(CourseDetailData.CoursewareAddress))
            {
                this.downFile.Visibility = Visibility.Visible;
            }
            else
            {
                this.downFile.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 下载按钮点击
        /// </summary>
        private void downFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each comma-separated piece is passed on as it is: "a.zip,b.zip" triggers two
            // downloads. No trimming is done, and the empty piece left by a trailing comma is
            // passed along too.
            var fileAddrs = CourseDetailData.CoursewareAddress.Split(new char[] { ',' });
            foreach (var item in fileAddrs)
            {

                FileHelper.WebClientDownload(item);
            }
        }
    }
}
