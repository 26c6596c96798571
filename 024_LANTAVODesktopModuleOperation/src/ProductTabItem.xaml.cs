/*
 * Shows a product's warning summary as four counts plus up to three warning rows, each row a
 * ProductTabItemControl child. Initial resets everything to the "None1" placeholder text,
 * InitialWarningSummaryTotal fills the counts, and InitialEarlyWarning rebuilds the rows. A click
 * on any real warning row is forwarded as ReferenceWarningDetailClick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.RestfulService.Esclientservice.Model;

namespace LANTAVO.Desktop.Module.Operation
{
    /// <summary>
    /// ProductTabItem.xaml 的交互逻辑
    /// </summary>
    public partial class ProductTabItem : UserControl
    {
        public ProductTabItem()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty fatal count is taken as the sign that none of the four counts has been
            // filled yet, and all four then get the placeholder.
            if (string.IsNullOrEmpty(this.tbFatalErrorCount.Text))
            {
                this.tbFatalErrorCount.Text = this.TryFindResource("None1") as string;
                this.tbFWarningCount.Text = this.TryFindResource("None1") as string;
                this.tbErrorCount.Text = this.TryFindResource("None1") as string;
                this.tbInfoCount.Text = this.TryFindResource("None1") as string;
            }
        }

        public void Initial()
        {
            //总数
            this.tbFatalErrorCount.Text = this.TryFindResource("None1") as string;
            this.tbFWarningCount.Text = this.TryFindResource("None1") as string;
            this.tbErrorCount.Text = this.TryFindResource("None1") as string;
            this.tbInfoCount.Text = this.TryFindResource("None1") as string;
            //预警内容
            this.spProductTabItemControl.Children.Clear();
            // A single placeholder row with an empty id keeps the list from looking blank. It is
            // not wired to the click event.
            ProductTabItemControl p = new ProductTabItemControl();
            p.WarningId = "";
            p.WarningTitle = this.TryFindResource("None1") as string;
            p.WarningContent = this.TryFindResource("None1") as string;
            this.spProductTabItemControl.Children.Add(p);
        }

        public void InitialWarningSummaryTotal(WarningSummaryTotal warningSummaryTotal)
        {
            if (null == warningSummaryTotal)
            {
                // A null summary shows literal zeros, unlike Initial, which shows the placeholder
                // text.
                tbFatalErrorCount.Text = "0";
                tbFWarningCount.Text = "0";
                tbErrorCount.Text = "0";
                tbInfoCount.Text = "0";
                return;
            }

            this.tbFatalErrorCount.Text = warningSummaryTotal.FatalCount.ToString();
            this.tbFWarningCount.Text = warningSummaryTotal.WarningCount.ToString();
            this.tbErrorCount.Text = warningSummaryTotal.ErrorCount.ToString();
            this.tbInfoCount.Text = warningSummaryTotal.InfoCount.ToString();
        }

        /// <summary>
        /// 显示预警内容
        /// </summary>
        /// <param name="WarningNotificationSimpleDataList"></param>
        public void InitialEarlyWarning(List<WarningNotificationSimpleData> WarningNotificationSimpleDataList)
        {
            //预警信息
            this.spProductTabItemControl.Children.Clear();
            // Null or empty input leaves one placeholder row, the same as Initial.
            if (null == WarningNotificationSimpleDataList || WarningNotificationSimpleDataList.Count == 0)
            {
                ProductTabItemControl p = new ProductTabItemControl();
                p.WarningId = "";
                p.WarningTitle = this.TryFindResource("None1") as string;
                p.WarningContent = this.TryFindResource("None1") as string;
                this.spProductTabItemControl.Children.Add(p);
                return;
            }

            foreach (WarningNotificationSimpleData w in WarningNotificationSimpleDataList)
            {
                ProductTabItemControl p = new ProductTabItemControl();
                p.WarningId = w.SeqId;
                // The device name is cut at its first "(", e.g. "Server01(main)" becomes
                // "Server01"; a name without "(" is kept whole.
                p.WarningTitle = w.DeviceName.Split('(').Length > 0 ? w.DeviceName.Split('(')[0] : w.DeviceName;
                // The content is a resource looked up by the warning's Field and is null when no
                // string resource has that key.
                p.WarningContent = this.TryFindResource(w.Field) as string;

                p.ReferenceWarningDetailButtonClick += new EventHandler(Ptc_ReferenceWarningDetailButtonClick);

                this.spProductTabItemControl.Children.Add(p);

                //避免控件超过最大宽度
                if (this.spProductTabItemControl.Children.Count >= 3)
                {
                    // Once three rows exist the loop stops, so warnings past the third are not
                    // shown.
                    break;
                }
            }
        }

        private void Ptc_ReferenceWarningDetailButtonClick(object sender, System.EventArgs e)
        {
            if (ReferenceWarningDetailClick != null)
            {
                // Forwards the row's sender unchanged, so listeners receive the clicked title
                // TextBlock, whose Tag holds the warning id.
                ReferenceWarningDetailClick(sender, EventArgs.Empty);
            }
        }

        public event EventHandler ReferenceWarningDetailClick;
    }
}
