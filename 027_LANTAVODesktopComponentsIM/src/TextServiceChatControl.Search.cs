/*
 * Runs the chat control's knowledge search, robot quick menu, voice-call request, service avatar,
 * quick phrases, product settings and new-session reset, all from data held in
 * ChatConst.CurrentUser and the current TextChatRecord. A search first goes to the embedded
 * knowledgeSearchCore and starts the external search program only when that call reports it did
 * not handle the request. The avatar and product-setting requests finish in callbacks that hand
 * their work to the UI Dispatcher before touching controls or fields. GetProductSetting resets
 * checkInvalidKnowledgeNo, ChatConst.isMergeSmartIssue and textServcieAIsearchOrder before its
 * request, so any failure leaves them at false or empty.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Entity.Message;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using KnowledgeSearch = LANTAVO.Desktop.Components.Core.KnowledgeSearch;

namespace LANTAVO.Desktop.Components.IM
{
#pragma warning disable 1591

    public partial class TextServiceChatControl
    {
        /// <summary>
        /// Five minutes in milliseconds: 5 × 60 × 1000 = 300000.
        /// </summary>
        private static readonly double _noRespondingTime = TimeSpan.FromMinutes(5).TotalMilliseconds;

        /// <summary>
        /// Tries the embedded knowledge search first; if that returns false, builds a command line
        /// from the user, product and search values and starts the search executable beside the
        /// application.
        /// </summary>
        private void ShowResultCore(string searchText, string knowledgeBaseId)
        {
            UserInfoParameter userInfoParameter;
            SetUserInfoParameter(out userInfoParameter);

            // Any region other than exactly "CN", including null or empty, is sent to the embedded
            // search as "TW".
            string area = ChatConst.CurrentUser.ServiceRegion == "CN" ? "CN" : "TW";
            bool handled = knowledgeSearchCore.Run(
                KnowledgeSourceType.SCP,
                KnowledgeSearch.ModuleType.Search,
                ChatConst.CurrentUser.AccessToken,
                KnowledgeSearch.OpenType.kbview,
                "",
                knowledgeBaseId,
                "",
                searchText,
                userInfoParameter,
                area,
                "scp_session");
            // A true result means the embedded search took the request, so no external process is
            // started.
            if (handled)
            {
                return;
            }

            // The search text and nickname are Base64-encoded and appended as they are, while the
            // raw user id, token, product values and knowledge base id go through QuoteArgument.
            searchText = Base64Helper.EncodeBase64(Encoding.UTF8, searchText);
            // The command line always starts with "-showdetail Y" and ends with "-isPrecision N";
            // each optional switch is added only when its value is not null, empty or whitespace.
            var arguments = new StringBuilder("-showdetail Y");

            string userId = ChatConst.CurrentUser.UserId;
            if (!string.IsNullOrWhiteSpace(userId))
            {
                arguments.Append(" -u ");
                arguments.Append(QuoteArgument(userId));
            }

            string nickName = ChatConst.CurrentUser.UserNickName;
            if (!string.IsNullOrWhiteSpace(nickName))
            {
                arguments.Append(" -username ");
                arguments.Append(Base64Helper.EncodeBase64(Encoding.UTF8, nickName));
            }

            string accessToken = ChatConst.CurrentUser.AccessToken;
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                arguments.Append(" -at ");
                arguments.Append(QuoteArgument(accessToken));
            }

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                arguments.Append(" -st ");
                arguments.Append(searchText);
            }

            // Product values here come from ApplicationContext.Current, while SetUserInfoParameter
            // reads them from ChatConst.CurrentUser.CustomerBasicInfo.
            ProductInfo productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            string productCode = productInfo.ProductCode;
            if (!string.IsNullOrWhiteSpace(productCode))
            {
                arguments.Append(" -product ");
                arguments.Append(QuoteArgument(productCode));
            }

            string productCategory = productInfo.ProductCategory;
            if (!string.IsNullOrWhiteSpace(productCategory))
            {
                arguments.Append(" -ProductCategory ");
                arguments.Append(QuoteArgument(productCategory));
            }

            if (!string.IsNullOrWhiteSpace(knowledgeBaseId))
            {
                arguments.Append(" -ki ");
                arguments.Append(QuoteArgument(knowledgeBaseId));
            }

            arguments.Append(" -isPrecision N");

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string errorMessage;
            // The executable path is resolved against the application base directory; if the start
            // fails, the returned error text is shown in a message box and nothing else happens.
            if (!SubProcessSrv.OpenWithParams(Path.Combine(baseDirectory, SEARCH_EXE), arguments.ToString(), out errorMessage))
            {
                ScpMessageBox.Show(errorMessage, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Wraps a value in double quotes using the Windows command-line escaping rules:
        /// backslashes stay literal unless they precede a quote or the closing quote, where they
        /// are doubled. Example: C:\dir\ becomes "C:\dir\\", and a\"b becomes "a\\\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                // Backslashes are only counted here, because how many to write depends on the
                // character that follows them.
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, n pending backslashes become 2n+1 so the quote stays literal;
                // before any other character they are written unchanged.
                builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not read as escaped.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Builds a new UserInfoParameter for the embedded search out of the current user's
        /// session, filling fresh ProductInfo, CustomerBasicInfo and UserBasicInfo objects field by
        /// field.
        /// </summary>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            userInfoParameter = new UserInfoParameter();
            userInfoParameter.userId = ChatConst.CurrentUser.UserId;
            userInfoParameter.accessToken = ChatConst.CurrentUser.AccessToken;
            userInfoParameter.userName = ChatConst.CurrentUser.UserName;
            userInfoParameter.userNickName = ChatConst.CurrentUser.UserNickName;
            userInfoParameter.isServiceProviderStaff = ChatConst.CurrentUserIsStaff;
            userInfoParameter.sid = ChatConst.CurrentUser.Sid.ToString();
            userInfoParameter.eid = ChatConst.CurrentUser.Eid.ToString();
            userInfoParameter.serviceCode = ChatConst.CurrentUser.ServiceCode;
            userInfoParameter.language = ChatConst.CurrentUser.Language;
            userInfoParameter.connectArea = ChatConst.CurrentUser.ConnectArea;
            userInfoParameter.serviceRegion = ChatConst.CurrentUser.ServiceRegion;
            userInfoParameter.machineRegion = ChatConst.CurrentUser.MachineRegion;

            var productInfo = new ProductInfo();
            productInfo.ProductCode = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            productInfo.ProductCategory = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = productInfo;

            // LoginId is set only when a WPF Application exists and its Properties hold a
            // "loginLog" key; a null entry gives an empty string, and with no key the field is
            // never assigned.
            Application application = Application.Current;
            if (application != null)
            {
                var properties = application.Properties;
                if (properties.Contains("loginLog"))
                {
                    var loginLog = (LoginLog)properties["loginLog"];
                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }
            }

            var customerBasicInfo = new CustomerBasicInfo();
            customerBasicInfo.CustomerServiceCode = ChatConst.CurrentUser.CustomerBasicInfo.CustomerServiceCode;
            customerBasicInfo.ServiceStaffWorkNo = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffWorkNo;
            customerBasicInfo.ServiceStaffName = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffName;
            customerBasicInfo.ServiceStaffId = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffId;
            customerBasicInfo.ExprityDate = ChatConst.CurrentUser.CustomerBasicInfo.ExprityDate;
            customerBasicInfo.ContractState = ChatConst.CurrentUser.CustomerBasicInfo.ContractState;
            userInfoParameter.customerBasicInfo = customerBasicInfo;

            var userBasicInfo = new UserBasicInfo();
            userBasicInfo.NickName = ChatConst.CurrentUser.UserNickName;
            userBasicInfo.UserId = ChatConst.CurrentUser.UserId;
            userBasicInfo.UserName = ChatConst.CurrentUser.UserName;
            userBasicInfo.Cellphone = ChatConst.CurrentUser.UserCellPhone;
            userBasicInfo.Mail = ChatConst.CurrentUser.UserMail;
            userInfoParameter.userBasicInfo = userBasicInfo;
        }

        /// <summary>
        /// The quick menu row is 40 pixels high when _instruction has at least one list item;
        /// otherwise the menu is collapsed and the row takes no space.
        /// </summary>
        private void ShowRotobQuaidMemu()
        {
            if (_instruction != null && _instruction.list != null && _instruction.list.Count > 0)
            {
                spRotobQuaidMemu.Visibility = Visibility.Visible;
                rdRobotQuideChatFunction.Height = new GridLength(40, GridUnitType.Pixel);
                return;
            }

            spRotobQuaidMemu.Visibility = Visibility.Collapsed;
            rdRobotQuideChatFunction.Height = new GridLength(0, GridUnitType.Pixel);
        }

        /// <summary>
        /// Starts a voice-call request: staff cannot start one unless the greeting is shown, an
        /// already open audio tab or an offline peer stops the request, and only a successful send
        /// logs the start and opens the audio view.
        /// </summary>
        private void imgAudio_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ChatConst.CurrentUserIsStaff && !IsShowGreeting)
            {
                // Staff in a transferred chat get a different refusal message from other staff.
                if (this.TextChatRecord.IsTransferChat)
                {
                    DisplaySystemMessage(this.TryFindResource("NotSendAudioByTransfer") as string);
                    return;
                }
                DisplaySystemMessage(this.TryFindResource("NotSendAudio") as string);
                return;
            }

            if (TabControlIsShow && tabManager.IsExist("Audio"))
            {
                return;
            }

            if (!this.TextChatRecord.ToUserStatus)
            {
                ScpMessageBox.Show(this.TryFindResource("OtherOffline") as string, MessageBoxImage.Exclamation);
                return;
            }

            var record = this.TextChatRecord;
            var audioMessage = new AudioMessage(record.ApplyId);
            audioMessage.ImRecordId = record.ImRecordId;
            audioMessage.FromUserJid = record.FromUserJid;
            audioMessage.ToUserJid = record.ToUserJid;
            audioMessage.Content = ChatConst.CurrentUser.UserNickName + this.TryFindResource("RequestAudio");
            audioMessage.SourceType = SourceType.LANTAVO;
            audioMessage.ToUserName = record.ReceiverInfo.Name;
            audioMessage.FromUserName = ChatConst.CurrentUser.UserNickName;
            audioMessage.AudioMessageType = AudioMessageType.Request;
            // The call id comes from _snowId, and the room id is a random number from 1 to
            // int.MaxValue − 1 because the upper bound of Random.Next is exclusive.
            audioMessage.AudioId = _snowId.nextId().ToString();
            var random = new Random();
            audioMessage.RoomId = random.Next(1, int.MaxValue).ToString();
            audioMessage.ChatSource = ChatSourceType.GROUP_TEXT;

            if (MessageCenterService.SendMessage(audioMessage, ESMessageType.Audio, RequestType.Message, true, false))
            {
                DisplaySystemMessage(this.TryFindResource("RequestAudioSent") as string);
                SaveAudioStartLog(audioMessage);
                ShowAudio(audioMessage.RoomId, audioMessage.AudioId);
                return;
            }

            DisplaySystemMessage(this.TryFindResource("NotConnectAudioSendFail") as string);
        }

        /// <summary>
        /// Opens the audio tab only for sessions whose area is CN; in other areas it does nothing.
        /// </summary>
        private void ShowAudio(string roomId, string audioId)
        {
            if (!UserSession.Current.IsCNArea)
            {
                return;
            }

            TabControlIsShow = true;
            tabManager.IsExist("Audio");
        }

        private void SaveAudioStartLog(AudioMessage msg)
        {
        }

        private void SaveAudioStopLog()
        {
        }

        private void CloseAudio()
        {
        }

        /// <summary>
        /// Sets the record's service avatar only when a record exists, it has no avatar yet and
        /// _headerImgUrl is not the empty string, so an avatar that is already set is never
        /// replaced.
        /// </summary>
        private void getHeaderImg()
        {
            if (this.TextChatRecord != null && this.TextChatRecord.ServiceAtatar == null && _headerImgUrl != "")
            {
                this.TextChatRecord.ServiceAtatar = _headerImgUrl;
            }
        }

        /// <summary>
        /// Requests the avatar image configured for the service region, defaulting to "CN" when the
        /// user's region is null or empty.
        /// </summary>
        private void InitHeaderImg()
        {
            string serviceRegion = ChatConst.CurrentUser.ServiceRegion;
            if (string.IsNullOrEmpty(serviceRegion))
            {
                serviceRegion = "CN";
            }

            // Cleared before the request so getHeaderImg sees no URL until a response arrives.
            _headerImgUrl = "";
            new AsyncRequestExecuter<ImageSettingGetResponse>()
                .ConfigureRequest(AnnouncementSrv.GetEscloudImage(serviceRegion, AdLaunchArea.SimCustomer.ToString()))
                .UseResponseHander(res =>
                {
                    // The response is handled through BeginInvoke because it resizes and loads
                    // connectTextIcon, which belongs to the UI thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (res != null && res.imageSetting != null && res.imageSetting.ImgUrl != null)
                        {
                            _headerImgUrl = res.imageSetting.ImgUrl;
                            connectTextIcon.Width = 20;
                            connectTextIcon.Height = 20;
                            LoadUIImageHelper.LoadImageByMemory(connectTextIcon, _headerImgUrl, this.Dispatcher, "TextServiceControl");
                        }
                        else
                        {
                            _headerImgUrl = "";
                        }
                        // Runs for both outcomes, so a response without an image leaves the
                        // record's avatar unchanged.
                        getHeaderImg();
                    }));
                })
                .Error(response =>
                {
                    // One failure can write up to three log entries: the exception when present,
                    // then the error message and the response body.
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "Error getting image", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "Error getting image", new Exception(response.ErrorMessage));
                    LogHelper.ExceptionLog("Chat", "Error getting image", new Exception(response.Content));
                })
                .Execute();
        }

        /// <summary>
        /// Inserts the sender, cast to a string, into the input box and hides the phrase popup.
        /// </summary>
        private void msgSelectItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string text = sender as string;
            richTextInput.InsertText(text);
            borMsg.Visibility = Visibility.Collapsed;
        }

        private void msgSelectItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as one left after the selection is cleared, inserts nothing
            // and keeps the popup open.
            if (msgSelectItem.SelectedItem != null)
            {
                richTextInput.InsertText(msgSelectItem.SelectedItem.ToString());
                borMsg.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads product settings for the user's sid, using the chat record's service region when
        /// the record has one and the user's region otherwise, with a 5000 ms request timeout.
        /// </summary>
        private void GetProductSetting()
        {
            UserSession currentUser = ChatConst.CurrentUser;
            var productService = new CustomerProductService();
            long sid = currentUser.Sid;
            string serviceRegion = this.TextChatRecord != null && !string.IsNullOrEmpty(this.TextChatRecord.ServiceRegion)
                ? this.TextChatRecord.ServiceRegion
                : currentUser.ServiceRegion;

            // Defaults are set before the request, so a failed, timed-out or unmatched request
            // leaves these three settings off or empty.
            checkInvalidKnowledgeNo = false;
            ChatConst.isMergeSmartIssue = false;
            textServcieAIsearchOrder = "";

            new AsyncRequestExecuter<ProductSettingResponse>()
                .SetRequestTimeOut(5000)
                .ConfigureRequest(productService.GetProductSetting(sid.ToString(), serviceRegion, "", true))
                .UseResponseHander(ProductSettingResponseHandler)
                .Error(ProductSettingRequestErrorHandler)
                .ExecuteSynch(true);
        }

        /// <summary>
        /// Runs its work through Dispatcher.Invoke; only a response with Code "0" changes the
        /// settings.
        /// </summary>
        private void ProductSettingResponseHandler(ProductSettingResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response == null || response.Code != "0")
                {
                    return;
                }

                try
                {
                    string serviceRegion = this.TextChatRecord != null && !string.IsNullOrEmpty(this.TextChatRecord.ServiceRegion)
                        ? this.TextChatRecord.ServiceRegion
                        : ChatConst.CurrentUser.ServiceRegion;
                    string currentProductCode = this.TextChatRecord != null && !string.IsNullOrEmpty(this.TextChatRecord.ProductCode)
                        ? this.TextChatRecord.ProductCode
                        : UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;

                    productSettingInfoList = response.productSettingInfoList;
                    // Takes the first entry whose product code and region both match exactly and
                    // case-sensitively; for example, product "A1" in region "TW" never matches an
                    // entry for "a1" or "CN".
                    ProductSettingInfo setting = productSettingInfoList.Find(x =>
                        x.productCode.Equals(currentProductCode, StringComparison.InvariantCulture)
                        && x.serviceRegion.Equals(serviceRegion, StringComparison.InvariantCulture));

                    if (setting != null)
                    {
                        // Each flag is compared with true, so only a true value turns it on.
                        checkInvalidKnowledgeNo = setting.checkInvalidKnowledgeNo == true;
                        ChatConst.isMergeSmartIssue = setting.isMergeSmartIssue == true;
                        textServcieAIsearchOrder = string.IsNullOrEmpty(setting.textServcieAIsearchOrder) ? "" : setting.textServcieAIsearchOrder;
                    }
                    else
                    {
                        checkInvalidKnowledgeNo = false;
                        ChatConst.isMergeSmartIssue = false;
                        textServcieAIsearchOrder = "";
                    }
                }
                catch (Exception ex)
                {
                    // A null list or a null field in an entry throws inside the try and is only
                    // logged, leaving the settings as they were.
                    LogHelper.ExceptionLog("Chat", "get product setting fail.", ex);
                }
            }));
        }

        /// <summary>
        /// Writes one log entry with the error message in its title and the exception text, when
        /// present, followed by the response body.
        /// </summary>
        private void ProductSettingRequestErrorHandler(IRestResponse<ProductSettingResponse> response)
        {
            var detail = new StringBuilder();
            Exception exception = response.ErrorException;
            if (exception != null)
            {
                detail.AppendLine(exception.ToString());
            }
            detail.Append(response.Content);
            LogHelper.ExceptionLog("Chat", "get product setting error. " + response.ErrorMessage, detail.ToString());
        }

        private void imgNewSessionPhrase_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DoNewSession();
        }

        /// <summary>
        /// Starts a new robot session: it clears askSessionId at once and, on the UI thread, runs
        /// InitRobot only for non-staff users while the robot is shown.
        /// </summary>
        private void DoNewSession()
        {
            // The flag stays true from now until the robot has been re-initialised on the UI
            // thread, and IsForceStopped reports it during that window.
            forceStopFlag = true;
            askSessionId = "";
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!ChatConst.CurrentUserIsStaff && ChatConst.IsShowRobot)
                {
                    InitRobot();
                }
                // Cleared whether or not InitRobot ran.
                forceStopFlag = false;
            }));
        }

        private void HideRobotLoading()
        {
            RemoveRobotLoadingMessage();
        }

        private bool IsForceStopped()
        {
            return forceStopFlag;
        }
    }

#pragma warning restore 1591
}
