/*
 * Shows one page of goods for a single goods type as a grid of per-item controls, with a pager
 * deciding which page is requested. InitData resets the pager to page 1, hooks its PageChanged
 * event and calls ReloadData. ReloadData requests the total count for the pager and then the
 * current page of goods for the type given to the constructor. Both requests carry the session's
 * product code and access token, and both are skipped when no token is present. Responses are
 * applied through the control's Dispatcher, and failed requests go to a RequestErrorHandler
 * overload that logs the error and shows it.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// UniFormGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UniFormGrid : UserControl
    {
        private const string LOG_NAME = "Mall";

        public UniFormGrid()
        {
            InitializeComponent();
        }

        public MainWindow ParentWindow { get; set; }

        /// <summary>
        /// The goods type stored here is the key sent with every count and list request. With the
        /// parameterless constructor it stays null.
        /// </summary>
        public UniFormGrid(string currentGoodsType)
            : this()
        {
            _currentGoodsType = currentGoodsType;
        }

        private string _currentGoodsType;

        /// <summary>
        /// Copied to each goods control when that control is created, so a value set after loading
        /// does not reach controls already in the grid.
        /// </summary>
        public System.Windows.Navigation.NavigationService NavigationService { get; set; }

        private void ClearData()
        {
            this.formGrid.Children.Clear();
        }

        public void InitData()
        {
            this.dataPager.PageIndex = 1;
            // Removing the handler before adding it leaves exactly one subscription even when
            // InitData runs more than once. Removing a handler that is not attached does nothing.
            this.dataPager.PageChanged -= DataPager_PageChanged;
            this.dataPager.PageChanged += DataPager_PageChanged;
            this.ReloadData();

        }
        public void ReloadData()
        {
            SetGoodsCount(this._currentGoodsType);
            GetGoodsData(this._currentGoodsType);
        }
        private void GetGoodsData(string rtk)
        {
            // Without a token no request is sent, no spinner appears and the grid keeps its
            // current children.
            if (LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken == null) return;

            var spinner = new Spinner() { Owner = ParentWindow };

            // Page size and index are read from the pager at call time, so the request matches the
            // page the pager currently shows.
            new AsyncRequestExecuter<GooodsListResponse>()
               .UseSpinner(spinner)
               .ConfigureRequest(ServiceFactory.GoodsService.GetGoodsListByRtk(rtk, this.dataPager.PageSize, this.dataPager.PageIndex, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, UserSession.Current.AccessToken))
               .UseResponseHander(this.InitGrid)
               .Error(RequestErrorHandler)
               .Execute();
        }
        private void InitGrid(GooodsListResponse response)
        {
            // BeginInvoke queues the update on the control's UI thread without blocking the
            // caller. WPF elements can only be changed on that thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Clearing first means every branch below, including errors and an empty list,
                // leaves no items from the previous page.
                ClearData();
                if (response == null)
                {
                    ScpMessageBox.Show(ParentWindow,
                      this.TryFindResource("ConnectServerERROR") as string,
                     MessageBoxImage.Error);
                    return;
                }
                else if (response.Code == "404")
                {
                    // A 404 code is only logged, with no message to the user, and the grid stays
                    // empty.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsListERROR") as string, new Exception(response.ErrMsg));
                    return;
                }
                else if (response.GoodsList != null && response.GoodsList.Count > 0)
                {
                    foreach (var item in response.GoodsList)
                    {

                        // The factory picks the control type from each item's org_RTK, so one page
                        // can mix control kinds. Each control gets a 15-unit left and top margin.
                        var goodsInfoControl = GoodsInfoControlFactory.GetGoodsInfoControl(item.org_RTK);
                        goodsInfoControl.Goods = item;
                        goodsInfoControl.NavigationService = this.NavigationService;
                        goodsInfoControl.Margin = new Thickness(15, 15, 0, 0);
                        this.formGrid.Children.Add(goodsInfoControl);
                    }
                }
                else
                {
                    // A null or empty goods list is treated as "no goods" and shown as an
                    // informational message, not as an error.
                    ScpMessageBox.Show(ParentWindow,
                     this.TryFindResource("GetGoodsInfoControlERROR") as string,
                    MessageBoxImage.Information);
                }

            }));

        }


        private void SetGoodsCount(string goodsRtk)
        {
            if (LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken == null) return;


            var spinner = new Spinner() { Owner = ParentWindow };
            new AsyncRequestExecuter<MallResponse>()
               .UseSpinner(spinner)
               .ConfigureRequest(ServiceFactory.GoodsService.GetGoodsCountByRtk(goodsRtk, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, UserSession.Current.AccessToken))
               .UseResponseHander(mallResponse =>
               {

                   // Invoke, unlike the BeginInvoke in InitGrid, blocks the callback until the
                   // pager has been updated on the UI thread.
                   this.Dispatcher.Invoke(new Action(() =>
                   {
                       if (mallResponse == null)
                       {
                           ScpMessageBox.Show(ParentWindow,
                             this.TryFindResource("ConnectServerERROR") as string,
                            MessageBoxImage.Error);
                           return;
                       }
                       else if (mallResponse.Code == "404")
                       {
                           LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsCountERROR") as string, new Exception(mallResponse.ErrMsg));
                           // Zeroing the total on a 404 keeps the pager from showing a count left
                           // over from an earlier load.
                           this.dataPager.TotalCount = 0;
                           return;
                       }
                       // Convert.ToInt32 turns the response data into the total. For example, a
                       // Data of "37" gives TotalCount 37, a null gives 0, and non-numeric text
                       // throws.
                       this.dataPager.TotalCount = Convert.ToInt32(mallResponse.Data);
                   }));
               })
               .Error(RequestErrorHandler)
               .Execute();
        }
    
  
        /// <summary>
        /// A page change refetches only the goods list. The total count from the last ReloadData is
        /// kept.
        /// </summary>
        void DataPager_PageChanged(object sender, Components.Core.Control.PageChangedEventArgs e)
        {
            GetGoodsData(this._currentGoodsType);
        }

        /// <summary>
        /// Logs the transport error, then uses the general error text extracted by
        /// ResponseErrorHelper if there is one, otherwise RestSharp's ErrorMessage. The box is
        /// shown synchronously on the UI thread and, unlike the other messages in this class,
        /// without an owner window.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<MallResponse> response)
        {

            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError<MallResponse>(response, out errorMsg)) { errorMsg = response.ErrorMessage; }

            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg,
                                                         MessageBoxImage.Error);
            }));
        }
        /// <summary>
        /// Handles errors the same way as the MallResponse overload. It is typed for the goods list
        /// request so that overload resolution picks it for that executer.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<GooodsListResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError<GooodsListResponse>(response, out errorMsg)) { errorMsg = response.ErrorMessage; }

            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg,
                                                         MessageBoxImage.Error);
            }));
        }
    }
}
