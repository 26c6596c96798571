/*
 * A command that switches the shell to the Search module, checks the customer state, and opens a
 * knowledge search. It parses Args into op, opid, kbid and datasource values and builds a
 * UserInfoParameter snapshot from ApplicationContext.Current. These go to KnowledgeSearchCore.Run.
 * When Run returns false, it logs the navigation and launches the search executable from the
 * Shared folder. For that launch it appends show-detail, knowledge id, user id, Base64 user name,
 * access token and product code options to the raw Args. The product code is taken from
 * UserSession.Current.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

using LANTAVO.Desktop.Components.Core;
using KnowledgeSearch = LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows;
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.Shell.Commands
{
    /// <summary>
    /// Search命令
    /// </summary>
    class SearchCommand : CommandBase
    {
        #region 常量

        /// <summary>
        /// 搜索共享文件夹
        /// </summary>
        private const string SHARED_FOLDER_NAME = @"Shared";

        /// <summary>
        /// 搜索executable名称
        /// </summary>
        private const string SEARCH_EXE = @"LANTAVO.Desktop.Client.Search.exe";

        /// <summary>
        /// 日志名称
        /// </summary>
        private const string LOG_NAME = "Shell";
        #endregion

        #region 成员变量
        /// <summary>
        /// 子进程服务。
        /// </summary>
        private ISubProcessService _subProcessSrv = null;
        #endregion

        #region 属性
        /// <summary>
        /// Fetches the SubProcessService singleton on first access and caches it; the launch at the
        /// end of InternalExecute goes through this property.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }
        #endregion

        /// <summary>
        /// Each command instance gets its own search core, created when the command is constructed.
        /// </summary>
        private KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="args"></param>
        public SearchCommand(string args)
        {
            // The command type and raw argument string are kept on the base class for later
            // execution.
            this.CommandType = ApplicationCommandType.Search;
            this.Args = args;
        }
        #endregion

        #region 重写
        /// <summary>
        /// 执行命令
        /// </summary>
        public override void InternalExecute(System.Windows.Window owner = null)
        {
            // The owner parameter is not passed on, and this method does not use it anywhere.
            base.InternalExecute(null);

            #region 触发导航模块切换事件
            if (this.ModuleNavigateRequired != null)
            {
                // Raises navigation to the Search module, since this command opens the search.
                ModuleNavigateRequired(this, new ModuleNavigateEventArgs()
                {
                    ModuleName = ModuleNames.Search
                });
            }
            #endregion

            ISubProcessService subProcessSrv = Core.Services.Process.SubProcessService.Instance;

            ApplicationContext appcontext = ApplicationContext.Current;

            #region 检查客户状态

            // A non-empty result blocks the search, and nothing is parsed or launched after the
            // warning.
            string checkResult = appcontext.CheckCustomerState(false);
            if (!string.IsNullOrWhiteSpace(checkResult))
            {
                ScpMessageBox.Show(checkResult, System.Windows.MessageBoxImage.Warning);
                return;
            }
            #endregion

            // Splitting on single spaces always yields at least one element, so CommandLine.Parse
            // is always reached; repeated spaces produce empty entries in the array.
            var args = this.Args.Split(new char[] { ' ' });
            CommandArgs cmdArgs = (args.Length > 0) ? CommandLine.Parse(args) : null;
            //运行查询窗口
            //  kbshare -op kbshare -opid 1 -kbid 2
            //  kbshare -op kbshare -opid 1
            //  kbshare -op kbdetail -opid 1
            string op = ((cmdArgs != null) && cmdArgs.ArgPairs.ContainsKey("op")) ? cmdArgs.ArgPairs["op"] : "";
            // Each option missing from the parsed pairs becomes an empty string, which later
            // selects the default branches.
            string opid = ((cmdArgs != null) && cmdArgs.ArgPairs.ContainsKey("opid")) ? cmdArgs.ArgPairs["opid"] : "";
            string kbid = ((cmdArgs != null) && cmdArgs.ArgPairs.ContainsKey("kbid")) ? cmdArgs.ArgPairs["kbid"] : "";
            string sourceArg = ((cmdArgs != null) && cmdArgs.ArgPairs.ContainsKey("datasource")) ? cmdArgs.ArgPairs["datasource"] : "";

            UserInfoParameter pointArg;
            // Throws if the context's UserBasicInfo or CustomerBasicInfo is null, because the
            // snapshot reads their members directly.
            SetUserInfoParameter(out pointArg);

            // The open type is 分享 only when op is exactly "kbshare", with an ordinal,
            // case-sensitive match; any other value, including empty, gives 查询. The executable
            // launch below runs only when Run returns false.
            if (!this.knowledgeSearchCore.Run(KnowledgeSourceType.KCCCommonKnowledgeSource, KnowledgeSearch.ModuleType.Search, appcontext.AccessToken, !string.IsNullOrWhiteSpace(op) && op.Equals("kbshare") ? KnowledgeSearch.OpenType.分享 : KnowledgeSearch.OpenType.查询, opid, kbid, "", "", pointArg, sourceArg, "scp_session"))
            {
                // 记录操作日志
                string userName = string.Empty;
                // The nickname is used only for the -username option; without user info that
                // option is left out.
                UserBasicInfo userBasicInfo = appcontext.UserBasicInfo;
                if (userBasicInfo != null)
                {
                    userName = userBasicInfo.NickName;
                }
                RecordLogWriteHelper.AddOperationLog(ModuleNames.Search, OperateType.导航.ToString(), LOG_NAME);

                // Starts from the raw Args, so the caller's options are kept and the new ones are
                // appended after them.
                var argsStr = new StringBuilder(this.Args);

                // For Args "kbshare -op kbshare -opid 1 -kbid 2", this appends " -showdetail Y -ki
                // 2"; with op "kbdetail" only " -showdetail N" is appended, and kbid is never
                // added.
                if (!string.IsNullOrWhiteSpace(op) && op.Equals("kbshare"))
                {
                    argsStr.Append(" -showdetail Y");
                    if (!string.IsNullOrWhiteSpace(kbid))
                    {
                        argsStr.Append(" -ki ");
                        argsStr.Append(kbid);
                    }
                }
                else
                {
                    argsStr.Append(" -showdetail N");
                }

                string userId = appcontext.UserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    argsStr.Append(" -u ");
                    argsStr.Append(userId);
                }
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    argsStr.Append(" -username ");
                    // Base64 output contains no spaces, so a nickname with spaces or non-ASCII
                    // characters stays one argument on the space-separated command line.
                    argsStr.Append(Base64Helper.EncodeBase64(Encoding.UTF8, userName));
                }

                string accessToken = appcontext.AccessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    argsStr.Append(" -at ");
                    argsStr.Append(accessToken);
                }

                string productCode = string.Empty;
                UserSession session = Core.Session.UserSession.Current;
                if (session != null)
                {
                    // The product code comes from UserSession here, unlike the snapshot, which
                    // reads ApplicationContext; with no session the -product option is left out.
                    productCode = session.CustomerBasicInfo.ProductInfo.ProductCode;
                }

                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    argsStr.Append(" -product ");
                    argsStr.Append(productCode);
                }

                string directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
                string outMsg;

                // The Shared folder is also the working directory; on failure the service's
                // message is shown as an error.
                if (!this.SubProcessSrv.OpenWithParams(Path.Combine(directoryPath, SEARCH_EXE), argsStr.ToString(), directoryPath, out outMsg))
                {
                    ScpMessageBox.Show(outMsg, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Copies values into newly created objects rather than passing the context's own objects,
        /// and always marks the user as not service-provider staff.
        /// </summary>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            userInfoParameter = new UserInfoParameter();
            ApplicationContext customer = ApplicationContext.Current;
            userInfoParameter.userId = customer.UserBasicInfo.UserId;
            userInfoParameter.accessToken = customer.AccessToken;
            userInfoParameter.userName = customer.UserBasicInfo.UserName;
            userInfoParameter.userNickName = customer.UserBasicInfo.NickName;
            userInfoParameter.isServiceProviderStaff = false;
            // Sid and Eid are converted to strings for the parameter.
            userInfoParameter.sid = customer.Sid.ToString();
            userInfoParameter.eid = customer.Eid.ToString();
            userInfoParameter.serviceCode = customer.CustomerBasicInfo.CustomerServiceCode;
            userInfoParameter.language = ApplicationContext.Current.Language;
            userInfoParameter.connectArea = ApplicationContext.Current.ConnectArea;
            userInfoParameter.serviceRegion = ApplicationContext.Current.ServiceRegion;
            userInfoParameter.machineRegion = ApplicationContext.Current.MachineRegion;
            // Only the product code and category are copied into the new ProductInfo.
            ProductInfo productInfo = new ProductInfo();
            productInfo.ProductCode = ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode;
            productInfo.ProductCategory = ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = productInfo;

            var app = System.Windows.Application.Current;
            if (app != null)
            {
                var properties = app.Properties;
                LoginLog loginLog = null;
                // LoginId is set only when the application properties hold a "loginLog" entry; a
                // null entry gives an empty string, and a missing entry leaves LoginId unset.
                if (properties.Contains("loginLog"))
                {
                    loginLog = (LoginLog)properties["loginLog"];
                    userInfoParameter.LoginId = (loginLog != null) ? loginLog.LoginId : "";
                }
            }

            // Only the service code, staff fields, expiry date and contract state are carried over
            // from the customer info.
            CustomerBasicInfo basicCustomer = new CustomerBasicInfo ();
            basicCustomer.CustomerServiceCode = ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode;
            basicCustomer.ServiceStaffWorkNo = ApplicationContext.Current.CustomerBasicInfo.ServiceStaffWorkNo;
            basicCustomer.ServiceStaffName = ApplicationContext.Current.CustomerBasicInfo.ServiceStaffName;
            basicCustomer.ServiceStaffId = ApplicationContext.Current.CustomerBasicInfo.ServiceStaffId;
            basicCustomer.ExprityDate = ApplicationContext.Current.CustomerBasicInfo.ExprityDate;
            basicCustomer.ContractState = ApplicationContext.Current.CustomerBasicInfo.ContractState;
            userInfoParameter.customerBasicInfo = basicCustomer;

            // Only nickname, ID, user name, cellphone and mail are carried over from the user
            // info.
            UserBasicInfo userBasicInfo = new UserBasicInfo();
            userBasicInfo.NickName = ApplicationContext.Current.UserBasicInfo.NickName;
            userBasicInfo.UserId = ApplicationContext.Current.UserBasicInfo.UserId;
            userBasicInfo.UserName = ApplicationContext.Current.UserBasicInfo.UserName;
            userBasicInfo.Cellphone = ApplicationContext.Current.UserBasicInfo.Cellphone;
            userBasicInfo.Mail = ApplicationContext.Current.UserBasicInfo.Mail;
            userInfoParameter.userBasicInfo = userBasicInfo;
        }
        #endregion
    }
}
