/*
 * Launches the external issue tools with command-line arguments built from the current user and
 * product. It also switches toolbar buttons, action borders and panels according to the chat
 * status and whether the user is staff. The TextChatRecord property moves its event subscriptions
 * to each newly assigned record, and receiver-info updates are queued onto the control's
 * dispatcher. When a customer closes the parent window, the control collects pending evaluations
 * and asks for confirmation. It then stops or cancels the chat according to TextServiceCommand,
 * disconnects the message center and may show an evaluation dialog, while a declined close
 * re-enables the stop and transfer buttons. After the window closes, cached child controls or
 * remote services are shut down, and StopChat runs the timer, transmission, stop-message,
 * virtual-state and filter-reset steps in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.ExportExcel;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using System.Windows.Controls.Primitives;
using LANTAVO.Desktop.Components.AutoCompleteTextBox;
using System.Threading;
using System.Text;
using System.Collections.Concurrent;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// TextServiceChatControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextServiceChatControl : UserControl
    {
        /// <summary>
        /// Opens the issue-submission executable for a customer, but only after three gates pass: a
        /// non-blank account-state message, a false CheckCurrentProductCanSubmitIssue, or, for
        /// product code "15", isContact left false each abort it. Each argument is appended only
        /// when its value is non-blank, as a leading space, flag and value; for example user "u1"
        /// and token "t9" give " -u u1 -at t9".
        /// </summary>
        private void openIssueWin()
        {
            //检查账号状态
            var context = ApplicationContext.Current;
            // CheckCustomerState returns text when the account may not continue; a null, empty or
            // whitespace result lets the method go on, anything else is shown as a warning and
            // stops it.
            var msg = context.CheckCustomerState();
            if (!string.IsNullOrWhiteSpace(msg))
            {
                ScpMessageBox.Show(msg, MessageBoxImage.Exclamation);
                return;
            }
            if (!CheckCurrentProductCanSubmitIssue())
            {
                return;
            }
            // Only product code "15" gets the extra contact check; isContact is read as soon as
            // CheckCustomerContactExpired returns, so the gate depends on that field's value at
            // that moment.
            if ("15".Equals(context.CustomerBasicInfo.ProductInfo.ProductCode))
            {
                CheckCustomerContactExpired(context.CustomerBasicInfo.CustomerServiceCode, context.CustomerBasicInfo.ProductInfo.ProductCode);
                if (!isContact)
                {
                    return;
                }
            }
            // The operation log is written before the process is started, so it is recorded even
            // when the launch fails further down.
            RecordLogWriteHelper.AddOperationLog(LANTAVO.Desktop.RestfulService.Record.ModelType.Issue.ToString(), LANTAVO.Desktop.RestfulService.Record.OperateType.IssuecollectFromRobotW.ToString(), LANTAVO.Desktop.RestfulService.Record.PageCode.Chat.ToString());
            StringBuilder paramStr = new StringBuilder();
            var user = ChatConst.CurrentUser;
            var userId = user.UserId;
            var userName = user.UserNickName;
            var accessToken = user.AccessToken;
            if (!string.IsNullOrWhiteSpace(userId))
            {
                // Flags are written with a leading space, so the finished argument string begins
                // with a space whenever any flag is present.
                paramStr.Append(" -u ");
                paramStr.Append(userId);
            }

            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                paramStr.Append(" -at ");
                paramStr.Append(accessToken);
            }

            var userInfo = ApplicationContext.Current.UserBasicInfo;
            // When UserBasicInfo is null, the phone and email flags are left out entirely rather
            // than sent empty.
            if (userInfo != null)
            {
                var userNickName = userInfo.NickName;
                var cellPhone = userInfo.Cellphone;
                if (!string.IsNullOrWhiteSpace(cellPhone))
                {
                    paramStr.Append(" -phone ");
                    paramStr.Append(cellPhone);
                }
                var mailBox = userInfo.Mail;
                if (!string.IsNullOrWhiteSpace(mailBox))
                {
                    paramStr.Append(" -email ");
                    paramStr.Append(mailBox);
                }
            }
            var productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            // The flag is gated on ProductCode being non-blank, but the value appended after it is
            // ProductCategory.
            if (!string.IsNullOrWhiteSpace(productInfo.ProductCode))
            {
                paramStr.Append(" -ProductCategory ");
                paramStr.Append(productInfo.ProductCategory);
            }
            // Both the executable location and the working directory are the application base
            // directory; when OpenWithParams returns false, its errorMsg is shown as an error box.
            var path = AppDomain.CurrentDomain.BaseDirectory;
            string errorMsg;
            if (!this.SubProcessSrv.OpenWithParams(System.IO.Path.Combine(path, ISSUE_EXE), paramStr.ToString(), path, out errorMsg))
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// 打开问题浏览器；
        /// </summary>
        /// <param name="otherParam"></param>
        /// <param name="needProductCategory"></param> 
        private void OpenIssueViewerCore(string otherParam = null, bool needProductCategory = false)
        {

            //检查账号状态
            var context = ApplicationContext.Current;
            // Opens the issue viewer with the caller's extra arguments; unlike openIssueWin, only
            // the account-state check gates it, with no product or contact check.
            var msg = context.CheckCustomerState();
            if (!string.IsNullOrWhiteSpace(msg))
            {
                ScpMessageBox.Show(msg, MessageBoxImage.Exclamation);
                return;
            }
            StringBuilder paramStr;
            paramStr = new StringBuilder();
            var user = ChatConst.CurrentUser;
            var userId = user.UserId;
            var userName = user.UserNickName;
            var accessToken = user.AccessToken;

            // productCode stays "" when the product has no code, and it is passed as the first
            // argument of each operation log below, where openIssueWin passes the model type
            // instead.
            string productCode = "";
            var productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            if (!string.IsNullOrWhiteSpace(productInfo.ProductCode))
            {
                productCode = productInfo.ProductCode;
            }


            // Each marker found anywhere in otherParam (-uc, -st, -lm) writes its own operation
            // log, so a string carrying two markers writes two logs.
            if (otherParam.IndexOf("-uc") != -1)
            {
                RecordLogWriteHelper.AddOperationLog(productCode, LANTAVO.Desktop.RestfulService.Record.OperateType.IssuecollectFromRobotW.ToString(), LANTAVO.Desktop.RestfulService.Record.PageCode.Chat.ToString());
            }
            if (otherParam.IndexOf("-st") != -1)
            {
                RecordLogWriteHelper.AddOperationLog(productCode, LANTAVO.Desktop.RestfulService.Record.OperateType.IssueProcessingFromRobotW.ToString(), LANTAVO.Desktop.RestfulService.Record.PageCode.Chat.ToString());
            }
            if (otherParam.IndexOf("-lm") != -1)
            {
                RecordLogWriteHelper.AddOperationLog(productCode, LANTAVO.Desktop.RestfulService.Record.OperateType.LeaveMessageFromRobotW.ToString(), LANTAVO.Desktop.RestfulService.Record.PageCode.Chat.ToString());
            }



            // Unlike openIssueWin, -u and -at are always written, even with blank values, and
            // otherParam is appended with no separator, so it has to start with its own space: "
            // -uc" gives "-u u1 -at t9 -uc".
            paramStr.Append("-u ");
            paramStr.Append(userId);
            paramStr.Append(" -at ");
            paramStr.Append(accessToken);
            paramStr.Append(otherParam);
            string baseShared = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);

            string msgInfo;
            // This overload takes no working directory; a false return shows msgInfo as an error
            // box.
            if (!this.SubProcessSrv.OpenWithParams(System.IO.Path.Combine(ISSUE_VIEWER_EXE), paramStr.ToString(), out msgInfo))
            {
                ScpMessageBox.Show(msgInfo, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 根据人工会话状态，显示对应按钮
        /// </summary>
        private void CheckButtonVisible(TextServiceStatus status)
        {
            // Only Takeover shows the face, screenshot, image and file buttons; every other status
            // collapses them together with requestButton. In Takeover, requestButton is collapsed
            // for staff and left unchanged for customers.
            if (status == TextServiceStatus.Takeover)
            {
                if (ChatConst.CurrentUserIsStaff)
                {
                    requestButton.Visibility = System.Windows.Visibility.Collapsed;
                }
                faceButton.Visibility = System.Windows.Visibility.Visible;
                printScreenButton.Visibility = System.Windows.Visibility.Visible;
                imageButton.Visibility = System.Windows.Visibility.Visible;
                fileButton.Visibility = System.Windows.Visibility.Visible;
                faceButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                faceButton.Visibility = System.Windows.Visibility.Collapsed;
                requestButton.Visibility = System.Windows.Visibility.Collapsed;
                printScreenButton.Visibility = System.Windows.Visibility.Collapsed;
                imageButton.Visibility = System.Windows.Visibility.Collapsed;
                fileButton.Visibility = System.Windows.Visibility.Collapsed;
                faceButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 根据人工会话状态，显示对应布局
        /// </summary>
        private void CheckStatusBorVisible(TextServiceStatus status)
        {
            // Staff and customers get different controls. Staff get the ignore, accept, transfer
            // and stop borders keyed on the status argument, and customers get the change, cancel
            // and stop borders keyed on TextServiceCommand. Every case collapses newSessionPanel
            // and vbAiAnnotation; only the customer Robot case can show them again, through
            // checkShowNewSessionButton.
            if (ChatConst.CurrentUserIsStaff)
            {
                switch (status)
                {
                    // These staff statuses only collapse the two AI panels and leave the ignore,
                    // accept, transfer and stop borders as they already were.
                    case TextServiceStatus.Robot:
                    case TextServiceStatus.WaitApply:
                    case TextServiceStatus.Apply:
                    case TextServiceStatus.ApplyByStaff:
                    case TextServiceStatus.Info:
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    // Waiting staff can ignore or accept the request, but transfer and stop stay
                    // hidden until the chat is taken over.
                    case TextServiceStatus.Waiting:
                        ignoreBor.Visibility = System.Windows.Visibility.Visible;
                        acceptBor.Visibility = System.Windows.Visibility.Visible;
                        transferBor.Visibility = System.Windows.Visibility.Collapsed;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        // CN-area staff never see the wait time. Elsewhere the prompt-setting
                        // helper derives the text and a promptType from the service-group setting,
                        // the product code and WaitTime, then hands them to the callback.
                        if (ChatConst.CurrentUser.IsCNArea)
                        {
                            takeoverService_waitTime.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            ServiceGroup_PromptSettingHelper.PromptSetting(ChatConst.serviceGroupPromptSetting, this.TextChatRecord.ProductCode, this.TextChatRecord.WaitTime, (showWaitTime, promptType) =>
                            {
                                this.takeoverService_waitTime.Text = showWaitTime;
                                // promptType -1 hides the label, 0 colours it from WaitTime
                                // itself, and 1, 2 or 3 pick the matching brush; any other value
                                // keeps waitTimeForeground1 and still shows the label.
                                if (promptType == -1)
                                {
                                    this.takeoverService_waitTime.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else if (promptType == 0)
                                {
                                    // WaitTime is compared as text, so the thresholds hold only
                                    // for fixed-width two-digit values: "02:30" gets brush 3,
                                    // "01:30" gets brush 2, and "00:45" or exactly "01:00" get
                                    // brush 1 because neither is greater.
                                    if (this.TextChatRecord.WaitTime.CompareTo("02:00") > 0)
                                    {
                                        this.takeoverService_waitTime.Foreground = waitTimeForeground3;
                                    }
                                    else if (this.TextChatRecord.WaitTime.CompareTo("01:00") > 0)
                                    {
                                        this.takeoverService_waitTime.Foreground = waitTimeForeground2;
                                    }
                                    else
                                    {
                                        this.takeoverService_waitTime.Foreground = waitTimeForeground1;
                                    }
                                    this.takeoverService_waitTime.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    // The default brush is set first so that values other than 1,
                                    // 2 and 3 still end with brush 1.
                                    this.takeoverService_waitTime.Foreground = waitTimeForeground1;
                                    if (promptType == 1)
                                    {
                                        this.takeoverService_waitTime.Foreground = waitTimeForeground1;
                                    }
                                    else if (promptType == 2)
                                    {
                                        this.takeoverService_waitTime.Foreground = waitTimeForeground2;
                                    }
                                    else if (promptType == 3)
                                    {
                                        this.takeoverService_waitTime.Foreground = waitTimeForeground3;
                                    }
                                    this.takeoverService_waitTime.Visibility = System.Windows.Visibility.Visible;
                                }
                            });
                        }
                        break;
                    // Once taken over, staff can transfer or stop, and ignore and accept
                    // disappear.
                    case TextServiceStatus.Takeover:
                        ignoreBor.Visibility = System.Windows.Visibility.Collapsed;
                        acceptBor.Visibility = System.Windows.Visibility.Collapsed;
                        transferBor.Visibility = System.Windows.Visibility.Visible;
                        stopBor.Visibility = System.Windows.Visibility.Visible;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    // End, Transfer and Error all collapse the four staff borders alike.
                    case TextServiceStatus.End:
                        ignoreBor.Visibility = System.Windows.Visibility.Collapsed;
                        acceptBor.Visibility = System.Windows.Visibility.Collapsed;
                        transferBor.Visibility = System.Windows.Visibility.Collapsed;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Transfer:
                        ignoreBor.Visibility = System.Windows.Visibility.Collapsed;
                        acceptBor.Visibility = System.Windows.Visibility.Collapsed;
                        transferBor.Visibility = System.Windows.Visibility.Collapsed;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    // CancelTransfer offers ignore, accept and transfer again, and hides the
                    // wait-time label that Waiting may have shown.
                    case TextServiceStatus.CancelTransfer:
                        ignoreBor.Visibility = System.Windows.Visibility.Visible;
                        acceptBor.Visibility = System.Windows.Visibility.Visible;
                        transferBor.Visibility = System.Windows.Visibility.Visible;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        takeoverService_waitTime.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Error:
                        ignoreBor.Visibility = System.Windows.Visibility.Collapsed;
                        acceptBor.Visibility = System.Windows.Visibility.Collapsed;
                        transferBor.Visibility = System.Windows.Visibility.Collapsed;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    default:
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                }
            }
            else
            {

                // The submit-issue button shows only when merged smart issue is on and isCallMe()
                // is false; in the Robot case, checkShowSubmitIssueButton may collapse it again.
                if (ChatConst.isMergeSmartIssue && !isCallMe())
                {
                    btnSubmitIssue.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnSubmitIssue.Visibility = System.Windows.Visibility.Collapsed;
                }
                // issueBor shows only for the CN area, and it can also be collapsed afterwards by
                // checkShowSubmitIssueButton in the Robot case.
                if (ChatConst.CurrentUser.IsCNArea)
                {
                    issueBor.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    issueBor.Visibility = System.Windows.Visibility.Collapsed;
                }
                // This switch reads TextServiceCommand, not the status parameter, so
                // TextServiceCommand must already hold the new value when this method is called.
                switch (TextServiceCommand)
                {
                    case TextServiceStatus.Robot:
                        changeBor.Visibility = System.Windows.Visibility.Visible;
                        // SetELerningVisible sets changeBor_knowledge first, and the check after
                        // it then collapses both switch borders when the new robot service is
                        // shown; with the two steps reversed, the eLearning border could remain
                        // visible.
                        SetELerningVisible();
                        if (ChatConst.IsShowRobot && ChatConst.isNewRobotService)
                        {
                            changeBor.Visibility = Visibility.Collapsed;
                            changeBor_knowledge.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        cancelBor.Visibility = System.Windows.Visibility.Collapsed;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        // These run after the generic collapse above, so their results win: Robot
                        // is the only customer case that can show the AI panels, and also the case
                        // that can hide the submit-issue controls.
                        checkShowNewSessionButton();
                        checkShowSubmitIssueButton();
                        // Robot and Apply restore the function row to 30 and the input row to 110;
                        // WaitApply sets both to 0; the other cases leave the row heights as they
                        // were.
                        rdChatFunction.Height = new GridLength(30);
                        rdChatInput.Height = new GridLength(110);
                        break;
                    case TextServiceStatus.WaitApply:
                        changeBor.Visibility = System.Windows.Visibility.Visible;
                        SetELerningVisible();
                        if (ChatConst.IsShowRobot && ChatConst.isNewRobotService)
                        {
                            changeBor.Visibility = Visibility.Collapsed;
                            changeBor_knowledge.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        cancelBor.Visibility = System.Windows.Visibility.Collapsed;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        // The chained assignment gives both rows a zero height, hiding the
                        // function and input areas while waiting to apply.
                        rdChatInput.Height = rdChatFunction.Height = new GridLength(0);
                        break;
                    case TextServiceStatus.Apply:
                        changeBor.Visibility = System.Windows.Visibility.Collapsed;
                        changeBor_knowledge.Visibility = System.Windows.Visibility.Collapsed;
                        cancelBor.Visibility = System.Windows.Visibility.Visible;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        rdChatFunction.Height = new GridLength(30);
                        rdChatInput.Height = new GridLength(110);
                        break;
                    // Waiting shows the same borders as Apply but leaves the row heights
                    // unchanged.
                    case TextServiceStatus.Waiting:
                        changeBor.Visibility = System.Windows.Visibility.Collapsed;
                        changeBor_knowledge.Visibility = System.Windows.Visibility.Collapsed;
                        cancelBor.Visibility = System.Windows.Visibility.Visible;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Takeover:
                        changeBor.Visibility = System.Windows.Visibility.Collapsed;
                        changeBor_knowledge.Visibility = System.Windows.Visibility.Collapsed;
                        cancelBor.Visibility = System.Windows.Visibility.Collapsed;
                        stopBor.Visibility = System.Windows.Visibility.Visible;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    // End offers the switch borders again as Robot does, but without the
                    // new-session check or any height change.
                    case TextServiceStatus.End:
                        changeBor.Visibility = System.Windows.Visibility.Visible;
                        SetELerningVisible();
                        if (ChatConst.IsShowRobot && ChatConst.isNewRobotService)
                        {
                            changeBor.Visibility = Visibility.Collapsed;
                            changeBor_knowledge.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        cancelBor.Visibility = System.Windows.Visibility.Collapsed;
                        stopBor.Visibility = System.Windows.Visibility.Collapsed;
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    // Any other command only collapses the two AI panels.
                    default:
                        newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                }
            }
        }


        /// <summary>
        /// 展示eLerning按钮
        /// </summary>
        private void SetELerningVisible()
        {
            // The knowledge border shows only when HasELerning is set and the user is in the TW
            // area; callers may still collapse it afterwards for the new robot service.
            if (ChatConst.HasELerning && ChatConst.CurrentUser.IsTWArea)
            {
                changeBor_knowledge.Visibility = Visibility.Visible;
            }
            else
            {
                changeBor_knowledge.Visibility = Visibility.Collapsed;
            }
        }

        private void checkShowNewSessionButton()
        {
            // Customers start with both panels collapsed, and they are shown again only in a robot
            // chat: the in-depth AI robot shows both, and the chat-file robot shows only the
            // annotation. Staff always get both collapsed. The status comes from TextChatRecord,
            // so the record must be set.
            if (!ChatConst.CurrentUserIsStaff)
            {
                newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
                if (this.TextChatRecord.ChatStatus == TextServiceStatus.Robot)
                {
                    if (ChatConst.isIndepthAiRobot)
                    {
                        newSessionPanel.Visibility = System.Windows.Visibility.Visible;
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (ChatConst.isChatFileRobot)
                    {
                        vbAiAnnotation.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            else
            {
                newSessionPanel.Visibility = System.Windows.Visibility.Collapsed;
                vbAiAnnotation.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void checkShowSubmitIssueButton()
        {
            // When all five conditions hold, both issue controls are collapsed; this method never
            // shows them, so otherwise the visibility set earlier stands. Example: a CN customer
            // in a robot chat with merged smart issue on and isCallMe() false loses both, even
            // though CheckStatusBorVisible had just shown them.
            if (ChatConst.isMergeSmartIssue && !isCallMe() && !ChatConst.CurrentUserIsStaff && ChatConst.CurrentUser.IsCNArea && this.TextChatRecord.ChatStatus == TextServiceStatus.Robot)
            {
                btnSubmitIssue.Visibility = System.Windows.Visibility.Collapsed;
                issueBor.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #region 属性定义

        public TextChatRecord TextChatRecord
        {
            get
            {
                return this._textChatRecord;
            }
            set
            {
                // The reference check makes assigning the same record a no-op, so its handlers are
                // never subscribed twice.
                if (_textChatRecord != value)
                {
                    var oldValue = _textChatRecord;
                    if (oldValue != null)
                    {
                        // The handlers are removed from the old record before it is replaced, so
                        // it stops driving this control; a new delegate for the same method and
                        // target compares equal, so -= removes the earlier subscription.
                        oldValue.ReceiverInfoChanged -= new EventHandler<ReceiverInfoChangedEventArgs>(TextChatRecord_ReceiverInfoChanged);
                        oldValue.ProductCodeChanged -= new EventHandler(textChatRecord_ProductCodeChanged);
                    }

                    this._textChatRecord = value;


                    // Assigning null leaves the control with no record and no subscriptions.
                    if (value != null)
                    {
                        value.ReceiverInfoChanged += new EventHandler<ReceiverInfoChangedEventArgs>(TextChatRecord_ReceiverInfoChanged);
                        value.ProductCodeChanged += new EventHandler(textChatRecord_ProductCodeChanged);
                    }
                }
            }
        }
        private void TextChatRecord_ReceiverInfoChanged(object sender, ReceiverInfoChangedEventArgs e)
        {
            // BeginInvoke queues SetCustomerInfo onto the control's dispatcher and returns without
            // waiting, so the event can be raised from any thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetCustomerInfo(e.UserInfo);
            }));
        }

        private void textChatRecord_ProductCodeChanged(object sender, EventArgs e)
        {
            // A product change makes the cached nickname stale, so it is reset to an empty string,
            // not null.
            _currentUserNickname = string.Empty;
        }

        /// <summary>
        /// When true, the closing handler skips evaluation collection and the confirmation box and
        /// goes straight to teardown.
        /// </summary>
        public bool IsNotTipClose { get; set; }

        #endregion
        #region 窗体事件


        private void ParentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If an earlier handler has already cancelled the close, only the buttons and
            // forceStopFlag are restored and nothing is torn down.
            if (e.Cancel)
            {
                stopBor.IsEnabled = true;
                transferBor.IsEnabled = true;
                forceStopFlag = false;
                return;
            }
            // Staff windows skip the whole customer flow below and close without a prompt.
            if (ChatConst.CurrentUserIsStaff)
            {
                return;
            }
            // forceStopFlag stays true through teardown and is reset to false only when the user
            // declines the close.
            forceStopFlag = true;
            var str = this.TextChatRecord.ToUserId;
            bool isTipEvaluate = false;
            bool isShootWindowDirectly = IsNotTipClose;

            forceStopFlag = true;
            List<EvaluationGradeObject> evaluationList = new List<EvaluationGradeObject>();
            // While IsDmpPlan is true, nothing is collected, so isTipEvaluate stays false and the
            // plainer closing message is used.
            if (!ChatConst.IsDmpPlan)
            {
                // Outside the CN area there can be two entries: category 8 for _oldApplyId when
                // the chat is in Takeover or End, and category 9 for RobotSessionId when a robot
                // chat has not yet been rated; a customer who ended a taken-over chat after
                // talking to the robot gets both.
                if (!ChatConst.CurrentUser.IsCNArea)
                {

                    if (this.TextChatRecord != null && !isShootWindowDirectly)
                    {
                        if (this.TextChatRecord.ChatStatus == TextServiceStatus.Takeover || this.TextChatRecord.ChatStatus == TextServiceStatus.End)
                        {
                            EvaluationGradeObject manaualEvaluationGrade = new EvaluationGradeObject();
                            manaualEvaluationGrade.Evaluation_category = 8;
                            manaualEvaluationGrade.Evaluation_object = _oldApplyId;
                            manaualEvaluationGrade.IsReadOnly = false;
                            evaluationList.Add(manaualEvaluationGrade);
                        }
                        if (this.TextChatRecord.HasChatWithRobot && !hasRobotEvaluation)
                        {
                            EvaluationGradeObject robotEvaluationGrade = new EvaluationGradeObject();
                            robotEvaluationGrade.Evaluation_category = 9;
                            robotEvaluationGrade.Evaluation_object = this.TextChatRecord.RobotSessionId;
                            robotEvaluationGrade.IsReadOnly = false;
                            evaluationList.Add(robotEvaluationGrade);
                        }
                        isTipEvaluate = evaluationList.Count > 0;
                    }
                }
                else
                {
                    if (this.TextChatRecord != null && !isShootWindowDirectly)
                    {
                        // In the CN area only the robot entry is possible, and only when one of
                        // the three robot flags is set.
                        if (ChatConst.IsRobotWhitelist || ChatConst.isChatFileRobot || ChatConst.isIndepthAiRobot)
                        {
                            if (this.TextChatRecord.HasChatWithRobot && !hasRobotEvaluation)
                            {
                                EvaluationGradeObject robotEvaluationGrade = new EvaluationGradeObject();
                                robotEvaluationGrade.Evaluation_category = 9;
                                robotEvaluationGrade.Evaluation_object = this.TextChatRecord.RobotSessionId;
                                robotEvaluationGrade.IsReadOnly = false;
                                evaluationList.Add(robotEvaluationGrade);
                                 
                            }
                        }
                        isTipEvaluate = evaluationList.Count > 0;
                    }
                }
            }
            // The result defaults to No, so a direct close skips the box; the branch below still
            // runs because isShootWindowDirectly is true.
            var result = MessageBoxResult.No;
            if (!isShootWindowDirectly)
            {
                // The message resource depends on whether an evaluation will follow, and
                // GetEndTipMessage builds the final text from it.
                result = ScpMessageBox.Show(ParentWindow, isTipEvaluate ? GetEndTipMessage(this.TryFindResource("WindowClosing") as string) : GetEndTipMessage(this.TryFindResource("WindowClosing2") as string), this.TryFindResource("prompt") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Asterisk);
            }
            if (result == MessageBoxResult.Yes || isShootWindowDirectly)
            {
                // Any pending apply attempt is cancelled before the chat is stopped or cancelled
                // below.
                CancelTryApplyChatWorker();
                switch (TextServiceCommand)
                {

                    // A taken-over chat is stopped for the ToUserId captured earlier, the end
                    // message is displayed, and the command moves to End.
                    case TextServiceStatus.Takeover:
                        StopChat(str);
                        DisplaySystemMessage(this.TryFindResource("EndChat") as string);
                        TextServiceCommand = TextServiceStatus.End;
                        break;
                    // A waiting or applying chat first drops its release-old-virtual data for the
                    // apply id, then sends the cancel request.
                    case TextServiceStatus.Waiting:
                    case TextServiceStatus.Apply:
                        var _applyId = this.TextChatRecord.ApplyId;
                        ReleaseOldVirtualHelper.RemoveReleaseOldVirtualChatData(_applyId);
                        TextCustomerSrv.CancelChat(str, _applyId, ChatConst.CurrentUser.AccessToken);
                        break;
                    default:
                        // Any other command stops the robot service only when a robot chat
                        // happened and has not already been stopped.
                        if (this.TextChatRecord.HasChatWithRobot && !this.TextChatRecord.HasStopChatWithRobot)
                        {
                            TextCustomerSrv.StopRobotService(this.TextChatRecord.RobotSessionId, ChatConst.CurrentUser.AccessToken, "");
                        }
                        break;
                }
                // This blocks the UI thread for one second after the stop or cancel request, then
                // disconnects the message center.
                System.Threading.Thread.Sleep(1000);
                this.MessageCenterService.DisConnect();

                // With a robot chat, the dialog is shown at most once, guarded by
                // hasRobotEvaluation, which it then sets; without one, the dialog carrying the
                // manual entry is shown every time.
                if (isTipEvaluate)
                {
                    if (this.TextChatRecord.HasChatWithRobot)
                    {
                        if (!hasRobotEvaluation)
                        {
                            var window = new EvaluationGradeWindow(evaluationList);
                            window.ShowDialog();
                            hasRobotEvaluation = true;
                        }
                    }
                    else
                    {
                        var window = new EvaluationGradeWindow(evaluationList);
                        window.ShowDialog();
                    }

                }

                // Confirmed or direct closes always end here, letting the window close.
                e.Cancel = false;
            }
            else
            {
                // A declined close is cancelled, the stop and transfer buttons are enabled again,
                // and forceStopFlag is cleared so the chat carries on.
                e.Cancel = true;
                stopBor.IsEnabled = true;
                transferBor.IsEnabled = true;
                forceStopFlag = false;
            }
        }

        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            // In the CN area, every cached control is closed without a tip, for staff and
            // customers alike. Outside it, customers return at once and leave both flags below
            // unchanged, while staff stop every cached VNC remote service.
            if (LANTAVO.Desktop.Core.Session.UserSession.Current.IsCNArea)
            {
                foreach (var item in _cacheControl)
                {
                    item.Value.CloseWithoutTip();
                }
            }
            else
            {
                if (!ChatConst.CurrentUserIsStaff)
                {
                    return;
                }
                else
                {
                    foreach (var remoteService in _cacheVNCRemoteService.Values)
                    {
                        remoteService.Stop();
                    }

                }
            }
            // Both flags are set only after the cached resources have been closed.
            forceStopFlag = true;
            _parentWindowsIsClosed = true;

        }


        public void CloseStaffChat()
        {
            // For customers this method does nothing.
            if (!ChatConst.CurrentUserIsStaff)
            {
                return;
            }
            var status = TextServiceCommand;
            var textChatRecord = this.TextChatRecord;
            var userAccessToken = ChatConst.CurrentUser.AccessToken;
            // A waiting request is ignored with a fresh GUID in "N" format, which is 32 hex digits
            // with no hyphens.
            if (status == TextServiceStatus.Waiting)
            {
                string text = System.Guid.NewGuid().ToString("N");
                TextCustomerSrv.IgnoreChat(textChatRecord.ToUserId, textChatRecord.ProductCode, textChatRecord.FromUserId, textChatRecord.ImRecordId, text, userAccessToken);
            }
            else if (status == TextServiceStatus.Takeover || status == TextServiceStatus.Transfer)
            {
                // Staff stop the chat with FromUserId, where the customer closing path passes
                // ToUserId, and then ask the message center to disconnect the remote ToUserId.
                StopChat(textChatRecord.FromUserId);
                MessageCenterService.RemoteDisConnect(textChatRecord.ToUserId);
            }
            // The one-second wait and disconnect run for every status, including statuses that
            // sent no request above.
            System.Threading.Thread.Sleep(1000);
            this.MessageCenterService.DisConnect();
        }

        private void StopChat(string virtualId, bool isTimeout = false)
        {
            // The timer and transmission are stopped before the stop message is created, and the
            // success of CreateStopMessage decides how UpdateVirtualState records the virtual
            // state.
            StopTimer();
            StopTransmission();


            var createSucc = CreateStopMessage(isTimeout);

            UpdateVirtualState(virtualId, createSucc);
            // The apply id is read before ResetFilterInfo runs and used after it, for the customer
            // cleanup at the end.
            var _applyId = this.TextChatRecord.ApplyId;
            ResetFilterInfo();
            // Only timeout stops disconnect here; the two callers shown disconnect by themselves
            // after a one-second wait.
            if (isTimeout)
            {
                MessageCenterService.DisConnect();
            }
            // Release-old-virtual data is removed only for customers, matching the Waiting/Apply
            // branch of the closing handler.
            if (!ChatConst.CurrentUserIsStaff)
            {
                ReleaseOldVirtualHelper.RemoveReleaseOldVirtualChatData(_applyId);
            }

        }

        private void ParentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        #endregion
    }
}
