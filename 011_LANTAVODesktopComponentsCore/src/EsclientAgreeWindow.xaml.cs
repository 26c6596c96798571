/*
 * Shows a consent dialog before an automatic client install, fills its text from the install
 * request and hands the user's choice back to the caller. The constructor loads the XAML, fills
 * the role and product text through ShowAgree, then places a lazily created protocol page in the
 * spProtocal panel. Each of the two buttons writes an operation log, copies the check box state
 * into TalkNextTimeStatus and sets DialogResult, so a caller using ShowDialog can read both once
 * it returns. The mouse handler only logs and opens one of two portal pages, chosen by the
 * session's area flag.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.Integration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LANTAVO.Desktop.Components.Core
{
    public partial class EsclientAgreeWindow : WindowBase
    {
        /// <summary>
        /// 日志类别名称
        /// </summary>
        private const string LOG_NAME = "EsclientAgreeWindow";

        /// <summary>
        /// 当前控件
        /// </summary>
        private UserControl _currentCtrl = null;

        /// <summary>
        /// _installPage_Protocal
        /// </summary>
        private InstallPage_Protocal _installPage_Protocal = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="EsclientAgreeWindow" /> class.
        /// </summary>
        /// <param name="installInfo"></param>
        /// <param name="owner">The owner.</param>
        public EsclientAgreeWindow(InstallInfo installInfo, Window owner)
        {


            // InitializeComponent has to run before ShowAgree, because ShowAgree writes into the
            // named Run elements that the XAML creates.
            this.InitializeComponent();
            if (owner != null)
            {
                // A null owner leaves the dialog without an owner window.
                this.Owner = owner;
            }
            ShowAgree(installInfo);
            this.InitCtrl();
            // If the resource is missing or is not a string, the as cast gives null for the title.
            this.Title = this.TryFindResource("EsclientInstallTitle") as string;

        }

        /// <summary>
        /// Gets the _installPage_Protocal.
        /// </summary>
        /// <value>The _installPage_Protocal.</value>
        private InstallPage_Protocal InstallPage_Protocal
        {
            get
            {
                // The page is created on first read, and every later read returns that same
                // instance.
                if (null == this._installPage_Protocal)
                {
                    this._installPage_Protocal = new InstallPage_Protocal();
                }
                return this._installPage_Protocal;
            }
        }

        /// <summary>
        /// 数据是否认准
        /// </summary>
        public bool TalkNextTimeStatus { get; set; }

        /// <summary>
        /// Builds the role list, product list and warning text. installInfo and both of its lists
        /// are read without null checks, so none of them may be null.
        /// </summary>
        public void ShowAgree(InstallInfo installInfo)
        {
            List<ProductInfo> productInfoList = installInfo.ProductInfoList;
            List<MachineRoleInfoBase> machineRoleInfoList = installInfo.MachineRoleInfoList;
            bool containDB = false;
            //角色-非国际化
            var sbRoleContent = new StringBuilder();
            // Only APServer and DBServer roles add text, and null entries and other role types are
            // skipped. Example: [APServer, null, DBServer] gives the AP name, "、", then the DB
            // name, and sets containDB.
            foreach (var mri in machineRoleInfoList)
            {
                if (mri != null)
                {
                    var roleType = mri.MachineRoleType;
                    if (roleType == MachineRoleType.APServer)
                    {
                        // The separator goes in only after some text already exists, so the list
                        // never starts with one.
                        if (sbRoleContent.Length > 0)
                        {
                            sbRoleContent.Append("、");
                        }
                        sbRoleContent.Append(this.TryFindResource("APRoleName"));
                    }

                    else if (roleType == MachineRoleType.DBServer)
                    {
                        containDB = true;
                        if (sbRoleContent.Length > 0)
                        {
                            sbRoleContent.Append("、");
                        }
                        sbRoleContent.Append(this.TryFindResource("DBRoleName"));
                    }
                }
            }

            //产品-国际化
            var sbProductCategory = new StringBuilder();
            // The session language picks the localized category text for each product.
            string currentLanguage = LANTAVO.Desktop.Core.Session.UserSession.Current.Language;
            foreach (var productInfo in productInfoList)
            {
                // Products are joined with commas, so two products give "A,B". An empty list gives
                // an empty string.
                if (sbProductCategory.Length > 0)
                {
                    sbProductCategory.Append(",");
                }
                sbProductCategory.Append(productInfo.GetCurrentLanguageProductCategory(currentLanguage));
            }

            string productCategory = sbProductCategory.ToString();
            // The same category string fills two separate runs of the agreement text.
            runProductContent1.Text = productCategory;
            //如果不包含DB安装。则第二段content改变
            if (!containDB)
            {
                // With no database role, the warning run is replaced by an alternative resource
                // text. When a database role is present, the text from the XAML stays.
                runWarningContent.Text = this.TryFindResource("agreeContent2_3_1") as string;
            }
            runRoleList.Text = sbRoleContent.ToString();
            runProductContent2.Text = productCategory;
        }

        //NoThanks button click event.
        private void btnNoThanks_Click(object sender, RoutedEventArgs e)
        {
            // The log records the raw check box state as it was when the button was clicked.
            writeLog("EsClient Auto Agree to NoThanks-" + this.chbTalkNextTime.IsChecked);
            this.SetTalkNextTime();
            // TalkNextTimeStatus is set first, so the caller can read it after ShowDialog returns
            // false.
            this.DialogResult = false;
        }

        //protocal 记录数据
        private void SetTalkNextTime()
        {
            // IsChecked is a bool?, so only an explicit false gives false. Checked and
            // indeterminate (null) both give true.
            if (this.chbTalkNextTime.IsChecked == false)
            {
                this.TalkNextTimeStatus = false;
            }
            else
            {
                this.TalkNextTimeStatus = true;
            }
        }

        //Install button click event.
        private void btnIInstall_Click(object sender, RoutedEventArgs e)
        {
            writeLog("EsClient Auto Agree to Inatall" + this.chbTalkNextTime.IsChecked);
            this.SetTalkNextTime();
            // Same order as the other button, but ShowDialog returns true here.
            this.DialogResult = true;
        }

        private void go_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            writeLog("EsClient Auto Agree go ITMS");
            // IsCNArea picks which of the two portal addresses Process.Start opens.
            if (LANTAVO.Desktop.Core.Session.UserSession.Current.IsCNArea)
            {
                Process.Start("http://cn.itms-portal.example");
            }
            else {
                Process.Start("http://itms-portal.example");
            }
        }

        /// <summary>
        /// Inits the control.
        /// </summary>
        private void InitCtrl()
        {
            // Both reads of the property return the same lazily created instance, which is added
            // to the panel and recorded as the current control.
            UserControl protocolPage = this.InstallPage_Protocal;
            this.spProtocal.Children.Add(this.InstallPage_Protocal);
            this._currentCtrl = protocolPage;
        }

        //--埋点--
        private void writeLog(string content)
        {
            // Each log entry is prefixed with the customer service code, so code "S1" and content
            // "X" give "S1-X". It is written under this window's category with a fixed action
            // title.
            content = LANTAVO.Desktop.Core.ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode + "-" + content;
            RestfulService.Record.RecordLogWriteHelper.AddOperationLog(
                content,
                "EsClient Auto Install Result",
                LOG_NAME,
                null,
                true);
        }
    }
}
