/*
 * Shows one shared knowledge item, found by a share id that the caller sets through the public
 * properties before the window loads. On load it fetches the share list with a five-second wait
 * and closes with a message when nothing comes back. Otherwise it fills in the title, the content
 * and one category icon, and downloads a video preview image into the data folder when the
 * category is "3". The read-detail button sends a user with no user id to the login event; for a
 * logged-in user it checks customer state, contract expiry and product binding, then hands the
 * item to the knowledge search core, or starts the search executable with command-line switches
 * when that returns false. After a hand-off it records a read log, clears the clipboard and
 * closes, and every close clears the clipboard again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Net;
using System.ComponentModel;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.KnowledgeBaseShare;
using LANTAVO.Desktop.RestfulService.KnowledgeBaseShare.Implement;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Shell
{
    /// <summary>
    /// Interaction logic for ShareWindow.xaml
    /// </summary>
    public partial class ShareWindow : WindowBase
    {
        /// <summary>
        /// Share id copied from getshareId on load; it drives the share lookup and the read log,
        /// and is passed to the search core.
        /// </summary>
        private long _shareId;
        /// <summary>
        /// Id of the first item in the share list, set on load and passed as the knowledge id when
        /// details are opened.
        /// </summary>
        private long _knowledgeBaseId;
        private string _knowledgeCategory;
        /// <summary>
        /// Copy of isNewUrl taken on load; only when it is true are the region, kbid and data
        /// source properties copied into their fields.
        /// </summary>
        private bool _isNewUrl;

        /// <summary>
        /// Set by the caller before the window is shown; the Loaded handler reads it once, so later
        /// changes have no effect.
        /// </summary>
        public long getshareId
        {
            get;
            set;
        }

        /// <summary>
        /// When true, the getserviceRegion, getkbid and getdatasource values below are used; like
        /// the share id, they are read only on load.
        /// </summary>
        public bool isNewUrl
        {
            get;
            set;
        }

        public string getserviceRegion
        {
            get;
            set;
        }

        public string getkbid
        {
            get;
            set;
        }

        public string getdatasource
        {
            get;
            set;
        }
        /// <summary>
        /// Supplies the data folder under which downloaded preview images are cached.
        /// </summary>
        private IFolderService _folderService;
        private const string SHARED_FOLDER_NAME = "Shared";
        /// <summary>
        /// Executable started from the Shared folder under the application base directory when the
        /// search core returns false.
        /// </summary>
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        private const string LOG_NAME = "ShareWindow";

        private static readonly object writeLock = new object();

        /// <summary>
        /// Filled in the constructor from the current application context; an empty user id means
        /// no logged-in user, which makes the read-detail button route to login.
        /// </summary>
        private string _userId = "";
        private string _accessToken = "";
        private string _userName = "";
        /// <summary>
        /// Stays empty when there is no user session, and an empty product blocks opening details
        /// with the BindFirst message.
        /// </summary>
        private string _product = "";
        /// <summary>
        /// _serviceRegion and _datasource choose the data source passed to the search core:
        /// _datasource if it is set, otherwise "CN" when the region is "CN", and "TW" for any other
        /// region, including an empty one.
        /// </summary>
        private string _serviceRegion = "";
        private string _kbid = "";
        private string _datasource = "";
        /// <summary>
        /// Open mode passed to the knowledge search core when details are opened.
        /// </summary>
        private LANTAVO.Desktop.Components.Core.KnowledgeSearch.OpenType op = LANTAVO.Desktop.Components.Core.KnowledgeSearch.OpenType.CallWithTarget;
        /// <summary>
        /// One search core per window, used for the in-process attempt before falling back to the
        /// executable.
        /// </summary>
        private KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        /// <summary>
        /// Result of the share lookup; only its first element is displayed and used.
        /// </summary>
        private List<KnowledgeBaseInfo> _knowledgeBaseShareList = new List<KnowledgeBaseInfo>();
        private KnowledgeBaseInfo _knowledgeBaseShare = new KnowledgeBaseInfo();

        private ISubProcessService _subProcessSrv;
        /// <summary>
        /// Takes the shared SubProcessService instance on first use and reuses it afterwards.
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
        /// <summary>
        /// Raised when read-detail is pressed with no logged-in user; the window is hidden before
        /// it and closed right after the handlers return.
        /// </summary>
        public event EventHandler LoginEvent;

        /// <summary>
        /// Captures the user id, token, nickname and product code once, so later changes to the
        /// application context or session are not seen by this window.
        /// </summary>
        public ShareWindow()
        {
            InitializeComponent();

            _userId = ApplicationContext.Current.UserId;
            _accessToken = ApplicationContext.Current.AccessToken;
            if (ApplicationContext.Current.UserBasicInfo != null)
            {
                _userName = ApplicationContext.Current.UserBasicInfo.NickName;
            }

            if (UserSession.Current != null)
            {
                _product = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;
            }

            _folderService = new FolderService();
        }

        /// <summary>
        /// Order matters: the optional URL properties and the share id must be copied before the
        /// lookup, because GetKnowledgeBaseShareList reads _shareId. A missing or empty list and a
        /// null first element both show KnowledgeItemNotExist and close the window.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            _isNewUrl = isNewUrl;
            if (_isNewUrl == true)
            {
                _serviceRegion= getserviceRegion;
                _kbid= getkbid;
                _datasource = getdatasource;
            }
            _shareId = getshareId;
            _knowledgeBaseShareList = GetKnowledgeBaseShareList(_shareId);
            if (_knowledgeBaseShareList != null && _knowledgeBaseShareList.Count > 0)
            {
                KnowledgeBaseInfo knowledgeBase = _knowledgeBaseShareList[0];
                if (knowledgeBase == null)
                {
                    ScpMessageBox.Show(TryFindResource("KnowledgeItemNotExist") as string, MessageBoxImage.Asterisk);
                    this.Close();
                    return;
                }
                _knowledgeBaseId = knowledgeBase.KnowledgeBaseId;
                // Only category "3" starts the preview download; the returned local path is not
                // used here.
                if (knowledgeBase.KnowledgeBaseCategory == "3")
                {
                    GetPreviewImageFile(knowledgeBase.PreviewImageFileName);
                }

                // One of the three icons shows for categories "0", "1" and "3"; any other category
                // leaves all three collapsed.
                img_qa.Visibility = knowledgeBase.KnowledgeBaseCategory == "0" ? Visibility.Visible : Visibility.Collapsed;
                img_tw.Visibility = knowledgeBase.KnowledgeBaseCategory == "1" ? Visibility.Visible : Visibility.Collapsed;
                img_video.Visibility = knowledgeBase.KnowledgeBaseCategory == "3" ? Visibility.Visible : Visibility.Collapsed;
                // The title text is later reused as the search text for the search core and the
                // -st switch, so it must hold the item title.
                txtTitle.ToolTip = txtTitle.Text = knowledgeBase.Title;
                txtContent.ToolTip = txtContent.Text = knowledgeBase.Content;
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("KnowledgeItemNotExist") as string, MessageBoxImage.Asterisk);
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Caches the preview under the data folder as "preImg_" plus the URL's file name, so
        /// opening the same file again skips the download; a URL ending in a.png becomes
        /// preImg_a.png in the data folder. It returns the local path at once even while the
        /// download is still running, or an empty string for a blank URL.
        /// </summary>
        private string GetPreviewImageFile(string fileUrlName)
        {
            if (!string.IsNullOrWhiteSpace(fileUrlName))
            {
                var imgName = GetFileName(Path.Combine(_folderService.GetDataFolder(), "preImg_" + Path.GetFileName(fileUrlName)));
                if (!File.Exists(imgName))
                {
                    WebClient webClient = new WebClient();
                    // Dispatcher.Invoke moves the image load to the window's thread whichever
                    // thread raises the completion event.
                    webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
                    {
                        if (!e.Cancelled && e.Error == null)
                        {
                            webClient.Dispose();
                            this.Dispatcher.Invoke(() =>
                            {
                                this.img_video.Source = IconUtils.ReadImageFromFile(imgName);
                            });
                        }
                        else
                        {
                            // On failure or cancellation the image is read from the original URL
                            // instead of the local file.
                            webClient.Dispose();
                            imgName = fileUrlName;
                            this.Dispatcher.Invoke(() =>
                            {
                                this.img_video.Source = IconUtils.ReadImageFromFile(imgName);
                            });
                        }
                    };
                    // The download runs asynchronously; the image is set only in the completion
                    // handler above.
                    webClient.DownloadFileAsync(new Uri(fileUrlName), imgName);
                }
                else
                {
                    // The cached file already exists, so it is shown directly without downloading.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.img_video.Source = IconUtils.ReadImageFromFile(imgName);
                    });

                }
                return imgName;
            }
            return "";

        }
        /// <summary>
        /// Uses the same cache naming as the one-argument overload but sets the path on a list item
        /// control; if the download fails or is cancelled, the control gets the remote URL instead.
        /// </summary>
        private void GetPreviewImageFile(string fileUrlName, SearchComplexListItemControl ctrl)
        {
            if (!string.IsNullOrWhiteSpace(fileUrlName) && ctrl != null)
            {
                var imgName = GetFileName(Path.Combine(_folderService.GetDataFolder(), "preImg_" + Path.GetFileName(fileUrlName)));
                if (File.Exists(imgName))
                {
                    ctrl.PreviewImageFile = imgName;
                }
                else
                {
                    WebClient webClient = new WebClient();
                    webClient.DownloadFileCompleted += delegate (object sender, AsyncCompletedEventArgs e)
                    {
                        if (!e.Cancelled && e.Error == null)
                        {
                            webClient.Dispose();
                            this.Dispatcher.Invoke(() =>
                            {
                                ctrl.PreviewImageFile = imgName;
                            });
                        }
                        else
                        {
                            webClient.Dispose();
                            this.Dispatcher.Invoke(() =>
                            {
                                ctrl.PreviewImageFile = fileUrlName;
                            });
                        }
                    };
                    webClient.DownloadFileAsync(new Uri(fileUrlName), imgName);
                }
            }
        }
        /// <summary>
        /// Makes sure the file's parent directory exists and returns the path unchanged;
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        private string GetFileName(string fileName)
        {
            var dir = new System.IO.FileInfo(fileName).Directory;
            if (!Directory.Exists(dir.FullName))
            {
                Directory.CreateDirectory(dir.FullName);
            }
            return fileName;
        }

        /// <summary>
        /// 取得分享知识清单。
        /// </summary>
        /// <param name="shareId"></param>
        /// <returns></returns>
        private List<KnowledgeBaseInfo> GetKnowledgeBaseShareList(long shareId)
        {
            // Starts with an empty list, so a timeout or an empty response returns an empty list;
            // the caller still checks for null because KnowledgeBaseInfos in the response can
            // itself be null.
            List<KnowledgeBaseInfo> knowledgeBaseInfos = new List<KnowledgeBaseInfo>();
            try
            {
                IKnowledgeBaseShareService shareService = new KnowledgeBaseShareService();
                Task<RestSharp.IRestResponse<KnowledgeBaseGetResponse>> ts = shareService.GetKnowledgeBaseNew(_accessToken, _shareId);
                // Waits at most five seconds on the UI thread; a request still running is ignored,
                // and a faulted task makes Wait throw, which the catch below logs.
                var completed = ts.Wait(5000);
                if (completed && ts.Exception == null && ts.Result != null && ts.Result.Data != null)
                {
                    knowledgeBaseInfos = ts.Result.Data.KnowledgeBaseInfos;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetKnowledgeBaseERROR") as string, ex);
            }
            return knowledgeBaseInfos;
        }

        /// <summary>
        /// With no user id the login event takes over and this window closes; otherwise details
        /// open with showdetail set and no input needed.
        /// </summary>
        private void btnReadDetail_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_userId))
            {
                Hide();
                LoginEvent.Invoke(this, new EventArgs());
                this.Close();
                return;
            }
            if (_knowledgeBaseShareList != null)
            {
                // Only the list is checked for null here; ShowSearchResult itself reads the list's
                // first element.
                ShowSearchResult(false, _knowledgeBaseId.ToString(), true);
            }
        }

        /// <summary>
        /// 显示问答搜索结果。
        /// </summary>
        /// <param name="isNeedInput"></param>
        /// <param name="knowledgeBaseId"></param>
        /// <param name="showdetail"></param>
        private bool ShowSearchResult(bool isNeedInput=true, string knowledgeBaseId = "", bool showdetail = false)
        {
            // The customer-state and expiry checks apply only to items whose category is not "0";
            // category "0" items go straight to the product check.
            if (_knowledgeBaseShareList != null && _knowledgeBaseShareList[0] != null && _knowledgeBaseShareList[0].KnowledgeBaseCategory != "0")
            {
                // A non-empty message from CheckCustomerState is shown and stops the open.
                string message = ApplicationContext.Current.CheckCustomerState(false);
                if (!string.IsNullOrWhiteSpace(message))
                {
                    ScpMessageBox.Show(message, MessageBoxImage.Warning);
                    return false;
                }

                //需要实时获取数据
                if (ApplicationContext.Current.CustomerBasicInfo.IsOutOfDate)
                {
                    // An expired local record is refreshed from the server with a five-second
                    // wait, and the open goes on only if the fresh record is no longer expired,
                    // after which the refreshed info is persisted to the user session. An error
                    // response, an empty result or a thrown exception all show RenewMsg and stop.
                    try
                    {
                        ICustomerService customerService = new CustomerService();
                        Task<RestSharp.IRestResponse<RestfulService.Account.Model.CustomerInfoGetResponse>> task = customerService.GetCustomerInfoByCustomerCode(ApplicationContext.Current.CustomerCode, ApplicationContext.Current.UserId, ApplicationContext.Current.AccessToken);
                        task.Wait(5000);
                        if (task.Exception == null && task.Result != null && task.Result.Data != null)
                        {
                            ApplicationContext.Current.CustomerBasicInfo = task.Result.Data.CustomerBasicInfo;
                            if (task.Result.Data.CustomerBasicInfo.IsOutOfDate == true)
                            {
                                ScpMessageBox.Show(TryFindResource("RenewMsg") as string, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        else
                        {
                            ScpMessageBox.Show(TryFindResource("RenewMsg") as string, MessageBoxImage.Warning);
                            return false;
                        }
                        ApplicationContextExtension.PersistUserSession(ApplicationContext.Current);
                    }
                    catch (Exception)
                    {
                        ScpMessageBox.Show(TryFindResource("RenewMsg") as string, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }

            // Product binding is required for every category.
            if (string.IsNullOrWhiteSpace(_product))
            {
                ScpMessageBox.Show(TryFindResource("BindFirst") as string, MessageBoxImage.Warning);
                return false;
            }

            // With isNeedInput true nothing is opened, and the method returns true once the checks
            // pass.
            if (!isNeedInput)
            {
                UserInfoParameter userInfoParameter;
                SetUserInfoParameter(out userInfoParameter);
                // The search core gets the share id, the knowledge id and the title as search
                // text; when it returns false, the separate search executable is started instead.
                var result = knowledgeSearchCore.Run(LANTAVO.Desktop.Components.Core.KnowledgeSourceType.Internal, LANTAVO.Desktop.Components.Core.KnowledgeSearch.ModuleType.BboardNews, _accessToken, op, _shareId.ToString(), knowledgeBaseId, "", txtTitle.Text, userInfoParameter, String.IsNullOrWhiteSpace(_datasource) ? (_serviceRegion == "CN" ? _serviceRegion : "TW") : _datasource, "scp_session");

                if (!result)
                {
                    // Builds space-separated switches and leaves out blank values; the nickname
                    // and title are Base64-encoded as UTF-8, so spaces and non-ASCII text stay one
                    // argument. For example, user u1 with token t, no nickname and knowledge id 42
                    // gives "-showdetail Y -u u1 -at t -st <base64 title> -product <code> -ki 42".
                    StringBuilder param = new StringBuilder();
                    param.Append(showdetail ? "-showdetail Y" : "-showdetail N");

                    string userId = _userId;
                    if (!string.IsNullOrWhiteSpace(userId))
                    {
                        param.Append(" -u ");
                        param.Append(userId);
                    }

                    string nickName = _userName;
                    if (!string.IsNullOrWhiteSpace(nickName))
                    {
                        param.Append(" -username ");
                        param.Append(Base64Helper.EncodeBase64(Encoding.UTF8, nickName));
                    }

                    string accessToken = _accessToken;
                    if (!string.IsNullOrWhiteSpace(accessToken))
                    {
                        param.Append(" -at ");
                        param.Append(accessToken);
                    }

                    string question = Base64Helper.EncodeBase64(Encoding.UTF8, txtTitle.Text);
                    if (!string.IsNullOrWhiteSpace(question))
                    {
                        param.Append(" -st ");
                        param.Append(question);
                    }

                    if (!string.IsNullOrWhiteSpace(_product))
                    {
                        param.Append(" -product ");
                        param.Append(_product);
                    }

                    if (!string.IsNullOrWhiteSpace(_knowledgeCategory))
                    {
                        param.Append(" -category ");
                        param.Append(_knowledgeCategory);
                    }

                    if (!string.IsNullOrWhiteSpace(knowledgeBaseId))
                    {
                        param.Append(" -ki ");
                        param.Append(knowledgeBaseId);
                    }

                    string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
                    string errorMessage = "";
                    // A launch failure shows the service's error message but does not stop the
                    // read log and close below.
                    if (!SubProcessSrv.OpenWithParams(Path.Combine(folderPath, SEARCH_EXE), param.ToString(), out errorMessage))
                    {
                        ScpMessageBox.Show(errorMessage, MessageBoxImage.Error);
                    }
                }
                // Runs whether the search core or the executable handled the request.
                SaveShareReadLog(_accessToken, _userId, _shareId);

                Clipboard.Clear();
                Close();
            }
            return true;
        }

        /// <summary>
        /// Copies login, user, customer and product details from the current application context
        /// into a new parameter object, using fresh ProductInfo, CustomerBasicInfo and
        /// UserBasicInfo objects that hold only the fields listed. The service region comes from
        /// this window and stays empty unless isNewUrl was set.
        /// </summary>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            userInfoParameter = new UserInfoParameter();
            ApplicationContext applicationContext = ApplicationContext.Current;

            userInfoParameter.userId = _userId;
            userInfoParameter.accessToken = _accessToken;
            userInfoParameter.userName = applicationContext.UserBasicInfo.UserName;
            userInfoParameter.userNickName = _userName;
            userInfoParameter.isServiceProviderStaff = false;
            userInfoParameter.sid = applicationContext.Sid.ToString();
            userInfoParameter.eid = applicationContext.Eid.ToString();
            userInfoParameter.serviceCode = applicationContext.CustomerBasicInfo.CustomerServiceCode;
            userInfoParameter.language = applicationContext.Language;
            userInfoParameter.connectArea = applicationContext.ConnectArea;
            userInfoParameter.serviceRegion = this._serviceRegion;
            userInfoParameter.machineRegion = applicationContext.MachineRegion;

            ProductInfo productInfo = new ProductInfo();
            productInfo.ProductCode = applicationContext.CustomerBasicInfo.ProductInfo.ProductCode;
            productInfo.ProductCategory = applicationContext.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = productInfo;

           
            // LoginId stays unset when there is no application or no "loginLog" entry, and becomes
            // empty when the stored entry is null.
            var curApp = Application.Current;

            if (curApp != null)
            {
                var properties = curApp.Properties;
                if (properties.Contains("loginLog"))
                {
                    var loginLog = (RestfulService.Record.LoginLog)properties["loginLog"];
                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }
            }
            
            CustomerBasicInfo customerBasicInfo;
            customerBasicInfo = new CustomerBasicInfo();
            customerBasicInfo.CustomerServiceCode = applicationContext.CustomerBasicInfo.CustomerServiceCode;
            customerBasicInfo.ServiceStaffWorkNo = applicationContext.CustomerBasicInfo.ServiceStaffWorkNo;
            customerBasicInfo.ServiceStaffName = applicationContext.CustomerBasicInfo.ServiceStaffName;
            customerBasicInfo.ServiceStaffId = applicationContext.CustomerBasicInfo.ServiceStaffId;
            customerBasicInfo.ExprityDate = applicationContext.CustomerBasicInfo.ExprityDate;
            customerBasicInfo.ContractState = applicationContext.CustomerBasicInfo.ContractState;

            userInfoParameter.customerBasicInfo = customerBasicInfo;

            UserBasicInfo userBasicInfo = new UserBasicInfo();
            userBasicInfo.NickName = applicationContext.UserBasicInfo.NickName;
            userBasicInfo.UserId = applicationContext.UserBasicInfo.UserId;
            userBasicInfo.UserName = applicationContext.UserBasicInfo.UserName;
            userBasicInfo.Cellphone = applicationContext.UserBasicInfo.Cellphone;
            userBasicInfo.Mail = applicationContext.UserBasicInfo.Mail;
            userInfoParameter.userBasicInfo = userBasicInfo;


        }

        /// <summary>
        /// Runs the log call through Dispatcher.Invoke on the window's thread and logs any
        /// exception instead of letting it escape; the call sends the window's stored token, user
        /// id and share id.
        /// </summary>
        private void SaveShareReadLog(string accessToken, string userId, long shareId)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {

                    IKnowledgeBaseShareService shareService = new KnowledgeBaseShareService();
                    shareService.SaveShareReadLog(_accessToken, _userId, _shareId);
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("SaveShareReadLog_ERROR") as string, ex);
                }
            }));
        }

        /// <summary>
        /// Cancel clears the clipboard and closes without recording a read.
        /// </summary>
        private void btnCannel_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.Clear();
            this.Close();
        }

        /// <summary>
        /// Clears the clipboard on every close, including closes from load failures and from the
        /// login path.
        /// </summary>
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            Clipboard.Clear();
        }
    }
}
