/*
 * Shows one server page of the signed-in user's shopping cart. It keeps a running count and price
 * total of the checked lines, and passes checked, valid lines to a purchase dialog. On load it
 * asks the server for the cart count to size the pager, then fetches the current page; page
 * changes, refresh and successful deletes fetch again through InitData. Requests run through
 * AsyncRequestExecuter with a spinner, and the handlers put their UI work on the Dispatcher.
 * _cartList holds the current page's lines and feeds selection, totals, deletion and purchase,
 * while isCheckAll mutes per-line recalculation during a bulk check.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using LANTAVO.Desktop.RestfulService.Record;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// CartListPage.xaml 的交互逻辑
    /// </summary>
    public partial class CartListPage : Page, ISupportParent
    {
        #region "变量"
        private const string LOG_NAME = "Mall";
        /// <summary>
        /// Backing field for the select-all state shared by two checkboxes; it is nullable because
        /// CheckBox.IsChecked is bool?.
        /// </summary>
        private bool? isSelectAllChecked;
        /// <summary>
        /// 全选
        /// </summary>
        public bool? IsSelectAllChecked
        {
            get { return isSelectAllChecked; }
            set 
            { 
                isSelectAllChecked = value;
                // The value is mirrored into both checkAllButton and checkAll so they stay in
                // step. Setting IsChecked in code raises no Click, so this does not loop back into
                // the click handlers.
                checkAllButton.IsChecked = value;
                checkAll.IsChecked = value; 
            }
        }

        /// <summary>
        /// Lines of the page on screen. Each fetch replaces the whole list, and the list is never
        /// null, so the LINQ calls below can use it directly.
        /// </summary>
        List<ShoppingCart> _cartList = new List<ShoppingCart>();
        /// <summary>
        /// True only while CheckAll is setting every line, so cartControl_CheckChanged returns
        /// early if it is raised during that loop.
        /// </summary>
        bool isCheckAll;
        #endregion

        public CartListPage()
        {
            InitializeComponent();
        }

        public MainWindow ParentWindow
        {
            get;
            set;
        }

        /// <summary>
        /// 加载
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // SetCartCount and InitData each start their own async request, and nothing orders
            // their completion, so the pager's TotalCount may arrive before or after the list.
            SetCartCount();

            // Removing the handler before adding it keeps a single subscription when Loaded fires
            // again, for example when navigating back. Without this, each reload would add a
            // handler and one page change would fetch several times.
            dataPager.PageChanged -= new PageChangedRouteEventHandler(DataPager_PageChanged);
            dataPager.PageChanged += new PageChangedRouteEventHandler(DataPager_PageChanged);

            InitData();
        }

        /// <summary>
        /// 数据初始化
        /// </summary>
        private void InitData()
        {
            // The summary is reset because the new list replaces the old one and no selection
            // carries over.
            numberText.Text = "0";
            totalText.Text = "￥0";

            Spinner spinner = new Spinner();
            spinner.Owner = ParentWindow;
            new AsyncRequestExecuter<CartListResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(ServiceFactory.CartService.GetCartList(dataPager.PageSize, dataPager.PageIndex, UserSession.Current.UserId, UserSession.Current.AccessToken))
                .UseResponseHander(response =>
                {
                    // A null response and a Code of "404" both take the failure branch; any other
                    // code counts as success.
                    if (response != null && response.Code != "404")
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (response.CartList != null && response.CartList.Count > 0)
                            {
                                // Line totals are client-side (never sent): quantity times the goods' price.
                                response.CartList.ForEach(p => p.TotalPrice = p.Goods == null ? 0 : p.Quantity * p.Goods.Price);
                                // ItemsSource and _cartList are set to the same list instance, so
                                // the checks made through the bound controls are visible to the
                                // selection and total logic.
                                listCart.ItemsSource = response.CartList;
                                _cartList = response.CartList;
                            }
                            else
                            {
                                // A null or empty list still gets an empty list bound, so
                                // _cartList never stays null, and the user gets an informational
                                // message rather than an error.
                                _cartList = new List<ShoppingCart>();
                                listCart.ItemsSource = _cartList;
                                ScpMessageBox.Show(ParentWindow, TryFindResource("GetCartDataERROR") as string, MessageBoxImage.Information);
                            }

                        }));
                    }
                    else
                    {
                        // Like the success branch, the UI work runs through the Dispatcher.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            _cartList = new List<ShoppingCart>();
                            listCart.ItemsSource = _cartList;
                            ScpMessageBox.Show(ParentWindow, TryFindResource("GetCartListERROR") as string, MessageBoxImage.Error);
                            // The logged exception carries ErrMsg, or a null message when the
                            // response itself was null.
                            LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetCartListERROR") as string, new Exception(response != null ? response.ErrMsg : null));
                        }));
                    }
                })
                .Error(response =>
                {
                    // Transport-level failure. It is logged off the UI thread, then
                    // TryAnalysisGeneralError may supply a friendlier text, falling back to
                    // RestSharp's raw ErrorMessage.
                    LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);

                    string errorMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        errorMsg = response.ErrorMessage;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);//默认使用父窗口
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// 设置底部购物车数量
        /// </summary>
        private void SetCartCount()
        {
            Spinner spinner = new Spinner();
            spinner.Owner = ParentWindow;
            new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(ServiceFactory.CartService.GetCartCount(UserSession.Current.UserId, UserSession.Current.AccessToken))
                .UseResponseHander(mallResponse =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // On "404" the pager is given zero items, so it shows no pages.
                        if (mallResponse.Code == "404")
                        {
                            LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetCartCountERROR") as string, new Exception(mallResponse.ErrMsg));
                            dataPager.TotalCount = 0;
                        }
                        else
                        {
                            // Data is converted as-is: "7" gives 7, and a null Data gives 0.
                            dataPager.TotalCount = Convert.ToInt32(mallResponse.Data);
                        }
                    }));
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);

                    string errorMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        errorMsg = response.ErrorMessage;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);//默认使用父窗口
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// 购物车列表翻页
        /// </summary>
        private void DataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            InitData();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            InitData();
        }

        /// <summary>
        /// 继续购物
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The page is fetched by its key and flagged with IsReLoad before navigating. Nothing
            // happens if the key returns no page.
            Page page = ServiceFactory.PageManager.RetrievePage("goodslist");
            if (page != null)
            {
                (page as GoodsListPage).IsReLoad = true;
                NavigationService.Navigate(page);
            }
        }

        /// <summary>
        /// 分类
        /// </summary>
        private void category_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScpMessageBox.Show(TryFindResource("MSG") as string, MessageBoxImage.Information);
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void search_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScpMessageBox.Show(TryFindResource("MSG") as string, MessageBoxImage.Information);
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void return_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // GoBack throws when there is no back entry, so the check keeps the return button
            // harmless on a page reached first.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// 购买订单
        /// </summary>
        private void purchaseButton_Click(object sender, RoutedEventArgs e)
        {
            // Only lines that are both checked and IsValid are bought, whereas deletion uses
            // Checked alone.
            List<ShoppingCart> cartList = _cartList.Where(p => p.Checked && p.IsValid).ToList();
            Order order = Order.GetOrderByCart(cartList);
            PurchaseWindow pw = new PurchaseWindow(2, order);
            // The handler is attached before ShowDialog, because ShowDialog blocks until the
            // window closes.
            pw.Completed += Pw_Completed;
            pw.ShowDialog();
        }

        private void Pw_Completed(object sender, EventArgs e)
        {
            var pw = sender as PurchaseWindow;
            // The handler closes the dialog itself and then reads WResult. On success it logs and
            // moves to the order list; otherwise the cart stays as it was without a refresh.
            pw.Close();
            if (pw.WResult)
            {
                //日志,初次购买记录
                RecordLogWriteHelper.AddOperationLog("SalesOrder", OperateType.GoodsPurchase.ToString(), LOG_NAME, null, false);

                Page page = ServiceFactory.PageManager.RetrievePage("myOrderList");
                if (page != null)
                {
                    NavigationService.Navigate(page);
                }
            }
        }

        /// <summary>
        /// 删除购物车
        /// </summary>
        private void delButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The query is deferred and runs twice, once for Count and once for Select, both
            // against the same _cartList.
            var cartList = _cartList.Where(p => p.Checked);
            if (cartList.Count() > 0)
            {
                // Ids of every checked line are sent, including lines that are not IsValid.
                DeleteCart(cartList.Select(p => p.Id).ToList());
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("SelectDeleteCart") as string, MessageBoxImage.Warning);
            }
        }

        private void DeleteCart(List<int> delIdList)
        {
            Window parWindow = ParentWindow;
            Spinner spinner = new Spinner();
            spinner.Owner = parWindow;
            new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(ServiceFactory.CartService.DelCartById(delIdList, UserSession.Current.AccessToken))
                .UseResponseHander(mallResponse =>
                {
                    // On success the count and the list are both reloaded so the pager and rows
                    // match the server. A "404" is only logged and the user sees no message.
                    if (mallResponse.Code != "404")
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            SetCartCount();
                            InitData();
                        }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            LogHelper.ExceptionLog(LOG_NAME, TryFindResource("DeleteCartERROR") as string, mallResponse.ErrMsg);
                        }));
                    }
                })
                .Error(response =>
                {
                    // Unlike the other error handlers, the fallback text here is the
                    // DeleteCartERROR resource rather than RestSharp's raw ErrorMessage.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        LogHelper.ExceptionLog("Mall", TryFindResource("DeleteCartERROR") as string, response.ErrorException);

                        string errorMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                        {
                            errorMsg = TryFindResource("DeleteCartERROR") as string;
                        }
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);//默认使用父窗口
                        }));
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Runs the same count-and-list reload pair as a successful delete.
        /// </summary>
        private void DeletedCart(object sender, EventArgs e)
        {
            SetCartCount();
            InitData();
        }

        /// <summary>
        /// 选择状态改变
        /// </summary>
        private void cartControl_CheckChanged(object sender, EventArgs e)
        {
            // CheckAll computes the summary once itself after setting every line, so per-line
            // events are ignored during it.
            if (isCheckAll)
            {
                return;
            }

            var list = _cartList.Where(p => p.Checked);
            // Example: 3 of 3 checked sets select-all true, while 2 of 3 sets it false. An empty
            // list gives 0 == 0, which sets it true.
            if (list.Count() == _cartList.Count)
            {
                IsSelectAllChecked = true;
            }
            else
            {
                IsSelectAllChecked = false;
            }

            numberText.Text = list.Count().ToString();
            // Example: two checked lines with totals 37.5 and 10 show "￥47.5".
            totalText.Text = "￥" + list.Sum(p => p.TotalPrice).ToString();
        }

        private void checkAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check = sender as CheckBox;
            IsSelectAllChecked = check.IsChecked;
            // .Value requires IsChecked to be non-null, which holds while the CheckBox is
            // two-state.
            CheckAll(isSelectAllChecked.Value);
        }

        private void checkAllButton_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check = sender as CheckBox;
            IsSelectAllChecked = check.IsChecked;
            CheckAll(isSelectAllChecked.Value);
        }

        private void CheckAll(bool isChecked)
        {
            // The flag is raised before the loop and lowered after the summary is written, so line
            // events during the loop are muted.
            isCheckAll = true;

            foreach (var m in _cartList)
            {
                m.Checked = isChecked;
            }

            var list = _cartList.Where(p => p.Checked);
            numberText.Text = list.Count().ToString();
            totalText.Text = "￥" + list.Sum(p => p.TotalPrice).ToString();

            isCheckAll = false;
        }
    }
}
