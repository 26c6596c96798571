/*
 * Runs one install page: the user picks a product and, when a DB server role exists, proves
 * database access before the page continues. The constructor stores InstallInfo and fills the
 * product combo box. With a single product it preselects that product, so SelectionChanged can
 * test the connection with integrated security, and it marks the step as passable when no
 * credentials are needed. ValidateAndSetting retries the connection with the typed SQL account
 * and, on success, stamps the chosen product onto every machine role. DBSettingStatus holds the
 * shared state, and its setter also rewrites the title. The page reports back through its
 * ConfirmSuccess and Ignore events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.Integration;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// InstallPage_Setting.xaml 的交互逻辑
    /// </summary>
    public partial class InstallPage_Setting : UserControl
    {
        private const string LOG_NAME = "InstallPage_Setting";

        internal event EventHandler ConfirmSuccess;
        internal event EventHandler Ignore;

        internal InstallInfo InstallInfo { get; private set; }
        internal ProductInfo SelectedProduct { get; private set; }

        /// <summary>
        /// The setter logic of the wrapper below runs only when code assigns the CLR property; a
        /// direct SetValue on this property updates the status without changing the title.
        /// </summary>
        private static readonly DependencyProperty _dbSettingCheckStatusProperty =
            DependencyProperty.Register("DBSettingStatus", typeof(DBSettingCheckStatus), typeof(InstallPage_Setting),
                                        new PropertyMetadata(DBSettingCheckStatus.Unknown));
        internal DBSettingCheckStatus DBSettingStatus
        {
            get
            {
                return (DBSettingCheckStatus)GetValue(_dbSettingCheckStatusProperty);
            }
            set
            {
                // When the product must be chosen, a failure shows the generic title without a
                // product name. Success or NotNeeded switches to loginTitle4, and Unknown leaves
                // the title untouched.
                if(value == DBSettingCheckStatus.Fail && _needSetProduct)
                {
                    // TryFindResource returns null for a missing key, and string concatenation
                    // turns that into an empty part instead of throwing.
                    this.txtTitle.Text = (this.TryFindResource("loginTitle3_1") as string) + this.TryFindResource("loginTitle3_2");
                }
                else if(value == DBSettingCheckStatus.Success || value == DBSettingCheckStatus.NotNeeded)
                {
                    this.txtTitle.Text = this.TryFindResource("loginTitle4") as string;
                }
                SetValue(_dbSettingCheckStatusProperty, value);
            }
        }

        /// <summary>
        /// Set once by InitData: true only when more than one product is offered.
        /// </summary>
        private bool _needSetProduct = false;
        /// <summary>
        /// True only in the single-product path, when the preselection already left the status at
        /// Success or NotNeeded; CheckAndPassStep reads it.
        /// </summary>
        private bool IsPassStep { get; set; }
        /// <summary>
        /// Written by TryCheckDB after every connection test, whether the test succeeded or not.
        /// </summary>
        private DBMachineInfo _dbMachineInfo = null;

        /// <summary>
        /// Validation flag exposed as a dependency property for the view. This flag and the three
        /// below are cleared together by ResetValidateStatus, and ValidateAndSetting sets each one
        /// for its own kind of failure.
        /// </summary>
        private static readonly DependencyProperty _productIsEmptyProperty =
            DependencyProperty.Register("ProductIsEmpty", typeof(bool), typeof(InstallPage_Setting),
                                        new PropertyMetadata(false));
        internal bool ProductIsEmpty
        {
            get
            {
                return (bool)GetValue(_productIsEmptyProperty);
            }
            set
            {
                SetValue(_productIsEmptyProperty, value);
            }
        }

        private static readonly DependencyProperty _accountIsEmptyProperty =
            DependencyProperty.Register("AccountIsEmpty", typeof(bool), typeof(InstallPage_Setting),
                                        new PropertyMetadata(false));
        internal bool AccountIsEmpty
        {
            get
            {
                return (bool)GetValue(_accountIsEmptyProperty);
            }
            set
            {
                SetValue(_accountIsEmptyProperty, value);
            }
        }

        private static readonly DependencyProperty _pwdIsEmptyProperty =
            DependencyProperty.Register("PwdIsEmpty", typeof(bool), typeof(InstallPage_Setting),
                                        new PropertyMetadata(false));
        internal bool PwdIsEmpty
        {
            get
            {
                return (bool)GetValue(_pwdIsEmptyProperty);
            }
            set
            {
                SetValue(_pwdIsEmptyProperty, value);
            }
        }

        private static readonly DependencyProperty _sqlLoginIsErrorProperty =
            DependencyProperty.Register("SqlLoginIsError", typeof(bool), typeof(InstallPage_Setting),
                                        new PropertyMetadata(false));
        internal bool SqlLoginIsError
        {
            get
            {
                return (bool)GetValue(_sqlLoginIsErrorProperty);
            }
            set
            {
                SetValue(_sqlLoginIsErrorProperty, value);
            }
        }

        #region 构造和初始化
        private InstallPage_Setting()
        {
            InitializeComponent();
        }

        public InstallPage_Setting(InstallInfo installInfo)
            : this()
        {
            if (installInfo == null)
            {
                throw new ArgumentNullException("installInfo");
            }

            // Must be assigned before InitData runs, because selecting an item in InitData reaches
            // cmbProduct_SelectionChanged, which returns early while InstallInfo is null.
            this.InstallInfo = installInfo;
            this.InitData(installInfo);
        }

        private void InitData(InstallInfo installInfo)
        {
            if (installInfo == null)
            {
                return;
            }

            List<ProductInfo> productInfoList = installInfo.ProductInfoList;
            // Zero or one product takes the single-product path; with exactly one, productRealName
            // still holds that product's name after the loop.
            bool needChoiceProduct = (productInfoList.Count > 1);

            string language = UserSession.Current.Language;
            // BeginInit and EndInit batch the item changes, and Clear keeps a repeated call from
            // duplicating entries.
            cmbProduct.BeginInit();

            var currentItems = cmbProduct.Items;
            currentItems.Clear();

            string productRealName = string.Empty;
            foreach (var productInfo in productInfoList)
            {
                // Content shows the product name in the session's language, while Tag keeps the
                // ProductInfo that the selection handler reads back.
                productRealName = productInfo.GetCurrentLanguageProductCategory(language);
                var comboBoxItem = new ComboBoxItem()
                {
                    Content = productRealName,
                    Tag = productInfo
                };
                currentItems.Add(comboBoxItem);
            }

            cmbProduct.EndInit();

            this._needSetProduct = needChoiceProduct;

            if (!needChoiceProduct)
            {
                this.gridProductSetting.Visibility = Visibility.Collapsed;

                // Selecting the only item raises SelectionChanged before the status is read on the
                // next line, so a DB check made there is already reflected in dbSettingStatus.
                cmbProduct.SelectedIndex = 0;
                DBSettingCheckStatus dbSettingStatus = this.DBSettingStatus;

                // Overwrites any title the DBSettingStatus setter set during the selection,
                // putting the product name between the two resource parts.
                this.txtTitle.Text = this.TryFindResource("loginTitle3_1") + productRealName + this.TryFindResource("loginTitle3_2");

                // No credentials are needed, so the step is marked passable and a host can skip it
                // through CheckAndPassStep.
                if (dbSettingStatus == DBSettingCheckStatus.Success ||
                    dbSettingStatus == DBSettingCheckStatus.NotNeeded)
                {
                    this.IsPassStep = true;
                    return;
                }
            }
            else
            {
                // Builds the title from the role names. For example, roles [APServer, DBServer]
                // give loginTitle1_1 + AP name + "、" + DB name + loginTitle1_2. Null entries and
                // other role types are skipped.
                StringBuilder sb = new StringBuilder();
                foreach (var machineRoleInfo in installInfo.MachineRoleInfoList)
                {
                    if (machineRoleInfo != null)
                    {
                        var currentRoleType = machineRoleInfo.MachineRoleType;
                        if (currentRoleType == MachineRoleType.APServer)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("、");
                            }
                            sb.Append(this.TryFindResource("APRoleName"));
                        }
                        else if (currentRoleType == MachineRoleType.DBServer)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("、");
                            }
                            sb.Append(this.TryFindResource("DBRoleName"));
                        }
                    }
                }
                // The prefix is inserted only after the loop, so sb.Length counts only role names
                // and the first name gets no leading separator.
                sb.Insert(0, this.TryFindResource("loginTitle1_1"));
                sb.Append(this.TryFindResource("loginTitle1_2"));
                this.txtTitle.Text = sb.ToString();
            }
        }
        #endregion 
        
        #region 处理事件：cmbProduct选项改变
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selections made before InstallInfo is set, and items whose Tag is not a
            // ProductInfo.
            InstallInfo installInfo = this.InstallInfo;
            if (installInfo == null)
            {
                return;
            }

            ComboBoxItem selectedItem = cmbProduct.SelectedItem as ComboBoxItem;
            if (selectedItem == null)
            {
                return;
            }

            ProductInfo productInfo = selectedItem.Tag as ProductInfo;
            if (productInfo == null)
            {
                return;
            }

            this.ResetValidateStatus();

            this.SelectedProduct = productInfo;

            string productCode = productInfo.ProductCode;

            string errorMsg;

            // The first attempt passes true, so the DB machine is flagged for integrated security
            // and no account is used.
            DBSettingCheckStatus status = this.TryCheckDB(installInfo.MachineRoleInfoList, out errorMsg, true);

            // Assigned through the property so that the title follows the result; on Fail, focus
            // then moves to the login box.
            this.DBSettingStatus = status;

            if (status == DBSettingCheckStatus.Fail)
            {
                this.txtLoginId.Focus();
                this.txtLoginId.SelectAll();
            }
        }

        private DBSettingCheckStatus TryCheckDB(List<MachineRoleInfoBase> machineRoleInfoList, 
            out string errorMsg, bool useByIntegratedSecurity = false)
        {
            // Returns Unknown when no product is selected. Only a stored NotNeeded status skips
            // the test; an earlier Success is tested again.
            ProductInfo productInfo = this.SelectedProduct;
            errorMsg = null;
            DBSettingCheckStatus status;

            if (productInfo == null)
            {
                return DBSettingCheckStatus.Unknown;
            }

            status = this.DBSettingStatus;

            if (status == DBSettingCheckStatus.NotNeeded)
            {
                return status;
            }

            List<string> databaseInfoList = null;
            string productCode = productInfo.ProductCode;
            DBMachineInfo dbMachineInfo = this.FindDBMachineInfo(machineRoleInfoList);

            if (dbMachineInfo == null)
            {
                // The assignment goes through the setter, so the title updates, and NotNeeded then
                // short-circuits every later call.
                return this.DBSettingStatus = DBSettingCheckStatus.NotNeeded;
            }
            // FindDBMachineInfo returns the instance held in InstallInfo's list, so this flag and
            // the default DB name below change that shared object.
            dbMachineInfo.IsIntegratedSecurity = useByIntegratedSecurity;

            var dbNewDefDBNameConfig = EsClientConfigHelper.GetNewEsProcDefDbName(dbMachineInfo);

            if (dbMachineInfo != null)
            {
                dbMachineInfo.NewEsProcDefDbName = dbNewDefDBNameConfig;
            }

            bool dbIsAvailable = EsClientConfigHelper.TryCheckDBConnection(productCode, dbMachineInfo, out errorMsg, out databaseInfoList);
            this._dbMachineInfo = dbMachineInfo;

            if (!dbIsAvailable)
            {
                return DBSettingCheckStatus.Fail;
            }

            return DBSettingCheckStatus.Success;
        }

        /// <summary>
        /// Returns the first entry whose role is DBServer and whose object really is a
        /// DBMachineInfo, or null when there is none. It expects a non-null list with no null
        /// entries.
        /// </summary>
        private DBMachineInfo FindDBMachineInfo(List<MachineRoleInfoBase> machineRoleInfoList)
        {
            DBMachineInfo dbMachineInfo = null;
            foreach (var machineRoleInfo in machineRoleInfoList)
            {
                if (machineRoleInfo.MachineRoleType == MachineRoleType.DBServer)
                {
                    dbMachineInfo = machineRoleInfo as DBMachineInfo;
                    if (dbMachineInfo != null)
                    {
                        break;
                    }
                }
            }
            return dbMachineInfo;
        }
        #endregion

        #region 处理事件：密码获得、失去焦点
        private void pwbPwd_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbxPasswordWatermark.Visibility = Visibility.Collapsed;
        }

        private void pwbPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            // The watermark comes back only when focus leaves an empty password box.
            if (string.IsNullOrEmpty(this.pwbPwd.Password))
            {
                this.tbxPasswordWatermark.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region 设置
        /// <summary>
        /// 验证并设置产品和数据库信息
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        internal bool ValidateAndSetting(out string errorMsg)
        {
            // result stays false until a branch decides otherwise, and the finally block acts on
            // it. On success it stamps the product onto all roles; on failure it shows errorMsg in
            // txtMsg.
            bool result = false;
            this.txtMsg.Text = errorMsg = string.Empty;
            ProductInfo productInfo = this.SelectedProduct;
            InstallInfo installInfo = this.InstallInfo;

            this.ResetValidateStatus();

            try
            {
                // No selected product: the message comes from install_Msg1 and ProductIsEmpty is
                // raised.
                if (productInfo == null)
                {
                    errorMsg = this.TryFindResource("install_Msg1") as string;
                    this.ProductIsEmpty = true;
                    return result;
                }

                var dbStatus = this.DBSettingStatus;

                if (dbStatus == DBSettingCheckStatus.NotNeeded)
                {
                    errorMsg = null;
                    result = true;
                    return result;
                }

                // A status already at Success skips the credential check and falls through to
                // success below.
                if (dbStatus != DBSettingCheckStatus.Success)
                {
                    string sqlUserName = txtLoginId.Text;
                    string pwd = pwbPwd.Password;

                    // The account must contain non-whitespace characters, while the password only
                    // has to be non-empty. For example, account "  " with password "x" raises
                    // AccountIsEmpty but not PwdIsEmpty.
                    if (string.IsNullOrWhiteSpace(sqlUserName) || string.IsNullOrEmpty(pwd))
                    {
                        errorMsg = this.TryFindResource("install_Msg3") as string;
                        this.AccountIsEmpty = string.IsNullOrWhiteSpace(sqlUserName);
                        this.PwdIsEmpty = string.IsNullOrEmpty(pwd);

                        return result;
                    }

                    // The public constructor rejects a null InstallInfo and its setter is private,
                    // so this branch runs whenever credentials are needed.
                    if (installInfo != null)
                    {
                        List<MachineRoleInfoBase> machineRoleInfoList = installInfo.MachineRoleInfoList;
                        var dbMachineInfo = this.FindDBMachineInfo(machineRoleInfoList);
                        // The typed credentials are written onto the shared DBMachineInfo, which
                        // TryCheckDB finds again and tests.
                        dbMachineInfo.ProductCode = productInfo.ProductCode;
                        dbMachineInfo.ProductName = productInfo.GetCurrentLanguageProductCategory(UserSession.Current.Language);
                        dbMachineInfo.Account = sqlUserName;
                        dbMachineInfo.Password = pwd;
                        // Passes false so the test uses SQL authentication. The result stays in a
                        // local variable and is not stored in DBSettingStatus, so the title is
                        // unchanged and the next call tests again.
                        dbStatus = this.TryCheckDB(machineRoleInfoList, out errorMsg, false);
                        if (!string.IsNullOrWhiteSpace(errorMsg))
                        {
                            // The returned message is first treated as a resource key. If no
                            // string resource has that key, the raw message is kept.
                            string tmpErrorMsg = this.TryFindResource(errorMsg) as string;
                            if (!string.IsNullOrWhiteSpace(tmpErrorMsg))
                            {
                                errorMsg = tmpErrorMsg;
                            }
                        }
                        result = (dbStatus == DBSettingCheckStatus.Success);
                        this.SqlLoginIsError = !result;

                        return result;
                    }
                }
                errorMsg = null;
                result = true;
                return result;
            }
            finally
            {
                if (result)
                {
                    this.SetMachineInfoProductCode(installInfo, productInfo);
                }
                else
                {
                    this.txtMsg.Text = errorMsg;
                }
            }
        }
        /// <summary>
        /// Called before each product change and each validation, so flags from an earlier attempt
        /// never linger.
        /// </summary>
        private void ResetValidateStatus()
        {
            this.ProductIsEmpty = false;
            this.AccountIsEmpty = false;
            this.PwdIsEmpty = false;
            this.SqlLoginIsError = false;
            this.txtMsg.Text = string.Empty;
        }

        /// <summary>
        /// Falls back to SelectedProduct when no product is passed, and does nothing when there is
        /// no product, no InstallInfo or no role list. Otherwise it writes the code and the
        /// localized name to every role.
        /// </summary>
        internal void SetMachineInfoProductCode(InstallInfo installInfo, ProductInfo productInfo = null)
        {
            if (productInfo == null)
            {
                productInfo = this.SelectedProduct;
            }
            List<MachineRoleInfoBase> machineRoleInfoList;
            if (productInfo == null || installInfo == null ||
                (machineRoleInfoList = installInfo.MachineRoleInfoList) == null)
            {
                return;
            }

            string language = UserSession.Current.Language;
            foreach (var machineRoleInfo in machineRoleInfoList)
            {
                machineRoleInfo.ProductCode = productInfo.ProductCode;
                machineRoleInfo.ProductName = productInfo.GetCurrentLanguageProductCategory(language);
            }
        }
        #endregion

        #region 处理事件: 确定、忽略按钮单击
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            this.ConfirmCore();
        }

        private void ConfirmCore()
        {
            // Copies the delegate before the null check, then invokes that copy. No validation
            // happens here; any checks are left to the subscriber.
            var handler = this.ConfirmSuccess;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            var handler = this.Ignore;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void txtLoginId_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                // Enter in the login box only moves focus to the password box, and Enter in the
                // password box confirms just as the button does.
                this.pwbPwd.Focus();
            }
        }

        private void pwbPwd_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                ConfirmCore();
            }
        }

        #endregion

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            // The login box gets focus only in the single-product case, where no product choice
            // comes first.
            if (!this._needSetProduct)
            {
                this.txtLoginId.Focus();
                this.txtLoginId.SelectAll();
            }
        }

        internal bool CheckAndPassStep()
        {
            // Returns true and raises ConfirmSuccess only when InitData marked the step passable;
            // otherwise it does nothing and returns false.
            if (this.IsPassStep)
            {
                ConfirmCore();
                return true;
            }
            return false;
        }
    }
}
