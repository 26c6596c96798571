/*
 * A list-item control that shows a JobCompetencyInfo's DisplayName beside a checkbox. Clicks on
 * the border or on the checkbox are forwarded to the owner through one event, with the JobBox
 * itself as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.JobCompetency;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// JobBox.xaml 的互動邏輯
    /// </summary>
    public partial class JobBox : UserControl
    {
        /// <summary>
        /// 訂閱 MouseLeftButtonDown 左鍵事件
        /// </summary>
        public event EventHandler ListBoxMouseLeftButtonDownEvent;

        private bool _isChecked = false;

        public bool IsChecked
        {
            get { return _isChecked; }
            set 
            { 
                // The setter also writes to the checkbox, so setting IsChecked from code updates
                // what is shown. A user click on the box does not pass through this setter.
                _isChecked = value; 
                chkItem.IsChecked = _isChecked; 
            }
        }

        public JobCompetencyInfo _jobCompetencyInfo = new JobCompetencyInfo();

        public JobBox()
        {
            InitializeComponent();
        }

        public JobBox(JobCompetencyInfo jobCompetencyInfo)
            :this()
        {
            InitData(jobCompetencyInfo);
        }


        /// <summary>
        /// 初始化資料
        /// </summary>
        /// <param name="jobCompetencyInfo"></param>
        public void InitData(JobCompetencyInfo jobCompetencyInfo)
        {
            // Replaces the held info and refreshes the label; a null argument throws when
            // DisplayName is read.
            _jobCompetencyInfo = jobCompetencyInfo;

            txtItemName.Text = _jobCompetencyInfo.DisplayName;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ListBoxMouseLeftButtonDownEvent != null)
            {
                ListBoxMouseLeftButtonDownEvent(this, e);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Raises the same event as a border click, so subscribers can tell the two apart only
            // by the event args.
            if (ListBoxMouseLeftButtonDownEvent != null)
            {
                ListBoxMouseLeftButtonDownEvent(this, e);
            }
        }
    }
}
