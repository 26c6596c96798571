/*
 * A window that lists version notes fetched from a remote service, pages through them, and shows
 * the selected note's details as rendered HTML. The bool constructor resets the display and starts
 * an asynchronous list request; its handler filters notes by the session language or en-US,
 * computes page counts and fills the list box with the current page. Showing a page, clicking an
 * item or changing the selection each request that note's detail. The detail handler renders the
 * HTML into one of two panels by item type. Paging state and the full filtered list are fields
 * shared by the handlers and the previous/next buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.VersionNotes;
using RestSharp;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows.Resources;
using System.Runtime.CompilerServices;
using LANTAVO.Desktop.WPF.Utility;


namespace LANTAVO.Desktop.Components.Common.VersionNotes
{
    public partial class VersionNotesWindow : WindowBase
    {
        /// <summary>
        /// Token, language and sid are read once from the current user session in the constructor
        /// and passed to every service call, so later session changes are not picked up by an open
        /// window.
        /// </summary>
        private string _accessToken = "";
        private string _lang = "";
        const string LOG_NAME = "VersionNotesWindow";
        private string _sid = "";

        /// <summary>
        /// Reads the session and creates the service but sends no request; only the bool overload
        /// resets the display and fetches the list.
        /// </summary>
        public VersionNotesWindow()
        {
            InitializeComponent();
            _versionNotesService = new VersionNotesService();
            LANTAVO.Desktop.Core.Session.UserSession userSession = LANTAVO.Desktop.Core.Session.UserSession.Current;
            _accessToken = userSession.AccessToken;
            _lang = userSession.Language;
            // A session Sid of 0 is replaced by a fixed literal id string; any other value is sent
            // as its decimal text.
            if (userSession.Sid == 0)
            {
                _sid = "241199971893824";
            }
            else
            {
                _sid = userSession.Sid.ToString();
            }
        }
      

        /// <summary>
        /// Chaining to the parameterless constructor runs first, so the service and the session
        /// fields already exist when getVersionNotesList uses them.
        /// </summary>
        public VersionNotesWindow(bool isLANTAVO)
            : this()
        {
            _isLANTAVO = isLANTAVO;
            initial();
            getVersionNotesList();
        }
        /// <summary>
        /// Clears the version labels, the page counters, the selected id and both instruction
        /// documents, and hides the detail panels until a detail response arrives.
        /// </summary>
        private void initial()
        {
            txtVersion.Text = "";
            txtVersion.ToolTip = "";
            txtVersionDate.Text = "";
            txtVersionDate.ToolTip = "";
            _versionNotesId = "";
            _page = 0;
            this.txtPageIndex.Text = "0";
            _sumPage = 0;
            this.txtPageSum.Text = "0";
            _versionNotesTotalCount = 0;
            msgNewInstructions.Document = new FlowDocument();
            msgOptimizationInstructions.Document = new FlowDocument();
            spDetail.Visibility = Visibility.Hidden;
            spNewInstructionsDeatil.Visibility = Visibility.Hidden;
            spOptimizationInstructionsDeatil.Visibility = Visibility.Hidden;
        }
        private bool _isLANTAVO = true;

        /// <summary>
        /// versionNotesAllList holds every note that survives the language filter, versionNotesList
        /// holds only the slice for the current page, and versionNotesInfo holds the last detail
        /// received.
        /// </summary>
        private List<VersionNotesInfo> versionNotesAllList = new List<VersionNotesInfo>();
        private List<VersionNotesInfo> versionNotesList = new List<VersionNotesInfo>();
        private VersionNotesInfo versionNotesInfo = new VersionNotesInfo();
        private void getVersionNotesList()
        {
            // The product flag is sent as "1" when _isLANTAVO is true and "2" otherwise; the
            // response arrives through BaseResponseHandler or BaseRequestErrorHandler.
            new AsyncRequestExecuter<BaseResponse<VersionNotesResponse>>()
                     .ConfigureRequest(_versionNotesService.GetVersionNotesList(_isLANTAVO ? "1" : "2", _sid, _accessToken))
                   .UseResponseHander(this.BaseResponseHandler)
                   .Error(this.BaseRequestErrorHandler).Execute();
        }
        private void BaseResponseHandler(BaseResponse<VersionNotesResponse> response)
        {
            // A status other than 200 in the response body is only logged; the list stays empty
            // and the page counters stay at 0.
            if (response.status == 200)
            {
                versionNotesAllList = response.response.list;
                if (versionNotesAllList != null && versionNotesAllList.Count > 0)
                {
                    // A note is kept when its langStr contains the session language or "en-US", so
                    // English notes appear for every language.
                    versionNotesAllList = versionNotesAllList.FindAll(x => x.langStr.Contains(_lang) || x.langStr.Contains("en-US"));

                    if (versionNotesAllList != null && versionNotesAllList.Count > 0)
                    {
                        _versionNotesTotalCount = versionNotesAllList.Count;
                        _page = 1;
                        // Page count rounds up: 25 notes with a page size of 11 give ceil(25 / 11)
                        // = 3 pages. If nothing survives the filter, _page stays 0 and no list is
                        // shown.
                        _sumPage = (int)Math.Ceiling((decimal)_versionNotesTotalCount / _pageSize);
                        getShowVersionNotesList();
                    }
                }
            }
            else
            {
                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, " getVersionNotesList fail", response.statusDescription);
            }
        }
        private void BaseRequestErrorHandler(IRestResponse<BaseResponse<VersionNotesResponse>> response)
        {
            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, " getVersionNotesList Error", response.ErrorException);
        }

        private void getShowVersionNotesList()
        {
            // The last page can be short. With 25 notes on page 3, the start is (3 - 1) * 11 = 22
            // and len = min(11, 25 - 22) = 3, so GetRange(22, 3) takes the final three notes.
            int len = Math.Min(_pageSize, versionNotesAllList.Count - (_page - 1) * _pageSize);
            versionNotesList = versionNotesAllList.GetRange((_page - 1) * _pageSize, len);
            // Control updates go through Dispatcher.Invoke so they run on the window's UI thread
            // whichever thread calls this method.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.txtPageSum.Text = _sumPage.ToString();
                this.txtPageIndex.Text = _page.ToString();
                this.listVersion.Items.Clear();
                foreach (VersionNotesInfo item in versionNotesList)
                {
                    ListBoxItem ib = new ListBoxItem();
                    ib.FocusVisualStyle = null;

                    VersionNotesListItemControl ctrl = new VersionNotesListItemControl();
                    ctrl.VersionTitle = item.versionName;
                    ctrl.VersionDate = changeTimeFormat(item.releaseTime);
                    ctrl.Id = item.id;
                    // Clicking the item's text requests that note's detail through
                    // Ctrl_TextMouseLeftButtonDownEvent.
                    ctrl.TextMouseLeftButtonDownEvent += Ctrl_TextMouseLeftButtonDownEvent;

                    ib.Content = ctrl;
                    ib.BorderThickness = new Thickness(0, 0, 0, 1);
                    ib.BorderBrush = Brushes.LightGray;
                    this.listVersion.Items.Add(ib);
                }
                // After each page is built, the first item is selected and its detail is
                // requested, so the detail area always matches the top of the visible page.
                if (this.listVersion.Items != null && this.listVersion.Items.Count > 0)
                {
                    this.listVersion.SelectedIndex = 0;
                    VersionNotesListItemControl ctrl = (this.listVersion.Items[0] as ListBoxItem).Content as VersionNotesListItemControl;
                    _versionNotesId = ctrl.Id.ToString();
                    getVersionNotesDetail(_versionNotesId);
                }
            }));
        }
        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VersionNotesListItemControl ctrl = (sender as ListBoxItem).Content as VersionNotesListItemControl;
            _versionNotesId = ctrl.Id.ToString();
            getVersionNotesDetail(_versionNotesId);
        }

        /// <summary>
        /// Parseable dates are shown as yyyy-MM-dd. Any other text, including null, is returned
        /// unchanged.
        /// </summary>
        private string changeTimeFormat(string dateStr)
        {
            DateTime dt;
            if (DateTime.TryParse(dateStr, out dt))
            {
                return dt.ToString("yyyy-MM-dd");
            }
            return dateStr;
        }
        private void Ctrl_TextMouseLeftButtonDownEvent(object sender, EventArgs e)
        {
            VersionNotesListItemControl ctrl = sender as VersionNotesListItemControl;
            _versionNotesId = ctrl.Id.ToString();
            getVersionNotesDetail(_versionNotesId);
        }
        private string _versionNotesId = "";
        /// <summary>
        /// The panels are hidden and the scroll viewer is reset before the request, so the previous
        /// note's content is not shown while the new detail is loading.
        /// </summary>
        private void getVersionNotesDetail(string id)
        {
            spDetail.Visibility = Visibility.Hidden;
            spNewInstructionsDeatil.Visibility = Visibility.Hidden;
            spOptimizationInstructionsDeatil.Visibility = Visibility.Hidden;

            svr.ScrollToTop();
            new AsyncRequestExecuter<BaseResponse<VersionNotesInfo>>()
                     .ConfigureRequest(_versionNotesService.GetVersionNotesDetail(id, _sid, _accessToken))
                   .UseResponseHander(this.DetailBaseResponseHandler)
                   .Error(this.DetailBaseRequestErrorHandler).Execute();
        }
        private void DetailBaseResponseHandler(BaseResponse<VersionNotesInfo> response)
        {
            // As with the list, a non-200 body status is only logged and the panels stay hidden.
            if (response.status == 200)
            {
                versionNotesInfo = response.response;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (versionNotesInfo != null)
                    {
                        // The detail area becomes visible only when the note has at least one
                        // item; a note with no items leaves all panels hidden.
                        if (versionNotesInfo.items.Count > 0)
                        {
                            spDetail.Visibility = Visibility.Visible;

                            this.txtVersion.Text = versionNotesInfo.versionName == null ? "" : versionNotesInfo.versionName;
                            this.txtVersion.ToolTip = this.txtVersion.Text;
                            this.txtVersionDate.Text = changeTimeFormat(versionNotesInfo.releaseTime);
                            this.txtVersionDate.ToolTip = this.txtVersionDate.Text;
                            // Type 0 items fill the new-instructions panel and type 1 items fill
                            // the optimization panel; other types are ignored. If several items
                            // share a type, each non-null one replaces the document, so the last
                            // one is what is shown.
                            versionNotesInfo.items.ForEach(delegate(VersionNotesItemInfo x)
                            {
                                if (x.type == 0)
                                {
                                    string descHtml = getInstructions(x);
                                    // A null description leaves that panel hidden instead of
                                    // rendering an empty document.
                                    if (descHtml != null)
                                    {
                                        msgNewInstructions.Document = HtmlConverterHelper.GetFlowDocument(descHtml, LinkClickHandler);
                                        spNewInstructionsDeatil.Visibility = Visibility.Visible;
                                    }
                                }
                                else if (x.type == 1)
                                {
                                    string descHtml = getInstructions(x);
                                    if (descHtml != null)
                                    {
                                        msgOptimizationInstructions.Document = HtmlConverterHelper.GetFlowDocument(descHtml, LinkClickHandler);
                                        spOptimizationInstructionsDeatil.Visibility = Visibility.Visible;
                                    }
                                }
                            });
                        }
                    }
                }));
            }
            else
            {
                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, " getVersionNotesDetail fail", response.statusDescription);
            }
        }
        private void DetailBaseRequestErrorHandler(IRestResponse<BaseResponse<VersionNotesInfo>> response)
        {
            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, " getVersionNotesDetail ERROR", response.ErrorException);
        }
        /// <summary>
        /// Picks the HTML for the session language. zh-TW, zh-CN, th-TH and vi-VN fall back to
        /// descHtmlUS when their own text is null. en-US and any other language return descHtmlUS
        /// directly. The result is null only when the chosen text and descHtmlUS are both null.
        /// </summary>
        private string getInstructions(VersionNotesItemInfo item)
        {
            switch (_lang)
            {
                case "zh-TW":
                    if (item.descHtmlTW != null)
                        return item.descHtmlTW;
                    break;
                case "zh-CN":
                    if (item.descHtmlCN != null)
                        return item.descHtmlCN;
                    break;
                case "th-TH":
                    if (item.descHtmlTH != null)
                        return item.descHtmlTH;
                    break;
                case "en-US":
                    return item.descHtmlUS;
                case "vi-VN":
                    if (item.descHtmlVN != null)
                        return item.descHtmlVN;
                    break;
                default:
                    return item.descHtmlUS;
            }
            return item.descHtmlUS;
        }
        private void LinkClickHandler(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Only absolute http or https links are opened, through Process.Start with the link as
            // the start target; other schemes and relative links are ignored.
            if (e.Uri != null && e.Uri.IsAbsoluteUri
                && (string.Equals(e.Uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(e.Uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            {
                string pathUrl = e.Uri.AbsoluteUri;
                Process.Start(new System.Diagnostics.ProcessStartInfo(pathUrl));
            }
            // The event is always marked handled, so the hyperlink never navigates on its own,
            // whether or not a link was opened.
            e.Handled = true;
        }

        private int _page = 0;
        private int _sumPage = 0;
        private int _versionNotesTotalCount = 0;
        /// <summary>
        /// Both the page count and the slice in getShowVersionNotesList use this size.
        /// </summary>
        private const int _pageSize = 11;
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last page; with no data both counters are 0, so this also blocks paging
            // before a list has loaded.
            if (_page >= _sumPage)
            {
                return;
            }
            _page++;
            getShowVersionNotesList();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Stops at page 1; while no list is loaded _page is 0, which this check also covers.
            if (_page <= 1)
            {
                return;
            }
            _page--;
            getShowVersionNotesList();
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {

        }

        private void listVersion_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        private IVersionNotesService _versionNotesService;
        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void listVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            if (listbox == null)
                return;
            // Selection can become null, for example when Items.Clear runs during paging; only a
            // non-null selection requests a detail.
            if (listbox.SelectedItem != null)
            {
                VersionNotesListItemControl ctrl = (listbox.SelectedItem as ListBoxItem).Content as VersionNotesListItemControl;
                _versionNotesId = ctrl.Id.ToString();
                getVersionNotesDetail(_versionNotesId);
            }
        }
    }
}
