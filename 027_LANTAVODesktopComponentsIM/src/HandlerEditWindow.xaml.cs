/*
 * Dialog for changing the staff member who handles an issue, with the issue's product selectable
 * as well. The issue constructor stores the issue and loads every product into comBoProduct,
 * preselecting the issue's own product. A selection change there fetches the staff serving that
 * product into comHandler and preselects the issue's current ServiceId. Both combo boxes are
 * editable and filter their lists as the user types, using shared key, focus and drop-down
 * helpers. The border click handler sends the chosen handler and product to the issue service and
 * closes the dialog on success.
 */
using RestSharp;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using AccountService = LANTAVO.Desktop.RestfulService.Account.Implement.UserService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Common;
namespace LANTAVO.Desktop.Components.IM
{
    public class IssueStatusModel
    {
        public string Value { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 编辑服务负责人页面
    /// </summary>
    public partial class HandlerEditWindow : LANTAVO.Desktop.Components.Core.WindowBase
    {
        private const string LOG_NAME = "HandlerEditWindow";
        /// <summary>
        /// Service clients are created per window instance; _userService serves the staff lookup
        /// and _issueService the final update.
        /// </summary>
        private IUserService _userService = new AccountService();
        private IIssueService _issueService = new IssueService();

        /// <summary>
        /// Captured from ChatConst when the window is built; getHandlers reads it again before each
        /// request so the current access token is used.
        /// </summary>
        private UserSession _session = ChatConst.CurrentUser;
        private StaffUserInfo _staffUserInfo = ChatConst.StaffUserInfo;
        /// <summary>
        /// Issue being edited. Only the issue constructor sets it; GetProductList, getHandlers and
        /// the confirm handler read its ProductCode, ServiceId and IssueId.
        /// </summary>
        private LANTAVO.Desktop.RestfulService.Issue.IssueInfo _issueInfo;
        /// <summary>
        /// 服务人员
        /// </summary>
        private List<DepartmentUser> _departmentUsers;
        /// <summary>
        /// Full product list built by GetProductList; the keyboard filter returns subsets of it
        /// without changing it.
        /// </summary>
        private List<IssueProductCode> issueProductCodeList;

        private TextBox _staffComboBoxEditTextbox;
        private TextBox _productComboBoxEditTextbox;
        /// <summary>
        /// 服务人员对应的TextBox
        /// </summary>
        private TextBox StaffComboBoxEditTextbox
        {
            get
            {
                // FindName is repeated on every access until the template's PART_EditableTextBox
                // is found, so an early call returns null and the callers skip caret handling.
                if (_staffComboBoxEditTextbox == null)
                {
                    _staffComboBoxEditTextbox = (TextBox)comHandler.Template.FindName("PART_EditableTextBox", comHandler);
                }
                return _staffComboBoxEditTextbox;
            }
        }
        /// <summary>
        /// 问题类型对应的TextBox
        /// </summary>
        private TextBox ProductComboBoxEditTextbox
        {
            get
            {
                if (_productComboBoxEditTextbox == null)
                {
                    _productComboBoxEditTextbox = (TextBox)comBoProduct.Template.FindName("PART_EditableTextBox", comBoProduct);
                }
                return _productComboBoxEditTextbox;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public HandlerEditWindow()
        {
            InitializeComponent();
            SubTitle = "";
            // Created here, before the issue constructor runs GetProductList, which appends to it.
            issueProductCodeList = new List<IssueProductCode>();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="issueInfo">issue实体类</param>
        public HandlerEditWindow(LANTAVO.Desktop.RestfulService.Issue.IssueInfo issueInfo)
            : this()
        {
            // Set before GetProductList because its response handler reads _issueInfo.ProductCode
            // to choose the initial selection.
            _issueInfo = issueInfo;
            GetProductList();
        }
        /// <summary>
        /// Created lazily on first access through CustomerProductSrv, which here happens only in
        /// GetProductList.
        /// </summary>
        private LANTAVO.Desktop.RestfulService.Account.ICustomerProductService _customerProductSrv;
        private LANTAVO.Desktop.RestfulService.Account.ICustomerProductService CustomerProductSrv
        {
            get
            {
                if (_customerProductSrv == null)
                {
                    _customerProductSrv = new LANTAVO.Desktop.RestfulService.Account.CustomerProductService();
                }
                return _customerProductSrv;
            }
        }

        /// <summary>
        /// 获取服务人员并添加到页面
        /// </summary>
        /// <param name="productCode">产品ID</param>
        private void getHandlers(string productCode)
        {
            // Refreshes the session so the request carries the current user's access token.
            _session = ChatConst.CurrentUser;
            // The response and error handlers may run off the UI thread, so every control change
            // below goes through Dispatcher.Invoke.
            new AsyncRequestExecuter<DepartmentUsersGetResponse>().ConfigureRequest(
                _userService.GetServiceStaffsByProductCode(_session.AccessToken, productCode, "")
                ).UseResponseHander(res =>
                {
                    // A null body is only logged; comHandler keeps whatever list it had.
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get DepartmentUsers list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    switch (res.Code)
                    {
                        case "0":
                            _departmentUsers = res.departmentUsers;
                            // A null or empty staff list is still bound, which empties the combo
                            // box, but no selection is attempted and the case is logged.
                            if (_departmentUsers == null || _departmentUsers.Count == 0)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    comHandler.ItemsSource = _departmentUsers;
                                });
                                LogHelper.ExceptionLog(LOG_NAME, "get DepartmentUsers list fail, DepartmentUsers list is empty.", new StackTrace().ToString());
                                break;
                            }
                            else
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    comHandler.ItemsSource = _departmentUsers;
                                    // Preselects the issue's current handler; if that user is not
                                    // among this product's staff, SelectedValue matches nothing
                                    // and no item is selected.
                                    comHandler.SelectedValue = _issueInfo.ServiceId;
                                });
                            }
                            break;
                        // Any code other than "0" is logged with the server's message and leaves
                        // comHandler unchanged.
                        default:
                            LogHelper.ExceptionLog(LOG_NAME, "get DepartmentUsers list fail, code is " + res.Code, res.ErrMsg);
                            break;
                    }
                }).Error(response =>
                {
                    // Log text is the exception details, when present, followed by the raw
                    // response content.
                    StringBuilder eventLog = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        eventLog.AppendLine(response.ErrorException.ToString());
                    }
                    eventLog.Append(response.Content);
                    string errorMsg;
                    // Tries to derive a general error message, passing the LoadHandlerList text as
                    // context; otherwise the HandlerListLoadFail text is used, and either one is
                    // shown to the user.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, (this.TryFindResource("LoadHandlerList") as string)))
                    {
                        errorMsg = this.TryFindResource("HandlerListLoadFail") as string;
                    }

                    //日志
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, eventLog.ToString());
                    this.Dispatcher.Invoke(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    });

                }).Execute();
        }

        /// <summary>
        /// 问题类型选择框加载产品列表
        /// </summary>
        private void GetProductList()
        {
            // Runs through ExecuteSynch instead of Execute, unlike the other requests here, with
            // 5000 set as the request timeout.
            new AsyncRequestExecuter<List<ProductInfo>>().SetRequestTimeOut(5000).ConfigureRequest(
                                CustomerProductSrv.GetAllProductInfos()
                                ).UseResponseHander(res =>
                                {
                                    // A null or empty product list is only logged; nothing is
                                    // bound, so comBoProduct stays empty and no staff load
                                    // follows.
                                    if (res == null || res.Count == 0)
                                    {
                                        LogHelper.ExceptionLog(LOG_NAME, " get productList fail, response is empty.", new StackTrace().ToString());
                                        return;
                                    }
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // Converts each ProductInfo into an IssueProductCode while
                                        // looking for the issue's product. Example: products A, B,
                                        // C with the issue on B give selectedIndex 1; with no
                                        // match it stays 0, so the first product is chosen. Only
                                        // the first match counts.
                                        string currentProductCode = _issueInfo.ProductCode;
                                        int selectedIndex = 0;
                                        bool gotSelectedIndex = false;
                                        foreach (var item in res)
                                        {
                                            IssueProductCode product = new IssueProductCode();
                                            product.ProductCode = item.ProductCode;
                                            product.ProductCategory = item.ProductCategory;
                                            // Appends rather than replaces, so the list holds
                                            // every product received.
                                            issueProductCodeList.Add(product);
                                            if (!gotSelectedIndex)
                                            {
                                                if (item.ProductCode == currentProductCode)
                                                {
                                                    selectedIndex = issueProductCodeList.Count - 1;
                                                    gotSelectedIndex = true;
                                                }
                                            }
                                        }
                                        this.comBoProduct.ItemsSource = issueProductCodeList;
                                        // Setting the index changes the selection, the event
                                        // comBoProduct_SelectionChanged handles to load that
                                        // product's staff.
                                        this.comBoProduct.SelectedIndex = selectedIndex;
                                    });
                                }).Error(
                                response =>
                                {

                                    // Failures are only logged; no message is shown for the
                                    // product list.
                                    StringBuilder eventLog = new StringBuilder();
                                    if (response.ErrorException != null)
                                    {
                                        eventLog.AppendLine(response.ErrorException.ToString());
                                    }
                                    eventLog.Append(response.Content);
                                    LogHelper.ExceptionLog(LOG_NAME, " get productList error.", eventLog.ToString());
                                }
                                ).ExecuteSynch(true);
        }
        #region 下拉框事件
        //下拉框选择项改变时的事件
        private void comBoProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _staffUserInfo = ChatConst.StaffUserInfo;
            // Skips the -1 index that occurs while the selection is cleared, for example when the
            // filter swaps ItemsSource.
            if (comBoProduct.SelectedIndex >= 0)
            {
                // SelectedValue is converted to text and used as the product code for the staff
                // request.
                var productCode = comBoProduct.SelectedValue.ToString();
                // The previous product's staff are dropped before the request, so filtering
                // comHandler works on an empty list until getHandlers replaces it on success.
                this._departmentUsers = null;
                this._departmentUsers = new List<DepartmentUser>();
                this.getHandlers(productCode);
            }
        }
        //键盘输入事件
        private void comBoProduct_KeyUp(object sender, KeyEventArgs e)
        {
            // Navigation, lock and modifier keys and Ctrl+A leave the list and text alone.
            if (IsEnterSpecialKey(e))
            {
                return;
            }

            Key key = e.Key;
            // Return is marked handled and the current filtered list is kept.
            if (key == Key.Return)
            {
                e.Handled = true;
                return;
            }
            ////技巧：直接使用this.comboBox.Text会在键盘回删时报异常：“只可以编辑可编辑的组合框中的文本”
            string currentInput = this.comBoProduct.Text;
            // The typed text was captured before the list swap and is written back after it, so
            // the input survives the new ItemsSource.
            this.comBoProduct.ItemsSource = null;
            this.comBoProduct.ItemsSource = GetFilterIssueProductCodeSelection(currentInput); //筛选出的数据源
            this.comBoProduct.Text = currentInput;
            // Opens the drop-down so the matches are visible while typing.
            this.comBoProduct.IsDropDownOpen = true;
            if (this.ProductComboBoxEditTextbox != null)
            {
                // After Delete or Backspace the caret stays where the user left it; for other keys
                // it moves to the end of the text so typing continues after the input.
                if (key == Key.Delete || key == Key.Back)
                {
                    return;
                }
                this.ProductComboBoxEditTextbox.Select(this.ProductComboBoxEditTextbox.Text.Length, 0);
            }
        }

        private void comBoProduct_DropDownClosed(object sender, EventArgs e)
        {
            // Copies the chosen item's ToString text into the box and puts the caret at the start;
            // with no selection the typed text stays.
            object selectItem = comBoProduct.SelectedItem;
            if (selectItem != null)
            {
                comBoProduct.Text = selectItem.ToString();
                if (ProductComboBoxEditTextbox != null)
                {
                    this.ProductComboBoxEditTextbox.Select(0, 0);
                }
            }
        }

        private List<IssueProductCode> GetFilterIssueProductCodeSelection(string value = null)
        {
            // A null list returns null, which empties the drop-down; blank or whitespace input
            // returns the whole list.
            if (this.issueProductCodeList == null)
            {
                return null;
            }
            string productText = value;
            if (string.IsNullOrWhiteSpace(productText))
            {
                return this.issueProductCodeList;
            }
            productText = productText.Trim();
            // Case-sensitive substring test on each item's ToString after trimming the input; for
            // example " 10 " becomes "10" and keeps every item whose text contains "10".
            return issueProductCodeList.FindAll(s => s.ToString().Contains(productText));
        }


        private void comBoProduct_LostFocus(object sender, RoutedEventArgs e)
        {
            // When the typed text selected nothing, the first item of the current, possibly
            // filtered, list is selected if it has items, then the text is cleared and the full
            // list restored.
            if (comBoProduct.SelectedIndex < 0)
            {
                if (this.comBoProduct.Items != null && this.comBoProduct.Items.Count > 0)
                {
                    this.comBoProduct.SelectedIndex = 0;
                }

                comBoProduct.Text = "";
                comBoProduct.ItemsSource = GetFilterIssueProductCodeSelection();
            }
        }



        /// <summary>
        /// Confirm action: both combo boxes need a selected value, otherwise the click does
        /// nothing.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (comBoProduct.SelectedValue == null)
                return;

            if (comHandler.SelectedValue == null)
                return;

            var userId = comHandler.SelectedValue as string;
            var productCode = comBoProduct.SelectedValue as string;

            // If the chosen handler equals the current one the window closes without a request,
            // even when the product was changed.
            if (userId == this._issueInfo.ServiceId)
            {
                this.Close();
            }
            else
            {
                // The executor shows this spinner, owned by the window, during the request.
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                new AsyncRequestExecuter<SimpleResponse>().UseSpinner(spinner).ConfigureRequest(
                    _issueService.UpdateIssueService(_issueInfo.IssueId, userId, ChatConst.CurrentUser.AccessToken, productCode)
                    ).UseResponseHander(res =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            if (res != null)
                            {
                                // Success needs code "0" and the data string "true"; anything else
                                // shows the failure text and logs the server's message.
                                if (res.Code == "0" && res.Data == "true")
                                {
                                    ScpMessageBox.Show(this.TryFindResource("UpdateIssueServiceSuccess") as string, MessageBoxImage.Information);

                                    //日志
                                    LogHelper.OperationLog(LOG_NAME, "IssueId" + _issueInfo.IssueId + " Update Service Success."
                                        + "before=" + _session.UserId + " after=" + userId);
                                    // Setting DialogResult to true closes a window shown with
                                    // ShowDialog and reports success to the caller.
                                    DialogResult = true;
                                }
                                else
                                {
                                    ScpMessageBox.Show(this.TryFindResource("UpdateIssueServiceFailed") as string, MessageBoxImage.Information);
                                    LogHelper.ExceptionLog(LOG_NAME, "Update Service error", res.ErrMsg);
                                }
                            }
                            else
                            {
                                ScpMessageBox.Show(this.TryFindResource("UpdateIssueDescFailed") as string, MessageBoxImage.Information);

                                LogHelper.ExceptionLog(LOG_NAME, "Update Service error", "res is null");
                            }
                        });
                    }
                   ).Error(
                       response =>
                       {
                           // Transport errors log the exception and content, then show a general
                           // error message or the ConnectError text.
                           if (response.ErrorException != null)
                           {
                               LogHelper.ExceptionLog(LOG_NAME, "update Service error", response.ErrorException);
                           }
                           LogHelper.ExceptionLog(LOG_NAME, "update Service error", response.Content);
                           this.Dispatcher.Invoke(() =>
                           {
                               string msg;
                               if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg))
                               {
                                   msg = this.TryFindResource("ConnectError") as string;
                               }
                               ScpMessageBox.Show(msg, MessageBoxImage.Error);
                           });
                       }
                   ).Execute();
            }
        }

        private void comHandler_KeyUp(object sender, KeyEventArgs e)
        {
            // Uses the current staff list, which is empty or null while a staff load is pending,
            // giving an empty drop-down.
            KeyUpCore<DepartmentUser>(e, this.comHandler, _departmentUsers, StaffComboBoxEditTextbox);
        }

        /// <summary>
        /// Generic form of comBoProduct_KeyUp for any ISupportDisplayText list, filtering by
        /// DisplayText; unlike that handler it does not intercept Return.
        /// </summary>
        private void KeyUpCore<T>(KeyEventArgs e, ComboBox comboBox, List<T> list, TextBox textBox)
                     where T : ISupportDisplayText
        {
            if (IsEnterSpecialKey(e))
            {
                return;
            }

            Key key = e.Key;
            //技巧：直接使用this.comboBox.Text会在键盘回删时报异常：“只可以编辑可编辑的组合框中的文本”
            string currentInput = comboBox.Text;
            comboBox.ItemsSource = null;
            comboBox.ItemsSource = this.GetFilterSelection<T>(list, currentInput);  //筛选出的数据源
            comboBox.Text = currentInput;
            comboBox.IsDropDownOpen = true;
            if (textBox != null)
            {
                if (key == Key.Delete || key == Key.Back)
                {
                    return;
                }
                textBox.Select(textBox.Text.Length, 0);
            }
        }
        /// <summary>
        /// Returns true for keys that must not re-filter: Home, End, the arrows, Caps, Num and
        /// Scroll Lock, Escape, Alt, Shift, Ctrl, and A while either Ctrl is held.
        /// </summary>
        private bool IsEnterSpecialKey(KeyEventArgs e)
        {

            Key key = e.Key;
            if (key == Key.Home || key == Key.End
                || key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down
                || key == Key.Capital || key == Key.NumLock || key == Key.Scroll //CapsLock, NumLock , ScrollLock
                || key == Key.Escape // Esc
                || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LeftShift || key == Key.RightShift || key == Key.LeftCtrl || key == Key.RightCtrl) //Alt，Shift，Ctrl
            {
                return true;
            }
            KeyboardDevice keyboardDevice = e.KeyboardDevice;
            // Ctrl+A selects all text; re-filtering would reset the text and move the caret to the
            // end, undoing that selection.
            if (keyboardDevice.IsKeyDown(Key.LeftCtrl) || keyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (key == Key.A)
                {
                    //全选
                    return true;
                }
            }
            return false;

        }

        private void comHandler_LostFocus(object sender, RoutedEventArgs e)
        {
            LostFocusCore<DepartmentUser>(this.comHandler, this._departmentUsers);
        }

        /// <summary>
        /// With no selection, picks the first item if any exist, clears the text and restores the
        /// unfiltered list.
        /// </summary>
        private void LostFocusCore<T>(ComboBox comboBox, List<T> list)
               where T : ISupportDisplayText
        {
            if (comboBox.SelectedIndex < 0)
            {
                if (comboBox.Items != null && comboBox.Items.Count > 0)
                {
                    comboBox.SelectedIndex = 0;
                }

                comboBox.Text = string.Empty;
                comboBox.ItemsSource = GetFilterSelection<T>(list, null);
            }
        }

        /// <summary>
        /// Unlike the product filter, an empty source also yields null. Blank input returns the
        /// source list itself; otherwise items whose DisplayText contains the trimmed input,
        /// case-sensitive.
        /// </summary>
        private List<T> GetFilterSelection<T>(List<T> sourceList, string value = null)
                    where T : ISupportDisplayText
        {
            if (sourceList == null || 0 == sourceList.Count)
            {
                return null;
            }
            // 如果当前输入为空，则返回全部
            string searchText = value;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return sourceList;
            }
            searchText = searchText.Trim();
            // 如果当前输入不为空，则返回indexOf >= 0的数据源
            return sourceList.FindAll(s => s.DisplayText.Contains(searchText));
        }
        /// <summary>
        /// ComboBox下拉框关闭事件
        /// </summary>
        private void comHandler_DropDownClosed(object sender, EventArgs e)
        {
            DropDownClosedCore(comHandler, StaffComboBoxEditTextbox);
        }

        /// <summary>
        /// Writes the selected item's DisplayText into the box and puts the caret at the start;
        /// when nothing is selected the typed text is left as is.
        /// </summary>
        private void DropDownClosedCore(ComboBox comboBox, TextBox textBox)
        {
            ISupportDisplayText selectItem = comboBox.SelectedItem as ISupportDisplayText;
            if (selectItem != null)
            {
                comboBox.Text = selectItem.DisplayText;
                if (textBox != null)
                {
                    textBox.Select(0, 0); //Select the start text
                }
            }
        }
        #endregion
    }
}
