/*
 * Handles issue submission for the window. It keeps, per product, the five most recent enterprise
 * numbers and sites in a config store, and allows a new submission only one minute after the
 * stored last-submit time. It loads contact and issue data from XML files named by the launch
 * arguments, and holds an attachment list capped by count and size. It runs the submit flow. That
 * flow may first show a knowledge-base or AI answer window and block on a nested dispatcher frame
 * until the window closes; the close handler then decides whether the issue is still sent or the
 * application shuts down. _baseInfo is the shared model that contact selection, attachment
 * handling and file loading all write into.
 */
using Zentelix.EsClient.Appilication;
using Markdig;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Components.AutoCompleteTextBox;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Exceptions;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Keeps a short history per product: up to five distinct values each for enterprise number
        /// and site, stored comma-joined. New values go to the end and the oldest is dropped from
        /// the front. Example: stored "A,B,C,D,E" plus typed "F" becomes six entries, index 0 is
        /// removed, and the result is "B,C,D,E,F". Typing "C" instead finds a match and leaves the
        /// order unchanged. Any exception is logged and not rethrown, so a failure silently skips
        /// the save.
        /// </summary>
        private void SaveTIssueInfo()
        {
            try
            {
                //檢查是否要保存data
                if (this.checkTProduct(_baseInfo.ProductCode))
                {
                    // A fresh config is filled from the whole in-memory list at the end, so the
                    // object passed to Write carries every product's entry and not just the
                    // changed one.
                    TIssueInfoConfig tConfig = new TIssueInfoConfig();
                    if (_tIssueInfoList != null)
                    {
                        // The product code match ignores case; -1 means this product has no saved
                        // entry yet, which takes the add-new branch below.
                        var _tIssueList = _tIssueInfoList.FindIndex(
                          x => x.ProductCode.Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase));
                        if (_tIssueList != -1)
                        {
                            // Trimming before the emptiness test keeps whitespace-only input out
                            // of the history.
                            if (!string.IsNullOrEmpty(txtEnterpriseNo.Text.Trim()))
                            {
                                // Enterprise numbers are recorded only for product codes "100" and
                                // "194"; for every other product only the site history is updated.
                                if ("100".Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase) ||
                                    "194".Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // RemoveEmptyEntries drops blanks, so a stored ",A,,B" yields
                                    // [A, B]. A null stored value makes Split throw, which ends in
                                    // the catch below and skips the write.
                                    List<string> _enterpriseNos = _tIssueInfoList[_tIssueList].EnterpriseNo.Split(
                                        new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();

                                    if (_enterpriseNos != null)
                                    {
                                        // This duplicate test uses the default ordinal,
                                        // case-sensitive comparison, unlike the case-insensitive
                                        // product code match. So "ab" and "AB" are kept as
                                        // separate entries.
                                        if (_enterpriseNos.FindIndex(
                                            r => r.Equals(txtEnterpriseNo.Text.Trim())) < 0)
                                        {
                                            _enterpriseNos.Add(txtEnterpriseNo.Text.Trim());
                                            // Because new values are appended, index 0 always
                                            // holds the oldest value, which is the one evicted
                                            // once a sixth value arrives.
                                            if (_enterpriseNos.Count > 5)
                                            {
                                                _enterpriseNos.RemoveAt(0);
                                            }
                                            _tIssueInfoList[_tIssueList].EnterpriseNo = string.Join(",", _enterpriseNos);
                                        }
                                    }
                                    else
                                    {
                                        _tIssueInfoList[_tIssueList].EnterpriseNo = txtEnterpriseNo.Text.Trim();
                                    }
                                }
                            }

                            // Sites follow the same five-entry, oldest-first rule, but for every
                            // product that passes checkTProduct, not only 100 and 194.
                            if (!string.IsNullOrEmpty(txtSite.Text.Trim()))
                            {
                                List<string> _sites = _tIssueInfoList[_tIssueList].Site.Split(
                                    new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();

                                if (_sites != null)
                                {
                                    if (_sites.FindIndex(
                                        r => r.Equals(txtSite.Text.Trim())) < 0)
                                    {
                                        _sites.Add(txtSite.Text.Trim());
                                        if (_sites.Count > 5)
                                        {
                                            _sites.RemoveAt(0);
                                        }
                                        _tIssueInfoList[_tIssueList].Site = string.Join(",", _sites);
                                    }
                                }
                                else
                                {
                                    _tIssueInfoList[_tIssueList].Site = txtSite.Text.Trim();
                                }
                            }
                        }
                        else
                        {
                            //add new 
                            TIssueInfo _issue = new TIssueInfo();
                            // The first entry for a product starts with a single value in each
                            // field, which later calls extend via the split-and-append path above.
                            _issue.ProductCode = _baseInfo.ProductCode;
                            if (!string.IsNullOrEmpty(txtEnterpriseNo.Text.Trim()))
                            {
                                if ("100".Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase) ||
                                    "194".Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    _issue.EnterpriseNo = txtEnterpriseNo.Text.Trim();
                                }
                            }

                            if (!string.IsNullOrEmpty(txtSite.Text.Trim()))
                            {
                                _issue.Site = txtSite.Text.Trim();
                            }
                            _tIssueInfoList.Add(_issue);
                        }
                    }
                    else
                    {
                        TIssueInfo _issue = new TIssueInfo();
                        _issue.ProductCode = _baseInfo.ProductCode;
                        if (!string.IsNullOrEmpty(txtEnterpriseNo.Text.Trim()))
                        {
                            if ("100".Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase) ||
                                "194".Equals(_baseInfo.ProductCode, StringComparison.InvariantCultureIgnoreCase))
                            {
                                _issue.EnterpriseNo = txtEnterpriseNo.Text.Trim();
                            }
                        }

                        if (!string.IsNullOrEmpty(txtSite.Text.Trim()))
                        {
                            _issue.Site = txtSite.Text.Trim();
                        }

                        // Reached when no saved list was loaded into _tIssueInfoList; the list is
                        // created here so later calls in this session take the find-or-add path.
                        _tIssueInfoList = new List<TIssueInfo>();
                        _tIssueInfoList.Add(_issue);
                    }


                    foreach (TIssueInfo _context in _tIssueInfoList)
                    {
                        tConfig.TIssueInfos.Add(_context);
                    }

                    // The config written here contains every TIssueInfo in the list, built by the
                    // loop above.
                    _tIssueConfigService.Write(tConfig);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0012SaveContactInfoERROR") as string, ex);
            }
        }

        /// <summary>
        /// 是否能送出傳送 issue
        /// 1 分鐘以內無法重新送出
        /// </summary>
        /// <returns></returns>
        private bool CanSubmitIssueInfo()
        {
            // Allows submission only when at least one minute has passed since the stored submit
            // time. Example: stored "2000-01-01 10:00:00" gives 10:01:00; at 10:00:30 the compare
            // is positive and this returns false, while at exactly 10:01:00 it is zero and returns
            // true. An empty value means no earlier submission, so it returns true. Any read or
            // parse failure returns false and blocks submission.
            try
            {
                var _lastSubmitTime = _submitIssueService.Read().LastSubmitTime;
                if (!string.IsNullOrWhiteSpace(_lastSubmitTime))
                {
                    // DateTime.Parse uses the current culture; the value it reads is written by
                    // SaveSubmitIssueInfo in the "yyyy-MM-dd HH:mm:ss" form.
                    var _submitTime = DateTime.Parse(_lastSubmitTime);
                    _submitTime = _submitTime.AddMinutes(1);

                    if (_submitTime.CompareTo(DateTime.Now) <= 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0013SaveSubmitIssueInfoERROR") as string, ex);
                return false;
            }
        }
        /// <summary>
        /// Records the local time of a submission as the value CanSubmitIssueInfo later compares
        /// against. Reading first and writing the same object back keeps any other stored fields
        /// unchanged.
        /// </summary>
        private void SaveSubmitIssueInfo()
        {
            try
            {
                var _submitIssueInfo = _submitIssueService.Read();
                // The time is stored in local time and to whole seconds, which matches the
                // DateTime.Now comparison in CanSubmitIssueInfo.
                _submitIssueInfo.LastSubmitTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                _submitIssueService.Write(_submitIssueInfo);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0013SaveSubmitIssueInfoERROR") as string, ex);
            }
        }

        /// <summary>
        /// Picks the contact file and issue file from the launch parameters and loads whichever of
        /// them exists. Params[0] is never used as a file name. With three parameters, Params[1] is
        /// the contact file and Params[2] the issue file; with two, only the contact file is set.
        /// </summary>
        private void LoadIssueInfo()
        {
            // With no parameters, both file names keep their previous values and nothing is
            // loaded.
            if (_args == null || _args.Params == null)
            {
                return;
            }

            if (_args.Params.Count == 3)
            {
                //裡面帶了 Issue Issue内容中啟动指定檔案。 目前： SCP.Desktop.Client.Issue.exe issue_current.xml issue	
                _currentFileName = _args.Params[1];
                _issueFileName = _args.Params[2];
            }
            else if (_args.Params.Count == 2)
            {
                //裡面帶了 Issue Issue内容中啟动指定檔案。目前： SCP.Desktop.Client.Issue.exe issue_current.xml	
                _currentFileName = _args.Params[1];
            }
            else
            {
                //裡面沒有帶 Issue Issue内容中启动指定文件，目前： SCP.Desktop.Client.Issue.exe abc.xml
                _currentFileName = Path.Combine(Path.Combine(TempDirectory, Directory.GetCurrentDirectory()),
                    DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml");
                // Any other parameter count builds timestamp-named paths; the File.Exists checks
                // below decide whether anything is actually read from them.
                _issueFileName = Path.Combine(TempDirectory, DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml");
            }

            try
            {
                if (File.Exists(_currentFileName))
                {
                    // If a contact matching the file's submitter details already exists, no new
                    // box is created.
                    IssueCommonInfo _commonInfo = SerializationUtils.XmlDeserializeFromFile<IssueCommonInfo>(_currentFileName);
                    //如果存在 不再创建新的ContactBox， 否则才創建新的 box
                    if (!ContactInfoIsExsits(_commonInfo.Submitter, _commonInfo.SubmitterMail, _commonInfo.SubmitterTelephone, "", _commonInfo.SubmitterCellphoneTw, true))
                    {
                        //當沒有找到 contactInfo 時才新增
                        if (CreateAbstractListBox(_commonInfo.Submitter, _commonInfo.SubmitterMail, _commonInfo.SubmitterTelephone, "", true, _commonInfo.SubmitterCellphoneTw, true))
                        {
                            // Starting at index 1 leaves the first child's checked state as it is
                            // and unchecks every later box.
                            for (int index = 1; index < ContactStackPanel.Children.Count; index++)
                            {
                                ContactBox _box = ContactStackPanel.Children[index] as ContactBox;
                                _box.IsChecked = false;
                            }
                        }
                    }
                }

                if (File.Exists(_issueFileName))
                {
                    // The issue file supplies the message and stack trace, and each listed
                    // attachment goes through AddAttachment, so the duplicate, count and size
                    // limits apply to loaded files too.
                    Domain.Issue _issue = SerializationUtils.XmlDeserializeFromFile<Domain.Issue >(_issueFileName);
                    _baseInfo.Message = _issue.Message;
                    _baseInfo.StackTrace = _issue.StackTrace;

                    foreach (string _fileName in _issue.Attachments)
                    {
                        AddAttachment(_fileName);
                    }
                }

            }
            catch (IOException ex)
            {
                // Only IOException is caught here; other exception types propagate to the caller.
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0010LoadTempERROR") as string, ex);
            }
        }

        /// <summary>
        /// Makes the clicked ContactBox the only checked box and copies its name, mail, phone, QQ
        /// and cellphone into the issuer fields of _baseInfo. Senders that are not a ContactBox are
        /// ignored.
        /// </summary>
        private void Listbox_ListBoxMouseLeftButtonDownEvent(object sender, EventArgs e)
        {
            try
            {
                if (sender as ContactBox != null)
                {
                    CurrentContactBox = sender as ContactBox;
                    foreach (var child in ContactStackPanel.Children)
                    {
                        ContactBox _box = child as ContactBox;
                        // The reference comparison skips the clicked box, which is then checked
                        // explicitly after the loop.
                        if (_box != null && _box != sender as ContactBox)
                        {
                            _box.IsChecked = false;
                        }
                    }

                    CurrentContactBox.IsChecked = true;

                    _baseInfo.Issuer = CurrentContactBox._abstractContext.Name;
                    _baseInfo.IssuerMail = CurrentContactBox._abstractContext.Email;
                    _baseInfo.IssuerTelephone = CurrentContactBox._abstractContext.Phone;
                    _baseInfo.IssuerQQ = CurrentContactBox._abstractContext.QQ;
                    _baseInfo.IssuerCellphone = CurrentContactBox._abstractContext.CellPhoneTw;//为台湾地区的手机用户增加CellphoneTw
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0004SelectContactERROR") as string, ex);
            }
        }

        /// <summary>
        /// Adds a file to the attachment strip after these checks: a path already in the list is
        /// ignored without a message, at most six files are accepted, and each file and the running
        /// total must stay within 5 MB.
        /// </summary>
        private void AddAttachment(string fileName)
        {
            if (_baseInfo.AttachmentFileNames.Contains(fileName))
            {
                return;
            }

            if (_baseInfo.AttachmentFileNames.Count < 6)
            {
                // A size of 0 covers both an empty file and a FileSize failure, since FileSize
                // returns 0 on error; both are rejected with a warning.
                var _size = FileSize(fileName);
                if (_size == 0)
                {
                    ScpMessageBox.Show(this, TryFindResource("AddAttachmentMsg5") as string, MessageBoxImage.Warning);
                    return;
                }
                // Both limits use greater-than. Example: with 3.2 MB already attached, a 2.0 MB
                // file makes 5.2 MB and is rejected, while a 1.8 MB file makes exactly 5.0 MB and
                // is accepted.
                if (_size > 5 || _attachmentsSize + _size > 5)
                {
                    ScpMessageBox.Show(this, TryFindResource("AddAttachmentMsg1") as string + " " + 5 + " " + TryFindResource("AddAttachmentMsg2"),
                        MessageBoxImage.Warning);
                    return;
                }

                AttachmentImage _img = new AttachmentImage(fileName);
                // The tooltip shows the file name on one line and then the size in MB rounded to
                // three decimals, with midpoints rounded away from zero. Example: 1.2345 becomes
                // 1.235.
                StringBuilder _filename = new StringBuilder(266);
                _filename.Append(TryFindResource("AttachmentFilename"));
                _filename.AppendLine(Path.GetFileName(fileName));
                _filename.Append(TryFindResource("AttachmentSize"));
                _filename.Append(Math.Round(_size, 3, MidpointRounding.AwayFromZero));
                _filename.Append(TryFindResource("AttachmentMB"));
                _img.ToolTip = _filename.ToString();
                _img.RemoveButtonMouseDownEvent += new EventHandler(Img_RemoveButtonMouseDownEvent);
                // Switching to horizontal and collapsing tempPanel is reversed in
                // Img_RemoveButtonMouseDownEvent when the strip is down to one child.
                imageStackPanel.Orientation = Orientation.Horizontal;
                tempPanel.Visibility = Visibility.Collapsed;
                imageStackPanel.Children.Add(_img);
                _baseInfo.AttachmentFileNames.Add(fileName);
                // The running total drives the 5 MB cap above; the remove handler subtracts from
                // it.
                _attachmentsSize += _size;
            }
            else
            {
                ScpMessageBox.Show(this, TryFindResource("AddAttachmentMsg3") as string + " " + 6 + " " + TryFindResource("AddAttachmentMsg4"),
                    MessageBoxImage.Warning);
                return;
            }
        }

        /// <summary>
        /// Returns the file length in megabytes, dividing bytes by 1024 twice. Example: 1,572,864
        /// bytes gives 1.5.
        /// </summary>
        public double FileSize(string fileFullName)
        {
            try
            {
                FileInfo _fileInfo = new FileInfo(fileFullName);

                return _fileInfo.Length / 1024.0 / 1024.0;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0003FileSizeERROR") as string, ex);
                // Errors are logged and reported as 0, which AddAttachment treats the same as an
                // empty file.
                return 0;
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the image, restores the empty-strip layout when only
        /// one child remains, and updates the file list and size total.
        /// </summary>
        private void Img_RemoveButtonMouseDownEvent(object sender, EventArgs e)
        {
            try
            {
                if (sender as AttachmentImage != null)
                {
                    string _path = (sender as AttachmentImage).ImgSource;
                    if (ScpMessageBox.Show(this, string.Format(this.TryFindResource("DeleteFile") as string, _path), TryFindResource("IssueSubmit") as string,
                        ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        imageStackPanel.Children.Remove(sender as AttachmentImage);
                        if (imageStackPanel.Children.Count == 1)
                        {
                            imageStackPanel.Orientation = Orientation.Vertical;
                            tempPanel.Visibility = Visibility.Visible;
                        }
                        _baseInfo.AttachmentFileNames.Remove(_path);
                        // The amount subtracted is measured from disk now, not the amount added
                        // earlier, so the total tracks the file's current size.
                        _attachmentsSize -= FileSize(_path);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0006DeleteImgERROR") as string, ex);
            }
        }

        /// <summary>
        /// Runs the whole submit flow: gate checks, an optional knowledge-base or AI answer window
        /// that the user must close first, then one of three asynchronous submit requests.
        /// </summary>
        private void btnSubmit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This gate comes before form validation, so a user who may not submit sees only the
            // trial message.
            if (!IsCanSubmit)
            {
                ScpMessageBox.Show(TryFindResource("TrialMessage01") as string, MessageBoxImage.Information);
                return;
            }

            if (ccUser.Text != null)
            {
                ccUser.Text = ccUser.Text.Trim();
            }
            if (!IsSumitFormValid)
            {
                return;
            }
            // These fields track the answer-window interaction for logging and are reset on each
            // attempt, so values from an earlier attempt are not carried into this one.
            bestKbId = "";
            nowAiSearchWay = "";
            clickBest = "N";
            _topKbInfo = null;
            isHelpful = "";
            residenceTime = "";
            chatfileInfo = null;
            indepthAiInfo = null;

            // Starts true; the answer-window close handlers can clear it, and the check further
            // down reads it only after the nested frame has ended.
            bool isSubmitIssue = true;
            // The index of the setting for this product and service region; -1 here is one of the
            // conditions for the second answer-window branch.
            var productSettingInfo = productSettingInfoList.FindIndex(
                            x => x.productCode == _baseInfo.ProductCode && x.serviceRegion == _serviceRegion);
            // The answer-window path runs only when optimum solutions are enabled, this is not a
            // call-me request, the knowledge-base list has items and the issue platform flag is
            // set.
            if (isShowOptimumSolution && !_isCallMe && listKnowledgeBase.Items.Count > 0 && isShowIssueOptPlatform)
            {
                // With an AI search order, the answer window is built but not shown yet; the
                // loading window is shown instead and the main window is disabled. doAiSearch
                // later shows the answer window with its result.
                if (aiSearchOrderList != null && aiSearchOrderList.Any())
                {
                    chatfileAnswerWindow = new ChatfileAnswerWindow(getTopKb(), getKbList());
                    chatfileAnswerWindow.Owner = Window.GetWindow(this);
                    chatfileAnswerWindow.SizeToContent = SizeToContent.Height;
                    chatfileAnswerWindow.TextMouseLeftButtonDownEvent += new EventHandler(ChatfileAnswerWindow_TextMouseLeftButtonDownEvent);
                    chatfileAnswerWindow.ChatfileReferenceTextClick += new EventHandler(ChatfileAnswerWindow_ChatfileReferenceTextClick);
                    chatfileLoadingWindow = new ChatfileLoadingWindow();
                    chatfileLoadingWindow.Owner = Window.GetWindow(this);
                    chatfileLoadingWindow.ChangeAiTitle("");
                    Window.GetWindow(this).IsEnabled = false;

                    // BeginInvoke queues the search, so it runs only after PushFrame below starts
                    // pumping messages.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        doAiSearch();
                    }));

                    // PushFrame keeps this handler waiting while the dispatcher goes on processing
                    // messages. It returns once a close handler sets frame.Continue to false, and
                    // only then does execution reach the isSubmitIssue check.
                    DispatcherFrame frame = new DispatcherFrame();

                    chatfileAnswerWindow.Closed += (s, ex) =>
                    {
                        // isSubmitIssue is a captured local, so the ref argument lets the handler
                        // change the value this method reads after PushFrame returns.
                        HandleChatfileAnswerWindowClosed(chatfileAnswerWindow, frame, ref isSubmitIssue);
                    };
                    chatfileLoadingWindow.Show();
                    Dispatcher.PushFrame(frame);
                }
                else
                {
                    // Without an AI search order, the plain knowledge-base answer is shown at once
                    // with an empty ChatfileInfo.
                    chatfileInfo = new ChatfileInfo();
                    ChatfileAnswerWindow chatfileAnswerWindow = new ChatfileAnswerWindow(getTopKb(), getKbList());
                    chatfileAnswerWindow.ShowKbAnswer();
                    chatfileAnswerWindow.Owner = Window.GetWindow(this);
                    chatfileAnswerWindow.SizeToContent = SizeToContent.Height;
                    chatfileAnswerWindow.TextMouseLeftButtonDownEvent += new EventHandler(ChatfileAnswerWindow_TextMouseLeftButtonDownEvent);
                    chatfileAnswerWindow.ChatfileReferenceTextClick += new EventHandler(ChatfileAnswerWindow_ChatfileReferenceTextClick);
                    DispatcherFrame frame = new DispatcherFrame();

                    chatfileAnswerWindow.Closed += (s, ex) =>
                    {
                       HandleChatfileAnswerWindowClosed(chatfileAnswerWindow, frame, ref isSubmitIssue);
                    };

                    chatfileAnswerWindow.Show();
                    Dispatcher.PushFrame(frame);
                }
            }
            else if (productSettingInfo < 0 && !isShowOptimumSolution && checkSpecialProduct(_baseInfo.ProductCode) && listKnowledgeBase.Items.Count > 0)
            {
                // This branch runs only when the product has no matching setting, optimum
                // solutions are off, the product passes checkSpecialProduct and the list has
                // items. It shows the knowledge-base answer directly.
                chatfileInfo = new ChatfileInfo();
                ChatfileAnswerWindow chatfileAnswerWindow = new ChatfileAnswerWindow(getTopKb(), getKbList());
                chatfileAnswerWindow.ShowKbAnswer();
                chatfileAnswerWindow.Owner = Window.GetWindow(this);
                chatfileAnswerWindow.SizeToContent = SizeToContent.Height;
                chatfileAnswerWindow.TextMouseLeftButtonDownEvent += new EventHandler(ChatfileAnswerWindow_TextMouseLeftButtonDownEvent);
                chatfileAnswerWindow.ChatfileReferenceTextClick += new EventHandler(ChatfileAnswerWindow_ChatfileReferenceTextClick);
                DispatcherFrame frame = new DispatcherFrame();

                chatfileAnswerWindow.Closed += (s, ex) =>
                {
                    // Matches HandleChatfileAnswerWindowClosed, except that it always calls
                    // logKbValidLog, whatever the service region.
                    if (!chatfileAnswerWindow.isDialogResult)
                    {
                        isHelpful = chatfileAnswerWindow.isHelpful;
                        residenceTime = chatfileAnswerWindow.residenceTime;
                        logKbValidLog();
                        combinOperateLog(null, null);
                        if (ScpMessageBox.Show(this, this.TryFindResource("TopKBTitle3") as string, this.TryFindResource("IssueTitle") as string
                           , ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            isRecordIssueSubmitOperate = true;
                            isSubmitIssue = false;
                            Window.GetWindow(this).IsEnabled = true;
                            // The frame is ended before Shutdown so that the PushFrame call above
                            // can return.
                            frame.Continue = false;
                            Application.Current.Shutdown();
                            return;
                        }
                        else
                        {
                            isRecordIssueSubmitOperate = false;
                            isSubmitIssue = false;
                        }
                    }
                    else
                    {
                        isHelpful = chatfileAnswerWindow.isHelpful;
                        residenceTime = chatfileAnswerWindow.residenceTime;
                    }
                    Window.GetWindow(this).IsEnabled = true;
                    frame.Continue = false;
                };

                chatfileAnswerWindow.Show();
                Dispatcher.PushFrame(frame);
            }
            else if (!_isXP)
            {
                // Reached when no answer window was shown; on systems not flagged as XP only
                // logKbValidLogCN runs.
                logKbValidLogCN();
            }

            // When an answer window was shown, this runs after it closed and its handler left
            // isSubmitIssue true.
            if (isSubmitIssue)
            {
                if (listKnowledgeBase.Items.Count > 0)
                {
                    var topKnowledge = getTopKb();
                }
                var _customerIssue = GetCustomerIssue();

                // The spinner is owned by this window and handed to the request executer, which
                // shows it while the request runs.
                Spinner _spinner = new Spinner();
                _spinner.Owner = this;
                // Call-me requests outside the CN region use their own endpoint; every path shares
                // the same response and error handlers.
                if (_serviceRegion != "CN" && _isCallMe)
                {
                    new AsyncRequestExecuter<SubmitResponse>()
                        .UseSpinner(_spinner)
                        .ConfigureRequest(_issueService.SubmitCallMeIssue(_customerIssue, _userId, _accessToken))
                        .UseResponseHander(SubmitResponseHandler)
                        .Error(RequestErrorHandler)
                        .Execute();
                }
                else
                {
                    // Products accepted by checkTProduct in the CN area go to SubmitIssueForDNYT;
                    // everything else uses SubmitIssue.
                    if (checkTProduct(_baseInfo.ProductCode) && UserSession.Current.IsCNArea)
                    {
                        new AsyncRequestExecuter<SubmitResponse>()
                            .UseSpinner(_spinner)
                           .ConfigureRequest(_issueService.SubmitIssueForDNYT(_customerIssue, _userId, _accessToken))
                           .UseResponseHander(SubmitResponseHandler)
                           .Error(RequestErrorHandler)
                           .Execute();
                    }
                    else
                    {
                        new AsyncRequestExecuter<SubmitResponse>()
                            .UseSpinner(_spinner)
                            .ConfigureRequest(_issueService.SubmitIssue(_customerIssue, _userId, _accessToken))
                            .UseResponseHander(SubmitResponseHandler)
                            .Error(RequestErrorHandler)
                            .Execute();
                    }
                }
            }
        }

        /// <summary>
        /// If the window closed without isDialogResult set, this records the feedback, logs by
        /// region (CN or not) and asks the user. OK ends the application; Cancel keeps it open but
        /// cancels this submission. If isDialogResult is set, only the feedback is recorded and
        /// submission goes on. In every path the main window is enabled again and the nested frame
        /// is ended.
        /// </summary>
        private void HandleChatfileAnswerWindowClosed(ChatfileAnswerWindow chatfileAnswerWindow, DispatcherFrame frame, ref bool isSubmitIssue) {
            if (!chatfileAnswerWindow.isDialogResult)
            {
                isHelpful = chatfileAnswerWindow.isHelpful;
                residenceTime = chatfileAnswerWindow.residenceTime;
                // kb valid log
                if (_serviceRegion == "CN")
                {
                    logKbValidLogCN();
                }
                else
                {
                    logKbValidLog();
                }
                combinOperateLog(null, null);
                if (ScpMessageBox.Show(this, this.TryFindResource("TopKBTitle3") as string, this.TryFindResource("IssueTitle") as string
                   , ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    isRecordIssueSubmitOperate = true;
                    isSubmitIssue = false;
                    Window.GetWindow(this).IsEnabled = true;
                    // Ending the frame before Shutdown lets the waiting PushFrame in
                    // btnSubmit_MouseLeftButtonDown return.
                    frame.Continue = false;
                    Application.Current.Shutdown();
                    // The early return skips the final two lines, which were already done just
                    // above.
                    return;
                }
                else
                {
                    isRecordIssueSubmitOperate = false;
                    isSubmitIssue = false;
                }
            }
            else
            {
                isHelpful = chatfileAnswerWindow.isHelpful;
                residenceTime = chatfileAnswerWindow.residenceTime;
            }
            Window.GetWindow(this).IsEnabled = true;
            frame.Continue = false;
        }

        /// <summary>
        /// Starts the AI search chain from the first entry of aiSearchOrderList and shows the
        /// result by the source name it returns. A ChatFile result shows the chat-file answer, an
        /// in-depth AI result shows a select button, and any other result falls back to the
        /// knowledge-base answer. The loading window is closed in every case.
        /// </summary>
        private void doAiSearch()
        {
            nowAiSearchWay = "";
            forceStopFlag = false;
            ChatfileSearchContent = MergeChatfileSearchContent();
            if (aiSearchOrderList != null && aiSearchOrderList.Count > 0)
            {
                // This method runs on the dispatcher thread through BeginInvoke, so this Invoke
                // runs right away.
                this.Dispatcher.Invoke(new Action(() =>
                {   
                    chatfileLoadingWindow.ChangeAiTitle("");
                }));
                try {
                    // The continuation can run off the UI thread, which is why every window call
                    // inside it goes through Dispatcher.Invoke. Reading task.Result rethrows a
                    // faulted search as an AggregateException inside the continuation.
                    ExecuteSearchByIndex(0).ContinueWith(task =>
                    {
                        switch (task.Result)
                        {
                            case "ChatFile":
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (chatfileLoadingWindow.IsVisible)
                                    {
                                        chatfileLoadingWindow.Hide();
                                    }
                                    if (!chatfileAnswerWindow.IsVisible)
                                    {
                                        chatfileAnswerWindow.Show();
                                    }
                                    chatfileAnswerWindow.ShowChatfileAnswer(chatfileInfo, checkInvalidKnowledgeNo);
                                }));
                                break;
                            // Here the loading window is not hidden first and the answer window is
                            // not shown; only the select button is filled, and the loading window
                            // is closed after the switch.
                            case "Indepth AI":
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    chatfileAnswerWindow.ShowSelectButton(indepthAiInfo);
                                }));
                                break;
                            // Any value other than the two names above falls back to the
                            // knowledge-base answer and records "kb" as the search way.
                            default:
                                nowAiSearchWay = "kb";
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (chatfileLoadingWindow.IsVisible)
                                    {
                                        chatfileLoadingWindow.Hide();
                                    }
                                    if (!chatfileAnswerWindow.IsVisible)
                                    {
                                        chatfileAnswerWindow.Show();
                                    }
                                    chatfileAnswerWindow.ShowKbAnswer();
                                }));
                                break;
                        }
                        // Runs after every case of the switch, so the loading window is closed
                        // whichever answer was shown.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            chatfileLoadingWindow.CloseChatfileLoadingWindow();
                        }));
                    });
                }
                catch (Exception ex) {
                    // This catch sees only exceptions thrown while starting the search, not those
                    // raised later inside the continuation.
                    LogHelper.ExceptionLog(LOG_NAME, "doAiSearch error. ", ex);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        chatfileLoadingWindow.CloseChatfileLoadingWindow();
                    }));
                }
            }
            else
            {
                // An empty or null search order just closes the loading window.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    chatfileLoadingWindow.CloseChatfileLoadingWindow();
                }));
            }
        }
    }
}
