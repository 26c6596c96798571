/*
 * Shows a chat message that carries a share code as a small card, and opens the shared item when
 * its title is clicked. The public constructor only stores the message text; parsing and loading
 * wait for the Loaded event. On load, AnalysisShareCode pulls out a numeric share id and may
 * switch _op from its "kbshare" default to "annshare" or "adshare". The handler then fetches the
 * announcement, ad or knowledge entry with a blocking wait of up to five seconds, and fills the
 * preview image, title and content. A click on the title reads _op and the fields saved during
 * loading. It opens an announcement dialog, an ad link, or a knowledge search, trying in-process
 * first and then falling back to a separate search executable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Announcement.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBaseShare;
using LANTAVO.Desktop.RestfulService.KnowledgeBaseShare.Implement;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Components.Core.KnowledgeSearch;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// SharedMessageControl.xaml 的互動邏輯
    /// </summary>
    public partial class SharedMessageControl : UserControl
    {
        #region 成員宣告

        //預設開啟
        string _op = "kbshare";
        /// <summary>
        /// Set only in the "kbshare" branch of AnalysisShareCode; an empty value makes
        /// ShowSearchResult pick "CN" or "TW" from the service region.
        /// </summary>
        string dataSource = "";
        /// <summary>
        /// Raw text after "opid=" in the query string; the share id is parsed from it for the
        /// "kbshare", "annshare" and "adshare" forms.
        /// </summary>
        string opid = "";
        /// <summary>
        /// Raw text after "kbid=", set only in the "kbshare" branch.
        /// </summary>
        string kbid = "";
        private string _content;
        private string _fullTitle;
        /// <summary>
        /// Share id parsed from _content; written in the Loaded handler before any fetch, because
        /// GetKnowledgeBaseShareList and the click handlers read this field rather than a
        /// parameter.
        /// </summary>
        private long _shareId;
        private long _knowledgeBaseId;
        private string _knowledgeCategory;
        /// <summary>
        /// First-entry data from this list is copied into _knowledgeBaseId, _knowledgeCategory and
        /// _fullTitle, which ShowSearchResult passes on.
        /// </summary>
        private List<KnowledgeBaseInfo> _knowledgeBaseShareList;
        private string _currentClassification;

        /// <summary>
        /// 知識分享分享代碼正規化字串
        /// </summary>
        private const string SHARECODEREGEXSTRING = @"#kb([\s\S]*?)#|kbshare|annshare|adshare";
        /// <summary>
        /// Despite the name, these three constants are used both as regex patterns and as the exact
        /// values compared with _op.
        /// </summary>
        private const string NEWSHATECODEREGEXSTRING = @"kbshare";
        private const string SHARED_FOLDER_NAME = "Shared";
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        //公告 //廣告
        private const string ANNSHATECODEREGEXSTRING = @"annshare";
        /// <summary>
        /// Compared with _op to route loading and clicking into the ad branch.
        /// </summary>
        private const string ADSHATECODEREGEXSTRING = @"adshare";
        private const string ANNOUNCEMENT_EXE = "LANTAVO.Desktop.Client.Announcement.exe";
        /// <summary>
        /// Saved during ad loading and read by the title click handler; stays null for
        /// announcements and knowledge shares.
        /// </summary>
        private string _adUrl;

        /// <summary>
        /// 公告服務
        /// </summary>
        private IAnnouncementService _announcementService;
        /// <summary>
        /// Log
        /// </summary>
        private const string LOG_NAME = "SharedMessageControl";

        /// <summary>
        /// One instance per control, used for the in-process knowledge search and for ad links that
        /// point at "/scpcontroller".
        /// </summary>
        private KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        #endregion

        #region 靜態 建構

        // 知識分享分享代碼 Regex
        private static System.Text.RegularExpressions.Regex _shareCodeRegex;
        /// <summary>
        /// 知識分享分享代碼 Regex
        /// </summary>
        private static System.Text.RegularExpressions.Regex ShareCodeRegex
        {
            // Built on first use and then reused by every instance, because IsShareCode is static
            // and needs it without a control.
            get
            {
                if (_shareCodeRegex == null)
                {
                    _shareCodeRegex = new System.Text.RegularExpressions.Regex(SHARECODEREGEXSTRING);
                }
                return _shareCodeRegex;
            }
        }
        #endregion

        #region 私有欄位

        /// <summary>
        /// Only called through the public constructor, so every instance is created with message
        /// content.
        /// </summary>
        private SharedMessageControl()
        {
            InitializeComponent();
        }
        #endregion

        #region 私有屬性

        /// <summary>
        /// Cached values below are re-read from the global context on every call while they are
        /// still null or whitespace, so an empty source value is never cached.
        /// </summary>
        private string _userId;
        /// <summary>
        /// UserId
        /// </summary>
        private string UserId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_userId))
                {
                    _userId = ApplicationContext.Current.UserId;
                }
                return _userId;
            }
        }

        private string _userName;
        /// <summary>
        /// User Name
        /// </summary>
        private string UserName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_userName))
                {
                    var userInfo = ApplicationContext.Current.UserBasicInfo;
                    if (userInfo != null)
                    {
                        _userName = userInfo.NickName;
                    }
                }
                return _userName;
            }
        }

        /// <summary>
        /// Backing field filled by the AccessToken getter; ShowSearchResult passes this field
        /// directly to the search core, so the getter must have run first.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// AccessToken
        /// </summary>
        private string AccessToken
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_accessToken))
                {
                    // Prefers the application context token and falls back to the chat user's
                    // token only when the context value is null; an empty string from the context
                    // is kept.
                    _accessToken = ApplicationContext.Current.AccessToken == null ? ChatConst.CurrentUser.AccessToken : ApplicationContext.Current.AccessToken;
                }
                return _accessToken;
            }
        }

        /// <summary>
        /// Product code of the current customer; ShowSearchResult refuses to open the search while
        /// it is empty.
        /// </summary>
        private string _product;
        /// <summary>
        /// 目前客戶的產品
        /// </summary>
        private string Product
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_product))
                {
                    var context = ApplicationContext.Current;
                    if (context != null)
                    {
                        // Only ApplicationContext.Current is null-checked here; CustomerBasicInfo
                        // and ProductInfo are dereferenced directly.
                        _product = context.CustomerBasicInfo.ProductInfo.ProductCode;
                    }
                }
                return _product;
            }
        }

        private IFolderService _folderService;
        /// <summary>
        /// FolderService
        /// </summary>
        private IFolderService FolderService
        {
            get
            {
                if (_folderService == null)
                {
                    _folderService = new FolderService();
                }
                return _folderService;
            }
        }

        private ISubProcessService _subProcessSrv;
        /// <summary>
        /// 子程式服務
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

        #region 建構
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="content"></param>
        public SharedMessageControl(string content)
            : this()
        {
            // The content is only stored here; share-code parsing is deferred to the Loaded
            // handler so that the named XAML elements exist when results are shown.
            _content = content;
            // Every fetch and UI update happens from this handler, so the card stays blank until
            // the control is loaded.
            Loaded += SharedMessageControl_Loaded;
            _announcementService = new AnnouncementService();
        }
        #endregion

        #region 私有方法

        void SharedMessageControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any parse failure comes back as -1, and a negative parsed id is rejected the same
            // way, so nothing is fetched or shown.
            var shareId = AnalysisShareCode();
            if (shareId < 0)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(_op))
            {
                return;
            }

            // Must be set before the knowledge fetch below, which sends _shareId to the service.
            this._shareId = shareId;
            //公告
            if (_op.Equals(ANNSHATECODEREGEXSTRING))
            {
                // Blocks the UI thread for up to five seconds; a null result or a null title leads
                // to the not-found panel.
                var announcement = GetAnnInfo(shareId);
                if (announcement == null
                    || announcement.Title == null)
                {
                    SetAnnShareIdNotFound(shareId);
                    return;
                }
                // The default cover is shown first so the card has an image while
                // CheckAndLoadCoverImage loads the real one.
                this.imgPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/coverdefault.png"));
                imgPreview.Visibility = Visibility.Visible;
                CheckAndLoadCoverImage(announcement.CoverUrl);
                var fullTitle = announcement.Title;
                txbTitle.Text = fullTitle;
                txbTitle.ToolTip = fullTitle;
                // Announcement and ad titles get a fixed 100-unit wrapped area, and the content
                // block is hidden because these items show no summary text.
                txbTitle.Height = 100;
                txbTitle.TextWrapping = TextWrapping.Wrap;
                txbContent.Visibility = Visibility.Hidden;
                return;
            }
            //广告
            if (_op.Equals(ADSHATECODEREGEXSTRING))
            {
                var ad = GetAdInfo(shareId);
                if (ad == null
                    || ad.AdTitle == null)
                {
                    SetAdShareIdNotFound(shareId);
                    return;
                }
                this.imgPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/coverdefault.png"));
                imgPreview.Visibility = Visibility.Visible;
                CheckAndLoadCoverImage(ad.AdImgUrl);
                var fullTitle = ad.AdTitle;
                txbTitle.Text = fullTitle;
                txbTitle.ToolTip = fullTitle;
                txbTitle.Height = 100;
                txbTitle.TextWrapping = TextWrapping.Wrap;
                // Kept for the click handler, which opens this URL instead of a search.
                this._adUrl = ad.AdUrl;
                txbContent.Visibility = Visibility.Hidden;
                return;
            }

            // Knowledge-share path, reached when _op still holds its "kbshare" default; only the
            // first returned entry is used.
            var knowledgeBaseShareList = GetKnowledgeBaseShareList(shareId);
            if (knowledgeBaseShareList == null || knowledgeBaseShareList.Count <= 0)
            {
                SetShareIdNotFound(shareId);
                return;
            }

            var knowledgeBaseInfo = knowledgeBaseShareList[0];
            if (knowledgeBaseInfo == null)
            {
                SetShareIdNotFound(shareId);
                return;
            }
            // Categories "0", "1" and "3" each get their own packed icon; category "3" also tries
            // to replace its icon with a downloaded preview, and any other value hides the image.
            var category = knowledgeBaseInfo.KnowledgeBaseCategory;
            switch (category)
            {
                case "0":
                    imgPreview.Source =
                        new System.Windows.Media.Imaging.BitmapImage(
                            new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/item_qa.png"));
                    imgPreview.Visibility = Visibility.Visible;
                    break;
                case "1":
                    imgPreview.Source =
                        new System.Windows.Media.Imaging.BitmapImage(
                            new System.Uri(
                                "pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/item_tw.png"));
                    imgPreview.Visibility = Visibility.Visible;
                    break;
                case "3":
                    imgPreview.Source =
                        new System.Windows.Media.Imaging.BitmapImage(
                            new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/item_video.png"));
                    imgPreview.Visibility = Visibility.Visible;
                    // The returned local path is not used here; the image is set from inside
                    // GetPreviewImageFile.
                    GetPreviewImageFile(knowledgeBaseInfo.PreviewImageFileName);
                    break;
                default:
                    imgPreview.Visibility = Visibility.Hidden;
                    break;
            }
            var kbFullTitle = knowledgeBaseInfo.Title;

            // TryFindResource gives null when the key is missing, and concatenating null leaves
            // just the title, so a missing prefix causes no error.
            string titlePrefix = TryFindResource("TitlePrefix") as string;
            var newTitle = titlePrefix + kbFullTitle;
            txbTitle.Text = newTitle;
            txbTitle.ToolTip = newTitle;
            // The unprefixed title is kept separately because ShowSearchResult sends it to the
            // search without the display prefix.
            _fullTitle = kbFullTitle;

            var content = knowledgeBaseInfo.Content;
            txbContent.Text = content;
            txbContent.ToolTip = content;

            // These fields are only assigned after the item is found, so a failed lookup leaves
            // _knowledgeBaseId at 0 and _knowledgeCategory null.
            _knowledgeBaseShareList = knowledgeBaseShareList;
            _knowledgeBaseId = knowledgeBaseInfo.KnowledgeBaseId;
            _knowledgeCategory = knowledgeBaseInfo.KnowledgeBaseCategory;
        }

        /// <summary>
        /// 檢查並下載封面圖
        /// </summary>
        /// <param name="imgUrl"></param>
        private void CheckAndLoadCoverImage(string imgUrl)
        {
            // An empty or whitespace URL keeps the default cover instead of trying to load an
            // image.
            if (string.IsNullOrWhiteSpace(imgUrl))
            {
                this.imgPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/coverdefault.png"));
                return;
            }
            // Passes the control's dispatcher so the helper can update imgPreview on the UI
            // thread; the completion callback does nothing.
            LANTAVO.Desktop.Core.LoadUIImageHelper.LoadImageByMemory(imgPreview, imgUrl, this.Dispatcher, () => { }, LOG_NAME);
        }

        /// <summary>
        /// 公告 分享碼 找不到
        /// </summary>
        /// <param name="shareId"></param>
        private void SetAnnShareIdNotFound(long shareId)
        {
            // Each not-found handler logs the id, hides the description grid, shows its own
            // not-found panel and swaps in the "sorry" image.
            LoggerUtils.Info(LOG_NAME, "Not found AnnId:" + shareId);
            this.GridDescription.Visibility = Visibility.Hidden;
            this.spNotFoundANN.Visibility = Visibility.Visible;
            this.imgPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/sorry.png"));

        }
        /// <summary>
        /// 广告 分享碼 找不到
        /// </summary>
        /// <param name="shareId"></param>
        private void SetAdShareIdNotFound(long shareId)
        {
            LoggerUtils.Info(LOG_NAME, "Not found AdId:" + shareId);
            this.GridDescription.Visibility = Visibility.Hidden;
            this.spNotFoundAD.Visibility = Visibility.Visible;
            this.imgPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/sorry.png"));

        }
        /// <summary>
        /// 设置知识库分享 分享碼 找不到
        /// </summary>
        /// <param name="shareId"></param>
        private void SetShareIdNotFound(long shareId)
        {
            LoggerUtils.Info(LOG_NAME, "Not found knowledgebaseshareId:" + shareId);
            this.GridDescription.Visibility = Visibility.Hidden;
            this.spNotFoundKB.Visibility = Visibility.Visible;
            this.imgPreview.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/sorry.png"));
        }
        #endregion

        #region 內部方法
        /// <summary>
        /// Static check the chat view can call before creating a control; it returns true when any
        /// of the four share-code alternatives matches anywhere in content.
        /// </summary>
        internal static bool IsShareCode(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return false;
            }

            try
            {
                // Any exception thrown while matching is swallowed and treated as "not a share
                // code".
                if (ShareCodeRegex.Match(content).Success)
                {
                    return true;
                }
            }
            catch
            {
                /*不做任何事*/
            }
            return false;
        }

        /// <summary>
        /// 解析知識分享分享代碼
        /// </summary>
        /// <returns></returns>
        private long AnalysisShareCode()
        {
            // Returns the parsed id or -1; as a side effect it may set _op, dataSource, opid and
            // kbid, which later loading and clicks depend on.
            var content = _content;
            if (string.IsNullOrEmpty(content))
            {
                return -1;
            }
            try
            {
                System.Text.RegularExpressions.Match match = ShareCodeRegex.Match(content);
                if (!match.Success)
                {
                    return -1;
                }

                long shareId;
                // Checked first, so text containing "kbshare" takes this branch even if it also
                // contains annshare or adshare; _op keeps its "kbshare" default.
                if (Regex.Match(content, NEWSHATECODEREGEXSTRING).Success)
                {
                    //新版本开启方式
                    var inputa = content.Split('?').Length > 1 ? content.Split('?')[1] : "";
                    // Example: "...kbshare?dataSource=TW&opid=123&kbid=9" gives the query
                    // "dataSource=TW&opid=123&kbid=9". Splitting on "dataSource=" leaves
                    // "TW&opid=123&kbid=9", and cutting at '&' gives "TW".
                    dataSource = inputa.Split(new[] { "dataSource=", "datasource=" }, StringSplitOptions.RemoveEmptyEntries).Length == 0
                        ? "" : inputa.Split(new[] { "dataSource=", "datasource=" }, StringSplitOptions.RemoveEmptyEntries)[0].Split('&')[0];
                    // For the same example, splitting on "opid=" gives "dataSource=TW&" and
                    // "123&kbid=9"; the second piece cut at '&' is "123", and that becomes the
                    // share id.
                    opid = inputa.Split(new[] { "opid=" }, StringSplitOptions.RemoveEmptyEntries).Length > 1 ?
                        inputa.Split(new[] { "opid=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split('&')[0] : "";
                    //标记共享知识来源
                    //0:原有分享机制,1:知识搜寻v1.1.8加入
                    kbid = inputa.Split(new[] { "kbid=" }, StringSplitOptions.RemoveEmptyEntries).Length > 1 ?
                        inputa.Split(new[] { "kbid=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split('&')[0] : "";
                    // A missing or non-numeric opid leaves an empty or unparsable string, so the
                    // method returns -1.
                    if (!long.TryParse(opid, out shareId))
                    {
                        return -1;
                    }
                }
                else if (Regex.Match(content, ANNSHATECODEREGEXSTRING).Success
                    || Regex.Match(content, ADSHATECODEREGEXSTRING).Success)
                {
                    // Uses the text after the last '?'; with no '?' at all, the whole content is
                    // used as the query.
                    var input = content.Split('?').Last();
                    // Example "x?op=annshare&opid=45": "opid=" does not contain "op=", so the
                    // split yields "annshare&opid=45", and cutting at '&' sets _op to "annshare".
                    _op = input.Split(new[] { "op=" }, StringSplitOptions.RemoveEmptyEntries).Length == 0
                        ? "" : input.Split(new[] { "op=" }, StringSplitOptions.RemoveEmptyEntries)[0].Split('&')[0];
                    // For the same example, the second piece after "opid=" is "45", which is
                    // parsed as the share id.
                    opid = input.Split(new[] { "opid=" }, StringSplitOptions.RemoveEmptyEntries).Length > 1 ?
                        input.Split(new[] { "opid=" }, StringSplitOptions.RemoveEmptyEntries)[1].Split('&')[0] : "";
                    if (!long.TryParse(opid, out shareId))
                    {
                        return -1;
                    }
                }
                else
                {
                    // Older form: group 1 is the text between "#kb" and the next '#', and its
                    // Base64 decoding must parse as a long. Text that is not Base64 is parsed as
                    // it stands.
                    if (!long.TryParse(Base64Helper.DecodeBase64(match.Result("$1")), out shareId))
                    {
                        return -1;
                    }
                }
                
                // Only a successful parse reaches this return; every other path ends with -1.
                return shareId;
            }
            catch (Exception exception)
            {
                // Failures are logged under "Shell" with a resource message and end with -1.
                LoggerUtils.Error("Shell", TryFindResource("WindowBase_Activated_ERROR") as string, exception);
            }
            return -1;
        }

        /// <summary>
        /// 获取预览图片
        /// </summary>
        /// <param name="fileUrlName"></param>
        /// <returns></returns>
        private string GetPreviewImageFile(string fileUrlName)
        {
            if (string.IsNullOrWhiteSpace(fileUrlName))
            {
                return string.Empty;
            }
            // The local copy lives in the data folder as "preImg_" plus the URL's file name, so
            // the same preview is downloaded only once; GetFileName makes sure the folder exists.
            var imgName = GetFileName(Path.Combine(FolderService.GetDataFolder(), "preImg_" + Path.GetFileName(fileUrlName)));

            // When the file is missing it is downloaded in the background, and the method returns
            // the local path before the download finishes.
            if (!File.Exists(imgName))
            {
                var webClient = new WebClient();
                webClient.DownloadFileCompleted += (sender, e) =>
                {
                    // On cancel or error the image is loaded straight from the URL, marshalled to
                    // the UI thread because the completion event is not guaranteed to fire on it.
                    if (e.Cancelled || e.Error != null)
                    {
                        webClient.Dispose();
                        imgName = fileUrlName;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.imgPreview.Source = IconUtils.ReadImageFromFile(imgName);
                        }));
                        return;
                    }
                    // A successful download only disposes the client; the image is not set in this
                    // branch.
                    webClient.Dispose();
                };
                webClient.DownloadFileAsync(new Uri(fileUrlName), imgName);
            }
            else
            {
                // A cached file is read and shown at once.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.imgPreview.Source = IconUtils.ReadImageFromFile(imgName);
                }));
            }
            return imgName;
        }

        private string GetFileName(string fileName)
        {
            // Creates the parent directory of the path if needed and returns the path unchanged.
            if (!Directory.Exists(new FileInfo(fileName).Directory.FullName))
            {
                Directory.CreateDirectory(new FileInfo(fileName).Directory.FullName);
            }

            return fileName;
        }

        /// <summary>
        /// 取得知識分享內容
        /// </summary>
        /// <param name="shareId"></param>
        /// <returns></returns>
        private List<KnowledgeBaseInfo> GetKnowledgeBaseShareList(long shareId)
        {
            var kbInfos = new List<KnowledgeBaseInfo>();
            try
            {
                // Sends the _shareId field, not the shareId parameter; the two match because the
                // Loaded handler sets the field first.
                var task = new KnowledgeBaseShareService().GetKnowledgeBaseNew(AccessToken, _shareId);
                // Blocks for up to five seconds; on timeout, exception or missing data the empty
                // list from above is returned.
                var completed = task.Wait(5000);
                if (completed && task.Exception == null && task.Result != null && task.Result.Data != null)
                {
                    // This can be null when the response carries no list, so callers check for
                    // both null and empty.
                    kbInfos = task.Result.Data.KnowledgeBaseInfos;
                }
            }
            catch (Exception exception)
            {
                LoggerUtils.ExceptionLog("KnowledgeBaseShare", TryFindResource("GetKnowledgeBaseERROR") as string, exception);
            }
            // Exceptions are logged and turned into the empty list, which the Loaded handler
            // reports as not found.
            return kbInfos;
        }
        /// <summary>
        /// 取得公告內容
        /// </summary>
        /// <returns></returns>
        private AnnouncementInfo GetAnnInfo(long shareId)
        {
            try
            {
                // The id is sent as a string, and the wait is capped at five seconds; a timeout,
                // exception or missing data returns null.
                var task = this._announcementService.GetCurrentAnnouncement(AccessToken, shareId.ToString(), false);
                var completed = task.Wait(5000);

                if (completed && task.Exception == null && task.Result != null && task.Result.Data != null)
                {
                    return task.Result.Data.AnnInfo;
                }
                return null;
            }
            catch (Exception exception)
            {
                LoggerUtils.ExceptionLog("AnnShare", "Get AnnInfo ERROR", exception);
                return null;
            }
        }

        /// <summary>
        /// 取得广告内容
        /// </summary>
        /// <param name="shareId"></param>
        /// <returns></returns>
        private Ad GetAdInfo(long shareId)
        {
            try
            {
                // Same five-second wait and null-on-failure handling as GetAnnInfo, using the
                // numeric id.
                var task = this._announcementService.GetEscloudAd(shareId);
                var completed = task.Wait(5000);

                if (completed && task.Exception == null && task.Result != null && task.Result.Data != null)
                {
                    return task.Result.Data.Ad;
                }
                return null;
            }
            catch (Exception exception)
            {
                LoggerUtils.ExceptionLog("AdShare", "Get AdInfo ERROR", exception);
                return null;
            }
        }

        /// <summary>
        /// save share read log
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="shareId"></param>
        /// <returns></returns>
        private void SaveShareReadLog(string accessToken, string userId, long shareId)
        {
            // The service call runs on the control's dispatcher, and any exception it throws is
            // logged rather than passed to ShowSearchResult.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    new KnowledgeBaseShareService().SaveShareReadLog(accessToken, userId, shareId);
                }
                catch (Exception exception)
                {
                    LoggerUtils.ExceptionLog("KnowledgeBaseShare", TryFindResource("SaveShareReadLog_ERROR") as string, exception);
                }
            }));
        }
        #endregion

        #region 控制項

        #region txbTitle
        private void txbTitle_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover styling only: underline plus a fixed RGB colour on enter, undone on leave with
            // black text.
            TextBlock tb = sender as TextBlock;
            if (tb == null)
            {
                return;
            }
            tb.TextDecorations = TextDecorations.Underline;
            tb.Foreground = new SolidColorBrush(Color.FromRgb(47, 0, 212));
        }

        private void txbTitle_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb == null)
            {
                return;
            }
            tb.TextDecorations = null;
            tb.Foreground = Brushes.Black;
        }

        private void txbTitle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The click action is chosen by _op exactly as during loading, so it follows what
            // AnalysisShareCode parsed.
            if (string.IsNullOrWhiteSpace(_op))
            {
                return;
            }
            //公告
            if (_op.Equals(ANNSHATECODEREGEXSTRING))
            {
                // Modal dialog centred on screen; the share id doubles as the announcement id.
                new Desktop.Components.Common.AnnouncementViewWindow { AnnId = this._shareId, WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
                return;
            }
            //廣告
            if (_op.Equals(ADSHATECODEREGEXSTRING))
            {
                // Empty when the ad was not found or had no URL; the click is only logged.
                if (string.IsNullOrWhiteSpace(_adUrl))
                {
                    LoggerUtils.Info(LOG_NAME, "Ad url is empty, AdId:" + this._shareId);
                    return;
                }
                // URLs containing "/scpcontroller" after their first character open in the
                // knowledge window instead of the browser.
                if(_adUrl.IndexOf("/scpcontroller")>0)
                {
                    this.knowledgeSearchCore.ShowKnowledgeWindowByUrl(this._adUrl);
                    return;
                }
                // The ad id is added to the URL by UrlHelper before it is validated.
                var adLink = LANTAVO.Common.UrlHelper.UrlAddAdSuffix(_adUrl, this._shareId.ToString()).Trim();
                Uri adUri;
                // Only absolute http or https addresses are handed to Process.Start; anything else
                // is logged and ignored.
                if (Uri.TryCreate(adLink, UriKind.Absolute, out adUri)
                    && (adUri.Scheme == Uri.UriSchemeHttp || adUri.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(adLink);
                }
                else
                {
                    LoggerUtils.Info(LOG_NAME, "Ad url is not a web address, AdId:" + this._shareId);
                }

                return;
            }

            // Knowledge shares open the search with details shown.
            ShowSearchResult(true);
        }
        #endregion
        #endregion



        /// <summary>
        /// 開啟知識搜尋
        /// </summary>
        /// <returns></returns>
        private bool ShowSearchResult(bool showdetail = true)
        {
            var appContext = ApplicationContext.Current;
            // A non-empty state string is a message to show the user, and it stops the search.
            var state = appContext.CheckCustomerState(false);
            if (!string.IsNullOrWhiteSpace(state))
            {
                ScpMessageBox.Show(state, MessageBoxImage.Warning);
                return false;
            }

            var customerBasicInfo = appContext.CustomerBasicInfo;
            // An out-of-date customer record is fetched again once; if the fetch fails, throws, or
            // the fresh record is still out of date, the renew message is shown and nothing opens.
            if (customerBasicInfo.IsOutOfDate)
            {
                try
                {
                    // The five-second wait's result is not checked; success is judged from the
                    // task's exception and data below.
                    var task = new CustomerService().GetCustomerInfoByCustomerCode(appContext.CustomerCode, appContext.UserId, appContext.AccessToken);
                    task.Wait(5000);

                    if (task.Exception == null && task.Result != null && task.Result.Data != null)
                    {
                        //重新設定客戶資訊
                        appContext.CustomerBasicInfo = customerBasicInfo = task.Result.Data.CustomerBasicInfo;
                        // The refreshed info is stored in the context before this check, so the
                        // context holds the new record even when renewal is still needed.
                        if (customerBasicInfo.IsOutOfDate)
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
                    // Reached only after a successful refresh that is no longer out of date.
                    appContext.PersistUserSession();
                }
                catch (Exception)
                {
                    ScpMessageBox.Show(TryFindResource("RenewMsg") as string, MessageBoxImage.Warning);
                    return false;
                }
            }

            // Uses the cached Product property, which must be non-empty before any search opens.
            if (string.IsNullOrWhiteSpace(Product))
            {
                ScpMessageBox.Show(TryFindResource("BindFirst") as string, MessageBoxImage.Warning);
                return false;
            }
            UserInfoParameter userInfoParameter;
            // Must run before Run below: it reads the AccessToken property, which fills the
            // _accessToken field that Run receives.
            SetUserInfoParameter(out userInfoParameter);
            var openType = OpenType.CallWithTarget;
            // The data source falls back to "CN" when the service region is "CN", otherwise "TW";
            // an empty session key becomes "scp_session". A false result falls through to starting
            // the separate search executable.
            if (!this.knowledgeSearchCore.Run(KnowledgeSourceType.Internal, 
                ModuleType.kb, _accessToken, 
                openType, _shareId.ToString(), _knowledgeBaseId.ToString(), _knowledgeCategory, _fullTitle, userInfoParameter,
                string.IsNullOrWhiteSpace(dataSource) ? appContext.ServiceRegion == "CN" ? "CN" : "TW" : dataSource,
                string.IsNullOrWhiteSpace(ChatConst.SessionKey) ? "scp_session" : ChatConst.SessionKey
                ))
            {
                // Builds the command line for the fallback executable, for example "-showdetail Y
                // -u 42 -at abc -ki 7"; each switch is added only when its value is non-empty, and
                // names and titles are Base64-encoded in UTF-8.
                StringBuilder param = new StringBuilder();
                param.Append(showdetail ? "-showdetail Y" : "-showdetail N");

                var userId = UserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    param.Append(" -u ");
                    param.Append(userId);
                }
                var userName = UserName;
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    param.Append(" -username ");
                    param.Append(Base64Helper.EncodeBase64(Encoding.UTF8, userName));
                }
                var accessToken = AccessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    param.Append(" -at ");
                    param.Append(accessToken);
                }
                // The title is encoded before the emptiness check, so the check runs on the
                // encoded text.
                var title = Base64Helper.EncodeBase64(Encoding.UTF8, _fullTitle);
                if (!string.IsNullOrWhiteSpace(title))
                {
                    param.Append(" -st ");
                    param.Append(title);
                }
                var product = customerBasicInfo.ProductInfo;
                var productCode = product.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    param.Append(" -product ");
                    param.Append(productCode);
                }

                var productCategory = product.ProductCategory;
                if (!string.IsNullOrWhiteSpace(productCategory))
                {
                    param.Append(" -ProductCategory ");
                    param.Append(productCategory);
                }

                var category = _knowledgeCategory;
                if (!string.IsNullOrWhiteSpace(category))
                {
                    param.Append(" -category ");
                    param.Append(category);
                }
                // A long always formats to a non-empty string, so "-ki" is always appended, with 0
                // when no knowledge entry was loaded.
                var knowledgeId = _knowledgeBaseId.ToString();
                if (!string.IsNullOrWhiteSpace(knowledgeId))
                {
                    param.Append(" -ki ");
                    param.Append(knowledgeId);
                }
                // 将 sessionKey 传递给子程序，供子程序内读写 sessionId，非常重要！！！。
                var sessionKey = ChatConst.SessionKey;
                if (!string.IsNullOrWhiteSpace(sessionKey))
                {
                    param.Append(" -sessionKey ");
                    param.Append(sessionKey);
                }


                // The executable is expected next to the running application's base directory; a
                // start failure shows the returned error text.
                var rootPath = AppDomain.CurrentDomain.BaseDirectory;
                string errorMsg;
                if (!this.SubProcessSrv.OpenWithParams(Path.Combine(rootPath, SEARCH_EXE), param.ToString(), out errorMsg))
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }
            }

            // Reached after either search path, even when the executable failed to start, so a
            // read is logged and true is returned in both cases.
            SaveShareReadLog(AccessToken, UserId, _shareId);
            return true;
        }

        /// <summary>
        /// 搜尋知識的參數
        /// </summary>
        /// <param name="userInfoParameter"></param>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            // Gathers user, product, login and customer data into a fresh parameter object, mostly
            // from ChatConst.CurrentUser and partly from ApplicationContext.
            userInfoParameter = new UserInfoParameter();
            userInfoParameter.userId = UserId;
            userInfoParameter.accessToken = AccessToken;
            userInfoParameter.userName = ChatConst.CurrentUser.UserName;
            userInfoParameter.userNickName = UserName;
            userInfoParameter.isServiceProviderStaff = ChatConst.CurrentUserIsStaff;
            userInfoParameter.sid = ChatConst.CurrentUser.Sid.ToString();
            userInfoParameter.eid = ChatConst.CurrentUser.Eid.ToString();
            userInfoParameter.serviceCode = ChatConst.CurrentUser.ServiceCode;
            userInfoParameter.language = ChatConst.CurrentUser.Language;
            userInfoParameter.connectArea = ChatConst.CurrentUser.ConnectArea;
            userInfoParameter.serviceRegion = ChatConst.CurrentUser.ServiceRegion;
            userInfoParameter.machineRegion = ChatConst.CurrentUser.MachineRegion;

            LANTAVO.Desktop.Domain.Model.ProductInfo currentProductInfo = new LANTAVO.Desktop.Domain.Model.ProductInfo();

            currentProductInfo.ProductCode = this.Product;
            currentProductInfo.ProductCategory = LANTAVO.Desktop.Core.ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = currentProductInfo;            

            // LoginId is set only when the WPF application exists and its Properties holds
            // "loginLog"; otherwise it keeps its default.
            var application = Application.Current;
            if (application != null)
            {
                var properties = application.Properties;
                LoginLog loginLog = null;
                if (properties.Contains("loginLog"))
                {
                    loginLog = (LoginLog)properties["loginLog"];
                    // A stored null login log gives an empty LoginId instead of an exception.
                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }
            }

            // Only the service and contract fields are copied into a new customer object, not the
            // whole current customer record.
            LANTAVO.Desktop.Domain.Model.CustomerBasicInfo customerBasicInfo = new LANTAVO.Desktop.Domain.Model.CustomerBasicInfo();

            customerBasicInfo.CustomerServiceCode = ChatConst.CurrentUser.CustomerBasicInfo.CustomerServiceCode; 
            customerBasicInfo.ServiceStaffWorkNo = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffWorkNo;
            customerBasicInfo.ServiceStaffName = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffName;
            customerBasicInfo.ServiceStaffId = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffId;
            customerBasicInfo.ExprityDate = ChatConst.CurrentUser.CustomerBasicInfo.ExprityDate;
            customerBasicInfo.ContractState = ChatConst.CurrentUser.CustomerBasicInfo.ContractState;

            userInfoParameter.customerBasicInfo = customerBasicInfo;

            // User basic info is rebuilt from ChatConst.CurrentUser, not from ApplicationContext's
            // user info that the UserName property reads.
            LANTAVO.Desktop.Domain.Model.UserBasicInfo userInfo = new LANTAVO.Desktop.Domain.Model.UserBasicInfo();
            userInfo.NickName = ChatConst.CurrentUser.UserNickName;
            userInfo.UserId = ChatConst.CurrentUser.UserId;
            userInfo.UserName = ChatConst.CurrentUser.UserName;
            userInfo.Cellphone = ChatConst.CurrentUser.UserCellPhone;
            userInfo.Mail = ChatConst.CurrentUser.UserMail;
            userInfoParameter.userBasicInfo = userInfo;
        }
    }
}
