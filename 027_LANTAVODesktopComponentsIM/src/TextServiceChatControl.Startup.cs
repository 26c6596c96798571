/*
 * Runs the chat pane's startup and idle-timeout logic. On Loaded, a customer's session takes one
 * of three paths: the plan-consultation apply flow, a robot greeting followed by a question list
 * or instruction menu, or a plain tip. The watermark and new-robot check then run, except on the
 * plan-consultation path, which returns early. When the close timer fires, TimerUp does one of two
 * things. If a transfer or remote session is active, it sends a continue message, which restarts
 * the timer. Otherwise it shows a countdown prompt that either ends the chat or continues it. The
 * Try* helpers block on REST tasks for a bounded time and return false on any failure, so callers
 * fall back to resource text.
 */
using agsXMPP;
using Zentelix.EsClient.Appilication;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using LANTAVO.Desktop.Components.AutoCompleteTextBox;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.ExportExcel;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Robot;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using Timer = System.Timers.Timer;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class TextServiceChatControl : UserControl
    {
        /// <summary>
        /// Elapsed handler of _closeChatTimer. It first looks for activity that should keep the
        /// chat open. Only then does it prompt, and UI work is marshalled through
        /// Dispatcher.Invoke.
        /// </summary>
        private void TimerUp(object sender, ElapsedEventArgs e)
        {
            // _closeChatTime is in milliseconds. For example, 600000 gives 10.0 minutes and the
            // log reports 10 - 5 = 5. A value of 180000 gives 3, and 3 - 5 is clamped to 0 in the
            // log text.
            var minute = _closeChatTime <= 0 ? 0 : _closeChatTime / 60000.0;
            LANTAVO.Common.LogHelper.OperationLog("Chat", "More than " + (minute - 5 <= 0 ? 0 : minute - 5).ToString() + " minutes for chatting.");
            //仍有文件传输时，不显示冷场提示，而是显示仍有文件正在传输。
            if (_cacheControl.ContainsKey("Document") && (_cacheControl["Document"] as TransmissionPanel).CheckHasTrans())
            {
                // A document panel that is still transferring keeps the chat alive.
                // SendContinueChatMessage posts the notice and restarts the timer, so no prompt is
                // shown on this tick.
                LANTAVO.Common.LogHelper.OperationLog("Chat", "Transfer file.");
                this.SendContinueChatMessage(this.TryFindResource("DocumentTransmissionContinueTalk") as string);
                return;
            }
            // A cached Remote tab or a live VNC connection also counts as activity, and is handled
            // the same way as a transfer.
            if (_cacheControl.ContainsKey("Remote") || _vncIsConnected)
            {
                LANTAVO.Common.LogHelper.OperationLog("Chat", "Remote assistance.");
                this.SendContinueChatMessage(this.TryFindResource("RemotingContinueTalk") as string);
                return;
            }
            // A prompt is already open, because the field is cleared only when its window closes.
            // The timer is restarted so a second dialog is not stacked on top; the check repeats
            // on a later tick.
            if (this._countdownControl != null)
            {
                LANTAVO.Common.LogHelper.OperationLog("Chat", "Already counting down.");
                _closeChatTimer.Start();
                return;
            }
            // Invoke runs the prompt on the UI thread and waits for it, so the dialog result is
            // read in the same block.
            Dispatcher.Invoke(new Action(() =>
            {
                // The countdown control is handed to the dialog. Its ParentWindowClosed
                // subscription is what later resets _countdownControl to null.
                this._countdownControl = new CountdownControl();
                this._countdownControl.ParentWindowClosed += _countdownControl_ParentWindowClosed;
                //弹窗询问是否继续会话
                var result = ScpMessageBox.Show2(ParentWindow, this.TryFindResource("WarnEnd") as string, this.TryFindResource("Remind") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Warning, this._countdownControl);

                // Any result other than Yes ends the chat. That includes No and whatever the
                // dialog returns when the countdown finishes, which is why the log says time is up
                // or canceled.
                if (result != MessageBoxResult.Yes)
                {
                    LANTAVO.Common.LogHelper.OperationLog("Chat", "Time is up or canceled.");
                    // This is already on the dispatcher thread, so this nested Invoke runs inline.
                    Dispatcher.Invoke(new Action(() =>
                             {
                                 // The status check keeps the chat from being stopped twice.
                                 // StopChat and the idle-timeout system message run only on the
                                 // first transition to End.
                                 if (this.TextServiceCommand != TextServiceStatus.End)
                                 {
                                     var senderId = this.TextChatRecord.ToUserId;
                                     this.StopChat(senderId, true);
                                     this.TextServiceCommand = TextServiceStatus.End;
                                     this.DisplaySystemMessage((this.TryFindResource("IdleTimeout") as string) + this.TryFindResource("EndChat"));
                                 }
                             }));
                    return;
                }
                // CanSendMessage is read once so that the logged value and the branch below agree.
                var canSendMessage = this.CanSendMessage;
                LANTAVO.Common.LogHelper.OperationLog("Chat", "Want to continue chatting." + canSendMessage.ToString());
                // When sending is not possible, only an explanatory system message appears.
                // SendContinueChatMessage is not called on this branch, so the close timer is not
                // restarted here.
                if (canSendMessage == false)
                {
                    // Waiting and Apply get their own text. Otherwise the new-robot flag picks
                    // between the two not-connected messages.
                    if (this.TextServiceCommand == TextServiceStatus.Waiting || this.TextServiceCommand == TextServiceStatus.Apply)
                    {
                        this.DisplaySystemMessage(this.TryFindResource("WaitingOrApply") as string);
                    }
                    else if (ChatConst.isNewRobotService)
                    {
                        this.DisplaySystemMessage(this.TryFindResource("NotConnection02") as string);
                    }
                    else
                    {
                        this.DisplaySystemMessage(this.TryFindResource("NotConnection") as string);
                    }
                    return;
                }
                // The user chose to continue. The continue notice is sent, and the timer restarts
                // inside SendContinueChatMessage.
                this.SendContinueChatMessage(this.TryFindResource("ContinueTalk") as string);
            }));
        }

        /// <summary>
        /// Builds a takeover-command text message from TextChatRecord, addressed from the record's
        /// sender to its receiver. It is only sent when both user ids are present. In either case
        /// the close timer is restarted, so the idle countdown begins again.
        /// </summary>
        private void SendContinueChatMessage(string content)
        {
            var messageBase = new TextServiceMessage(this.TextChatRecord.ApplyId);
            messageBase.Content = content;
            messageBase.FromUserJid = this.TextChatRecord.FromUserJid;
            messageBase.ToUserJid = this.TextChatRecord.ToUserJid;
            messageBase.ToUserName = this.TextChatRecord.ReceiverInfo.Name;
            messageBase.FromUserName = CurrentUserNickname;
            messageBase.TextServiceCommand = TextServiceStatus.Takeover;
            messageBase.Code = "600";
            messageBase.SourceType = SourceType.LANTAVO;
            messageBase.ChatSource = ChatSourceType.GROUP_TEXT;
            // FromUserId and ToUserId are tested after the Jids are assigned. If either is empty,
            // the message is only marked Unread and not passed to MessageCenterService.
            if (string.IsNullOrEmpty(messageBase.FromUserId) || string.IsNullOrEmpty(messageBase.ToUserId))
            {
                messageBase.MessageStatus = MessageStatus.Unread;
            }
            else
            {
                MessageCenterService.SendMessage(messageBase, ESMessageType.TextService, RequestType.None, true, false);
            }
            // Runs whether or not the message was sent, so every call resets the idle countdown.
            StartCloseChatTimer();
        }

        /// <summary>
        /// The field is copied to a local before unsubscribing. Clearing _countdownControl lets the
        /// next TimerUp tick show a fresh prompt instead of taking the already-counting-down
        /// branch.
        /// </summary>
        private void _countdownControl_ParentWindowClosed(object sender, EventArgs e)
        {
            var control = _countdownControl;
            if (control != null) control.ParentWindowClosed -= _countdownControl_ParentWindowClosed;
            this._countdownControl = null;
        }

        /// <summary>
        /// Staff skip straight to the new-robot check and the watermark. For customers, plan
        /// consultation has the customer service side open the chat and returns early, skipping
        /// both calls. Robot permission triggers the greeting. Otherwise a tip is shown, depending
        /// on whether E-Learning is available.
        /// </summary>
        private void TextServiceChatControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ChatConst.CurrentUserIsStaff)
            {
                if (ChatConst.IsDmpPlan)  //方案咨询由客服开启聊天
                {
                    applyTextService_DmpPlan();
                    return;
                }
                else if (ChatConst.IsShowRobot)   //判断该客服有机器人服务权限
                {
                    // _RobotTip is incremented at the end of InitRobot, so a repeated Loaded event
                    // does not post the greeting again.
                    if (_RobotTip == 0)
                    {
                        InitRobot();
                    }
                }
                else
                {
                    if (ChatConst.HasELerning)
                    {
                        this.DisplaySystemMessage(this.TryFindResource("NoRobotTip") as string);
                    }
                    else
                    {
                        // _NoRobotAndELNTip limits this tip to the first Loaded. The NoRobotTip
                        // branch above has no such counter.
                        if (_NoRobotAndELNTip == 0)
                        {
                            this.DisplaySystemMessage(this.TryFindResource("NoRobotAndELNTip") as string);
                            _NoRobotAndELNTip = _NoRobotAndELNTip + 1;
                        }
                    }
                }

            }
            // Both calls run after any greeting is posted. setChatRichTextBoxWatermark reads the
            // current TextServiceCommand to choose its text.
            checkNewRobotService();
            setChatRichTextBoxWatermark();
        }
        /// <summary>
        /// 初始化当前登录人机器人服务
        /// </summary>
        private void InitRobot()
        {
            var current = ChatConst.CurrentUser;
            // Starts as the resource default. A CN-area user with owner service gets the
            // relabelled change-service button, and a product-code-specific resource for one
            // product.
            var welcome = this.TryFindResource("SmartGreetings") as string;
            if (current.IsCNArea && ChatConst.HasOwnerService)
            {
                changeService.Text = this.TryFindResource("ChangeServiceCN") as string;
                changeBor.ToolTip = this.TryFindResource("ExclusiveCustomerService") as string;
                if (current.CustomerBasicInfo.ProductInfo.ProductCode == "41")
                {
                    welcome = this.TryFindResource("SmartGreetingsYIZHU") as string;
                }
            }
            // The greeting is shaped as a message from the robot to the user. From and To are
            // swapped relative to TextChatRecord, and it is keyed by the robot session id.
            var re = new MessageBase(this.TextChatRecord.RobotSessionId);
            AnnouncementInfo greetings = null;
            List<RobotWelcomeInfo> greetingsV2 = null;
            // Both greeting services are called one after the other, each blocking up to 5 seconds
            // on the calling thread. The V1 content replaces the resource text only when it is
            // non-blank.
            welcome = TryGetSmartGreetings(out greetings) && !string.IsNullOrWhiteSpace(greetings.Content) ? greetings.Content : welcome;
            // The order of precedence is V2 welcomeHtmlDesc, then V2 welcomeDesc, then the welcome
            // from the line above. For example, if V2 returns one item with an empty
            // welcomeHtmlDesc and welcomeDesc "Hi", the content is "Hi". If V2 fails, the V1 or
            // resource text is used.
            re.Content = TryGetSmartGreetingsV2(out greetingsV2) && greetingsV2.Count > 0 ? (!string.IsNullOrWhiteSpace(greetingsV2[0].welcomeHtmlDesc) ? greetingsV2[0].welcomeHtmlDesc : (!string.IsNullOrWhiteSpace(greetingsV2[0].welcomeDesc)) ? greetingsV2[0].welcomeDesc : welcome) : welcome;
            re.FromUserJid = this.TextChatRecord.ToUserJid;
            re.ToUserJid = this.TextChatRecord.FromUserJid;
            re.ToUserName = CurrentUserNickname;
            re.ChatSource = ChatSourceType.ROBOT_TEXT;
            re.FromUserName = this.TextChatRecord.ReceiverInfo.Name;
            re.SourceType = SourceType.LANTAVO;


            // GreetingsId comes from the first V2 item when V2 returned data, otherwise from the
            // V1 announcement, otherwise it is 0. IsGreetings is true in every case.
            var model = new DisplayMessageModel();
            model.IsGreetings = true;
            if (greetingsV2 != null && greetingsV2.Count > 0)
            {
                model.GreetingsId = greetingsV2[0].id;
            }
            else
            {
                if (greetings != null)
                {
                    model.GreetingsId = greetings.Id;
                }
                else
                {
                    model.GreetingsId = 0; model.IsGreetings = true;
                }
            }
            model.Content = re.Content;
            model.DisplayType = DisplayType.Received;
            model.ESMessageType = ESMessageType.TextService;
            model.MessageDisplayType = MessageDisplayType.RobotText;
            model.SendData = re;
            DisplayMessage(model);
            // Marks the greeting as shown for the guard in TextServiceChatControl_Loaded.
            _RobotTip++;
            // Runs whenever a V1 announcement came back, even if V2 content was used. The HTML is
            // turned into XAML and then into a FlowDocument's plain text. model.Content was copied
            // before this, so the display keeps the original form. re, which model.SendData also
            // points to, ends up with plain text.
            if (greetings != null)
            {
                var xaml = HtmlToXamlConverter.ConvertHtmlToXaml(re.Content, true);
                var document = XamlReader.Parse(xaml) as FlowDocument;
                re.Content = new TextRange(document.ContentStart, document.ContentEnd).Text;
            }
            //台湾地区机器人消息需保存
            if (current.IsTWArea)
            {
                SaveMessage(re);
            }

            // A cached non-empty question list is reused. Otherwise one is fetched with the
            // smartQuestionWaitTime timeout. Only a non-empty list posts the question-list message
            // and shows the menu row at 40 px.
            if (ChatConst.isNewRobotService)
            {
                if ((this._smartQuestionQuideList != null && this._smartQuestionQuideList.Count() > 0) || TryGetSmartQuestionList(out this._smartQuestionQuideList))
                {
                    if (this._smartQuestionQuideList != null && this._smartQuestionQuideList.Count() > 0)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            CreateRobotQuestionListMessage();
                            System.Threading.Thread.Sleep(300);
                        }));
                        robotQuaidMenu.ShowSmartQuestionList(true);
                        // Each handler is removed before being added, so repeated InitRobot calls
                        // leave exactly one subscription.
                        robotQuaidMenu.ReferenceSmartQuestionListClick -= RobotQuaidMenu_ReferenceSmartQuestionListClick;
                        robotQuaidMenu.ReferenceSmartQuestionListClick += RobotQuaidMenu_ReferenceSmartQuestionListClick;
                        spRotobQuaidMemu.Visibility = Visibility.Visible;
                        rdRobotQuideChatFunction.Height = new GridLength(40, GridUnitType.Pixel);
                    }
                }
            }
            //猜你想问优先级较高，如果有猜你想问，不再重复推送常问指引
            if (this._smartQuestionQuideList != null && this._smartQuestionQuideList.Count() > 0)
            {
                // With a question list present, the instruction is still fetched, or taken from
                // cache, to set up the menu, but no instruction message is posted into the chat. A
                // successful fetch with an empty list hides the "all" entry. A failed fetch
                // changes nothing.
                if ((this._instruction != null && this._instruction.list != null && this._instruction.list.Count > 0) || TryGetSmartInstruction(out this._instruction))
                {
                    if (this._instruction != null && this._instruction.list != null && this._instruction.list.Count > 0)
                    {
                        //问题指引标题条内容及样式渲染
                        this.robotQuaidMenu.Initial(this._instruction);
                        //问题指引标题点击事件
                        this.robotQuaidMenu.ReferenceAllQuaidClick -= RobotQuaidMenu_ReferenceAllQuaidClick;
                        this.robotQuaidMenu.ReferenceAllQuaidClick += RobotQuaidMenu_ReferenceAllQuaidClick;
                        //问题指引单条问题点击事件
                        this.robotQuaidMenu.ReferenceRobotQuaidClick -= RobotQuaidMenu_ReferenceRobotQuaidClick;
                        this.robotQuaidMenu.ReferenceRobotQuaidClick += RobotQuaidMenu_ReferenceRobotQuaidClick;
                    }
                    else
                    {
                        robotQuaidMenu.ShowAlllQuaid(false);
                    }
                }
            }
            else
            {
                // Without a question list, a non-empty instruction list is posted as a chat
                // message, and the menu is initialised and shown at 40 px.
                if ((this._instruction != null && this._instruction.list != null && this._instruction.list.Count > 0) || TryGetSmartInstruction(out this._instruction))
                {
                    if (this._instruction != null && this._instruction.list != null && this._instruction.list.Count > 0)
                    {
                        _isSearchInstruction = true;
                        CreateRobotInstructionMessage(this._instruction.list);
                        //问题指引标题条内容及样式渲染
                        this.robotQuaidMenu.Initial(this._instruction);
                        //问题指引标题点击事件
                        this.robotQuaidMenu.ReferenceAllQuaidClick -= RobotQuaidMenu_ReferenceAllQuaidClick;
                        this.robotQuaidMenu.ReferenceAllQuaidClick += RobotQuaidMenu_ReferenceAllQuaidClick;
                        //问题指引单条问题点击事件
                        this.robotQuaidMenu.ReferenceRobotQuaidClick -= RobotQuaidMenu_ReferenceRobotQuaidClick;
                        this.robotQuaidMenu.ReferenceRobotQuaidClick += RobotQuaidMenu_ReferenceRobotQuaidClick;
                        spRotobQuaidMemu.Visibility = Visibility.Visible;
                        rdRobotQuideChatFunction.Height = new GridLength(40, GridUnitType.Pixel);
                    }
                    else
                    {
                        // No usable instructions means the menu panel is collapsed. The row
                        // shrinks to 0 only when btnSubmitIssue is not visible; otherwise it keeps
                        // its height.
                        spRotobQuaidMemu.Visibility = Visibility.Collapsed;
                        if (btnSubmitIssue.Visibility != Visibility.Visible)
                        {
                            rdRobotQuideChatFunction.Height = new GridLength(0, GridUnitType.Pixel);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the input watermark on the UI thread. Customers get the robot text while the status
        /// is Robot and the normal text otherwise; staff get an empty watermark. Failures are
        /// logged with the exception message only, not rethrown.
        /// </summary>
        private void setChatRichTextBoxWatermark()
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!ChatConst.CurrentUserIsStaff)
                    {
                        if (this.TextServiceCommand == TextServiceStatus.Robot)
                        {
                            this.richTextInput.WatermarkText = this.TryFindResource("RobotInputWatermark") as string;
                        }
                        else
                        {
                            this.richTextInput.WatermarkText = this.TryFindResource("InputWatermark") as string;
                        }
                    }
                    else
                    {
                        this.richTextInput.WatermarkText = "";
                    }
                }));
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "setChatRichTextBoxWatermark error.", ex.Message);
            }
        }

        /// <summary>
        /// 方案咨询初始化  客户仅具有智能客服权限 允许开启chat对话   且可以选择产线
        /// </summary>
        private void applyTextService_DmpPlan()
        {
            // Both change buttons stay disabled while the apply flow runs. Every early return
            // re-enables them, and after a successful apply they stay disabled.
            changeBor.IsEnabled = false;
            changeBor_knowledge.IsEnabled = false;
            // A null ImSource or DmpPlanProductCode on the record falls back to
            // DMPPLAN_FOLDER_NAME or the user's own product code, respectively.
            _imSource = this.TextChatRecord.ImSource == null ? DMPPLAN_FOLDER_NAME : this.TextChatRecord.ImSource;
            var current = ChatConst.CurrentUser;
            var productCode = this.TextChatRecord.DmpPlanProductCode == null ? current.CustomerBasicInfo.ProductInfo.ProductCode : this.TextChatRecord.DmpPlanProductCode;
            // The result is a nullable bool. false means not a working day, and the warning
            // depends on whether a robot is available. null means the lookup failed. Only true
            // continues.
            var result = WorkingTimeUtils.IsWorkingDay(productCode, current.AccessToken, current.ServiceRegion);
            if (result == false)
            {
                if (ChatConst.HasRobot)
                {
                    ScpMessageBox.Show(this.TryFindResource("NotWorkDay") as string, MessageBoxImage.Warning);
                }
                else
                {
                    ScpMessageBox.Show(this.TryFindResource("NotWorkDayAndNotRobot") as string, MessageBoxImage.Warning);
                }
                changeBor.IsEnabled = true;
                changeBor_knowledge.IsEnabled = true;
                return;
            }
            else if (result == null)
            {
                ScpMessageBox.Show(this.TryFindResource("GetWorkDayError") as string, MessageBoxImage.Warning);
                changeBor.IsEnabled = true;
                changeBor_knowledge.IsEnabled = true;
                return;
            }
            // A phone number is required only when both the mainland and TW numbers are empty. The
            // dialog result reuses result. Only false aborts; any other result stores the edited
            // number on the current user.
            if (string.IsNullOrEmpty(current.UserCellPhone) && string.IsNullOrEmpty(current.UserCellPhoneTw))
            {
                var cellPhoneEdit = new CellPhoneEditWindow(current);
                result = cellPhoneEdit.ShowDialog();
                if (result == false)
                {
                    changeBor.IsEnabled = true;
                    changeBor_knowledge.IsEnabled = true;
                    return;
                }
                else
                {
                    current.UserCellPhone = cellPhoneEdit._cellPhone;
                }
            }
            // The apply uses the product code chosen above, and the wait notice is posted
            // afterwards.
            applyTextService(productCode);
            this.DisplaySystemMessage(this.TryFindResource("ChangeWait") as string);

        }
        /// <summary>
        /// Each menu item carries its question text in Tag. The flag is set before the text is sent
        /// as an ordinary chat message.
        /// </summary>
        private void RobotQuaidMenu_ReferenceRobotQuaidClick(object sender, EventArgs e)
        {
            Border quaid = sender as Border;
            _isSearchInstruction = true;
            this.SendMessage(quaid.Tag.ToString());
        }

        /// <summary>
        /// Reposts the whole instruction list. This handler is only wired after _instruction.list
        /// was confirmed non-empty.
        /// </summary>
        private void RobotQuaidMenu_ReferenceAllQuaidClick(object sender, EventArgs e)
        {
            _isSearchInstruction = true;
            CreateRobotInstructionMessage(this._instruction.list);
        }

        /// <summary>
        /// Handles the same action as InitRobot: it reposts the question list on the UI thread and
        /// then blocks that thread for 300 ms.
        /// </summary>
        private void RobotQuaidMenu_ReferenceSmartQuestionListClick(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                CreateRobotQuestionListMessage();
                System.Threading.Thread.Sleep(300);
            }));
        }
        /// <summary>
        /// Blocks for at most 5000 ms. It returns false if the task has not run to completion by
        /// then, or if the response or its Data is null, or if Code is not "0". Any of those
        /// outcomes is logged. On success, AnnInfo is returned as it is.
        /// </summary>
        private bool TryGetSmartGreetings(out AnnouncementInfo greetings)
        {
            greetings = null;
            Task<IRestResponse<AnnouncementResponse>> task = null;
            var current = ChatConst.CurrentUser;
            task = TextCustomerSrv.GetSmartGreetings(current.AccessToken, current.CustomerBasicInfo.ProductInfo.ProductCode, current.ServiceRegion);
            task.Wait(5000);
            if (task.Status != TaskStatus.RanToCompletion)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart greetings fail.", "task not RanToCompletion.");
                return false;
            }
            var response = task.Result;
            if (response == null)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart greetings fail, result is empty.", task.Exception);
                return false;
            }
            var data = response.Data;
            if (data == null)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart greetings fail, data is empty.", response.ErrorException);
                return false;
            }
            if (data.Code != "0")
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart greetings fail, data code not zero.", data.ErrMsg);
                return false;
            }
            greetings = data.AnnInfo;
            return true;
        }

        /// <summary>
        /// Uses Token and Sid rather than AccessToken. If the resolved service language is empty,
        /// the user's own Language is sent. Unlike the V1 call, an empty or null list also yields
        /// false with greetings left null, so true guarantees at least one item.
        /// </summary>
        private bool TryGetSmartGreetingsV2(out List<RobotWelcomeInfo> greetings)
        {
            greetings = null;
            Task<IRestResponse<ResponseBaseV2<List<RobotWelcomeInfo>>>> task = null;
            var current = ChatConst.CurrentUser;
            var serviceLanguage = ServiceLanguageMgr.GetServiceLanguage(current.ServiceRegion, current.CustomerBasicInfo.ProductInfo.ProductCode, true);
            task = TextCustomerSrv.GetSmartGreetingsV2(current.Token, current.Sid.ToString(), "".Equals(serviceLanguage) ? ChatConst.CurrentUser.Language : serviceLanguage, current.CustomerBasicInfo.ProductInfo.ProductCode, current.ServiceRegion);
            task.Wait(5000);
            if (task.Status != TaskStatus.RanToCompletion)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart greetings fail.", "task not RanToCompletion.");
                return false;
            }
            var response = task.Result;
            if (response == null)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart greetings fail, result is empty.", task.Exception);
                return false;
            }
            var data = response.Data;
            if (data == null)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart greetings fail, data is empty.", response.ErrorException);
                return false;
            }
            if (data.Code != "0")
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart greetings fail, data code not zero.", data.ErrMsg);
                return false;
            }
            var temp = data.Data;
            greetings = temp != null && temp.Count > 0 ? temp : null;
            if (temp == null || temp.Count <= 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Fires the request asynchronously and returns at once. listGreeting is set to an empty
        /// list before the request, so GetGreeting never finds it null while waiting. Success here
        /// is Code "200", not "0". A null GreetingList becomes an empty list. The error handler
        /// logs the exception text plus the response body, using ResponseErrorHelper's message when
        /// it can parse one.
        /// </summary>
        private void GetGreetingList()
        {

            var current = ChatConst.CurrentUser;
            listGreeting = new List<Greeting>();
            new AsyncRequestExecuter<GreetingListResponse>()
            .SetRequestTimeOut(5000)
            .ConfigureRequest(ChatphraseSrv.GetGreetingList(current.Language, current.AccessToken))
            .UseResponseHander((res) =>
            {
                if (res == null)
                {
                    LANTAVO.Common.LogHelper.ExceptionLog("Chat", current.Language + " get greeting fail, response is empty.", new StackTrace().ToString());
                    return;
                }
                var code = res.Code;
                if (code != "200")
                {
                    LANTAVO.Common.LogHelper.ExceptionLog("Chat", current.Language + " get greeting fail, code is " + code, res.ErrMsg);
                    return;
                }

                listGreeting = res.GreetingList ?? new List<Greeting>();
                if (listGreeting == null || listGreeting.Count == 0)
                {
                    LANTAVO.Common.LogHelper.OperationLog("Chat", current.Language + " get greeting is empty or count is zero.");
                    return;
                }
            })
            .Error((response) =>
            {
                var error = response.ErrorException;
                var errorInfo = new StringBuilder();
                if (error != null)
                {
                    errorInfo.AppendLine(error.ToString());
                }
                errorInfo.Append(response.Content);
                string errorMsg;
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, current.Language + " get  greeting"))
                {
                    errorMsg = current.Language + " get  greeting error.";
                }
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", errorMsg, errorInfo.ToString());
            })
            .Execute();
        }
        /// <summary>
        /// Picks the first greeting whose Category is "eln" for productCode "ELN", or "system" for
        /// any other code. For example, with no "system" entry, or with a list still empty because
        /// GetGreetingList's request has not completed, the "Greetings" resource is returned.
        /// </summary>
        private string GetGreeting(string productCode)
        {
            string content = "";
            string _category = "system";
            if (productCode == "ELN")
            {
                _category = "eln";
            }
            Greeting greeting = listGreeting.Where(x => x.Category == _category).FirstOrDefault();
            if (greeting == null)
            {
                LANTAVO.Common.LogHelper.OperationLog("Chat", "Can't not get Greeting for " + (_category) + " use default");
                content = this.TryFindResource("Greetings") as string;
            }
            else
            {
                content = greeting.Content;
                LANTAVO.Common.LogHelper.OperationLog("Chat", "Greeting=" + content);
            }
            return content;

        }

        /// <summary>
        /// Has the same 5-second blocking pattern as the greeting calls, but is keyed only by
        /// product code. Success here is the numeric status 200 rather than a Code string. On
        /// success, data.response is returned.
        /// </summary>
        private bool TryGetSmartInstruction(out RobotInstructionInfo instruction)
        {
            instruction = null;
            Task<IRestResponse<BaseResponse<RobotInstructionInfo>>> task = null;
            var current = ChatConst.CurrentUser;
            task = TextCustomerSrv.GetSmartInstruction(current.CustomerBasicInfo.ProductInfo.ProductCode);
            task.Wait(5000);

            if (task.Status != TaskStatus.RanToCompletion)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart instruction fail.", "task not RanToCompletion.");
                return false;
            }
            var response = task.Result;
            if (response == null)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart instruction fail, result is empty.", task.Exception);
                return false;
            }
            var data = response.Data;
            if (data == null)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart instruction fail, data is empty.", response.ErrorException);
                return false;
            }
            if (data.status != 200)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get smart instruction fail, data code not zero.", data.statusDescription);
                return false;
            }
            instruction = data.response;
            return true;
        }

        public double GetShowLimitTime()
        {
            double dTime = 0.084;
            try
            {
                Task<IRestResponse<SimpleResponse>> task = null;
                IIssueService issueService = new IssueService();
                task = issueService.ShowLimitTime("SmartQuestionQuideOverTime");
                if (task.Wait(5000) && task.Result != null)
                {
                    if (task.Result.Data.Code == "0")
                    {
                        dTime
                            = Convert.ToDouble(task.Result.Data.Data.ToString() == "0" ? "0.084" : task.Result.Data.Data.ToString());
                    }
                    else
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get show limit time fail.", task.Result.Data.ErrMsg);
                    }
                }
                else
                {
                    LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get show limit time fail.", "Error");
                }
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get show limit time error.", ex.Message);
            }
            return dTime;
        }

        /// <summary>
        /// The wait is smartQuestionWaitTime minutes converted to whole milliseconds. For example,
        /// 0.084 becomes 5040 ms. The request carries today's date from EsCloudDateTimeService as
        /// yyyy-MM-dd. The service language is passed without the Language fallback used by
        /// TryGetSmartGreetingsV2. A null or empty list returns false with the out value null.
        /// </summary>
        private bool TryGetSmartQuestionList(out List<RobotQuestionQuideInfo> smartQuestionList)
        {
            smartQuestionList = null;

            Task<IRestResponse<ResponseBaseV2<List<RobotQuestionQuideInfo>>>> task = null;
            var current = ChatConst.CurrentUser;
            var smartQuestionQuideDate = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd");
            var serviceLanguage = ServiceLanguageMgr.GetServiceLanguage(current.ServiceRegion, current.CustomerBasicInfo.ProductInfo.ProductCode, true);
            int iWaitTime = Convert.ToInt32(Math.Floor(TimeSpan.FromMinutes(this.smartQuestionWaitTime).TotalMilliseconds));
            task = TextCustomerSrv.GetSmartQuestionQuide(current.Token, current.Sid.ToString(), serviceLanguage, current.ServiceRegion, current.CustomerBasicInfo.ProductInfo.ProductCode, "1", smartQuestionQuideDate, current.UserId, current.ServiceCode);
            task.Wait(iWaitTime);
            if (task.Status != TaskStatus.RanToCompletion)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get Smart Question Quide fail.", "task not RanToCompletion.");
                return false;
            }
            var response = task.Result;
            if (response == null)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get Smart Question Quide fail, result is empty.", task.Exception);
                return false;
            }
            var data = response.Data;
            if (data == null)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get Smart Question Quide fail, data is empty.", response.ErrorException);
                return false;
            }
            if (data.Code != "0")
            {
                LANTAVO.Common.LogHelper.ExceptionLog("Chat", "get Smart Question Quide fail, data code not zero.", data.ErrMsg);
                return false;
            }
            var temp = data.Data;
            smartQuestionList = temp != null && temp.Count > 0 ? temp : null;
            if (temp == null || temp.Count <= 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// The tab is added only if it is not already open. The panel is built from TextChatRecord
        /// on first use and cached under "Introduction", so later calls reuse the same instance.
        /// </summary>
        private void ShowIntroduction()
        {
            TabControlIsShow = true;
            if (!tabManager.IsExist("Introduction"))
            {
                ISupportTabContent introductionPanel;
                if (_cacheControl.ContainsKey("Introduction"))
                    introductionPanel = this._cacheControl["Introduction"];
                else
                {
                    introductionPanel = new CustomerInfoPanel(this.TextChatRecord);
                    this._cacheControl.TryAdd("Introduction", introductionPanel);
                }
                tabManager.AddTabItem("CustomerInfo", "Introduction", introductionPanel);
            }
        }

        /// <summary>
        /// Ads and the chat file image are loaded only for customers; staff get nothing here.
        /// </summary>
        private void ShowAdInfo()
        {
            if (!ChatConst.CurrentUserIsStaff)
            {
                GetChatFileImage();
                GetAdsPublishedInfo();
            }
        }
    }
}
