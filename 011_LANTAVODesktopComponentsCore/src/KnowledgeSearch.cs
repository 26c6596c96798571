/*
 * Launches the ServiceCloudButler knowledge-search tool as a child process, installing it first
 * through the downloader when its executable is missing under baseDir. Run and RunDownloadEXE
 * follow one order: reject old-app mode, resolve baseDir with FindBaseDir, test CheckIsInstall,
 * then start either the downloader (DownloadEXE, OnlyDownloadEXE) or the tool itself
 * (ShowKnowledgeSearch). KnowledgeSearchParam builds the space-separated key=value command line.
 * That line is used for the tool directly, or Base64-encoded as the downloader's -sp value.
 * ShowKnowledgeWindowByUrl turns a URL query into such a call and falls back to a separate search
 * executable when Run returns false. UserInfoParameter carries session data serialized into that
 * command line, and OpenBrowser opens links in a browser picked by a helper.
 */
using Microsoft.Win32;
using System.Web;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// 知识库搜索小工具
    /// </summary>
    public class KnowledgeSearchCore
    {
        private const string LOG_NAME = "ServiceCloudButler";
        private const string DOWNLOAD_EXE = "LANTAVO.Desktop.Client.Downloader.exe";
        private const string SERVICECLOUDBUTLER_EXE = "ServiceCloudButler.exe";
        /// <summary>
        /// Names without the .exe suffix are the form Process.GetProcessesByName matches in
        /// CloseEXE; SERVICECLOUDBUTLER also serves as log label, folder name and the downloader's
        /// -fn value.
        /// </summary>
        private const string SERVICECLOUDBUTLER = "ServiceCloudButler";
        private const string DOWNLOADER = "LANTAVO.Desktop.Client.Downloader";
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        private const string SHARED = "Shared";
        /// <summary>
        /// Prefix of the versioned subfolders that FindServiceCloudButlerVersion scans, e.g. a
        /// folder app-2.1 yields version 2.1.
        /// </summary>
        private const string APP = "app-";

        #region create ISubProcessService

        /// <summary>
        /// 通过子进程方式打开知识库工具的服务.
        /// </summary>
        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// 获取或设置注入的通过子进程方式打开知识库工具的服务
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                // Resolved on first use and cached in _subProcessSrv, so every launch in this
                // class goes through the same service instance.
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }
        #endregion

        #region 设置ServiceCloudButler路径
        /// <summary>
        /// 设置ServiceCloudButler路径
        /// </summary>
        private string baseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "ServiceCloudButler");
        #endregion

        #region 运行.exe
        /// <summary>
        /// 运行ServiceCloudButler
        /// </summary>
        /// <param name="source">查询知识库的来源</param>
        /// <param name="module">打开模块</param>
        /// <param name="usertoken">AccessToken</param>
        /// <param name="op">打开方式</param>
        /// <param name="opid">指定的案件ID或问题ID</param>
        /// <param name="kbcategory">知识库分类</param>
        /// <param name="kbkeyword">搜索关键字</param>
        /// <param name="ui">登录用户信息</param>
        /// <param name="dataSource">独立问答平板数据源 Y（中文版）|N（国际版独立部署环境）|G（国际版公有云环境）</param>
        /// <param name="sessionKey">进度通知父进程唯一键</param>
        public bool Run(KnowledgeSourceType source, KnowledgeSearch.ModuleType module, string usertoken, KnowledgeSearch.OpenType op, String opid, string kbid, string kbcategory, String kbkeyword, UserInfoParameter ui, string dataSource = "", string sessionKey = "scp_session")
        {
            // Question marks are stripped from the keyword before anything else, so kbkeyword must
            // not be null; e.g. "how to?" becomes "how to".
            kbkeyword = kbkeyword.Replace("?", "");
            // In old-app mode nothing is launched and false is returned, which lets
            // ShowKnowledgeWindowByUrl fall back to the separate search program.
            if (CheckIsRunByOldApp())
            {
                return false;
            }
            // baseDir must be resolved before CheckIsInstall and the launch methods, because all
            // of them build their paths from it.
            FindBaseDir();
            if (!CheckIsInstall())
            {
                // Any downloader processes still running are killed before a new one is started
                // with the search parameters.
                CloseEXE(DOWNLOADER);
                return DownloadEXE(source, module, usertoken, op, opid, kbid, kbcategory, kbkeyword, ui, sessionKey, dataSource);
            }
            // Already installed: the tool is started directly with the same parameters.
            return ShowKnowledgeSearch(source, module, usertoken, op, opid, kbid, kbcategory, kbkeyword, ui, sessionKey, dataSource);
        }

        /// <summary>
        /// Install-only counterpart of Run: it starts a background download without opening the
        /// tool, and returns true at once when ServiceCloudButler.exe already exists.
        /// </summary>
        public bool RunDownloadEXE(string sessionKey = "scp_session")
        {
            if (CheckIsRunByOldApp())
            {
                return false;
            }
            FindBaseDir();
            if (!CheckIsInstall())
            {
                CloseEXE(DOWNLOADER);                
                return OnlyDownloadEXE(sessionKey);
            }
            return true;
        }

        /// <summary>
        /// 知识库搜索参数
        /// </summary>
        /// <param name="source">查询知识库的来源</param>
        /// <param name="module">打开模块</param>
        /// <param name="usertoken">AccessToken</param>
        /// <param name="op">打开方式</param>
        /// <param name="opid">指定的案件ID或问题ID</param>
        /// <param name="kbcategory">知识库分类</param>
        /// <param name="kbkeyword">搜索关键字</param>
        /// <param name="ui">登录用户信息</param>
        /// <param name="dataSource">独立问答平板数据源 Y（中文版）|N（国际版独立部署环境）|G（国际版公有云环境）</param>
        public string KnowledgeSearchParam(KnowledgeSourceType source, KnowledgeSearch.ModuleType module, string usertoken, KnowledgeSearch.OpenType op, String opid, string kbid, string kbcategory, String kbkeyword, UserInfoParameter ui, string dataSource)
        {
            // Produces one space-separated string of key=value pairs, so no raw value may contain
            // spaces. Free text (keyword, user info, API address) is Base64-encoded, and the
            // optional ids are dropped when IsSingleToken rejects them. Example: source PAD,
            // module SCP, token t1, op CCS, no ids, blank category and keyword give "source=PAD
            // module=SCP token=t1 op=CCS kbcategory=  ui=... escloud=...".
            kbkeyword = kbkeyword.Replace("?", "");
            StringBuilder param = new StringBuilder();// 安装成功后执行的命令行 
			param.Append("source=");
            param.Append(source.ToString());// 来源类型
            param.Append(" module=");
            param.Append(module.ToString());// 打开模块
            param.Append(" token=");
            param.Append(usertoken);// 用户TOKEN 
            param.Append(" op=");
            param.Append(op.ToString());
            if (!string.IsNullOrWhiteSpace(opid) && IsSingleToken(opid))
            {
                param.Append(" opid=");
                param.Append(opid);// 案件ID或问题ID
            }
            if (!string.IsNullOrWhiteSpace(kbid) && IsSingleToken(kbid))
            {
                param.Append(" kbid=");
                param.Append(kbid);
            }
            if (!string.IsNullOrWhiteSpace(kbcategory))
            {
                param.Append(" kbcategory=");
                param.Append(kbcategory);// 知识库分类
            }
            else
            {
                // kbcategory is always emitted; when blank the pair is "kbcategory=" followed by a
                // space, so the key is present with no value.
                param.Append(" kbcategory= ");
            }
            if (!string.IsNullOrWhiteSpace(kbkeyword))
            {
                param.Append(" kbkeyword=");
                // Omitted entirely when blank; otherwise Base64-encoded so spaces in the search
                // text cannot split the argument.
                param.Append(Base64Helper.EncodeBase64(kbkeyword));
            }
			if (!string.IsNullOrWhiteSpace(dataSource) && IsSingleToken(dataSource))
            {
                param.Append(" dataSource=");
                param.Append(dataSource);// 独立问答平板数据源 Y（中文版）|N（国际版独立部署环境）|G（国际版公有云环境） 
            }
            param.Append(" ui=");
            // The whole UserInfoParameter built by SetUserInfoParameter is serialized to JSON and
            // Base64-encoded as one token.
            param.Append(Base64Helper.EncodeBase64(JsonHelper.SerializeObject(ui)));// 登录用户信息
            param.Append(" escloud=");
            param.Append(Base64Helper.EncodeBase64(ApplicationParameter.EsCloudApi_V2));
            return param.ToString();

        }

        /// <summary>
        /// 判断值能否作为单个命令行参数传递（不含空白或引号）
        /// </summary>
        private static bool IsSingleToken(string value)
        {
            // Checks every character. An empty string passes, which is why callers test
            // IsNullOrWhiteSpace first. Example: 12345 is accepted, while 12 345 or any value
            // containing a double quote is rejected.
            foreach (char c in value)
            {
                if (char.IsWhiteSpace(c) || c == '"')
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region 判断是否是用老模式运行和是否已经安装  

        public bool CheckIsRunByOldApp()
        {
            // Returns false only on Windows major version 6 or later with UseOldAppMode off. An
            // older OS or the configuration flag forces old mode, in which Run and RunDownloadEXE
            // do nothing and return false.
            if (Environment.OSVersion.Version.Major >= 6 && !SystemConfigManager.Instance.SystemConfig.UseOldAppMode)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Installation is judged solely by ServiceCloudButler.exe existing in baseDir, so
        /// FindBaseDir must run first for a Runtime layout to be honoured.
        /// </summary>
        public bool CheckIsInstall()
        {
            // 判断工具是否已经安装
            if (File.Exists(Path.Combine(baseDir, SERVICECLOUDBUTLER_EXE)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据动态查找目录
        /// </summary>
        public void FindBaseDir()
        {
            // Starts from the process working directory, not the application base directory.
            // Without a Runtime segment, baseDir keeps its initial value, the ServiceCloudButler
            // folder beside the base directory.
            string runtimePath = Environment.CurrentDirectory;
            // The substring test only gates the walk; a folder such as RuntimeTools passes it but
            // never matches the exact name checked below.
            if (!string.IsNullOrWhiteSpace(runtimePath) && runtimePath.Contains("Runtime"))
            {
                // Walks up one parent at a time until a segment is exactly Runtime. If none
                // matches, GetDirectoryName returns null past the root, ending the loop with
                // baseDir unchanged. Example: C:\A\Runtime\bin stops at C:\A\Runtime and sets
                // baseDir to C:\A\Runtime\..\ServiceCloudButler.
                while (!string.IsNullOrEmpty(runtimePath))
                {
                    if (Path.GetFileName(runtimePath) == "Runtime")
                    {
                        break;
                    }
                    runtimePath = Path.GetDirectoryName(runtimePath);
                }
                if (!string.IsNullOrEmpty(runtimePath))
                {
                    baseDir = Path.Combine(runtimePath, "..", SERVICECLOUDBUTLER);
                }
            }
        }

        #endregion

        #region 下载EXE

        /// <summary>
        /// Looks for the downloader in the application base directory first, then in a subfolder
        /// named Shared, compared case-insensitively.
        /// </summary>
        private string FindDownLoadEXEPath()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            if (File.Exists(Path.Combine(path, DOWNLOAD_EXE)))
            {
                return path;
            }
            else
            {
                string[] subDirs = Directory.GetDirectories(path);
                ArrayList versionList = new ArrayList();
                foreach (string subDir in subDirs)
                {
                    versionList.Add(Path.GetFileNameWithoutExtension(subDir));
                }
                foreach (object version in versionList)
                {
                    if (SHARED.ToUpper().Equals(version.ToString().ToUpper()))
                    {
                        path = Path.Combine(path, SHARED);
                        if (File.Exists(Path.Combine(path, DOWNLOAD_EXE)))
                        {
                            return path;
                        }
                    }
                }
            }
            // If neither place holds the downloader, the returned directory lacks it and may
            // already point at Shared; DownloadEXE and OnlyDownloadEXE check File.Exists again and
            // return false in that case.
            return path;
        }
        /// <summary>
        /// 下载EXE
        /// </summary>
        public bool DownloadEXE(KnowledgeSourceType source, KnowledgeSearch.ModuleType module, string usertoken, KnowledgeSearch.OpenType op, string opid, string kbid, string kbcategory, string kbkeyword, UserInfoParameter ui, string sessionKey, string dataSource)
        {
            // 安装成功后执行的命令行 
            string param = KnowledgeSearchParam(source, module, usertoken, op, opid, kbid, kbcategory, kbkeyword, ui, dataSource);

            // The downloader receives flag/value pairs. Paths, the download URL and the nested
            // search parameters are Base64-encoded so each stays one token, while -sessionKey, -bg
            // and -fn are passed raw.
            string downLoadeEXEPath = FindDownLoadEXEPath();
            StringBuilder args = new StringBuilder();
            args.Append(" -sessionKey ");
            args.Append(sessionKey); // 父进程唯一键
            args.Append(" -dl ");
            args.Append(Base64Helper.EncodeBase64(LANTAVO.Common.ApplicationParameter.ServiceCloudButlerDownloadURL)); // web install目录
            args.Append(" -df ");// 临时下载目录
            // Downloads are staged in a fixed folder under the user's temp directory, created here
            // if absent.
            string tempDirectory = Path.Combine(Path.GetTempPath(), "SCPZentelix");
            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(tempDirectory);
            }
            args.Append(Base64Helper.EncodeBase64(tempDirectory));

            args.Append(" -uf ");
            // -uf is the parent of baseDir, the folder holding the ServiceCloudButler directory;
            // -se is the executable path paired with the -sp search string.
            args.Append(Base64Helper.EncodeBase64(Path.Combine(baseDir, "..")));
            args.Append(" -se ");
            args.Append(Base64Helper.EncodeBase64(Path.Combine(baseDir, SERVICECLOUDBUTLER_EXE)));
            args.Append(" -sp ");
            args.Append(Base64Helper.EncodeBase64(param));
            args.Append(" -bg ");
            args.Append("false");
            args.Append(" -lg ");
            // -lg carries the Base64 of ServiceCloudButler$DownloadAndRun; OnlyDownloadEXE sends
            // $Download instead.
            args.Append(Base64Helper.EncodeBase64(SERVICECLOUDBUTLER + "$" + OperateType.DownloadAndRun.ToString()));
            args.Append(" -fn ");
            args.Append(SERVICECLOUDBUTLER);
            // A missing downloader returns false silently, while a failed launch shows the error
            // in a message box before returning false. The child's working directory is baseDir.
            if (File.Exists(Path.Combine(downLoadeEXEPath, DOWNLOAD_EXE)))
            {
                LogHelper.OperationLog(LOG_NAME, Path.Combine(downLoadeEXEPath, DOWNLOAD_EXE));
                string error;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(downLoadeEXEPath, DOWNLOAD_EXE), args.ToString(), baseDir, out error))
                {
                    Control.ScpMessageBox.Show(error, System.Windows.MessageBoxImage.Error);
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same argument scheme as DownloadEXE but without -se and -sp, with -bg true and
        /// -ie false. The full command line is logged, and launch errors go to the exception log
        /// instead of a message box.
        /// </summary>
        public bool OnlyDownloadEXE(string sessionKey = "scp_session")
        {
            string downLoadeEXEPath = FindDownLoadEXEPath();
            StringBuilder args = new StringBuilder();
            args.Append(" -sessionKey ");
            args.Append(sessionKey); // 父进程唯一键
            args.Append(" -dl ");
            args.Append(Base64Helper.EncodeBase64(LANTAVO.Common.ApplicationParameter.ServiceCloudButlerDownloadURL)); // web install目录 
            args.Append(" -df ");// 临时下载目录
            string tempDirectory = Path.Combine(Path.GetTempPath(), "SCPZentelix");
            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(tempDirectory);
            }
            args.Append(Base64Helper.EncodeBase64(tempDirectory));

            args.Append(" -uf ");
            args.Append(Base64Helper.EncodeBase64(Path.Combine(baseDir, "..")));

            args.Append(" -bg ");
            args.Append("true");
            args.Append(" -ie ");// 是否运行安装
            args.Append("false");
            args.Append(" -lg ");
            args.Append(Base64Helper.EncodeBase64(SERVICECLOUDBUTLER + "$" + OperateType.Download.ToString()));
            args.Append(" -fn ");
            args.Append(SERVICECLOUDBUTLER);
            if (File.Exists(Path.Combine(downLoadeEXEPath, DOWNLOAD_EXE)))
            {
                LogHelper.OperationLog(LOG_NAME, Path.Combine(downLoadeEXEPath, DOWNLOAD_EXE) + " " + args.ToString());
                string error;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(downLoadeEXEPath, DOWNLOAD_EXE), args.ToString(), baseDir, out error))
                {
                    LogHelper.ExceptionLog(LOG_NAME, DOWNLOAD_EXE, error);
                    return false;
                }
                return true;
            }
            return false;
        }

        #endregion 下载EXE End

        #region 打开请求知识库Window

        public bool ShowKnowledgeSearch(KnowledgeSourceType source, KnowledgeSearch.ModuleType module, string usertoken, KnowledgeSearch.OpenType op, string opid, string kbid, string kbcategory, string kbkeyword, UserInfoParameter ui, string sessionKey, string dataSource)
        {
            try
            {
                // Repeats Run's ? removal so direct callers get the same keyword; on an already
                // stripped value it changes nothing.
                kbkeyword = kbkeyword.Replace("?", "");
                string param = KnowledgeSearchParam(source, module, usertoken, op, opid, kbid, kbcategory, kbkeyword, ui, dataSource);
                string exePath = Path.Combine(baseDir, SERVICECLOUDBUTLER_EXE);
                LogHelper.OperationLog(LOG_NAME, exePath);
                string error;
                // Starts ServiceCloudButler.exe from baseDir through OpenWithParamsNoPid. A launch
                // failure is shown in a message box, and any exception in this method, including
                // one from the version lookup, is logged and becomes false.
                if (!SubProcessSrv.OpenWithParamsNoPid(exePath, param, baseDir, out error))
                {
                    Control.ScpMessageBox.Show(error, System.Windows.MessageBoxImage.Error);
                    return false;
                }
                string label = "";
                // The operation-log label carries the newest app-* version found, e.g.
                // ServiceCloudButler(2.1), or the bare name when none is found.
                string version = FindServiceCloudButlerVersion();
                if ("".Equals(version))
                {
                    label = SERVICECLOUDBUTLER;
                }
                else
                {
                    label = SERVICECLOUDBUTLER + "(" + version + ")";
                }
                RecordLogWriteHelper.AddOperationLog(label, OperateType.DownloadAndRun.ToString(), SERVICECLOUDBUTLER, null, false);
                return true;
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog(SERVICECLOUDBUTLER, "KnowledgeSearchError", ex);
                return false;
            }
        }

        #endregion 打开请求知识库Window End

        #region 打开案件、客户问题中需要主动查询知识库Window
        /// <summary>
        /// Turns a URL such as ...?op=kbshare&amp;kbid=7&amp;dataSource=Y into a PAD-sourced Run
        /// call with empty category and keyword; url must be absolute, since new Uri throws
        /// otherwise.
        /// </summary>
        public void ShowKnowledgeWindowByUrl(string url)
        {
            UserSession current = UserSession.Current;

            UserInfoParameter userInfoParameter;
            SetUserInfoParameter(out userInfoParameter, current);

            Uri myUri = new Uri(url);

            var datas = HttpUtility.ParseQueryString(myUri.Query);

            // dataSource is read under its camel-case name first, then under the all-lowercase
            // name.
            string source = string.IsNullOrEmpty(datas.Get("dataSource")) ? datas.Get("datasource") : datas.Get("dataSource");
            // Without an op value, op stays empty and the open type stays CCS.
            string op = string.IsNullOrEmpty(datas.Get("op")) ? "" : datas.Get("op");
            string opid = string.IsNullOrEmpty(datas.Get("opid")) ? "" : datas.Get("opid");
            string kbid = string.IsNullOrEmpty(datas.Get("kbid")) ? "" : datas.Get("kbid");

            long gid = -1;
            long.TryParse(opid, out gid);
            var module = KnowledgeSearch.ModuleType.SCP;
            var openType = KnowledgeSearch.OpenType.CCS;

            string userToken = current.AccessToken;

            if (!String.IsNullOrWhiteSpace(op) && op.Equals("kbshare"))
            {
                openType = KnowledgeSearch.OpenType.kbshare;
            }
            // When Run returns false (old-app mode, downloader missing, or a failed launch), the
            // separate search executable in the application base directory is started instead with
            // dash-style arguments.
            if (!Run(LANTAVO.Desktop.Components.Core.KnowledgeSourceType.PAD, module, userToken, openType, opid, kbid, "", "", userInfoParameter, source))
            {
                String userNickName = string.Empty;
                if (current.UserNickName != null)
                {
                    userNickName = current.UserNickName;
                }
                // This Search entry is logged with the last argument true, whereas
                // ShowKnowledgeSearch logs its entry with false.
                RecordLogWriteHelper.AddOperationLog("Search", OperateType.Search.ToString(), SERVICECLOUDBUTLER, null, true);

                StringBuilder param = new StringBuilder();
                // kbshare requests the detail view and passes the id as -ki only when it is a
                // single token.
                if (!string.IsNullOrWhiteSpace(op) && op.Equals("kbshare"))
                {
                    param.Append(" -showdetail Y");
                    if (!string.IsNullOrWhiteSpace(kbid) && IsSingleToken(kbid))
                    {
                        param.Append(" -ki ");
                        param.Append(kbid);
                    }
                }
                else
                {
                    param.Append(" -showdetail N");// 案件、问题详情跳转来的.记录查询记录。
                }
                string userId = current.UserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    param.Append(" -u ");
                    param.Append(userId);
                }
                if (!string.IsNullOrWhiteSpace(userNickName))
                {
                    param.Append(" -username ");
                    // The nickname is Base64-encoded with explicit UTF-8, while user id, access
                    // token and product code go unencoded and are omitted when blank.
                    param.Append(Base64Helper.EncodeBase64(Encoding.UTF8, userNickName));
                }
                string userAt = current.AccessToken;
                if (!string.IsNullOrWhiteSpace(userAt))
                {
                    param.Append(" -at ");
                    param.Append(userAt);
                }
                string productCode = string.Empty;
                // CustomerBasicInfo and its ProductInfo are dereferenced without checks here and
                // in SetUserInfoParameter, so both must be set on the session.
                productCode = current.CustomerBasicInfo.ProductInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    param.Append(" -product ");
                    param.Append(productCode);
                }
                string appPath = AppDomain.CurrentDomain.BaseDirectory;
                string error;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(appPath, SEARCH_EXE), param.ToString(), appPath, out error))
                {
                    Control.ScpMessageBox.Show(error, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Copies session fields into new UserInfoParameter, ProductInfo, CustomerBasicInfo and
        /// UserBasicInfo objects; isServiceProviderStaff is always false.
        /// </summary>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter, UserSession current)
        {
            userInfoParameter = new UserInfoParameter();
            userInfoParameter.userId = current.UserId;
            userInfoParameter.accessToken = current.AccessToken;
            userInfoParameter.userName = current.UserName;
            userInfoParameter.userNickName = current.UserNickName;
            userInfoParameter.isServiceProviderStaff = false;
            userInfoParameter.sid = current.Sid.ToString();
            userInfoParameter.eid = current.Eid.ToString();
            userInfoParameter.serviceCode = current.CustomerBasicInfo.CustomerServiceCode;
            userInfoParameter.language = current.Language;
            userInfoParameter.connectArea = current.ConnectArea;
            userInfoParameter.serviceRegion = current.ServiceRegion;
            userInfoParameter.machineRegion = current.MachineRegion;
            ProductInfo pi = new ProductInfo();
            pi.ProductCode = current.CustomerBasicInfo.ProductInfo.ProductCode;
            pi.ProductCategory = current.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = pi;

            // LoginId is set only inside a WPF application whose Properties hold a loginLog entry;
            // otherwise it stays null, and a null entry gives an empty string.
            if (System.Windows.Application.Current != null)
            {
                IDictionary properties = System.Windows.Application.Current.Properties;
                LoginLog loginLog = null;
                if (properties.Contains("loginLog"))
                {
                    loginLog = (LoginLog)(properties["loginLog"]);
                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }
            }

            CustomerBasicInfo cbi = new CustomerBasicInfo();
            cbi.CustomerServiceCode = current.CustomerBasicInfo.CustomerServiceCode;
            cbi.ServiceStaffWorkNo = current.CustomerBasicInfo.ServiceStaffWorkNo;
            cbi.ServiceStaffName = current.CustomerBasicInfo.ServiceStaffName;
            cbi.ServiceStaffId = current.CustomerBasicInfo.ServiceStaffId;
            cbi.ExprityDate = current.CustomerBasicInfo.ExprityDate;
            cbi.ContractState = current.CustomerBasicInfo.ContractState;
            userInfoParameter.customerBasicInfo = cbi;

            UserBasicInfo ubi = new UserBasicInfo();
            ubi.NickName = current.UserNickName;
            ubi.UserId = current.UserId;
            ubi.UserName = current.UserName;
            ubi.Cellphone = current.UserCellPhone;
            ubi.Mail = current.UserMail;
            userInfoParameter.userBasicInfo = ubi;
        }
        
        #endregion

        #region 版本控制

        /// <summary>
        /// 从安装目录中读取ServiceCloudButler版本信息
        /// </summary>
        /// <returns></returns>
        private string FindServiceCloudButlerVersion()
        {
            // Picks the greatest name by string CompareTo among baseDir subfolders starting with
            // app- (case-insensitive). Example: app-1.2 and app-1.3 yield 1.3, and no match yields
            // an empty string. Directory.GetDirectories throws when baseDir does not exist.
            string version = "";
            if ("".Equals(baseDir))
            {
                return version;
            }
            string[] subDirs = Directory.GetDirectories(baseDir);
            ArrayList versionList = new ArrayList();
            foreach (string subDir in subDirs)
            {
                versionList.Add(Path.GetFileName(subDir));
            }
            foreach (object subDir in versionList)
            {
                if (subDir.ToString().ToUpper().StartsWith(APP.ToUpper()) && version.CompareTo(subDir.ToString().Replace(APP, "")) < 0)
                {
                    version = subDir.ToString().Replace(APP, "");
                }
            }
            return version;
        }

        /// <summary>
        /// 设置ServiceCloudButler
        /// </summary>
        private void SetKey()
        {
            // 将app名称和版本号写入注册表
            try
            {
                // Writes a value under HKLM in the SCP key, using the Wow6432Node path on a 64-bit
                // OS. If the key is absent, OpenSubKey returns null and the exception that follows
                // is swallowed, like every other exception here.
                string appName = SERVICECLOUDBUTLER;
                string version = SERVICECLOUDBUTLER;
                bool x64 = Environment.Is64BitOperatingSystem;
                string key = "SOFTWARE\\RENBELIX\\SCP";
                if (x64)
                {
                    key = "SOFTWARE\\Wow6432Node\\RENBELIX\\SCP";
                }

                RegistryKey rklm = Microsoft.Win32.Registry.LocalMachine;
                RegistryKey app = rklm.OpenSubKey(key, true);
                app.SetValue(appName, version);
                app.Close();
                rklm.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 获取注册表中ServiceCloudButler
        /// </summary>
        /// <returns></returns>
        private string GetKey()
        {
            // Reads the ServiceCloudButler value from the same key as SetKey; returns an empty
            // string when the value is absent or any step throws.
            string newVersion = "";
            try
            {
                string appName = "ServiceCloudButler";

                bool x64 = Environment.Is64BitOperatingSystem;
                string key = "SOFTWARE\\RENBELIX\\SCP";
                if (x64)
                {
                    key = "SOFTWARE\\Wow6432Node\\RENBELIX\\SCP";
                }

                RegistryKey rklm = Microsoft.Win32.Registry.LocalMachine;
                RegistryKey app = rklm.OpenSubKey(key, true);
                newVersion = app.GetValue(appName) == null ? "" : app.GetValue(appName).ToString();
                app.Close();
                rklm.Close();
            }
            catch (Exception ex)
            {

            }
            return newVersion;
        }
        #endregion 版本控制 END

        #region 处理FormsApplication唯一性
        /// ************************
        /// * 处理FormsApplication唯一性
        /// *************************
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

      
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Finds a top-level window by exact title and brings it to the top of the Z order; does
        /// nothing when no window matches.
        /// </summary>
        public static void bringToFront(string title)
        {
            IntPtr windowHandle = FindWindow(null, title);
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }
            BringWindowToTop(windowHandle);
        }
        #endregion

        #region close exe
        /// <summary>
        /// 关闭进程
        /// </summary>
        /// <param name="exe">关闭类型</param>
        public void CloseEXE(string exe = SERVICECLOUDBUTLER)
        {
            // Kills every running process whose name matches exe, given without the .exe
            // extension; with no argument it targets ServiceCloudButler.
            foreach (Process process in Process.GetProcessesByName(exe))
            {
                process.Kill();
            }
        }
        #endregion
    }

    /// <summary>
    /// 用户信息
    /// 保证和ServiceCloudButler中UserInfoParameter结构一致
    /// </summary>
    public class UserInfoParameter
    {
        /// <summary>
        /// Instances are filled by SetUserInfoParameter and serialized by
        /// JsonHelper.SerializeObject into the ui argument of KnowledgeSearchParam.
        /// </summary>
        public string userId
        {
            get; set;
        }

        public string accessToken
        {
            get; set;
        }
        public string userName
        {
            get; set;
        }
        public string userNickName
        {
            get; set;
        }
        public bool isServiceProviderStaff
        {
            get; set;
        }
        public string sid
        {
            get; set;
        }
        public string eid
        {
            get; set;
        }
        public string serviceCode
        {
            get; set;
        }
        public string language
        {
            get;
            set;
        }
        public string connectArea
        {
            get;
            set;
        }
        public string serviceRegion
        {
            get;
            set;
        }
        public string machineRegion
        {
            get;
            set;
        }
        public ProductInfo currentProductInfo
        {
            get; set;
        }

        public string LoginId
        {
            get; set;
        }

        public CustomerBasicInfo customerBasicInfo
        {
            get; set;
        }

        public UserBasicInfo userBasicInfo
        {
            get; set;
        }
    }

    /// <summary>
    /// Opens a link in a browser chosen by UrlOpenBrowserHelper from a fixed table, or through the
    /// system default handler when no browser is found in the CN area or when starting one fails.
    /// </summary>
    public class OpenBrowser
    {
        private const string LOG_NAME = "OpenBrowser";
        private IDictionary<string, BrowserInfo> _dicBrowser;
        private IDictionary<string, BrowserInfo> DicBrowser
        {
            get
            {
                // Built once on first access: each key maps to a BrowserInfo holding a version and
                // the display name shown in the unsupported-browser message.
                if (_dicBrowser == null)
                {
                    _dicBrowser = new Dictionary<string, BrowserInfo>();
                    _dicBrowser.Add("Google Chrome", new BrowserInfo(new Version("49.0"), "Chrome"));
                    _dicBrowser.Add("Microsoft Edge", new BrowserInfo(new Version("42.0"), "Edge"));
                    _dicBrowser.Add("FIREFOX", new BrowserInfo(new Version("52.9"), "FireFox"));
                    _dicBrowser.Add("OperaStable", new BrowserInfo(new Version("36.0"), "Opera"));
                }
                return _dicBrowser;
            }
        }

        /// <summary>
        /// 通过浏览器打开链接
        /// </summary>
        /// <param name="linkstr">链接字符串</param>
        /// <param name="browserInfo">支持的浏览器名称（英文名|展示名）</param>
        /// <returns></returns>
        public bool OpenLinkByBrowser(string linkstr, out string browserInfo)
        {
            browserInfo = "";
            IDictionary<string, BrowserInfo> dicBrowser = DicBrowser;
            try
            {
                string url;
                // When the helper finds no browser, CN-area users get the link opened by the
                // default handler; everyone else gets false plus the list of supported browsers.
                if (!UrlOpenBrowserHelper.TryGetOpenBrowser(dicBrowser, out url))
                {
                    if (UserSession.Current.IsCNArea)
                    {
                        //没有指定支持的浏览器 通过默认浏览器打开
                        Process.Start(linkstr);
                        LogHelper.OperationLog(LOG_NAME, "Link: " + linkstr);
                        return true;
                    }
                    //国际版 没有指定支持的浏览器 提示
                    StringBuilder s = new StringBuilder("");
                    // Joins entries with 、 in the form DisplayName:Version, e.g.
                    // Chrome:49.0、Edge:42.0, following the dictionary's enumeration order.
                    foreach (var supportedBrowser in dicBrowser.Values)
                    {
                        if (!string.IsNullOrWhiteSpace(s.ToString()))
                        {
                            s.Append("、");
                        }
                        s.Append(supportedBrowser.DisplayName);
                        s.Append(":");
                        s.Append(supportedBrowser.Version.ToString());
                    }
                    browserInfo = s.ToString();
                    return false;
                }
                // url is the browser executable found by the helper, started with the link as its
                // argument.
                Process.Start(url, linkstr);
                LogHelper.OperationLog(LOG_NAME, "Link: " + linkstr);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "Browser Start URL error", ex);
                // Any exception while choosing or starting a browser is logged and the link is
                // retried through the default handler, returning true; an exception from this
                // second start propagates to the caller.
                Process.Start(linkstr);
                return true;
            }
        }

    }
}
