/*
 * Drives the knowledge-base suggestions shown while an issue description is typed, and opens
 * knowledge search results on request; the same partial class also holds a few other window
 * handlers (chat start, file drop, description length limit). A timer tick reads the description,
 * trims it, cuts it to 255 characters and stores it in _searchText, then sends either two requests
 * (count and top four, when _isXP is set) or one combined request. The response handlers run on
 * the UI thread and fill the count line and up to four title slots. Clicks on the count line, a
 * title slot or the index page first try knowledgeSearchCore.Run, and only when that returns false
 * build a command line and start SEARCH_EXE from the application folder. SetUserInfoParameter
 * gathers the session data these hand-offs pass on, and _isXP chooses whether the slots and clicks
 * read _kbInfo or _knowledgeBaseInfo.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using RestSharp;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Components.Core;
using KnowledgeSearch = LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using System.IO;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Client.Issue
{
    public partial class MainWindow
    {
        /// <summary>
        /// Opens the result list for the current _searchText in a new window, without a selected
        /// article.
        /// </summary>
        private void txtSearchCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 转交桌面执行
            UserInfoParameter userInfoPara;
            SetUserInfoParameter(out userInfoPara);
            // Any _serviceRegion other than "CN" is passed as "TW". The fallback below runs only
            // when Run returns false.
            if (!knowledgeSearchCore.Run(KnowledgeSourceType.kb, KnowledgeSearch.ModuleType.icdtask, _accessToken, KnowledgeSearch.OpenType.newWindow, "", "", "", _searchText, userInfoPara, _serviceRegion == "CN" ? "CN" : "TW", "scp_session"))
            {
                // Fallback command line for the separate search program. Each switch is added only
                // when its value is non-blank. For example, userId "u1" and token "t" with no user
                // name, text or product give "-showdetail N -u u1 -at t".
                var sb = new StringBuilder("-showdetail N");
                var userId = _userId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    sb.Append(" -u ");
                    sb.Append(userId);
                }
                var userName = _userName;
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    sb.Append(" -username ");
                    // The user name and the search text are Base64-encoded from their UTF-8 bytes.
                    // The id, token and product code are appended as they are.
                    sb.Append(Base64Helper.EncodeBase64(Encoding.UTF8, userName));
                }
                var accessToken = _accessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    sb.Append(" -at ");
                    sb.Append(accessToken);
                }
                // The text is encoded before the blank test, so the test looks at the encoded form
                // rather than at _searchText.
                string searchText = Base64Helper.EncodeBase64(Encoding.UTF8, _searchText);
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    sb.Append(" -st ");
                    sb.Append(searchText);
                }
                var productCode = _baseInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    sb.Append(" -product ");
                    sb.Append(productCode);
                }
                var appDir = AppDomain.CurrentDomain.BaseDirectory;
                string errMsg;
                // The program is resolved against the application's base directory. Any failure
                // text from OpenWithParams is shown to the user in an error box.
                if (!SubProcessSrv.OpenWithParams(Path.Combine(appDir, SEARCH_EXE), sb.ToString(), out errMsg))
                {
                    ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Requests only the number of matching articles for the description; used together with
        /// GetSearchTop when _isXP is set. It also rewrites _searchText, which the later click
        /// handlers reuse.
        /// </summary>
        private void GetSearchCount()
        {
            _searchText = this.textIssueDesc.Text;
            // Trailing line breaks are dropped so that an Enter at the end does not change the
            // query.
            _searchText = _searchText.TrimEnd(new char[] { '\r', '\n' });
            // Caps the query at 255 characters, e.g. a 300-character description is sent as its
            // first 255.
            if (_searchText.Length > 255)
            {
                _searchText = _searchText.Substring(0, 255);
            }
            var productCode = _baseInfo.ProductCode;
            // Without a service, a non-blank query or a product code nothing is requested, and the
            // suggestion panel is hidden.
            if (_knowledgeBaseService != null && !string.IsNullOrWhiteSpace(_searchText) && !string.IsNullOrWhiteSpace(productCode))
            {
                // The request runs asynchronously. GetCountResponseHandler gets the parsed body,
                // and GetCountRequestErrorHandler only logs transport errors.
                new AsyncRequestExecuter<KnowledgeBaseSearchCountGetResponse>()
                    .ConfigureRequest(this._knowledgeBaseService.GetKnowledgeBaseCountByText(_accessToken, _userId, TextUtils.SpecialCharFilter(_searchText), productCode, "SCP"))
                    .UseResponseHander(GetCountResponseHandler)
                    .Error(GetCountRequestErrorHandler)
                    .Execute();
            }
            else
            {
                SetSearchResult(false);
            }
        }
        /// <summary>
        /// Handles the top-four list requested by GetSearchTop and fills the title slots from it.
        /// </summary>
        private void KnowledgeBaseGetResponseHandler(KnowledgeBaseGetResponse response)
        {
            // Dispatcher.Invoke moves the work onto the UI thread, because the slots and the
            // storyboard are UI objects.
            base.Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    try
                    {
                        _knowledgeBaseInfo = response.KnowledgeBaseInfos;
                        // A null list is logged here as well, but the Count read below then
                        // throws. The outer catch turns that into SetSearchTop(0) and an exception
                        // log.
                        if (_knowledgeBaseInfo == null || _knowledgeBaseInfo.Count == 0)
                        {
                            LogHelper.OperationLog(LOG_NAME, "get top 4 knowledge base list is empty.");
                        }
                        // Stores the list in _knowledgeBaseInfo before SetSearchTop, because
                        // SetSearchTop reads the slot items from that field when _isXP is set.
                        SetSearchTop(Convert.ToInt32(_knowledgeBaseInfo.Count));
                        // A clone of the shared storyboard is animated so each run starts fresh.
                        // If the resource is missing or the cast gives null, the catch simply
                        // shows the panel without animation.
                        try
                        {
                            (FindResource("SearchResultSlideAndFadeIn") as Storyboard).Clone().Begin(spSearchTop);
                        }
                        catch
                        {
                            spSearchTop.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        SetSearchTop(0);
                        LogHelper.ExceptionLog(LOG_NAME, "get top 4 knowledge base result fail", new Exception(ex.Message));
                    }
                }
                else
                {
                    SetSearchTop(0);
                    LogHelper.ExceptionLog(LOG_NAME, "get top 4 knowledge base result fail, response is empty.", new Exception(response.ErrMsg));
                }
            }));
        }

        /// <summary>
        /// Requests the first page of four matching articles for the trimmed description. When the
        /// guard fails it does not touch the panel; in _timer_Tick, GetSearchCount runs just before
        /// it and hides the panel in that case.
        /// </summary>
        private void GetSearchTop()
        {
            _searchText = this.textIssueDesc.Text;
            _searchText = _searchText.TrimEnd(new char[] { '\r', '\n' });
            if (_searchText.Length > 255)
            {
                _searchText = _searchText.Substring(0, 255);
            }
            var productCode = _baseInfo.ProductCode;
            if (_knowledgeBaseService != null && !string.IsNullOrWhiteSpace(_searchText) && !string.IsNullOrWhiteSpace(productCode))
            {
                new AsyncRequestExecuter<KnowledgeBaseGetResponse>()
                    .ConfigureRequest(this._knowledgeBaseService.GetKnowledgeBaseByText(_accessToken, _userId, TextUtils.SpecialCharFilter(_searchText), productCode, "Other", 1, 4))
                    .UseResponseHander(KnowledgeBaseGetResponseHandler)
                    .Error(RequestErrorHandlerBySearch)
                    .Execute();
            }
        }

        /// <summary>
        /// Single-request variant used when _isXP is false. The response carries both the total
        /// count and the first four articles, and it sends service code, language, sid, eid and the
        /// service region.
        /// </summary>
        private void GetNewSearchTop()
        {
            _searchText = this.textIssueDesc.Text;
            _searchText = _searchText.TrimEnd(new char[] { '\r', '\n' });
            if (_searchText.Length > 255)
            {
                _searchText = _searchText.Substring(0, 255);
            }
            var productCode = _baseInfo.ProductCode;
            if (_knowledgeBaseService != null && !string.IsNullOrWhiteSpace(_searchText) && !string.IsNullOrWhiteSpace(productCode))
            {
                new AsyncRequestExecuter<KbsGetResponse>()
                    .ConfigureRequest(this._knowledgeBaseService.GetKnowledgeBaseByTextNew(_accessToken, _userId, TextUtils.SpecialCharFilter(_searchText), productCode, "Other", 1, 4, _serviceCode, _language, _sid.ToString(), _eid.ToString(), _serviceRegion, _serviceRegion))
                    .UseResponseHander(KbsGetResponseHandler)
                    .Error(KbRequestErrorHandlerBySearch)
                    .Execute();
            }
            else
            {
                SetSearchResult(false);
            }
        }

        /// <summary>
        /// xp = true 旧版, xp = false 新版
        /// </summary>
        public bool CheckIsXP()
        {
            // Major version 6 or higher returns false, so for example 5.1 gives true and 10.0
            // gives false.
            var osVersion = Environment.OSVersion.Version;
            if (osVersion.Major >= 6)
            {
                return false;                     //<==windows vista or newer
            }
            return true;
        }

        /// <summary>
        /// Handles the combined response from GetNewSearchTop: it first sets the count line and
        /// then fills the four slots from kbs.
        /// </summary>
        private void KbsGetResponseHandler(KbsGetResponse response)
        {
            base.Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    try
                    {
                        // SetSearchResult must come before SetSearchTop, because SetSearchTop only
                        // acts while searchPanel is Visible. With totalCount 0 the panel is
                        // collapsed and the slot update below changes nothing.
                        if (response.totalCount > 0)
                        {
                            SetSearchResult(true, Convert.ToInt32(response.totalCount));
                            try
                            {
                                (FindResource("SearchResultSlideAndFadeIn") as Storyboard).Clone().Begin(txtSearchCount);
                            }
                            catch
                            {
                                txtSearchCount.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            SetSearchResult(false);
                        }


                        // Stored in _kbInfo because SetSearchTop and the slot click read the
                        // new-format items from there. A null list makes the Count read throw,
                        // which ends in the catch that resets the slots.
                        _kbInfo = response.kbs;
                        if (_kbInfo == null || _kbInfo.Count == 0)
                        {
                            LogHelper.OperationLog(LOG_NAME, "get top 4 knowledge base list is empty.");
                        }
                        SetSearchTop(Convert.ToInt32(_kbInfo.Count));
                        try
                        {
                            (FindResource("SearchResultSlideAndFadeIn") as Storyboard).Clone().Begin(spSearchTop);
                        }
                        catch
                        {
                            spSearchTop.Visibility = Visibility.Visible;
                        }
                    }
                    catch (Exception ex)
                    {
                        SetSearchTop(0);
                        LogHelper.ExceptionLog(LOG_NAME, "get knowledge base result fail", new Exception(ex.Message));
                    }
                }
                else
                {
                    SetSearchTop(0);
                    LogHelper.ExceptionLog(LOG_NAME, "get knowledge base result fail, response is empty.", new Exception(response.ErrMsg));
                }
            }));
        }

        /// <summary>
        /// Only logs the transport error. The panel keeps whatever it showed before.
        /// </summary>
        private void KbRequestErrorHandlerBySearch(IRestResponse<KbsGetResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            return;
        }

        /// <summary>
        /// Same log-only handling for the top-four request of the _isXP path.
        /// </summary>
        private void RequestErrorHandlerBySearch(IRestResponse<KnowledgeBaseGetResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            return;
        }
        /// <summary>
        /// Shows or hides the whole suggestion panel. When it is shown, the count is formatted into
        /// the KnowndgeCount resource for both the text and the tooltip.
        /// </summary>
        private void SetSearchResult(bool isVisbile, int searchCount = 0)
        {
            if (isVisbile)
            {
                // The resource string is used as a format pattern, with searchCount filling its
                // first placeholder.
                this.txtSearchCount.Text = string.Format(this.TryFindResource("KnowndgeCount") as string, searchCount);
                this.txtSearchCount.ToolTip = string.Format(this.TryFindResource("KnowndgeCount") as string, searchCount);
                searchPanel.Visibility = Visibility.Visible;
            }
            else
            {
                searchPanel.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 将携带有"<span style=\"color:red\">"标签，用于高亮关键字的标题的标签移除
        /// </summary>
        private string RemoveHtml(string content)
        {
            // Null, empty or whitespace-only input gives an empty string.
            if (string.IsNullOrWhiteSpace(content))
            {
                return "";
            }
            // Only that exact opening tag is removed, together with every "</span>". For example,
            // a<span style="color:red">b</span> becomes "ab".
            return content.Replace("<span style=\"color:red\">", "").Replace("</span>", "");
        }
        /// <summary>
        /// Fills up to four title slots from the list picked by _isXP. count is how many leading
        /// entries to show, and the list must hold at least that many. For example, count 2 shows
        /// tbSearch1 and tbSearch2 and clears and collapses tbSearch3 and tbSearch4.
        /// </summary>
        private void SetSearchTop(int count = 0)
        {
            // Nothing happens while the panel is hidden, so the count has to be shown first.
            if (searchPanel.Visibility == Visibility.Visible)
            {
                if (count == 0)
                {
                    // With no articles the panel shrinks to a fixed 35 units, leaving only the
                    // count line.
                    searchPanel.Height = 35;
                    spSearchTop.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // NaN lets the panel size itself to the visible titles.
                    searchPanel.Height = double.NaN;
                    spSearchTop.Visibility = Visibility.Visible;
                }
                string titleText = string.Empty;
                // Each slot keeps its item in Tag, so a click can open that article without
                // looking it up again.
                if (count >= 1)
                {
                    // New-format titles carry highlight markup and are cleaned with RemoveHtml;
                    // old-format titles are used as they are.
                    if (!_isXP)
                    {
                        var info = _kbInfo[0];
                        titleText = RemoveHtml(info.title);
                        this.tbSearch1.Tag = info;
                    }
                    else
                    {
                        var info = _knowledgeBaseInfo[0];
                        titleText = info.Title;
                        this.tbSearch1.Tag = info;
                    }
                    this.tbSearch1.ToolTip = this.tbSearch1.Text = titleText;
                    this.tbSearch1.ToolTip = titleText;
                    this.tbSearch1.Visibility = Visibility.Visible;
                }
                else
                {
                    // An empty slot also has its Tag cleared, so a click on it finds no item and
                    // does nothing.
                    this.tbSearch1.ToolTip = this.tbSearch1.Text = string.Empty;
                    this.tbSearch1.Tag = null;
                    this.tbSearch1.Visibility = Visibility.Collapsed;
                }
                if (count >= 2)
                {
                    if (!_isXP)
                    {
                        var info = _kbInfo[1];
                        titleText = RemoveHtml(info.title);
                        this.tbSearch2.Tag = info;
                    }
                    else
                    {
                        var info = _knowledgeBaseInfo[1];
                        titleText = info.Title;
                        this.tbSearch2.Tag = info;
                    }
                    this.tbSearch2.ToolTip = this.tbSearch2.Text = titleText;
                    this.tbSearch2.ToolTip = titleText;
                    this.tbSearch2.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tbSearch2.ToolTip = this.tbSearch2.Text = string.Empty;
                    this.tbSearch2.Tag = null;
                    this.tbSearch2.Visibility = Visibility.Collapsed;
                }
                // Slots three and four follow the same pattern with indexes 2 and 3.
                if (count >= 3)
                {
                    if (!_isXP)
                    {
                        var info = _kbInfo[2];
                        titleText = RemoveHtml(info.title);
                        this.tbSearch3.Tag = info;
                    }
                    else
                    {
                        var info = _knowledgeBaseInfo[2];
                        titleText = info.Title;
                        this.tbSearch3.Tag = info;
                    }
                    this.tbSearch3.ToolTip = this.tbSearch3.Text = titleText;
                    this.tbSearch3.ToolTip = titleText;
                    this.tbSearch3.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tbSearch3.ToolTip = this.tbSearch3.Text = string.Empty;
                    this.tbSearch3.Tag = null;
                    this.tbSearch3.Visibility = Visibility.Collapsed;
                }
                if (count >= 4)
                {
                    if (!_isXP)
                    {
                        var info = _kbInfo[3];
                        titleText = RemoveHtml(info.title);
                        this.tbSearch4.Tag = info;
                    }
                    else
                    {
                        var info = _knowledgeBaseInfo[3];
                        titleText = info.Title;
                        this.tbSearch4.Tag = info;
                    }
                    this.tbSearch4.ToolTip = this.tbSearch4.Text = titleText;
                    this.tbSearch4.ToolTip = titleText;
                    this.tbSearch4.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tbSearch4.ToolTip = this.tbSearch4.Text = string.Empty;
                    this.tbSearch4.Tag = null;
                    this.tbSearch4.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Opens the article stored in the sender's Tag by SetSearchTop. Nothing in it is specific
        /// to tbSearch1, since it only reads the element that raised the event.
        /// </summary>
        private void tbSearch1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as FrameworkElement;
            if (tb == null)
            {
                return;
            }
            if (!_isXP)
            {
                // The expected Tag type follows _isXP, matching what SetSearchTop stored. A
                // missing or different Tag ends the handler.
                var kbInfo = tb.Tag as KbInfo;
                if (kbInfo == null)
                {
                    return;
                }
                // _searchText is replaced with the clicked title, so the hand-off and any later
                // search open with that title as the query.
                this._searchText = RemoveHtml(kbInfo.title);
                var id = kbInfo.id;
                ShowSearchResult(id.ToString(), true);
            }
            else
            {
                var info = tb.Tag as KnowledgeBaseInfo;
                if (info == null)
                {
                    return;
                }
                this._searchText = info.Title;
                var knowledgeBaseId = info.KnowledgeBaseId;
                ShowSearchResult(knowledgeBaseId.ToString(), true);
            }
        }

        /// <summary>
        /// Returns false and opens nothing when _searchText is blank. Otherwise it opens the
        /// results, with the detail view when showdetail is set.
        /// </summary>
        private bool ShowSearchResult(string knowledgeBaseId = "", bool showdetail = false)
        {
            var searchText = this._searchText;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return false;
            }
            ShowResultCore(searchText, showdetail, knowledgeBaseId);
            return true;
        }

        /// <summary>
        /// Same hand-off as the count-line click, but it can open one article's detail. Run gets
        /// the _searchText field, which matches searchText when called through ShowSearchResult.
        /// </summary>
        private void ShowResultCore(string searchText, bool showDetail, string knowledgeBaseId)
        {
            // 转交桌面执行
            UserInfoParameter userInfoPara;
            SetUserInfoParameter(out userInfoPara);
            // showDetail picks the knowledgeDetail open type and passes knowledgeBaseId. Otherwise
            // a new results window opens.
            if (!this.knowledgeSearchCore.Run(KnowledgeSourceType.kb, KnowledgeSearch.ModuleType.icdtask, _accessToken, showDetail ? KnowledgeSearch.OpenType.knowledgeDetail : KnowledgeSearch.OpenType.newWindow, "", knowledgeBaseId, "", _searchText, userInfoPara, _serviceRegion == "CN" ? "CN" : "TW", "scp_session"))
            {
                // Encoded before the blank check below, as in the count-line click.
                searchText = Base64Helper.EncodeBase64(Encoding.UTF8, searchText);
                var sb = new StringBuilder(showDetail ? "-showdetail Y" : "-showdetail N");
                var userId = _userId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    sb.Append(" -u ");
                    sb.Append(userId);
                }
                var userName = _userName;
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    sb.Append(" -username ");
                    sb.Append(Base64Helper.EncodeBase64(Encoding.UTF8, userName));
                }
                var accessToken = _accessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    sb.Append(" -at ");
                    sb.Append(accessToken);
                }
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    sb.Append(" -st ");
                    sb.Append(searchText);
                }
                // The product comes from ApplicationContext.Current here, not from _baseInfo as in
                // the count-line click, and its category is passed as well.
                var productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
                var productCode = productInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    sb.Append(" -product ");
                    sb.Append(productCode);
                }
                var productCategory = productInfo.ProductCategory;
                if (!string.IsNullOrWhiteSpace(productCategory))
                {
                    sb.Append(" -ProductCategory ");
                    sb.Append(productCategory);
                }
                // The article id is added only when one was given, e.g. "-ki 123" after a title
                // click.
                if (!string.IsNullOrWhiteSpace(knowledgeBaseId))
                {
                    sb.Append(" -ki ");
                    sb.Append(knowledgeBaseId);
                }
                var appDir = AppDomain.CurrentDomain.BaseDirectory;
                string errMsg;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(appDir, SEARCH_EXE), sb.ToString(), out errMsg))
                {
                    ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Opens the knowledge search start page rather than a result list.
        /// </summary>
        private void ShowKbIndexPage()
        {
            // 转交桌面执行
            UserInfoParameter userInfoPara;
            SetUserInfoParameter(out userInfoPara);
            if (!this.knowledgeSearchCore.Run(KnowledgeSourceType.kb, KnowledgeSearch.ModuleType.icdtask, _accessToken, KnowledgeSearch.OpenType.index, "", "", "", _searchText, userInfoPara, _serviceRegion == "CN" ? "CN" : "TW", "scp_session"))
            {
                // The fallback sends no search text and no article id, only user and product
                // switches.
                var sb = new StringBuilder("-showdetail N");
                var userId = _userId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    sb.Append(" -u ");
                    sb.Append(userId);
                }
                var userName = _userName;
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    sb.Append(" -username ");
                    sb.Append(Base64Helper.EncodeBase64(Encoding.UTF8, userName));
                }
                var accessToken = _accessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    sb.Append(" -at ");
                    sb.Append(accessToken);
                }
                var productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
                var productCode = productInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    sb.Append(" -product ");
                    sb.Append(productCode);
                }
                var productCategory = productInfo.ProductCategory;
                if (!string.IsNullOrWhiteSpace(productCategory))
                {
                    sb.Append(" -ProductCategory ");
                    sb.Append(productCategory);
                }
                var appDir = AppDomain.CurrentDomain.BaseDirectory;
                string errMsg;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(appDir, SEARCH_EXE), sb.ToString(), out errMsg))
                {
                    ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Builds the user context passed to knowledgeSearchCore.Run from window fields,
        /// UserSession.Current and the application property bag. A new object is created on every
        /// call.
        /// </summary>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            userInfoParameter = new UserInfoParameter();
            userInfoParameter.userId = _userId;
            userInfoParameter.accessToken = _accessToken;
            userInfoParameter.userName = _userName;
            userInfoParameter.userNickName = _userNickName;
            // Always false here.
            userInfoParameter.isServiceProviderStaff = false;
            userInfoParameter.sid = UserSession.Current.Sid.ToString();
            userInfoParameter.eid = UserSession.Current.Eid.ToString();
            userInfoParameter.serviceCode = UserSession.Current.CustomerBasicInfo.CustomerServiceCode;
            userInfoParameter.language = UserSession.Current.Language;
            userInfoParameter.connectArea = UserSession.Current.ConnectArea;
            userInfoParameter.serviceRegion = _serviceRegion;
            userInfoParameter.machineRegion = _machineRegion;

            var productInfo = new ProductInfo();
            productInfo.ProductCode = this._baseInfo.ProductCode;
            productInfo.ProductCategory = this._baseInfo.ProductCategory;
            userInfoParameter.currentProductInfo = productInfo;

            // LoginId is set only when an application object exists and holds a "loginLog" entry.
            // A null entry gives an empty id, and with no entry the property keeps its default.
            var application = System.Windows.Application.Current;
            if (null != application)
            {
                var dic = application.Properties;
                RestfulService.Record.LoginLog log = null;
                if (dic.Contains("loginLog"))
                {
                    // 当前登录服务器，一律以主账号登陆，忽略账号类型（账号类型必须是：主账号）
                    log = (RestfulService.Record.LoginLog)dic["loginLog"];
                    userInfoParameter.LoginId = log == null ? "" : log.LoginId;
                }
            }

            // Copies only the listed contract and service-staff fields into a fresh
            // CustomerBasicInfo, not the whole session object.
            var customerBasicInfo = new CustomerBasicInfo();
            customerBasicInfo.CustomerServiceCode = UserSession.Current.CustomerBasicInfo.CustomerServiceCode;
            customerBasicInfo.ServiceStaffWorkNo = UserSession.Current.CustomerBasicInfo.ServiceStaffWorkNo;
            customerBasicInfo.ServiceStaffName = UserSession.Current.CustomerBasicInfo.ServiceStaffName;
            customerBasicInfo.ServiceStaffId = UserSession.Current.CustomerBasicInfo.ServiceStaffId;
            customerBasicInfo.ExprityDate = UserSession.Current.CustomerBasicInfo.ExprityDate;
            customerBasicInfo.ContractState = UserSession.Current.CustomerBasicInfo.ContractState;
            userInfoParameter.customerBasicInfo = customerBasicInfo;
        }

        /// <summary>
        /// Log-only handler for a failed count request. It touches no UI, so it can be static.
        /// </summary>
        private static void GetCountRequestErrorHandler(IRestResponse<KnowledgeBaseSearchCountGetResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
        }
        /// <summary>
        /// Shows or hides the match count. It runs directly when already on the UI thread, and
        /// otherwise goes through the dispatcher.
        /// </summary>
        private void GetCountResponseHandler(KnowledgeBaseSearchCountGetResponse response)
        {
            // CheckAccess is true only on the thread that owns this window.
            if (this.CheckAccess())
            {
                if (response.Code == "0")
                {
                    try
                    {
                        // Data is compared as a string, so "0" hides the panel and any other value
                        // is parsed.
                        if (response.Data.Equals("0"))
                        {
                            SetSearchResult(false);
                        }
                        else
                        {
                            // Convert.ToInt32 turns "12" into 12. A non-numeric Data throws, and
                            // the catch below hides the panel.
                            SetSearchResult(true, Convert.ToInt32(response.Data));
                            try
                            {
                                (this.FindResource("SearchResultSlideAndFadeIn") as Storyboard).Clone().Begin(txtSearchCount);
                            }
                            catch
                            {
                                txtSearchCount.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The log message text comes from a window resource; if that resource is
                        // missing, the message is null.
                        SetSearchResult(false);
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0007SearchERROR") as string, new Exception(ex.Message));
                    }

                }
                else
                {
                    // Any code other than "0" hides the panel and logs the server's ErrMsg.
                    SetSearchResult(false);
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0008SearchERROR") as string, new Exception(response.ErrMsg));
                    return;
                }
            }
            else
            {
                // Invoke is synchronous, so the handler returns only after the UI update has run.
                base.Dispatcher.Invoke(new Action(() =>
                {

                    if (response.Code == "0")
                    {
                        try
                        {
                            // This branch does not compare Data with "0" before showing it.
                            SetSearchResult(true, Convert.ToInt32(response.Data));
                            try
                            {
                                (this.FindResource("SearchResultSlideAndFadeIn") as Storyboard).Clone().Begin(txtSearchCount);
                            }
                            catch
                            {
                                txtSearchCount.Visibility = Visibility.Visible;
                            }
                        }
                        catch (Exception ex)
                        {
                            SetSearchResult(false);
                            LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0007SearchERROR") as string, new Exception(ex.Message));
                        }

                    }
                    else
                    {
                        SetSearchResult(false);
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0008SearchERROR") as string, new Exception(response.ErrMsg));
                    }
                }));
            }
        }

        /// <summary>
        /// Runs the suggestion search when the timer fires.
        /// </summary>
        private void _timer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes each start of the timer produce at most one search.
            _timer.Stop();
            // When isSearchKb is set, no request is sent and allowSearchKb is called instead.
            if (!isSearchKb)
            {
                // With _isXP, two requests (count and top four) run side by side. Otherwise a
                // single combined request is sent.
                if (_isXP)
                {
                    GetSearchCount();
                    GetSearchTop();
                }
                else
                {
                    GetNewSearchTop();
                }
            }
            else
            {
                allowSearchKb();
            }

            
        }

        /// <summary>
        /// Starts the chat window only for a logged-in user on a working day.
        /// </summary>
        private void Customer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(_userId))
            {
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("LoginTip") as string, MessageBoxImage.Error);
                return;
            }
            var session = UserSession.Current;
            // IsWorkingDay returns a nullable bool: true for a working day, false for a
            // non-working day, and null when it could not be determined.
            var isWorkingDay = WorkingTimeUtils.IsWorkingDay(session.CustomerBasicInfo.ProductInfo.ProductCode, session.AccessToken, session.ServiceRegion);
            // A null value is not equal to false, so it passes this test and reaches the HasValue
            // check below.
            if (isWorkingDay == false)
            {
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("NonWorkingTime") as string, MessageBoxImage.Warning);
                return;
            }
            if (!isWorkingDay.HasValue)
            {
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("GetWorkDayError") as string, MessageBoxImage.Warning);
                return;
            }
            // Only true reaches this point.
            ShellMessageManager.GetInstance(this, "scp_session").StartChatWindow(false, null);
        }


        /// <summary>
        /// Hides the whole suggestion panel, including the count line and the title slots.
        /// </summary>
        private void removeSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetSearchResult(false);
        }

        private void ccUser_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// 邮箱格式检验
        /// </summary>
        private bool CheckMail(string email)
        {
            bool isValid = true;
            if (!string.IsNullOrWhiteSpace(email))
            {
                if (!RegexUtil.IsEmail(email.Trim()))
                {
                    isValid = false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Marks the drop as handled with a link effect, so no other handler processes it.
        /// </summary>
        private void Border_PreviewDrop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Link;
            e.Handled = true;
        }

        /// <summary>
        /// Adds the dragged file as an attachment while it is still being dragged over, not when it
        /// is dropped.
        /// </summary>
        private void Border_PreviewDragOver(object sender, DragEventArgs e)
        {
            string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Data that is not a file list gives null from GetData, and the handler returns
            // without marking the event.
            if (filePaths == null || filePaths.Length < 1)
            {
                return;
            }
            string filePath = filePaths[0];
            // DragOver fires many times during one drag, so the path is added only if it is not
            // already listed. Only the first of several dragged files is taken.
            if (!this._baseInfo.AttachmentFileNames.Contains(filePath))
            {
                this.AddAttachment(filePath);
            }
            e.Handled = true;
        }

        /// <summary>
        /// 问题描述录入检查（长度、内容等）
        /// </summary>
        private void textIssueDesc_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Cancels a keystroke that would push the description past its size limit, as measured
            // by TextLengthHelper.GetBig5Length.
            var textBox = sender as PlaceHolderRichTextBox;
            if (textBox == null)
            {
                return;
            }
            var text = textBox.Text;
            // The selected text will be replaced by the input, so its size is subtracted. For
            // example, a combined measure of 101 with 3 units selected is checked as 98.
            var selectSize = null != textBox.Selection ? TextLengthHelper.GetBig5Length(textBox.Selection.Text) : 0;
            var inputText = e.Text;
            var pendingTextAfterInput = text + inputText;

            // The limit depends on the product and the region: one limit when checkTProduct
            // accepts the product code, another for "CN", and a third for every other region.
            if (checkTProduct(_baseInfo.ProductCode))
            {
                // 如果问题描述录入框已经达到录入上限,则无法继续输入
                if (isMaxLength || TextLengthHelper.GetBig5Length(pendingTextAfterInput) - selectSize > MAXDESCRIPTIONBYTESLENGTHFORTWT100)
                {
                    // Setting Handled stops the text from reaching the box. isMaxLength blocks all
                    // input, whatever the size.
                    e.Handled = true;
                }
            }
            else if (_serviceRegion == "CN")
            {
                // 如果问题描述录入框已经达到录入上限,则无法继续输入
                if (isMaxLength || TextLengthHelper.GetBig5Length(pendingTextAfterInput) - selectSize > MAXDESCRIPTIONBYTESLENGTH)
                {
                    e.Handled = true;
                }
            }
            else
            {
                // Fallback limit for regions other than "CN" when checkTProduct rejects the
                // product code.
                if (isMaxLength || TextLengthHelper.GetBig5Length(pendingTextAfterInput) - selectSize > MAXDESCRIPTIONBYTESLENGTHFORTW)
                {
                    e.Handled = true;
                }
            }
        }

    }
}
