/*
 * Shows a side panel for a chat with details about the chat partner, an optional chat-file image
 * and a rotating ad carousel. The constructors store the chat record and ad list and run InitData.
 * They also subscribe to status and name changes, which re-run InitData on the dispatcher. GetAd
 * builds one radio button per ad, shows the current ad and starts a 10-second DispatcherTimer that
 * moves to the next ad; clicking an ad opens its link and reports the read to the announcement
 * service in the background. The Refresh overloads swap in a new ad list and chat-file image.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.ChatFile;
using LANTAVO.Desktop.WPF.Utility;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Text;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class AdInfoPanel : UserControl, ISupportTabContent, ISupportRefreshContent
    {
        #region init

        /// <summary>
        /// Carousel timer, replaced on every TimerSwitch call and null while the carousel is
        /// stopped.
        /// </summary>
        DispatcherTimer _updateTimer;
        const string LOG_NAME = "AdInfoPanel";
        /// <summary>
        /// Looked up once from SubProcessService.Instance on first access and cached in
        /// _subProcessSrv.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (this._subProcessSrv == null)
                {
                    this._subProcessSrv = SubProcessService.Instance;
                }

                return this._subProcessSrv;
            }
        }

        /// <summary>
        /// Created on first access, then reused for every read report that WriteReadAd sends from
        /// this panel.
        /// </summary>
        private IAnnouncementService AnnouncementSrv
        {
            get
            {
                if (this._announcementSrv == null)
                {
                    this._announcementSrv = new AnnouncementService();
                }

                return this._announcementSrv;
            }
        }

        /// <summary>
        /// InitData copies this into _isTextService on each run. A value set through an object
        /// initializer therefore reaches the display only on the next InitData, because the
        /// constructors have already called it.
        /// </summary>
        public bool IsTextService { get; set; }

        public UserChatRecord UserChatRecord { get; set; }

        bool _isTextService;

        /// <summary>
        /// Ads shown in the carousel; null or empty keeps AdPanel collapsed.
        /// </summary>
        List<Ad> _simAdList;

        /// <summary>
        /// Index into _simAdList of the ad on screen. It stays -1 until GetAd sets it to 0; the
        /// timer advances it and RdoAutoChecked wraps it.
        /// </summary>
        int _pageIndex = -1;

        /// <summary>
        /// Tells Update whether to start the timer; set by InitData, GetAd and the ad close button.
        /// </summary>
        bool AutoRun;

        public bool _isShowChatfile;

        List<CustomerServiceInfo> _customerServiceInfo;

        private ISubProcessService _subProcessSrv;

        private IAnnouncementService _announcementSrv;

        KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();

        public event EventHandler<ClosingEventArgs> ControlClosing;
        #endregion

        #region 生命周期
        public AdInfoPanel()
        {
            InitializeComponent();
        }


        /// <summary>
        /// InitData runs before the event subscriptions, so the first render is synchronous and
        /// later changes go through RefreshCore.
        /// </summary>
        public AdInfoPanel(UserChatRecord userChatRecord, List<Ad> simAdList)
            : this()
        {
            UserChatRecord = userChatRecord;
            _simAdList = simAdList;

            InitData();
            userChatRecord.UserStatusChanged += UserChatRecord_UserStatusChanged;
            var receiverInfo = userChatRecord.ReceiverInfo;
            if (receiverInfo != null)
            {
                receiverInfo.NameChanged += ReceiverInfo_NameChanged;
            }
        }

        /// <summary>
        /// ChatFilePanel must run after InitData, because InitData collapses chatFilePanel and
        /// shows the name rows, which would undo the chat-file layout.
        /// </summary>
        public AdInfoPanel(UserChatRecord userChatRecord, List<Ad> simAdList,ChatFileImage chatFileImage, bool isShowChatfile = false)
            : this()
        {
            UserChatRecord = userChatRecord;
            _isShowChatfile = isShowChatfile;
            _simAdList = simAdList;            
            InitData();
            userChatRecord.UserStatusChanged += UserChatRecord_UserStatusChanged;
            var receiverInfo = userChatRecord.ReceiverInfo;
            if (receiverInfo != null)
            {
                receiverInfo.NameChanged += ReceiverInfo_NameChanged;
            }

            ChatFilePanel(chatFileImage);
        }

        /// <summary>
        /// With ads present, the small image is used at 280x280 with a 280 bottom margin, so the ad
        /// panel keeps its space. Without ads, the panel grows to 480 high and uses the big image.
        /// Either way, the name and info rows are hidden while the image shows, and any exception
        /// restores them.
        /// </summary>
        public void ChatFilePanel(ChatFileImage chatFileImage)
        {
            if (chatFileImage == null || !_isShowChatfile)
            {
                chatFilePanel.Visibility = Visibility.Collapsed;
                nameBor.Visibility = Visibility.Visible;
                info.Visibility = Visibility.Visible;                
            }
            else
            {
                try
                {
                    if (_simAdList!=null && _simAdList.Count>0)
                    {
                        chatFilePanel.Margin = new Thickness(0, 0, 0, 280);
                        chatFilePanel.Height = 280;
                        imgChatFile.Height = 280;
                        imgChatFile.Width = 280;
                        var uri = chatFileImage.smallImgUrl;
                        LoadUIImageHelper.LoadAdUriImageByTempFile(imgChatFile, uri, "", this.Dispatcher,null,"ChatFileImageInfoPanel", false);
                    }
                    else
                    {
                        chatFilePanel.Margin = new Thickness(0, 0, 0, 0);
                        chatFilePanel.Height = 480;
                        var uri = chatFileImage.bigImgUrl;
                        LoadUIImageHelper.LoadAdUriImageByTempFile(imgChatFile, uri, "", this.Dispatcher, null, "ChatFileImageInfoPanel", false);
                    }
                    nameBor.Visibility = Visibility.Collapsed;
                    info.Visibility = Visibility.Collapsed;   
                    chatFilePanel.Visibility = Visibility.Visible;
                }
                catch(Exception ex)
                {
                    LogHelper.ExceptionLog("ChatFileImageInfoPanel", "get ChatFile image error", ex.Message);
                    nameBor.Visibility = Visibility.Visible;
                    info.Visibility = Visibility.Visible;
                    chatFilePanel.Visibility = Visibility.Collapsed;
                }                
            }
        }

        void UserChatRecord_UserStatusChanged(object sender, EventArgs e)
        {
            RefreshCore();
        }

        void ReceiverInfo_NameChanged(object sender, EventArgs e)
        {
            RefreshCore();
        }

        /// <summary>
        /// BeginInvoke moves the rebuild onto the UI thread, because InitData touches controls and
        /// the record's events may fire on another thread.
        /// </summary>
        private void RefreshCore()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                InitData();
            });
        }
        #endregion

        #region InitData

        /// <summary>
        /// Always allows the tab to close; the panel has no state to save.
        /// </summary>
        public bool CloseControl()
        {
            return true;
        }

        public void CloseWithoutTip(bool needSendMsg = true) { }

        /// <summary>
        /// Every optional row is collapsed first, so a re-run after a status change leaves no rows
        /// from the previous result. A record that is neither a text service nor a virtual account
        /// gets staff details; otherwise company details are shown. A non-empty ad list restarts
        /// the carousel from the first ad.
        /// </summary>
        private void InitData()
        {
            this.isOwnerService.Visibility = Visibility.Collapsed;
            this.phoneInfo.Visibility = Visibility.Collapsed;
            this.emailInfo.Visibility = Visibility.Collapsed;
            this.logoInfo.Visibility = Visibility.Collapsed;
            this.logo.Visibility = Visibility.Collapsed;
            this.chatFilePanel.Visibility = Visibility.Collapsed;
            this.nameBor.Visibility = Visibility.Visible;
            this.info.Visibility = Visibility.Visible;

            if (UserChatRecord != null)
            {
                _isTextService = IsTextService;

                if (!_isTextService && !UserChatRecord.IsVirtualAccount)
                {
                    this.isOwnerService.Visibility = Visibility.Visible;

                    this.Dispatcher.Invoke(() =>
                    {
                        SetStaffServiceInfo(UserChatRecord);
                    }, null);    
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        SetCompanyInfo(UserChatRecord);
                    }, null);          
                }
            }

            if (_simAdList != null && _simAdList.Count > 0)
            {
                AdPanel.Visibility = Visibility.Visible;
                GetAd();
                AutoRun = true;
            }
            else
            {
                AdPanel.Visibility = Visibility.Collapsed;
                AutoRun = false;
            }
        }

        /// <summary>
        /// The name comes from ReceiverInfo, or is empty when that is null. The email row appears
        /// only for a non-empty email, prefixed with the "Mail" resource and a full-width colon.
        /// </summary>
        private void SetStaffServiceInfo(UserChatRecord userChatRecord)
        {
            var targetInfo = userChatRecord.ReceiverInfo;
            this.userName.Text = targetInfo != null ? targetInfo.Name : "";
            this.phone.Text = "";
            this.email.Text = "";

            if (targetInfo != null && !string.IsNullOrEmpty(targetInfo.Email))
            {
                this.email.Text = (TryFindResource("Mail") as string) + "：" + targetInfo.Email;
                emailInfo.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Region "CN" replaces the receiver name with the CompanyName resource and shows the
        /// CompanyNo phone row. Any other region keeps the receiver name and shows the logo
        /// instead.
        /// </summary>
        private void SetCompanyInfo(UserChatRecord userChatRecord)
        {
            chatFilePanel.Visibility = Visibility.Collapsed;
            var targetInfo = userChatRecord.ReceiverInfo;
            nameBor.Visibility = Visibility.Visible;
            info.Visibility = Visibility.Visible;

            this.userName.Text = targetInfo != null ? targetInfo.Name : "";
            this.phone.Text = "";
            this.email.Text = "";
            if (UserChatRecord.ServiceRegion == "CN")
            {
                this.userName.Text = TryFindResource("CompanyName") as string;
                this.phone.Text = TryFindResource("CompanyNo") as string;
                phoneInfo.Visibility = Visibility.Visible;
            }
            else
            {
                logoInfo.Visibility = Visibility.Visible;
                logo.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region Globalization
        public void ReloadMultiLanguage()
        {

        }
        #endregion

        #region Method
        /// <summary>
        /// _pageIndex is set to 0 before the buttons are built, so the first button comes out
        /// checked. Clearing panelRepeater first keeps repeated calls from Refresh from adding
        /// duplicate buttons.
        /// </summary>
        private void GetAd()
        {
            _pageIndex = 0;
            panelRepeater.Children.Clear();
            if (_simAdList != null)
            {
                for (int i = 0, l = _simAdList.Count; i < l; i++)
                {
                    panelRepeater.Children.Add(CreateRepeaterRadioButton(i));
                }
                showAdImg();
                AutoRun = true;
                Update();
            }
        }

        /// <summary>
        /// Only hides the panel and clears AutoRun; the next Update call uses the new flag.
        /// </summary>
        private void closeAd_MouseLeftButtonDown(object sender,  MouseButtonEventArgs e)
        {
            AdPanel.Visibility = Visibility.Collapsed;
            AutoRun = false;   
        }

        private void Update()
        {
            TimerSwitch(AutoRun);
        }

        /// <summary>
        /// Any existing timer is unhooked and stopped before a new one is made. Calling GetAd again
        /// therefore never leaves two timers advancing the index.
        /// </summary>
        private void TimerSwitch(bool run)
        {
            var timer = _updateTimer;
            if (timer != null)
            {
                _updateTimer = null;
                timer.Tick -= UpdateTimer_Tick;
                timer.Stop();
            }

            if (run)
            {
                timer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromSeconds(10),
                };
                timer.Tick += UpdateTimer_Tick;
                _updateTimer = timer;
                timer.Start();
            }
        }

        /// <summary>
        /// Skips the step while the pointer is over the panel, so the ad does not change under the
        /// user. Example with three ads: index 2 becomes 3, and RdoAutoChecked wraps it to 0.
        /// </summary>
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (IsMouseOver)
                return;

            _pageIndex++;

            RdoAutoChecked();
        }

        /// <summary>
        /// The Ad goes into imgAd.Tag so the click handler can read it back. The image is loaded
        /// through a temp file keyed by the ad Id, and the title becomes the tooltip. An index
        /// outside the list throws, and that is caught and logged here.
        /// </summary>
        private void showAdImg()
        {
            try
            {
                if (_simAdList != null)
                {                   
                    imgAd.Tag = _simAdList[_pageIndex];
                    var uri = _simAdList[_pageIndex].AdImgUrl;
                    var refId = _simAdList[_pageIndex].Id;
                    LoadUIImageHelper.LoadAdUriImageByTempFile(imgAd, uri, refId.ToString(), this.Dispatcher, null, LOG_NAME, false);
                    imgAd.ToolTip = _simAdList[_pageIndex].AdTitle;
                }
            }
            catch(Exception ex)
            {
                LogHelper.ExceptionLog("Chat", "get adInfo error", ex.Message);
            }
        }

        /// <summary>
        /// A URL with "/scpcontroller" after its first character goes to knowledgeSearchCore. Any
        /// other URL gets the ad-id suffix and must parse as an absolute http or https address
        /// before the browser opens it; if not, it is logged and no read is recorded. Any exception
        /// on either path, including one from a null AdUrl, is logged.
        /// </summary>
        private void imgAd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = ((Image)sender).Tag as Ad;
            if (item == null)
            {
                LogHelper.OperationLog(LOG_NAME, "ad is null");
                return;
            }
            try
            {
                if(item.AdUrl.IndexOf("/scpcontroller") > 0)
                {
                    knowledgeSearchCore.ShowKnowledgeWindowByUrl(item.AdUrl);
                }
                else
                {
                    var url = UrlHelper.UrlAddAdSuffix(item.AdUrl, item.Id.ToString()).Trim();
                    Uri adUri;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out adUri)
                        || (adUri.Scheme != Uri.UriSchemeHttp && adUri.Scheme != Uri.UriSchemeHttps))
                    {
                        LogHelper.OperationLog(LOG_NAME, "ad url is not a web address. AdUriLink:" + item.AdUrl);
                        return;
                    }
                    System.Diagnostics.Process.Start(adUri.AbsoluteUri);
                }
                // The read is reported only after the ad has been opened successfully.
                WriteReadAd(item);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "open AdUriLink error. AdUriLink:" + item.AdUrl, ex);
            }
        }

        /// <summary>
        /// Builds the read log from the current session and sends it in the background. A null
        /// response, a code other than "0" or a transport error is only logged; the UI never sees
        /// the outcome.
        /// </summary>
        private void WriteReadAd(Ad ad)
        {
            var session = UserSession.Current;
            var readinfo = new AdReadLog()
            {
                AdId = ad.Id,
                CustomerServiceCode = session.ServiceCode,
                UserId = session.UserId,
            };

            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(this.AnnouncementSrv.ReadAd(session.AccessToken, readinfo))
                .UseResponseHander((response) =>
                {
                    if (response == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "read ad fail, response is empty.", new StackTrace().ToString());
                        return;
                    }

                    string code = response.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "read ad fail, code is " + code, response.ErrMsg);
                        return;
                    }
                })
                .Error(response =>
                {
                    // The exception text, when present, is followed by the raw response content,
                    // so server error bodies reach the log.
                    StringBuilder Log = new StringBuilder();
                    var Ex = response.ErrorException;
                    if (Ex != null)
                    {
                        Log.AppendLine(Ex.ToString());
                    }
                    Log.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "read ad error.", Log.ToString());
                }).Execute();
        }

        /// <summary>
        /// Each button stores its ad index in Tag. The shared GroupName "PageItems" makes checking
        /// one button uncheck the others.
        /// </summary>
        private RadioButton CreateRepeaterRadioButton(int index)
        {
            var rdo = new RadioButton();
            rdo.Margin = new Thickness(5, 0, 0, 0);
            rdo.HorizontalAlignment = HorizontalAlignment.Center;
            rdo.VerticalAlignment = VerticalAlignment.Center;
            rdo.GroupName = "PageItems";
            rdo.Foreground = new SolidColorBrush(Colors.Gray);
            rdo.Opacity = 0.4;
            rdo.Background = new SolidColorBrush(Colors.White);
            rdo.Tag = index;
            if (this._pageIndex == index)
                rdo.IsChecked = true;
            rdo.Click += Rdo_Click;

            return rdo;
        }

        /// <summary>
        /// Wraps an index past the end back to 0 and checks the button whose Tag matches. For
        /// example, with 4 ads an index of 4 becomes 0 and the first button is checked before the
        /// image loads.
        /// </summary>
        private void RdoAutoChecked()
        {
            if (_simAdList != null)
            {
                if (_pageIndex >= _simAdList.Count)
                {
                    _pageIndex = 0;
                }
                for (int i = 0; i < panelRepeater.Children.Count; i++)
                {
                    var item = (RadioButton)panelRepeater.Children[i];
                    if (Convert.ToInt32(item.Tag) == _pageIndex)
                    {
                        item.IsChecked = true;
                    }
                }
                showAdImg();
            }
        }

        /// <summary>
        /// Jumps straight to the clicked ad. The timer keeps its schedule, so the next tick
        /// advances from the chosen index.
        /// </summary>
        private void Rdo_Click(object sender, RoutedEventArgs e)
        {
            var rdo = (RadioButton)sender;
            _pageIndex = Convert.ToInt32(rdo.Tag);
            showAdImg();
        }
        #endregion


        /// <summary>
        /// A param that is not a List&lt;Ad&gt; is ignored. An empty list leaves AdPanel's
        /// visibility as it was, but the buttons are still rebuilt.
        /// </summary>
        public void Refresh(object param)
        {
            var adList = param as List<Ad>;
            if (adList == null)
                return;

            this._simAdList = adList;
            if (adList.Count > 0)
                AdPanel.Visibility = Visibility.Visible;
            GetAd();
        }

        /// <summary>
        /// The chat-file panel is updated even when param is not an ad list. It is updated after
        /// GetAd, so ChatFilePanel sizes itself from the new list.
        /// </summary>
        public void Refresh(object param,object param2)
        {
            var chatFileImage = param2 as ChatFileImage;
            var adList = param as List<Ad>;
            if (adList == null)
            {
                ChatFilePanel(chatFileImage);
                return;
            }
            this._simAdList = adList;
            if (adList.Count > 0)
                AdPanel.Visibility = Visibility.Visible;
            GetAd();
            ChatFilePanel(chatFileImage);
        }
    }
}
