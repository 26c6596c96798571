/*
 * Wraps an inner date range picker, bdcSelectedDateTime, with three quick-range shortcuts, a
 * confirm button and a reset button, and announces each action through its own event. Every
 * shortcut and the reset go through QuickSelectDateCore, which first clears the inner picker and
 * then writes the new bounds. Because of that order, handlers of the matching event read the new
 * range. The selected bounds live in the inner picker, and the public properties only pass reads
 * and writes through to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// DateTimeSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class DateTimeSelectControl : UserControl
    {
        #region 依赖属性

        /// <summary>
        /// 获取或设置支持选择的开始时间的依赖属性
        /// </summary>
        public static readonly DependencyProperty SelectedStartDateTimeProperty =
          DependencyProperty.Register("SelectedStartDateTime", typeof(DateTime?), typeof(DateTimeSelectControl), new PropertyMetadata(null));

        /// <summary>
        /// 获取或设置支持选择的结束时间的依赖属性
        /// </summary>
        public static readonly DependencyProperty SelectedEndDateTimeProperty =
          DependencyProperty.Register("SelectedEndDateTime", typeof(DateTime?), typeof(DateTimeSelectControl), new PropertyMetadata(null));

        #endregion

        private EsCloudDateTimeService _esCloudDateTimeService;

        public DateTimeSelectControl()
        {
            InitializeComponent();
            _esCloudDateTimeService = EsCloudDateTimeService.Instence();
        }

        #region 事件

        /// <summary>
        /// 今天内
        /// </summary>
        public event EventHandler QuickWithinToday;

        /// <summary>
        /// 二到五天
        /// </summary>
        public event EventHandler QuickTwoToFiveDays;

        /// <summary>
        /// 六天之前
        /// </summary>
        public event EventHandler QuickMoreThanSixDays;

        /// <summary>
        /// 确认选择
        /// </summary>
        public event EventHandler ComfirmSelected;

        /// <summary>
        /// 重置选择
        /// </summary>
        public event EventHandler ResetSelected;
        #endregion

        #region 公共属性

        ///<summary>
        ///获取或设置选择的起始时间
        ///</summary>
        public DateTime? SelectedStartDateTime
        {
            // Passes through to the inner picker; this control holds no copy of the value, so the
            // two cannot drift apart.
            get
            {
                return bdcSelectedDateTime.StartDateTime;
            }
            set
            {
                bdcSelectedDateTime.StartDateTime = value;
            }
        }

        ///<summary>
        ///获取或设置选择的结束时间 
        ///</summary>
        public DateTime? SelectedEndDateTime
        {
            get
            {
                return bdcSelectedDateTime.EndDateTime;
            }
            set
            {
                bdcSelectedDateTime.EndDateTime = value;
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Each shortcut sets the range first and raises its event afterwards, so subscribers see
        /// the updated bounds.
        /// </summary>
        private void txbWithinToday_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            QuickSelectDateCore("1");
            if (QuickWithinToday != null)
                QuickWithinToday(this, EventArgs.Empty);
        }

        private void txbTwoToFiveDays_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            QuickSelectDateCore("5");
            if (QuickTwoToFiveDays != null)
                QuickTwoToFiveDays(this, EventArgs.Empty);
        }

        private void txbMoreThanSixDays_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            QuickSelectDateCore("6");
            if (QuickMoreThanSixDays != null)
                QuickMoreThanSixDays(this, EventArgs.Empty);
        }

        /// <summary>
        /// Code "0" only clears. Code "1" covers today from 00:00:00 to 23:59:59. Code "5" runs
        /// from the start of the day five days back to the end of the day two days back. Code "6"
        /// leaves the start open and ends at 23:59:59 six days back. Any other code just clears.
        /// Example for "5" with today as day D: the start is D-5 at 00:00:00 and the end is D-2 at
        /// 23:59:59.
        /// </summary>
        private void QuickSelectDateCore(string value)
        {
            var nowDate = EsCloudDateTimeService.Instence().LocalNow; ;
            // Clearing first means a shortcut never keeps a bound from an earlier choice, and it
            // makes "0" a plain reset.
            ClearAllDateTimeValue();
            if (value == "0")
                return;
            if (value == "1")
            {
                SelectedStartDateTime = nowDate.Date;
                var endDate = nowDate.Date;
                endDate = endDate.AddHours(23);
                endDate = endDate.AddMinutes(59);
                SelectedEndDateTime = endDate.AddSeconds(59);
            }
            else if (value == "5")
            {
                var startDate = nowDate.Date;
                SelectedStartDateTime = startDate.AddDays(-5);
                var endDate = nowDate.Date;
                endDate = endDate.AddDays(-2);
                endDate = endDate.AddHours(23);
                endDate = endDate.AddMinutes(59);
                SelectedEndDateTime = endDate.AddSeconds(59);
            }
            else if (value == "6")
            {
                SelectedStartDateTime = null;
                var endDate = nowDate.Date;
                endDate = endDate.AddDays(-6);
                endDate = endDate.AddHours(23);
                endDate = endDate.AddMinutes(59);
                SelectedEndDateTime = endDate.AddSeconds(59);
            }
        }

        /// <summary>
        /// Confirm changes no value; it only tells the owner to read the current bounds.
        /// </summary>
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (ComfirmSelected != null)
                ComfirmSelected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reset uses code "0", which clears both bounds, and then notifies the owner.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            QuickSelectDateCore("0");
            if (ResetSelected != null)
                ResetSelected(this, EventArgs.Empty);
        }

        public void ClearAllDateTimeValue()
        {
            bdcSelectedDateTime.ClearAllDateTime();
        }

        /// <summary>
        /// The language key is forwarded unchanged to the inner picker.
        /// </summary>
        public void SetLanguage(string languageKey)
        {
            this.bdcSelectedDateTime.SetLanguage(languageKey);
        }
        #endregion
    }
}
