/*
 * Collects an issue filter from the user in a non-modal window. Filter fields are status, date
 * range, service region, product codes, classification, person in charge, support staff, customer
 * level, service code and CRM id. The condition must be passed to the constructor before InitData
 * runs, because the loaders read it. InitData then fills each list from a REST service, handing
 * results to the UI thread through Dispatcher.Invoke, and InitView shows or hides grid rows
 * depending on whether the current user is in the CN area. The product selection is kept in
 * CurrentProduct and drives reloads of the staff and classification lists. Confirm copies the
 * controls into the bound IssueFilterCondition and raises ConditionChanged, while hiding pushes
 * the condition's values back into the controls.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.ServiceRegion;
using LANTAVO.Desktop.WPF.Utility;
using DepartmentUser = LANTAVO.Desktop.RestfulService.Account.DepartmentUser;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class IssueFilterConditionWindow : Window
    {
        /// <summary>
        /// Source tag passed to every LogHelper.ExceptionLog call in this window.
        /// </summary>
        private const string LOG_NAME = "IssueFilterConditionWindow";

        /// <summary>
        /// Backing store for IssueFilterCondition, defaulting to null. The PropertyChanged hookup
        /// lives in the CLR setter, so it only happens when the value is assigned through that
        /// property and not through SetValue or a binding.
        /// </summary>
        public static readonly DependencyProperty IssueFilterConditionProperty =
            DependencyProperty.Register("IssueFilterCondition", typeof(IssueFilterCondition), typeof(IssueFilterConditionWindow), new PropertyMetadata(null));

        /// <summary>
        /// Product list from the last successful InitProductList, including the leading empty-code
        /// "all" entry for CN users. It is the unfiltered source for product key-up filtering and
        /// for building the all-products key in InitClassificationList.
        /// </summary>
        private List<ProductInfo> _productList;
        /// <summary>
        /// Editable text part of the product combo box, looked up lazily from its template by
        /// ProductComboBoxEditTextbox.
        /// </summary>
        private TextBox _productComboBoxEditTextbox;
        private TextBox _employeeComboBoxEditTextbox;
        private TextBox _supportComboBoxEditTextbox;
        /// <summary>
        /// Service clients are created lazily on first use by the matching private properties and
        /// kept for the window's lifetime.
        /// </summary>
        private ICustomerProductService _customerProductSrv;
        //更新时需要主管所有的person list
        private ConcurrentDictionary<string, List<DepartmentUser>> _productStaffDic = new ConcurrentDictionary<string, List<DepartmentUser>>();
        private IUserService _userSrv;
        private ICustomerService _customerSrv;
        private IIssueService _issueSrv;

        /// <summary>
        /// Only loads the XAML; the public constructor chains here, so every instance has its
        /// controls before the owner and condition are set.
        /// </summary>
        private IssueFilterConditionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the owner, which _this_Loaded relies on to close the date popup when the owner
        /// moves, and assigns the condition through the property so its PropertyChanged handler is
        /// attached.
        /// </summary>
        public IssueFilterConditionWindow(Window owner, IssueFilterCondition issueFilterCondition)
            : this()
        {
            this.Owner = owner;
            this.IssueFilterCondition = issueFilterCondition;
        }

        /// <summary>
        /// Raised at the end of btnFilterConfirm_Click, after every selection has been written into
        /// IssueFilterCondition.
        /// </summary>
        public event EventHandler ConditionChanged;

        /// <summary>
        /// Filter condition edited by this window, and the binding source that confirm writes to
        /// and cancel reads back from.
        /// </summary>
        public IssueFilterCondition IssueFilterCondition
        {
            get
            {
                return (IssueFilterCondition)GetValue(IssueFilterConditionProperty);
            }
            set
            {
                // Detaching from the previous condition first means only the current condition's
                // changes reach IssueFilterCondition_PropertyChanged. Assigning the same instance
                // again detaches and reattaches it, so it is never subscribed twice.
                if (this.IssueFilterCondition != null)
                {
                    this.IssueFilterCondition.PropertyChanged -= IssueFilterCondition_PropertyChanged;
                }
                if (value != null)
                {
                    value.PropertyChanged += IssueFilterCondition_PropertyChanged;
                }
                SetValue(IssueFilterConditionProperty, value);
            }
        }

        /// <summary>
        /// Finds PART_EditableTextBox in the applied template on first access and caches it. If the
        /// template is not applied yet, FindName yields null, nothing is cached, and the next
        /// access tries again.
        /// </summary>
        private TextBox ProductComboBoxEditTextbox
        {
            get
            {
                if (_productComboBoxEditTextbox == null)
                {
                    _productComboBoxEditTextbox = (TextBox)cbxProduct.Template.FindName("PART_EditableTextBox", this.cbxProduct);
                }
                return _productComboBoxEditTextbox;
            }
        }

        /// <summary>
        /// Same lazy template lookup as the product box, for the employee combo box.
        /// </summary>
        private TextBox EmployeeComboBoxEditTextbox
        {
            get
            {
                if (_employeeComboBoxEditTextbox == null)
                {
                    _employeeComboBoxEditTextbox = (TextBox)cbxEmployee.Template.FindName("PART_EditableTextBox", this.cbxEmployee);
                }
                return _employeeComboBoxEditTextbox;
            }
        }

        /// <summary>
        /// Same lazy template lookup as the product box, for the support combo box.
        /// </summary>
        private TextBox SupportComboBoxEditTextbox
        {
            get
            {
                if (_supportComboBoxEditTextbox == null)
                {
                    _supportComboBoxEditTextbox = (TextBox)cbxSupport.Template.FindName("PART_EditableTextBox", this.cbxSupport);
                }
                return _supportComboBoxEditTextbox;
            }
        }

        /// <summary>
        /// Product service used by InitProductList.
        /// </summary>
        private ICustomerProductService CustomerProductSrv
        {
            get
            {
                if (_customerProductSrv == null)
                {
                    _customerProductSrv = new CustomerProductService();
                }
                return _customerProductSrv;
            }
        }
        /// <summary>
        /// User service used by both staff loaders.
        /// </summary>
        private IUserService UserSrv
        {
            get
            {
                if (_userSrv == null)
                {
                    _userSrv = new UserService();
                }
                return _userSrv;
            }
        }

        /// <summary>
        /// Customer service used only by InitCustomerLevelList.
        /// </summary>
        private ICustomerService CustomerSrv
        {
            get
            {
                if (_customerSrv == null)
                {
                    _customerSrv = new CustomerService();
                }
                return _customerSrv;
            }
        }

        /// <summary>
        /// Issue service used only by InitClassificationList.
        /// </summary>
        private IIssueService IssueSrv
        {
            get
            {
                if (_issueSrv == null)
                {
                    _issueSrv = new IssueService();
                }
                return _issueSrv;
            }
        }

        /// <summary>
        /// Loads every list in a fixed order. InitClassificationList and InitEmployeeList read
        /// CurrentProduct and _productList, which the product response handler sets, so the product
        /// load is started before them. Support staff are loaded only for non-CN users and customer
        /// levels only for CN users, matching the rows InitView shows at the end.
        /// </summary>
        public void InitData(List<IssueStatusModel> issueStatusList)
        {
            // Both callers pass false, so no default status is checked when the condition holds no
            // status.
            InitIssueStatusList(issueStatusList, false);
            InitServiceRegionList();
            InitProductList();
            // The value must not be null, because InitClassificationList splits it. With an empty
            // string no earlier classification is re-checked.
            CurrentClassification = "";//保证每次进来都是初始化选择classification
            InitClassificationList();
            InitEmployeeList();
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                InitSupportList();
            }
            if (ChatConst.CurrentUser.IsCNArea)
            {
                InitCustomerLevelList();
            }
            // Runs after the async loads have only been started, so row heights are set before
            // their lists arrive.
            InitView();
        }

        /// <summary>
        /// Switches the layout by setting grid row heights, where zero hides a row. CN users lose
        /// the support rows but get customer level and classification rows and a 50-unit button
        /// gap. Non-CN users get the service region row, support rows only when they supervise
        /// staff, and a 30-unit gap. The non-CN branch also moves product, employee, service code
        /// and CRM id labels and inputs to other Grid.Row indexes, which must match the row
        /// definitions in the XAML.
        /// </summary>
        private void InitView()
        {
            if (ChatConst.CurrentUser.IsCNArea)
            {
                //支持人员 不显示
                rdSupport.Height = new GridLength(0);
                rdSupportGap.Height = new GridLength(0);

                //Customer Level 显示
                rdCustomerLevel.Height = new GridLength(30);
                rdCustomerLevelGap.Height = new GridLength(10);

                //，Button 间距增加20，整体增加40
                rdButtonGap.Height = new GridLength(50);
                //Classification 显示
                rdClassification.Height = new GridLength(30);
                rdClassificationGap.Height = new GridLength(10);
            }
            else
            {
                //    高度由50 改成80
                rdServiceRegion.Height = new GridLength(30);
                rdServiceRegionGap.Height = new GridLength(10);

                //当人员为host主管时 支持人员显示，高度由50 改为 80    --person in charge
                if (ChatConst.CurrentUserIsStaffSupervisor)
                {
                    // rd14 and rd15 are sized together with the support rows in both branches, so
                    // they are shown and hidden along with them.
                    rdSupport.Height = new GridLength(30);
                    rdSupportGap.Height = new GridLength(10);
                    rd14.Height = new GridLength(30);
                    rd15.Height = new GridLength(10);
                }
                else
                {
                    //支持人员不显示，高度由50 改为 0
                    rdSupport.Height = new GridLength(0);
                    rdSupportGap.Height = new GridLength(0);
                    rd14.Height = new GridLength(0);
                    rd15.Height = new GridLength(0);
                }

                //Customer Level 不显示
                rdCustomerLevel.Height = new GridLength(0);
                rdCustomerLevelGap.Height = new GridLength(0);
                //，Button 间距增加20，整体增加40
                rdButtonGap.Height = new GridLength(30);

                //Classification 不显示
                rdClassification.Height = new GridLength(0);
                // The Grid.Row reassignments that follow apply only to the non-CN layout. The CN
                // layout keeps the rows set in the XAML.
                rdClassificationGap.Height = new GridLength(0);

                //Product Code lable 向上调整20
                tbkProduct.SetValue(Grid.RowProperty, 10);
                //Product Code 向上调整20
                cbxProduct.SetValue(Grid.RowProperty, 10);
                //Employee lable 向下调整30
                tbkEmployee.SetValue(Grid.RowProperty, 16);
                //Employee 向下调整30
                cbxEmployee.SetValue(Grid.RowProperty, 16);
                //Service Code lable  向下调整20
                tbkServiceCode.SetValue(Grid.RowProperty, 6);
                //Service Code 向下调整20
                txtServiceCode.SetValue(Grid.RowProperty, 6);
                //Crm Id lable 向下调整30
                tbkCrmId.SetValue(Grid.RowProperty, 14);
                //Crm Id 向下调整30
                txtCrmId.SetValue(Grid.RowProperty, 14);   
            }
        }

        /// <summary>
        /// Binds the status list and may check the item whose Value is "N". A null list leaves the
        /// combo box untouched, and IssueFilterCondition must already be set because its
        /// IssueStatus is read.
        /// </summary>
        private void InitIssueStatusList(List<IssueStatusModel> issueStatusList, bool setDefault = false)
        {
            if (issueStatusList == null)
            {
                return;
            }
            cbxIssueStatus.ItemsSource = issueStatusList;
            // With no status stored, "N" is checked only when setDefault is true. With a status
            // stored, "N" is checked only if nothing is checked yet, whatever the stored status
            // is. For example, a stored "N,P" with nothing checked ends up with just the "N" item
            // checked.
            if (string.IsNullOrEmpty(this.IssueFilterCondition.IssueStatus))
            {
                if (setDefault)
                {
                    IssueStatusModel defaultIssueStatus = issueStatusList.FirstOrDefault(x => x.Value == "N");
                    if (defaultIssueStatus != null)
                    {
                        cbxIssueStatus.CheckedItems.Add(defaultIssueStatus);
                    }
                }
            }
            else
            {
                if (cbxIssueStatus.CheckedItems.Count == 0)
                {
                    IssueStatusModel defaultIssueStatus = issueStatusList.FirstOrDefault(x => x.Value == "N");
                    if (defaultIssueStatus != null)
                    {
                        cbxIssueStatus.CheckedItems.Add(defaultIssueStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Requests the region list and handles the response in a callback. A null response, a Code
        /// other than "0", or an empty list is logged and leaves the combo box unchanged. Otherwise
        /// display names are localized, the list is bound on the UI thread, and the user's own
        /// region is preselected.
        /// </summary>
        private void InitServiceRegionList()
        {
            IServiceRegionService srv = new ServiceRegionService();
            // Declared outside the callback so the Dispatcher lambda below binds the same list the
            // handler validated.
            List<ServiceRegionInfo> serviceRegionList = null;
            var current = ChatConst.CurrentUser;
            new AsyncRequestExecuter<ServiceRegionResponse>()
                .ConfigureRequest(srv.GetServiceRegionList(current.AccessToken, 0))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, code is " + code, res.ErrMsg);
                        return;
                    }

                    //返回的serviceRegionList
                    serviceRegionList = res.ServiceRegionInfoList;
                    if (serviceRegionList == null || serviceRegionList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, language list is empty.", new StackTrace().ToString());
                        return;
                    }
                    // reLoadItem is left false, so only the names are rewritten. The combo box is
                    // bound afterwards, inside the Dispatcher call.
                    ReloadServiceRegionDisplayValue(serviceRegionList);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.cbxServicRegion.ItemsSource = serviceRegionList;

                        //默认selected 当前user的服务区域
                        string defaultRegion = current.ServiceRegion;
                        // SelectedValue matches against the combo box's SelectedValuePath, so the
                        // user's region string must use the same form as that path. If the user
                        // has no region, the first item is chosen.
                        if (!string.IsNullOrWhiteSpace(defaultRegion))
                        {
                            this.cbxServicRegion.SelectedValue = defaultRegion;
                        }
                        else
                        {
                            this.cbxServicRegion.SelectedIndex = 0;
                        }

                        //如果是大陆用户, 则不需要显示服务区域内容
                        if (current.IsCNArea)
                        {
                            // InitView does not collapse the service region rows in the CN layout,
                            // so this callback does it once the list has arrived.
                            this.rdServiceRegion.Height = new GridLength(0);
                            this.rdServiceRegionGap.Height = new GridLength(0);
                        }
                    }));
                })
                .Error(errRes =>
                {
                    // Builds log detail from the exception and the raw content.
                    // TryAnalysisGeneralError supplies a user message when it recognizes the
                    // error, and otherwise the ServiceRegionListLoadFail resource is used. The
                    // message box is raised on the UI thread.
                    string errMsg;
                    StringBuilder sb = new StringBuilder();
                    if (errRes.ErrorException != null)
                    {
                        sb.AppendLine(errRes.ErrorException.ToString());
                    }
                    sb.Append(errRes.Content);
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(errRes, out errMsg, this.TryFindResource("LoadServiceRegionList") as string))
                    {
                        errMsg = this.TryFindResource("ServiceRegionListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errMsg, sb.ToString());
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Replaces each region's RegionDisplayName with the resource named by its
        /// DisplayLanguageKey. A missing or blank resource keeps the existing name. With
        /// reLoadItem, the items source is set to null and back so the combo box regenerates its
        /// items with the new names, and the SelectedValue captured before the reset is restored
        /// afterwards.
        /// </summary>
        private void ReloadServiceRegionDisplayValue(List<ServiceRegionInfo> serviceRegionList, bool reLoadItem = false)
        {
            if (serviceRegionList == null)
            {
                return;
            }

            foreach (var serviceRegionInfo in serviceRegionList)
            {
                var regionDisplayName = this.TryFindResource(serviceRegionInfo.DisplayLanguageKey) as string;
                if (!string.IsNullOrWhiteSpace(regionDisplayName))
                {
                    serviceRegionInfo.RegionDisplayName = regionDisplayName;
                }
            }

            if (reLoadItem)
            {
                object currentValue = this.cbxServicRegion.SelectedValue;
                IEnumerable source = this.cbxServicRegion.ItemsSource;
                this.cbxServicRegion.ItemsSource = null;
                this.cbxServicRegion.ItemsSource = source;
                this.cbxServicRegion.SelectedValue = currentValue;
            }
        }

        /// <summary>
        /// Loads the products the current user (by UserId) may filter on. A null or empty response
        /// is only logged, so _productList keeps its previous value. This is the one loader run
        /// with ExecuteSynch(true) instead of Execute.
        /// </summary>
        private void InitProductList()
        {
            var current = ChatConst.CurrentUser;
            var condition = current.UserId;
            new AsyncRequestExecuter<List<ProductInfo>>()
                .ConfigureRequest(CustomerProductSrv.GetStaffProductInfos(condition, current.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, condition + " get product infos fail, response is empty.", new StackTrace().ToString());
                        return;
                    }

                    if (ChatConst.CurrentUser.IsCNArea)
                    {
                        // The empty ProductCode marks the "all" entry, labeled with the AllArea
                        // resource. cbxProductCode_DropDownClosed treats a checked empty code as
                        // "all products".
                        res.Insert(0, new ProductInfo { ProductCode = string.Empty, ProductCategory = this.TryFindResource("AllArea") as string });
                    }
                    // Stored before binding so the key-up filter and InitClassificationList see
                    // the same list, including the "all" entry.
                    _productList = res;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.cbxProduct.ItemsSource = res;
                        if (ChatConst.CurrentUser.IsCNArea)
                        {
                            // For CN users this reads current.CustomerBasicInfo.ProductInfo, so
                            // that chain must be populated. The user's own product is pre-checked
                            // and becomes CurrentProduct.
                            var productInfo = res.FirstOrDefault(x => x.ProductCode == current.CustomerBasicInfo.ProductInfo.ProductCode);
                            if (productInfo != null)
                            {
                                this.cbxProduct.CheckedItems.Add(productInfo);
                            }
                        }
                        // Removing the handler before adding it keeps one subscription when
                        // InitData runs more than once.
                        this.cbxProduct.DropDownClosed -= cbxProductCode_DropDownClosed;
                        this.cbxProduct.DropDownClosed += cbxProductCode_DropDownClosed;
                        //切换到国内并且区域设置正确的情况下，设置产品
                        if (ChatConst.CurrentUser.IsCNArea)
                        {
                            this.CurrentProduct = current.CustomerBasicInfo.ProductInfo.ProductCode;
                        }
                    }));
                })
                .Error(response =>
                {
                    StringBuilder sb = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sb.AppendLine(response.ErrorException.ToString());
                    }
                    sb.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, condition + " get product infos error.", sb.ToString());
                })
                .ExecuteSynch(true);
        }

        /// <summary>
        /// 当前选择的产品
        /// </summary>
        public string CurrentProduct { get; set; }
        /// <summary>
        /// 当前选择的反馈类型
        /// </summary>
        public string CurrentClassification { get; set; }

        /// <summary>
        /// Fills the person-in-charge list for CurrentProduct, where an empty string means no
        /// product. Staff lists are cached in _productStaffDic under that same key. The cache is
        /// shared with InitSupportList and never cleared, so each key is fetched at most once per
        /// window unless the fetch fails or returns nothing.
        /// </summary>
        private void InitEmployeeList()
        {
            var productCode = this.CurrentProduct ?? string.Empty;
            // Text is captured before ItemsSource is cleared, so the previous choice can be found
            // again in the new list.
            var oriText = this.cbxEmployee.Text;
            this.cbxEmployee.ItemsSource = null;

            List<DepartmentUser> departmentUserList;
            if (_productStaffDic.TryGetValue(productCode, out departmentUserList))
            {
                this.cbxEmployee.ItemsSource = departmentUserList;
                if (oriText != null)
                {
                    // The first entry whose DisplayText starts with the old text is chosen by its
                    // Userid. Because every string starts with the empty string, an empty box
                    // selects the first entry, which is the inserted blank or "all" item. If
                    // nothing matches, index 0 is selected.
                    var t = departmentUserList.Find(s => s.DisplayText.StartsWith(oriText));
                    if (t != null)
                    {
                        this.cbxEmployee.SelectedValue = t.Userid;
                    }
                    else
                    {
                        this.cbxEmployee.SelectedIndex = 0;
                    }
                }
                return;
            }
            // On a cache miss the staff for the product key are requested. The key may be a
            // comma-joined list such as "P1,P2".
            new AsyncRequestExecuter<DepartmentUsersGetResponse>()
                .ConfigureRequest(UserSrv.GetServiceStaffsByProductCode(ChatConst.CurrentUser.AccessToken, productCode, ""))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, productCode + " get staff list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, productCode + " get staff list fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    departmentUserList = res.departmentUsers;
                    if (departmentUserList == null || departmentUserList.Count == 0)
                    {
                        // An empty list clears the combo box and is not cached, so the next call
                        // asks again. A null response or a non-"0" code returns without caching as
                        // well.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.cbxEmployee.ItemsSource = null;
                        }));
                        LogHelper.ExceptionLog(LOG_NAME, productCode + " get staff list fail, list is empty.", new StackTrace().ToString());
                        return;
                    }

                    //这里是有意添加一个空项，用于过滤时选择空项，相当于选择全部
                    if(ChatConst.CurrentUser.IsCNArea)
                    {
                        // The first entry is CN's AllArea label or a blank name. Because it is
                        // inserted before caching, a cached list already contains it and the
                        // cache-hit path does not insert it again.
                        departmentUserList.Insert(0, new DepartmentUser { Fullname = this.TryFindResource("AllArea") as string });
                    }
                    else
                    {
                        departmentUserList.Insert(0, new DepartmentUser { Fullname = "" });
                    }
                    // If the support loader cached this key first, TryAdd keeps that list, but
                    // this callback still binds its own list to the employee box.
                    _productStaffDic.TryAdd(productCode, departmentUserList);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.cbxEmployee.ItemsSource = departmentUserList;
                        if (oriText != null)
                        {
                            var t = departmentUserList.Find(s => s.DisplayText.StartsWith(oriText));
                            if (t != null)
                            {
                                this.cbxEmployee.SelectedValue = t.Userid;
                            }
                            else
                            {
                                this.cbxEmployee.SelectedIndex = 0;
                            }
                        }
                    }));
                })
                .Error(response =>
                {
                    StringBuilder sb = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sb.AppendLine(response.ErrorException.ToString());
                    }
                    sb.Append(response.Content);
                    string errMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, this.TryFindResource("LoadStaffList") as string))
                    {
                        errMsg = this.TryFindResource("LoadStaffListError") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errMsg, sb.ToString());
                })
                .Execute();
        }

        /// <summary>
        /// Mirrors InitEmployeeList for the support combo box and shares _productStaffDic, so
        /// either loader may cache the list that both later reuse. The cache-hit path matches the
        /// old text by prefix.
        /// </summary>
        private void InitSupportList()
        {
            var productCode = this.CurrentProduct ?? string.Empty;
            var oriText = this.cbxSupport.Text;
            this.cbxSupport.ItemsSource = null;

            List<DepartmentUser> departmentUserList;
            if (_productStaffDic.TryGetValue(productCode, out departmentUserList))
            {
                this.cbxSupport.ItemsSource = departmentUserList;
                if (oriText != null)
                {
                    var t = departmentUserList.Find(s => s.DisplayText.StartsWith(oriText));
                    if (t != null)
                    {
                        this.cbxSupport.SelectedValue = t.Userid;
                    }
                    else
                    {
                        this.cbxSupport.SelectedIndex = 0;
                    }
                }
                return;
            }
            new AsyncRequestExecuter<DepartmentUsersGetResponse>()
                .ConfigureRequest(UserSrv.GetServiceStaffsByProductCode(ChatConst.CurrentUser.AccessToken, productCode, ""))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, productCode + " get staff list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, productCode + " get staff list fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    departmentUserList = res.departmentUsers;
                    if (departmentUserList == null || departmentUserList.Count == 0)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // An empty result clears the support box and is not cached.
                            this.cbxSupport.ItemsSource = null;
                        }));
                        LogHelper.ExceptionLog(LOG_NAME, productCode + " get staff list fail, list is empty.", new StackTrace().ToString());
                        return;
                    }

                    //这里是有意添加一个空项，用于过滤时选择空项，相当于选择全部
                    departmentUserList.Insert(0, new DepartmentUser { Fullname = "" });
                    // Whichever of the two staff requests for a key finishes first decides the
                    // cached list. In the CN branch the employee loader's first entry carries the
                    // AllArea label, while this one is always blank.
                    _productStaffDic.TryAdd(productCode, departmentUserList);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.cbxSupport.ItemsSource = departmentUserList;
                        if (oriText != null)
                        {
                            // After a fresh fetch the old text must equal an entry's DisplayText
                            // exactly; otherwise index 0 is selected.
                            var t = departmentUserList.Find(s => s.DisplayText.Equals(oriText));
                            if (t != null)
                            {
                                this.cbxSupport.SelectedValue = t.Userid;
                            }
                            else
                            {
                                this.cbxSupport.SelectedIndex = 0;
                            }
                        }
                    }));
                })
                .Error(response =>
                {
                    StringBuilder sb = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sb.AppendLine(response.ErrorException.ToString());
                    }
                    sb.Append(response.Content);
                    string errMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, this.TryFindResource("LoadStaffList") as string))
                    {
                        errMsg = this.TryFindResource("LoadStaffListError") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errMsg, sb.ToString());
                })
                .Execute();
        }

        /// 初始化当前客户的级别列表， issue 175400 工作台增加客户级别功能
        private void InitCustomerLevelList()
        {
            // Loads customer levels, which only CN users get. The result is not cached and nothing
            // is preselected. The same null, non-"0" code and empty-list checks as the other
            // loaders apply.
            new AsyncRequestExecuter<CustomerLevelResponse>()
                .ConfigureRequest(CustomerSrv.GetCustomerLevel(ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get customer level list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get customer level list fail, code is " + code, res.ErrMsg);
                        return;
                    }

                    var custLevelVOList = res.CustLevelVOList;
                    if (custLevelVOList == null || custLevelVOList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get customer level list fail, list is empty.", new StackTrace().ToString());
                        return;
                    }

                    //有意添加一个空项，用于过滤时选择空项，相当于选择全部
                    custLevelVOList.Insert(0, new CustomerLevel { Code = string.Empty, Value = this.TryFindResource("AllArea") as string });
                    // The first entry has an empty Code and the AllArea label, so checking it
                    // sends an empty code into the joined CustomerLevel value on confirm.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.cbxCustomerLevel.ItemsSource = custLevelVOList;
                    }));
                })
                .Error(response =>
                {
                    StringBuilder sb = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sb.AppendLine(response.ErrorException.ToString());
                    }
                    sb.Append(response.Content);
                    string errMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, this.TryFindResource("LoadCustomerLevel") as string))
                    {
                        errMsg = this.TryFindResource("LoadCustomerLevelError") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errMsg, sb.ToString());
                })
                .Execute();
        }

        /// 初始化反馈类型
        private void InitClassificationList()
        {
            // Uses CurrentProduct as the key, or builds one from every loaded product when none is
            // selected. Example: codes "", "P1" and "P2" append to ",P1,P2,", and dropping the
            // last character gives ",P1,P2". With no products loaded, the key stays empty.
            var productCode = this.CurrentProduct ?? string.Empty;
            //获取当前可用产品
            if (string.IsNullOrEmpty(productCode))
            {
                StringBuilder strProduct = new StringBuilder();
                if (_productList != null)
                {
                    foreach (ProductInfo product in _productList)
                    {
                        strProduct.Append(product.ProductCode + ",");
                    }
                }
                if (strProduct.ToString().Length > 0)
                {
                    productCode = strProduct.ToString(0, strProduct.ToString().Length - 1);
                }
            }

            // CurrentClassification must be non-null. An empty value splits into one empty
            // element, which the loops below skip.
            var oriText = this.CurrentClassification.Split(',');
            this.cbxClassification.ItemsSource = null;
            // Checked items are cleared before rebinding, so only codes matched from
            // CurrentClassification end up checked.
            this.cbxClassification.CheckedItems.Clear();
            List<IssueClassificationData> issueClassificationList;
            // The cache lives in ChatConst, so lists fetched here are shared beyond this window.
            // For each saved code, the first entry whose IssueClassificationCode_productCode
            // starts with it is re-checked.
            if (ChatConst.CacheIssueClassificationList != null && ChatConst.CacheIssueClassificationList.TryGetValue(productCode, out issueClassificationList))
            {
                this.cbxClassification.ItemsSource = issueClassificationList;
                if (oriText != null && oriText.Length > 0)
                {
                  oriText.ToList().ForEach(x =>
                  {
                      if (!string.IsNullOrEmpty(x))
                      {
                          var t = issueClassificationList.Find(e => e.IssueClassificationCode_productCode.StartsWith(x));
                          if (t != null)
                          {
                              this.cbxClassification.CheckedItems.Add(t);
                          }
                      }
                  });
                }
                return;
            }

            new AsyncRequestExecuter<IssueResponse<List<IssueClassificationData>>>()
                .ConfigureRequest(IssueSrv.GetIssueClassification(productCode, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    // A null response, a null Result or a request error all clear the combo box.
                    // Only the error path also shows a message box.
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get issueClassificationData fail, response is empty.", new StackTrace().ToString());
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.cbxClassification.ItemsSource = null;
                        }));
                        return;
                    }

                    var result = res.Result;
                    if (result == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get issueClassificationData fail, result is empty.", res.ErrInfo);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.cbxClassification.ItemsSource = null;
                        }));
                        return;
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Only non-empty results are cached, so an empty list is bound now but
                        // fetched again next time.
                        if (result.Count > 0)
                        {
                            ChatConst.CacheIssueClassificationList.TryAdd(productCode, result);
                        }
                        this.cbxClassification.ItemsSource = result;
                        if (oriText != null && oriText.Length > 0)
                        {
                            oriText.ToList().ForEach(x =>
                            {
                                if (!string.IsNullOrEmpty(x))
                                {
                                    var t = result.Find(e => e.IssueClassificationCode_productCode.StartsWith(x));
                                    if (t != null)
                                    {
                                        this.cbxClassification.CheckedItems.Add(t);
                                    }
                                }
                            });
                        }
                    }));
                })
                .Error(response =>
                {
                    StringBuilder sb = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sb.AppendLine(response.ErrorException.ToString());
                    }
                    sb.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get issueClassificationData error.", sb.ToString());
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Clears the list before showing the error. TryAnalysisGeneralError
                        // supplies the message, with the ConnectError resource as the fallback.
                        this.cbxClassification.ItemsSource = null;
                        //此处为弹窗提示问题所加
                        string errMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, this.TryFindResource("GetIssueCategoryList") as string))
                        {
                            errMsg = this.TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Shows the window and forces a layout pass, then gives focus to the status box.
        /// </summary>
        public void ShowFilterCondition()
        {
            Show();
            UpdateLayout();
            cbxIssueStatus.Focus();
        }

        /// <summary>
        /// Reacts to the condition being cleared from outside this window. A non-empty value, or a
        /// combo box with no items bound yet, leaves the controls unchanged. IssueStatus changes
        /// are ignored.
        /// </summary>
        private void IssueFilterCondition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IssueFilterCondition condition = sender as IssueFilterCondition;
            if (condition == null)
            {
                return;
            }
            switch (e.PropertyName)
            {
                case "IssueStatus":
                    break;
                case "ProductCode":
                    {
                        if (this.cbxProduct.ItemsSource == null)
                        {
                            return;
                        }
                        if (!string.IsNullOrWhiteSpace(condition.ProductCode))
                        {
                            return;
                        }
                        // Clearing the product resets CurrentProduct to empty. It does not reload
                        // the staff or classification lists; the next product drop-down close or
                        // key-up does that.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.cbxProduct.CheckedItems.Clear();
                            this.CurrentProduct = "";
                        }));
                    }
                    break;
                case "CustomerLevel":
                    {
                        //只有当客户级别被清空时才重新加载，国内其他加载只填充下showname
                        //大陆用户才有客户级别内容
                        if (this.cbxCustomerLevel.ItemsSource == null)
                        {
                            return;
                        }
                        if (!string.IsNullOrWhiteSpace(condition.CustomerLevel))
                        {
                            return;
                        }
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.cbxCustomerLevel.CheckedItems.Clear();
                        }));
                    }
                    break;
                case "ClassificationId":
                {
                    //只有当类型反馈被清空时才重新加载
                    if (this.cbxClassification.ItemsSource == null)
                    {
                        return;
                    }
                    if (!string.IsNullOrWhiteSpace(condition.ClassificationId))
                    {
                        return;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // CurrentClassification is cleared along with the checks, so the next
                        // InitClassificationList re-checks nothing.
                        this.cbxClassification.CheckedItems.Clear();
                        this.CurrentClassification = "";
                    }));
                }
                    break;
            }
        }

        /// <summary>
        /// Returns early when already hidden or collapsed, so CancelCore runs only on a
        /// visible-to-hidden transition. Control values are reverted from the condition after
        /// hiding.
        /// </summary>
        public void HideFilterCondition()
        {
            if (this.Visibility == Visibility.Hidden || this.Visibility == Visibility.Collapsed)
            {
                return;
            }
            this.Visibility = Visibility.Hidden;
            CancelCore();
        }

        /// <summary>
        /// Copies the picked range into the two text boxes as "yyyy-MM-dd HH:mm:ss" with the
        /// invariant culture, or empty when an end is not set, then closes the popup. Confirm
        /// pushes these texts to the condition with UpdateSource.
        /// </summary>
        private void dscSelectControl_Selected(object sender, EventArgs e)
        {
            var startDateTime = this.dscSelectControl.SelectedStartDateTime;
            if (startDateTime == null)
            {
                this.txtStartDate.Text = string.Empty;
            }
            else
            {
                this.txtStartDate.Text = startDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            var endDateTime = dscSelectControl.SelectedEndDateTime;
            if (endDateTime == null)
            {
                this.txtEndDate.Text = string.Empty;
            }
            else
            {
                this.txtEndDate.Text = endDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            this.ClosePopup();
        }

        /// <summary>
        /// Closes the date popup and returns focus to the status box. The mouse, focus and
        /// owner-window handlers all route through here.
        /// </summary>
        private void ClosePopup()
        {
            this.pupDateSelect.IsOpen = false;
            this.cbxIssueStatus.Focus();
        }

        /// <summary>
        /// Filters the product drop-down as the user types. Enter moves focus to the employee box.
        /// </summary>
        private void cbxProductCode_KeyUp(object sender, KeyEventArgs e)
        {
            KeyUpCore(e, this.cbxEmployee, this.cbxProduct, this._productList, this.ProductComboBoxEditTextbox);
        }

        /// <summary>
        /// Ignores navigation, modifier and Ctrl+A keys. Enter moves focus to nextElement and marks
        /// the key handled. Any other key saves the typed text, rebinds the combo box to the
        /// filtered list, restores the text that rebinding would disturb, and opens the drop-down.
        /// The caret moves to the end except after Delete or Backspace, where it is left where the
        /// user deleted.
        /// </summary>
        private void KeyUpCore<T>(KeyEventArgs e, UIElement nextElement, ComboBox comboBox, List<T> list, TextBox textBox) where T : ISupportDisplayText
        {
            if (IsEnterSpecialKey(e))
            {
                return;
            }
            Key key = e.Key;
            if (key == Key.Return)
            {
                nextElement.Focus();
                e.Handled = true;
                return;
            }
            string value = comboBox.Text;
            comboBox.ItemsSource = null;
            comboBox.ItemsSource = GetFilterSelection(list, value);
            comboBox.Text = value;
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
        /// Returns true for keys that should not refilter the list: Home, End, arrows, lock keys,
        /// Escape, Alt, Shift, Ctrl and Ctrl+A.
        /// </summary>
        private bool IsEnterSpecialKey(KeyEventArgs e)
        {
            Key key = e.Key;
            if (key == Key.Home || key == Key.End ||
                key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down ||
                key == Key.Capital || key == Key.NumLock || key == Key.Scroll ||
                key == Key.Escape ||
                key == Key.LeftAlt || key == Key.RightAlt || key == Key.LeftShift || key == Key.RightShift || key == Key.LeftCtrl || key == Key.RightCtrl)
            {
                return true;
            }
            KeyboardDevice keyboardDevice = e.KeyboardDevice;
            // Ctrl is checked with the keyboard's state when the key-up is handled, so A released
            // while Ctrl is still held counts as Ctrl+A.
            if (keyboardDevice.IsKeyDown(Key.LeftCtrl) || keyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (key == Key.A)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Restores the product box when focus leaves without a selection.
        /// </summary>
        private void cbxProductCode_LostFocus(object sender, RoutedEventArgs e)
        {
            LostFocusCore(this.cbxProduct, this._productList);
        }

        /// <summary>
        /// Only acts when nothing is selected. It selects the first item of the current, possibly
        /// filtered, list if there is one, then clears the text and rebinds the full list.
        /// </summary>
        private void LostFocusCore<T>(ComboBox comboBox, List<T> list) where T : ISupportDisplayText
        {
            //没有选中,将text内容回复到combobx的text，并复原ItemSource
            if (comboBox.SelectedIndex < 0)
            {
                var items = comboBox.Items;
                if (items != null && items.Count > 0)
                {
                    comboBox.SelectedIndex = 0;
                }
                comboBox.Text = string.Empty;
                comboBox.ItemsSource = GetFilterSelection(list);
            }
        }

        /// <summary>
        /// Returns null for a null or empty source and the source itself for blank text. Otherwise
        /// it returns a new list of items whose DisplayText contains the trimmed text; the match is
        /// case-sensitive. Example: " ab " becomes "ab", which keeps "Cab" but drops "Abc".
        /// </summary>
        private List<T> GetFilterSelection<T>(List<T> sourceList, string value = null) where T : ISupportDisplayText
        {
            if (sourceList == null || sourceList.Count == 0)
            {
                return null;
            }
            string searchText = value;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return sourceList;
            }
            searchText = searchText.Trim();
            return sourceList.FindAll(s=>s.DisplayText.Contains(searchText));
        }

        /// <summary>
        /// 当选择完或者全选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxProductCode_DropDownClosed(object sender, EventArgs e)
        {
            //选择时产生代码 此处多选
            if (this.cbxProduct.CheckedItems != null)
            {
                // Joins the checked product codes. Checking P1 and P2 gives "P1,P2". If the
                // empty-code "all" entry is among them, CurrentProduct becomes empty whatever else
                // is checked.
                StringBuilder strProduct = new StringBuilder();
                bool allChecked = false;
                foreach (ProductInfo product in this.cbxProduct.CheckedItems)
                {
                    if (product.ProductCode == "")
                    {
                        allChecked = true;
                    }
                    strProduct.Append(product.ProductCode + ",");
                }
                if (allChecked)
                {
                    this.CurrentProduct = "";
                }
                else
                {
                    this.CurrentProduct = "";
                    if (strProduct.ToString().Length > 0)
                    {
                        this.CurrentProduct = strProduct.ToString(0, strProduct.ToString().Length - 1);
                    }
                }
                // The new CurrentProduct keys the reloads. Employees are always reloaded, then
                // support staff for non-CN users or classifications for CN users.
                this.InitEmployeeList();
                if (!ChatConst.CurrentUser.IsCNArea)
                {//国外人员不需要选择反馈类型
                    this.InitSupportList();
                }
                else
                {//国内人员需要选择反馈类型
                    this.InitClassificationList();
                }
            }
            else
            {
                //选择为空
                if (!ChatConst.CurrentUser.IsCNArea)
                {
                    // With no checked items, non-CN users reset the product and reload both staff
                    // lists. CN users reload only the classifications, keeping CurrentProduct.
                    this.CurrentProduct = "";
                    this.InitEmployeeList();
                    this.InitSupportList();
                }
                else
                {
                    this.InitClassificationList();
                }

            }
        }

        /// <summary>
        /// After a pick, shows the selected item's DisplayText in the box and puts the caret at the
        /// start. Nothing changes if no item, or an item without ISupportDisplayText, is selected.
        /// </summary>
        private void DropDownClosedCore(ComboBox comboBox, TextBox textBox)
        {
            var item = comboBox.SelectedItem as ISupportDisplayText;
            //选择时产生编辑文本
            if (item != null)
            {
                comboBox.Text = item.DisplayText;
                if (textBox != null)
                {
                    textBox.Select(0, 0);
                }
            }
        }

        /// <summary>
        /// Reloads the employees for the current CurrentProduct. That value itself changes only
        /// when the product drop-down closes.
        /// </summary>
        private void cbxProductCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {//根据产品更新联系人
            InitEmployeeList();
        }

        /// <summary>
        /// Filters employees from the cached list for CurrentProduct. On a miss the load is
        /// started, but the list stays null for this keystroke, so the filter binds null. Enter
        /// moves focus to customer level for CN users and to support for others.
        /// </summary>
        private void cbxEmployee_KeyUp(object sender, KeyEventArgs e)
        {
            var productCode = this.CurrentProduct ?? string.Empty;
            List<DepartmentUser> list;
            if (!this._productStaffDic.TryGetValue(productCode, out list))
            {//联系人至少有一个空的。
                InitEmployeeList();
            }
            if (ChatConst.CurrentUser.IsCNArea)
            {//如果是国内，需要过滤客户级别
                this.KeyUpCore(e, this.cbxCustomerLevel, this.cbxEmployee, list, this.EmployeeComboBoxEditTextbox);
            }
            else
            {//过滤专员
                this.KeyUpCore(e, this.cbxSupport, this.cbxEmployee, list, this.EmployeeComboBoxEditTextbox);
            }
        }

        /// <summary>
        /// On a cache miss the load is started and LostFocusCore runs with a null list, so its
        /// rebinding yields no items.
        /// </summary>
        private void cbxEmployee_LostFocus(object sender, RoutedEventArgs e)
        {
            var productCode = this.CurrentProduct ?? string.Empty;
            List<DepartmentUser> list;
            if (!this._productStaffDic.TryGetValue(productCode, out list))
            {
                InitEmployeeList();
            }
            LostFocusCore(this.cbxEmployee, list);
        }

        /// <summary>
        /// Shows the chosen employee's display text once the drop-down closes.
        /// </summary>
        private void cbxEmployee_DropDownClosed(object sender, EventArgs e)
        {
            DropDownClosedCore(this.cbxEmployee, this.EmployeeComboBoxEditTextbox);
        }

        /// <summary>
        /// Hides the window and writes every control into IssueFilterCondition, then raises
        /// ConditionChanged. Multi-select boxes are joined by hand: display texts with "、" and
        /// values with ",", dropping the final separator. For example, checked values N and P give
        /// "N,P". Single-value controls push their bindings with UpdateSource. An empty selection
        /// stores empty strings.
        /// </summary>
        private void btnFilterConfirm_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            StringBuilder sbStatus = new StringBuilder();
            StringBuilder sbStatusValue = new StringBuilder();
            foreach (IssueStatusModel item in this.cbxIssueStatus.CheckedItems)
            {
                sbStatus.Append(item.Name + "、");
                sbStatusValue.Append(item.Value + ",");
            }
            if (sbStatus.ToString().Length > 0)
            {
                this.IssueFilterCondition.IssueStatusDisplayText = sbStatus.ToString(0, sbStatus.ToString().Length - 1);
                this.IssueFilterCondition.IssueStatus = sbStatusValue.ToString(0, sbStatusValue.ToString().Length - 1);
            }
            else
            {
                this.IssueFilterCondition.IssueStatusDisplayText = "";
                this.IssueFilterCondition.IssueStatus = "";
            }
            // 此处更新值
            this.txtStartDate.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            // Only start and end date texts are pushed here; parsing into dates, if any, happens
            // in the bound condition.
            this.txtEndDate.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            //服务区域
            this.cbxServicRegion.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
            // Both SelectedValue and Text are pushed for the region, so the condition gets the
            // code and the shown name.
            this.cbxServicRegion.GetBindingExpression(ComboBox.TextProperty).UpdateSource();

            //任务区域
            StringBuilder sbProdcutCode = new StringBuilder();
            // Product display texts and codes are joined in checked order. The "all" entry
            // contributes its label and an empty code.
            StringBuilder sbProdcutValue = new StringBuilder();
            foreach (ProductInfo item in this.cbxProduct.CheckedItems)
            {
                sbProdcutCode.Append(item.DisplayText + "、");
                sbProdcutValue.Append(item.ProductCode + ",");
            }
            if (sbProdcutCode.ToString().Length > 0)
            {
                this.IssueFilterCondition.ProductDisplayText = sbProdcutCode.ToString(0, sbProdcutCode.ToString().Length - 1);
                this.IssueFilterCondition.ProductCode = sbProdcutValue.ToString(0, sbProdcutValue.ToString().Length - 1);
            }
            else
            {
                this.IssueFilterCondition.ProductDisplayText = "";
                this.IssueFilterCondition.ProductCode = "";
            }

            //反馈类型
            StringBuilder sbClassification = new StringBuilder();
            // Classification codes are joined directly from the checked items, not from
            // CurrentClassification.
            StringBuilder sbClassificationValue = new StringBuilder();
            foreach (IssueClassificationData item in this.cbxClassification.CheckedItems)
            {
                sbClassification.Append(item.IssueClassificationDisplayDesc_productCode + "、");
                sbClassificationValue.Append(item.IssueClassificationCode_productCode + ",");
            }
            if (sbClassification.ToString().Length > 0)
            {
                this.IssueFilterCondition.ClassificationDisplayText = sbClassification.ToString(0, sbClassification.ToString().Length - 1);
                this.IssueFilterCondition.ClassificationId = sbClassificationValue.ToString(0, sbClassificationValue.ToString().Length - 1);
            }
            else
            {
                this.IssueFilterCondition.ClassificationDisplayText = "";
                this.IssueFilterCondition.ClassificationId = "";
            }

            //责任人
            this.cbxEmployee.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
            // The employee's selected value and text go to the condition together.
            this.cbxEmployee.GetBindingExpression(ComboBox.TextProperty).UpdateSource();

            //支持人员
            this.cbxSupport.GetBindingExpression(Selector.SelectedValueProperty).UpdateSource();
            // Support bindings are pushed even when the support row is hidden.
            this.cbxSupport.GetBindingExpression(ComboBox.TextProperty).UpdateSource();

            //客户级别
            StringBuilder sbCustomerLevel = new StringBuilder();
            // Customer level labels and codes are joined in checked order.
            StringBuilder sbCustomerValue = new StringBuilder();
            foreach (CustomerLevel item in this.cbxCustomerLevel.CheckedItems)
            {
                sbCustomerLevel.Append(item.Value + "、");
                sbCustomerValue.Append(item.Code + ",");
            }
            if (sbCustomerLevel.ToString().Length > 0)
            {
                this.IssueFilterCondition.CustomerLevelDisplayText = sbCustomerLevel.ToString(0, sbCustomerLevel.ToString().Length - 1);
                this.IssueFilterCondition.CustomerLevel = sbCustomerValue.ToString(0, sbCustomerValue.ToString().Length - 1);
            }
            else
            {
                this.IssueFilterCondition.CustomerLevelDisplayText = "";
                this.IssueFilterCondition.CustomerLevel = "";
            }
            //Service Code & Crm Id
            this.txtServiceCode.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            this.txtCrmId.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (ConditionChanged != null)
            {
                ConditionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cancel hides the window and reverts the single-value controls through
        /// HideFilterCondition.
        /// </summary>
        private void btnFilterCancel_Click(object sender, RoutedEventArgs e)
        {
            this.HideFilterCondition();
        }

        /// <summary>
        /// Turns "A,,B" into "'A','B'" by quoting each non-empty item and dropping the last comma.
        /// The input must be non-null and contain at least one non-empty item, since the trim takes
        /// length minus one.
        /// </summary>
        private string replaceStr(string inputString)
        {
            string[] chat = inputString.Split(',');
            StringBuilder sbcustomerAreaCode = new StringBuilder();
            string outFilter = "";
            if (chat.Length > 0)
            {
                foreach (string item in chat)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        sbcustomerAreaCode.Append("'" + item + "',");
                    }
                }
                outFilter = sbcustomerAreaCode.ToString(0, sbcustomerAreaCode.ToString().Length - 1);
            }
            return outFilter;
        }

        /// <summary>
        /// Pulls values back from the condition with UpdateTarget, discarding unconfirmed edits to
        /// dates, region, employee, support, service code and CRM id. Checked items in the status,
        /// product, classification and customer level boxes are not reverted here.
        /// </summary>
        private void CancelCore()
        {
            //时间框
            this.txtStartDate.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.txtEndDate.GetBindingExpression(TextBox.TextProperty).UpdateTarget();

            //服务区域
            this.cbxServicRegion.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();

            //责任人
            this.cbxEmployee.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();

            //支持人员
            this.cbxSupport.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();

            //Service Code & Crm Id
            this.txtServiceCode.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.txtCrmId.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// 语言切换，重新加载
        /// </summary>
        public void ReloadMultiLanguage(List<IssueStatusModel> issueStatusModelList)
        {
            // After a language change the status list is rebound, without checking the default,
            // and the date control switches to the user's language.
            InitIssueStatusList(issueStatusModelList, false);
            dscSelectControl.SetLanguage(ChatConst.CurrentUser.Language);
        }

        /// <summary>
        /// Focusing either date text box opens the date popup.
        /// </summary>
        private void textBox_GotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.pupDateSelect.IsOpen = true;
        }

        /// <summary>
        /// Keeps the popup open while focus moves between the two date boxes. Focus going into an
        /// element with no Window ancestor also keeps it open; popup content lives in its own
        /// visual root, so this covers focus moving into the popup. Any other target closes it.
        /// </summary>
        private void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DependencyObject dependencyObject = e.NewFocus as DependencyObject;
            if (dependencyObject == this.txtStartDate || dependencyObject == this.txtEndDate)
            {
                return;
            }
            if (dependencyObject != null && (FindParent<Window>(dependencyObject) == null))
            {
                return;
            }
            ClosePopup();
        }

        /// <summary>
        /// Walks up the visual tree recursively and returns the nearest ancestor of type T, or null
        /// when the root is reached without one.
        /// </summary>
        private static T FindParent<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(dependencyObject);

            if (parent == null)
            {
                return null;
            }
            T parentObj = parent as T;
            if (parentObj == null)
            {
                parentObj = FindParent<T>(parent);
            }
            return parentObj;
        }

        /// <summary>
        /// Focus leaving for an element outside any popup does nothing here. Focus going to null,
        /// or within a popup, sets the popup open only when a date box gains focus, and closes it
        /// otherwise.
        /// </summary>
        private void popup_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DependencyObject dependencyObject = e.NewFocus as DependencyObject;
            if (dependencyObject != null && (FindParent<Popup>(dependencyObject) == null))
            {
                return;
            }
            this.pupDateSelect.IsOpen = dependencyObject == this.txtStartDate || dependencyObject == this.txtEndDate;
        }

        /// <summary>
        /// A mouse press anywhere except on the date control or the popup closes the popup.
        /// </summary>
        private void _this_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.Source;
            if (source == this.dscSelectControl || source == this.pupDateSelect)
            {
                return;
            }
            this.ClosePopup();
        }

        /// <summary>
        /// 重置 起始时间 和 结束时间
        /// </summary>
        public void ClearAllDateTimeValue()
        {
            // Resets the range in the date control. The text boxes are cleared through
            // dscSelectControl_ResetSelected.
            this.dscSelectControl.ClearAllDateTimeValue();
        }

        /// <summary>
        /// The popup does not move with the owner window. It is closed whenever the owner moves,
        /// resizes or loses activation. A null owner skips the subscription.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            var parent = this.Owner;
            if (parent == null)
            {
                return;
            }
            parent.LocationChanged += (ss, ee) => { this.ClosePopup(); };
            parent.Deactivated += (ss, ee) => { this.ClosePopup(); };
            parent.SizeChanged += (ss, ee) => { this.ClosePopup(); };
        }

        /// <summary>
        /// Shifting HorizontalOffset by one and back makes an open popup recompute its position. A
        /// closed popup is left alone.
        /// </summary>
        private void MovePopupPosition(Popup popup)
        {
            if (!popup.IsOpen)
            {
                return;
            }

            double roffset = popup.HorizontalOffset;
            popup.HorizontalOffset = roffset + 1.0;
            popup.HorizontalOffset = roffset;
        }

        /// <summary>
        /// The date control's reset clears both date text boxes.
        /// </summary>
        private void dscSelectControl_ResetSelected(object sender, EventArgs e)
        {
            this.txtStartDate.Text = string.Empty;
            this.txtEndDate.Text = string.Empty;
        }

        /// <summary>
        /// Enter moves focus to CRM id for CN users and to product for others.
        /// </summary>
        private void txtServiceCode_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsEnterSpecialKey(e))
            {
                return;
            }
            Key key = e.Key;
            if (key == Key.Return)
            {
                  if (ChatConst.CurrentUser.IsCNArea)
                  {
                      this.txtCrmId.Focus();
                  }
                  else
                  {
                      this.cbxProduct.Focus();
                  }
                return;
            }
        }

        /// <summary>
        /// Enter moves focus to the confirm button, except for non-CN staff supervisors, who go on
        /// to the employee box.
        /// </summary>
        private void txtCrmId_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsEnterSpecialKey(e))
            {
                return;
            }
            Key key = e.Key;
            if (key == Key.Return)
            {                
                if (ChatConst.CurrentUser.IsCNArea)
                {
                    this.btnFilterComfirm.Focus();//将焦点移至查询按钮上
                }
                else
                {
                    if (ChatConst.CurrentUserIsStaffSupervisor)
                    {
                        this.cbxEmployee.Focus();
                    }
                    else
                    {
                        this.btnFilterComfirm.Focus();//将焦点移至查询按钮上
                    } 
                }
                return;
            }
        }

        /// <summary>
        /// Filters support staff from the shared cache for CurrentProduct, starting a load on a
        /// miss. Enter moves focus to the confirm button.
        /// </summary>
        private void cbxSupport_KeyUp(object sender, KeyEventArgs e)
        {
            var productCode = this.CurrentProduct ?? string.Empty;
            List<DepartmentUser> list;
            if (!this._productStaffDic.TryGetValue(productCode, out list))
            {//联系人至少有一个空的。
                InitSupportList();
            }
            this.KeyUpCore(e, this.btnFilterComfirm, this.cbxSupport, list, this.SupportComboBoxEditTextbox);
        }

        /// <summary>
        /// Same as the employee box: a cache miss starts the load and passes a null list to
        /// LostFocusCore.
        /// </summary>
        private void cbxSupport_LostFocus(object sender, RoutedEventArgs e)
        {
            var productCode = this.CurrentProduct ?? string.Empty;
            List<DepartmentUser> list;
            if (!this._productStaffDic.TryGetValue(productCode, out list))
            {
                InitSupportList();
            }
            LostFocusCore(this.cbxSupport, list);
        }

        /// <summary>
        /// Shows the chosen support person's display text once the drop-down closes.
        /// </summary>
        private void cbxSupport_DropDownClosed(object sender, EventArgs e)
        {
            DropDownClosedCore(this.cbxSupport, this.SupportComboBoxEditTextbox);
        }

        private void cbxClassification_DropDownClosed(object sender, EventArgs e)
        {
            //选择时产生代码 此处多选
            if (this.cbxClassification.CheckedItems != null)
            {
                // Joins the checked codes into CurrentClassification, so a later
                // InitClassificationList re-checks them. Closing with nothing checked leaves the
                // previous value unchanged.
                StringBuilder sbClassification = new StringBuilder();
                foreach (IssueClassificationData item in this.cbxClassification.CheckedItems)
                {
                    sbClassification.Append(item.IssueClassificationCode_productCode + ",");
                }
                if (sbClassification.ToString().Length > 0)
                {
                    this.CurrentClassification = sbClassification.ToString(0, sbClassification.ToString().Length - 1);
                }
            }
            else
            {
                this.CurrentClassification = "";
            }
        }

        /// <summary>
        /// Unchecks every status; the condition keeps its value until the next confirm.
        /// </summary>
        public void ClearIssueStatus()
        {
            this.cbxIssueStatus.CheckedItems.Clear();
        }

        /// <summary>
        /// Unchecks every product. CurrentProduct and the condition are not changed here.
        /// </summary>
        public void ClearProductCode()
        {
            cbxProduct.CheckedItems.Clear();
        }
    }
}
