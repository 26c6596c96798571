/*
 * Shows a service goods card on top of GoodsInfoControl, which supplies Goods and
 * LoadtEvaluationSummary. InitData fills in the image, name, price and average grade. Clicking the
 * name or image calls ViewDetail, which opens the detail page registered under the goods' org_RTK
 * key and marks it for reload.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// ServiceInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceInfoControl : GoodsInfoControl
    {
        private const string LOG_NAME = "ServiceInfoControl";

        public ServiceInfoControl()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            if (!string.IsNullOrEmpty(Goods.ImageAddress) && FileHelper.IsUrl(Goods.ImageAddress))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    courseImage.Source = new BitmapImage(new Uri(Goods.ImageAddress, UriKind.Absolute));
                }));
            }
            goodsName.Text = Goods.GoodsName;
            // Price 99 with PriceExtra "/year" shows "￥99/year".
            price.Text = "￥" + Goods.Price.ToString() + Goods.PriceExtra;
            // The callback writes to the controls through Dispatcher.Invoke. A null summary leaves
            // the stars and grade text unchanged.
            LoadtEvaluationSummary((evs) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (evs != null)
                    {
                        starRank.Grade = evs.GradeAvg;
                        starGrade.Text = evs.GradeAvg.ToString();
                    }
                }));
            });
        }

        private void courseName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewDetail(Goods);
        }

        private void courseImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewDetail(Goods);
        }

        /// <summary>
        /// Returns silently when no page is registered for org_RTK. Otherwise it logs a search
        /// operation, hands the data over as DataContext, and sets IsReLoad so the page refreshes.
        /// </summary>
        protected override void ViewDetail(object data)
        {
            Page targetPage = ServiceFactory.PageManager.RetrievePage(Goods.org_RTK);
            if (targetPage != null)
            {
                RecordLogWriteHelper.AddOperationLog("SalesOrder", OperateType.Search.ToString(), LOG_NAME);
                targetPage.DataContext = data;
                (targetPage as ServiceDetailPage).IsReLoad = true;
                this.NavigationService.Navigate(targetPage);
            }
        }
    }
}
