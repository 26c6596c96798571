/*
 * Handles the outcome of an issue submission, the attachment list, the contact cards, a global
 * screenshot hotkey and the search and close logging done when the window closes. Submit results
 * arrive through RequestErrorHandler for transport or general errors and through
 * SubmitResponseHandler for a server code, and both hand their UI work to the Dispatcher.
 * OnSourceInitialized hooks WndProc into the window's message loop and OnContentRendered registers
 * the hotkey, so hotkey and WM_COPYDATA messages reach CallScreenShot, which captures on a
 * background task and adds the image as an attachment. The isRecordIssueSubmitOperate flag links
 * submit and Closing: Closing writes its "close" log only while the flag is false, and it
 * unregisters the hotkey with the same m_Hwnd and hotKeyId used to register it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LANTAVO.Desktop.RestfulService.Issue;
using System.Threading;
using RestSharp;
using System.Reflection;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core;
using Newtonsoft.Json;
using Markdig;
using LANTAVO.Common.Command;
using System.Threading.Tasks;
using LANTAVO.Common.NativeMethods;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using System.ComponentModel;
using Zentelix.EsClient.Appilication;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Domain;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using System.Windows.Media.TextFormatting;
using System.Runtime.InteropServices;
using System.Windows.Media.Effects;
using System.Drawing.Imaging;
using AbstractContext = LANTAVO.Desktop.Components.Core.Control.AbstractContext;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Client.Issue
{
    public partial class MainWindow : WindowBase
    {

        /// <summary>
        /// Builds the log text from the exception (if any) followed by the raw response body, then
        /// picks the message for the user. All UI work goes through Dispatcher.Invoke, so this can
        /// run on a non-UI thread.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<SubmitResponse> response)
        {

            string errorMsg;
            StringBuilder logMsg = new StringBuilder();
            if (response.ErrorException != null)
            {
                logMsg.AppendLine(response.ErrorException.ToString());
            }
            // Appending a null Content adds nothing, so a response with no body still logs the
            // exception text alone.
            logMsg.Append(response.Content);

            //解析GeneralError的异常
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, TryFindResource("Submit") as string))
            {
                // Used when no GeneralError message could be extracted. A missing resource gives
                // null through the "as string" cast rather than throwing.
                errorMsg = TryFindResource("SubmitERROR") as string;
            }

            // The error is logged before the message box is shown, so the entry exists even if the
            // user leaves the dialog open.
            LogHelper.ExceptionLog(LOG_NAME, errorMsg, logMsg.ToString());

            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// Dispatches on the server code: "0" is success, "2" shows the trial message, and any
        /// other code shows the generic submit error. The whole body runs on the UI thread because
        /// it reads and resets controls.
        /// </summary>
        private void SubmitResponseHandler(SubmitResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    // Any exception from saving or logging is caught here. The submit is still
                    // recorded, with a null issue id, and the flag is still cleared, but
                    // ClearIssueContent and LoadCCHistory are skipped in that case.
                    try
                    {
                        SaveContactInfo();
                        SaveCCInfo();
                        SaveTIssueInfo();
                        // The submitted-issue record is saved only for the CN service region.
                        if (this._serviceRegion == "CN")
                        {
                            SaveSubmitIssueInfo();
                        }

                        string productCode = _baseInfo.ProductCode;
                        // Special products log the program, error message and "what happened"
                        // fields separately. Other products log only the issue description, and
                        // that branch is skipped entirely when _isXP is set. Both branches record
                        // this search as not valid ("false").
                        if (checkSpecialProduct(productCode))
                        {
                            _searchInvalidLog.ProductCode = productCode;
                            _searchInvalidLog.lastProgram = txtProgram.Editor.Text.Trim();
                            _searchInvalidLog.lastErrorMessage = txtMsg.Editor.Text.Trim();
                            _searchInvalidLog.lastSearchText = txtHappen.Text.Trim();
                            // TrimEnd(',') strips trailing commas from the id list, so "12,34," is
                            // logged as "12,34".
                            _searchInvalidLog.KbId = KbLog.ToString().TrimEnd(',');
                            _searchInvalidLog.lastSearchResultCount = _searchResultLog.ResultCount;
                            _searchInvalidLog.bestKbId = bestKbId;
                            _searchInvalidLog.clickBest = clickBest;
                            RecordLogWriteHelper.AddOperationLogV2(LANTAVO.Common.JsonHelper.SerializeObject(_searchInvalidLog, true), OperateType.ChatFileValidSearch.ToString(), "false", LOG_NAME, kbSearch.userId);
                        }
                        else if (!_isXP)
                        {
                            _searchInvalidLog.ProductCode = productCode;
                            _searchInvalidLog.lastSearchText = textIssueDesc.Text.Trim();
                            _searchInvalidLog.KbId = KbLog.ToString().TrimEnd(',');
                            _searchInvalidLog.lastSearchResultCount = _searchResultLog.ResultCount;
                            _searchInvalidLog.bestKbId = bestKbId;
                            _searchInvalidLog.clickBest = clickBest;
                            RecordLogWriteHelper.AddOperationLogV2(LANTAVO.Common.JsonHelper.SerializeObject(_searchInvalidLog, true), OperateType.ChatFileValidSearch.ToString(), "false", LOG_NAME, kbSearch.userId);
                        }
                        // Records the submit with the issue id returned in response.Data.
                        combinOperateLog(true, response.Data);
                        // Closing reads this flag to decide whether to write its own close entry.
                        this.isRecordIssueSubmitOperate = false;//成功了，修改标识；

                        // The form is cleared first, and the CC history is then reloaded so it
                        // includes the CC entries just saved by SaveCCInfo.
                        ClearIssueContent();
                        LoadCCHistory();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0007ERROR") as string, ex);
                        combinOperateLog(true, null);
                        this.isRecordIssueSubmitOperate = false;//发生异常后，修改标识；
                    }

                    // Cancel ends the whole application. OK keeps the window open and falls
                    // through to reload product data for the next issue.
                    if (ScpMessageBox.Show(this, "-1", this.TryFindResource("IssueSubmit") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
                    {
                        isRecordIssueSubmitOperate = true; //关闭时正常写日志；
                        Application.Current.Shutdown();
                    }
                    LoadSpecialProduct();
                    // Product settings are fetched only when none are cached; otherwise the cached
                    // list is re-checked against the current selection.
                    if (productSettingInfoList == null || productSettingInfoList.Count <= 0)
                    {
                        LoadProductSetting();
                    }
                    else
                    {
                        CheckProductSettingInfo();
                    }
                    LoadShowIsEmergency();
                    LoadTIssueHistory();

                    // The trial submit limit is refreshed only for trial users who did not arrive
                    // through the callme path.
                    if(!_isCallMe && IsTrail)
                    {
                        GetTrialSubmitIssueLimit();
                    }
                }
                else
                {
                    // Code "2" is shown and logged with the same trial resource. Other failure
                    // codes show SubmitERROR but log under 0008SubmitERROR, and in both cases the
                    // server's ErrMsg is wrapped as the exception.
                    if (response.Code == "2")
                    {
                        ScpMessageBox.Show(this, TryFindResource("TrialMessage02") as string, MessageBoxImage.Error);
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("TrialMessage02") as string, new Exception(response.ErrMsg));
                    }
                    else
                    {
                        ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, MessageBoxImage.Error);
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0008SubmitERROR") as string, new Exception(response.ErrMsg));
                    }
                }
            }));
        }

        /// <summary>
        /// Resets the form after a successful submit. Which description input is cleared depends on
        /// whether the special-product panel spSpecicial is visible.
        /// </summary>
        private void ClearIssueContent()
        {
            if (spSpecicial.Visibility == Visibility.Visible)
            {
                initkbSearchParamter();
            }
            else {
                textIssueDesc.Document.Blocks.Clear();
            }

            if (cmbIssueCategory.Visibility == Visibility.Visible)
            {
                // SelectedIndex -1 clears the selection. Hidden combos are left unchanged.
                cmbIssueCategory.SelectedIndex = -1;
            }
            if (cmbIssueAttributes.Visibility == Visibility.Visible)
            {
                cmbIssueAttributes.SelectedIndex = -1;
            }

            // The attachment thumbnails and _baseInfo.AttachmentFileNames are cleared together so
            // that GetAttachments cannot send files the user no longer sees. On an empty panel
            // RemoveRange(0, 0) does nothing.
            imageStackPanel.Children.RemoveRange(0, imageStackPanel.Children.Count);
            _baseInfo.AttachmentFileNames.Clear();
            txtWarningId.Text = "";
            ccUser.Text = "";
            issueErpEasyCheckInfo.DefaultErpEasyCheckInfo();
        }

        /// <summary>
        /// Turns each stored attachment path into an IssueAttachment, numbering them from 0 in list
        /// order. For example, ["a.png", "b.txt"] yields (0, ".png", "a.png") and (1, ".txt",
        /// "b.txt"); Extension keeps the leading dot. Each file is read fully into memory, and a
        /// read failure propagates to the caller.
        /// </summary>
        private List<IssueAttachment> GetAttachments()
        {
            List<IssueAttachment> results = new List<IssueAttachment>();

            int i = 0;
            foreach (var item in _baseInfo.AttachmentFileNames)
            {
                results.Add(new IssueAttachment
                {
                    sequeceNum = i,
                    attachment = ReadAttachmentFile(item),
                    fileType = new FileInfo(item).Extension,
                    fileName = new FileInfo(item).Name
                });
                i++;
            }
            return results;
        }

        /// <summary>
        /// Sizes the buffer to the file's length and reads it in one call. FileMode.Open throws if
        /// the file was deleted after it was attached.
        /// </summary>
        private byte[] ReadAttachmentFile(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] buffur = new byte[fs.Length];
                fs.Read(buffur, 0, buffur.Length);
                fs.Close();
                return buffur;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application rather than only closing this window.
            Application.Current.Shutdown();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 把应用程序中的嵌入资源文件 转成BitmapImage对象
        /// </summary>
        /// <param name="embeddedResource"></param>
        /// <returns></returns>
        public BitmapImage EmbeddedResourceToBitmapImage(String embeddedResource)
        {
            // Returns null when anything fails during initialisation, which includes a resource
            // name that is not in the executing assembly's manifest, so callers must check for
            // null.
            BitmapImage disabledGIF = null;
            try
            {
                disabledGIF = new BitmapImage();
                // StreamSource can only be set between BeginInit and EndInit, and EndInit is where
                // the image is actually loaded.
                disabledGIF.BeginInit();
                disabledGIF.StreamSource = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(embeddedResource);
                disabledGIF.EndInit();
            }
            catch
            {
                disabledGIF = null;
            }

            return disabledGIF;
        }

        /// <summary>
        /// Edit and Delete are enabled whenever the panel has any child. The count includes the
        /// TipContactBox placeholders added by CheckContactCount.
        /// </summary>
        private void CheckContactButtonEnable()
        {
            if (ContactStackPanel.Children.Count > 0)
            {
                this.btnDelete.IsEnabled = true;
                this.btnEdit.IsEnabled = true;
            }
            else
            {
                this.btnDelete.IsEnabled = false;
                this.btnEdit.IsEnabled = false;
            }
        }

        /// <summary>
        /// 点击详情按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits this new ContactInfo in place. Its fields are read back only after
            // the user saves, and a null or false dialog result discards it.
            LANTAVO.Desktop.Core.Configuration.ContactInfo contact = new LANTAVO.Desktop.Core.Configuration.ContactInfo();
            Window detailWindow = new ContactEditWindow(contact);
            
            detailWindow.Owner = Window.GetWindow(this);
            bool? isSave = detailWindow.ShowDialog();
            if (!isSave.HasValue || !isSave.Value)
            {
                return;
            }

            var name = contact.ContactName;
            var email = contact.Email;
            var tel = contact.Telphone;
            // The CN region keeps QQ and drops the cellphone; every other region keeps the
            // cellphone and drops QQ.
            var qq = this._serviceRegion == "CN" ? contact.QQ : string.Empty;
            var cellPhone = this._serviceRegion == "CN" ? string.Empty : contact.Cellphone;

            // A contact that matches an existing one is ignored silently, with no card added and
            // nothing saved.
            if (ContactInfoIsExsits(name, email, tel, qq, cellPhone))
            {
                return;
            }
            else
            {
                // Placeholder boxes are removed before the new card is created, and
                // CheckContactCount pads the panel back to four afterwards. The list is then saved
                // and the button state refreshed.
                CheckTipContact();
                CreateAbstractListBox(name, email, tel, qq, true, cellPhone);
                CheckContactCount();
                SaveContactInfo();
                CheckContactButtonEnable();
            }
        }

        /// <summary>
        /// The card that Edit and Delete act on. Both handlers do nothing while it is null.
        /// </summary>
        private ContactBox CurrentContactBox { get; set; }

        private void btnEditContact_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentContactBox == null)
            {
                return;
            }
            // IsCanDelete also governs editing, so a card that cannot be deleted cannot be edited
            // either.
            if (!CurrentContactBox.IsCanDelete)
            {
                ScpMessageBox.Show(this, this.TryFindResource("ContactEditTip") as string, this.TryFindResource("Contact") as string, ScpMessageButtonType.Ok, MessageBoxImage.Warning);
                return;
            }
            ContactEditWindow window = new ContactEditWindow(CurrentContactBox._abstractContext.Name, CurrentContactBox._abstractContext.Email, CurrentContactBox._abstractContext.Phone, CurrentContactBox._abstractContext.QQ, CurrentContactBox._abstractContext.CellPhoneTw);
            window.Owner = Window.GetWindow(this);
            if (window.ShowDialog().Value)
            {
                CurrentContactBox.InitData(window.ContectName, window.Email, window.Phone, window.QQ, window.CellPhone);
                // After a save, the edited contact becomes the issuer on _baseInfo, whether or not
                // it was the checked card.
                _baseInfo.Issuer = window.ContectName;
                _baseInfo.IssuerMail = window.Email;
                _baseInfo.IssuerTelephone = window.Phone;
                _baseInfo.IssuerQQ = window.QQ;
                _baseInfo.IssuerCellphone = window.CellPhone;
                //检查保存回显联系人
                SaveContactInfo();
            }
        }

        private void btnDeleteContact_Click(object sender, RoutedEventArgs e)
        {
            // A local copy is used because CurrentContactBox is reassigned below once the card has
            // been removed.
            var currentContact = CurrentContactBox;
            if (currentContact == null)
            {
                return;
            }
            if (!currentContact.IsCanDelete)
            {
                ScpMessageBox.Show(this, this.TryFindResource("ContactDeleteTip") as string, this.TryFindResource("Contact") as string, ScpMessageButtonType.Ok, MessageBoxImage.Warning);
                return;
            }
            if (ScpMessageBox.Show(this, this.TryFindResource("DeleteContact") as string, this.TryFindResource("Contact") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Removing the checked card first blanks the issuer. If the first remaining child
                // is a ContactBox, it is then checked, becomes current, and refills the issuer,
                // whichever card was deleted.
                if (currentContact.IsChecked)
                {
                    _baseInfo.Issuer = "";
                    _baseInfo.IssuerMail = "";
                    _baseInfo.IssuerTelephone = "";
                    _baseInfo.IssuerQQ = "";
                    _baseInfo.IssuerCellphone = "";
                }
                var childrens = ContactStackPanel.Children;
                childrens.Remove(currentContact);
                if (childrens.Count > 0)
                {
                    ContactBox show = childrens[0] as ContactBox;
                    if (show != null)
                    {
                        show.IsChecked = true;
                        currentContact = CurrentContactBox = show;
                        var context = currentContact._abstractContext;
                        if (context != null)
                        {
                            _baseInfo.Issuer = context.Name;
                            _baseInfo.IssuerMail = context.Email;
                            _baseInfo.IssuerTelephone = context.Phone;
                            _baseInfo.IssuerQQ = context.QQ;
                            _baseInfo.IssuerCellphone = context.CellPhoneTw;
                        }
                    }
                    else
                    {
                        // Reached when the first child is a TipContactBox placeholder: the cast
                        // gives null, so no card is current afterwards.
                        CurrentContactBox = show;
                    }
                }
                CheckContactButtonEnable();
                SaveContactInfo();
            }
            // Runs even when the user cancels, and restores placeholders after a removal.
            CheckContactCount();
        }

        /// <summary>
        /// Pads the panel to four boxes. For example, one card gets three TipContactBox
        /// placeholders; with four or more children nothing is added.
        /// </summary>
        private void CheckContactCount()
        {
            if (ContactStackPanel.Children.Count < 4)
            {
                int defaultCount = ContactStackPanel.Children.Count;
                int addCount = 4 - defaultCount;
                for (int i = 0; i < addCount; i++)
                {
                    TipContactBox t = new TipContactBox();
                    t.Margin = new Thickness(10, 10, 0, 0);
                    ContactStackPanel.Children.Add(t);
                }
            }
        }

        private void CheckTipContact()
        {
            // Placeholders are collected first and removed afterwards, because removing children
            // while enumerating the same collection would throw.
            List<TipContactBox> tips = new List<TipContactBox>();
            foreach (var contact in ContactStackPanel.Children)
            {
                TipContactBox t = contact as TipContactBox;
                if (t != null)
                {
                    tips.Add(t);
                }
            }
            foreach (var t in tips)
            {
                ContactStackPanel.Children.Remove(t);
            }
        }

        /// <summary>
        /// The native handle first exists at this point, so it is stored in m_Hwnd for
        /// RegisterHotKey and UnregisterHotKey. WndProc is hooked here to receive WM_HOTKEY and
        /// WM_COPYDATA.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            m_Hwnd = new WindowInteropHelper(this).Handle; //获取句柄
            if (m_Hwnd == IntPtr.Zero)
            {
                //无法获取句柄
                return;
            }
            HwndSource source = HwndSource.FromHwnd(m_Hwnd);
            if (source != null)
            {
                source.AddHook(WndProc);  //添加系统消息的钩子
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The hotkey is registered only after the first render, when m_Hwnd has already been
            // set by OnSourceInitialized.
            InitHotKey();
            Regist();
        }

        /// <summary>
        /// 设置快捷键
        /// </summary>
        private bool InitHotKey()
        {

            // The id is derived from the atom for "Screenshot" and stored in hotKeyId so that
            // Closing can unregister the same id. A zero result is replaced by the fixed fallback.
            hotKeyId = GlobalAddAtom("Screenshot") - 0xC000;
            if (hotKeyId == 0) { hotKeyId = 49150; }
            // HotKeyMode 0 selects Ctrl+Alt+A and any other value selects Ctrl+Shift+A. The result
            // of RegisterHotKey is not checked, so this method returns true even if registration
            // fails.
            if (HotKeyMode == 0) { RegisterHotKey(m_Hwnd, hotKeyId, ModifierKeys.Alt | ModifierKeys.Control, (int)System.Windows.Forms.Keys.A); }   //alt+ctrl+a   截图
            else { RegisterHotKey(m_Hwnd, hotKeyId, ModifierKeys.Control | ModifierKeys.Shift, (int)System.Windows.Forms.Keys.A); }    //ctrl+shift+A   截图

            return true;

        }

        /// <summary>
        /// 钩子事件处理快捷键
        /// </summary>
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            // Always returns IntPtr.Zero and never sets handled, so every message also continues
            // to the window's normal processing.
            switch (msg)
            {
                case LANTAVO.Common.NativeMethods.User32.WM_COPYDATA:
                    // The data copied in from another process is read as a string. A
                    // case-sensitive "erpeasycheck" anywhere in it routes it to
                    // ErpEasyCheckReturn; anything else is treated as a command line.
                    LANTAVO.Common.NativeMethods.User32.CopyDataStruc copyDataStruc = (LANTAVO.Common.NativeMethods.User32.CopyDataStruc)Marshal.PtrToStructure
                        (longParam, typeof(LANTAVO.Common.NativeMethods.User32.CopyDataStruc));

                    if (!string.IsNullOrWhiteSpace(copyDataStruc.lpData)) {
                        if (copyDataStruc.lpData.IndexOf("erpeasycheck") > -1)
                        {
                            ErpEasyCheckReturn(copyDataStruc.lpData);
                        }
                        else {
                          
                            // Split(' ') leaves empty entries for repeated spaces. The parsed
                            // result replaces the shared _args field.
                            _args=CommandLine.Parse(copyDataStruc.lpData.Split(' '));

                            if (_args != null && _args.Params != null && _args.Params.Count > 0)
                            {
                                // The first positional argument compared case-insensitively with
                                // "TRUE" starts a screenshot; any other value just shows the
                                // window. In both cases the issue info is reloaded.
                                if (_args.Params[0].ToUpper() == "TRUE")
                                {
                                    CallScreenShot();
                                }
                                else
                                {
                                    this.Show();
                                }
                                LoadIssueInfo();
                            }
                            if (_args != null && _args.ArgPairs != null && _args.ArgPairs.ContainsKey("callme"))
                            {
                                // _isCallMe becomes true only for an exact "Y". When the key is
                                // absent, the previous value is kept.
                                _isCallMe = (_args.ArgPairs["callme"] == "Y");
                            }
                        }
                    }
                    break;
                default:
                    // The hotkey id in wideParam is not compared, so any WM_HOTKEY sent to this
                    // window starts a screenshot.
                    if (msg == WM_HOTKEY)
                    {
                        CallScreenShot();
                    }
                    break;
            }

            return IntPtr.Zero;
        }



        /// <summary>
        /// _isScreenShot blocks a second capture while one is running. Callers are on the UI
        /// thread, and the flag is cleared in the continuation once the background task ends.
        /// </summary>
        private void CallScreenShot()
        {
            if (_isScreenShot)
            {
                return;
            }
            _isScreenShot = true;
            
            Task.Factory.StartNew(() =>
            {
                string returnMsg;
                string screenshotNote = null;
                try
                {
                    // Hiding the window and the 300 ms wait both happen on the UI thread before
                    // the capture starts, so the window is out of the way of the screenshot.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.Hide();
                        screenshotNote = TryFindResource("ScreenshotNote") as string;
                        Thread.Sleep(300);
                    }));
                    // On failure returnMsg is shown as the reason. On success the trimmed
                    // returnMsg is added as an attachment path, and an empty result adds nothing.
                    if (!ScreenshotManager.StartScreenshot(out returnMsg, "scp_session", LOG_NAME, null, null, screenshotNote, SaveImageWay.File))
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(returnMsg.Trim(), MessageBoxImage.Information);
                        }));
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(returnMsg = returnMsg.Trim()))
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                AddAttachment(returnMsg);
                            }));
                        }
                    }
                }
                finally
                {
                    // The window is shown again even if the capture threw.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.Show();
                    }));
                }
            }).ContinueWith(t =>
            {
                // The continuation runs whether the task succeeded or faulted. It clears the guard
                // and logs the task's exception when there is one.
                _isScreenShot = false;
                if (t.IsFaulted)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "Screenshot", t.Exception);
                }
            });
        }

        /// <summary>
        /// Writes the search-validity log (special product, or the description search when not
        /// _isXP), then the close entry if no submit has been recorded, and finally releases the
        /// hotkey.
        /// </summary>
        private void CWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string productCode = _baseInfo.ProductCode;
            string type = "";
            //更新log
            if (checkSpecialProduct(productCode))
            {
                logKbValidLog();
                type = txtHappen.Text.Trim();
            }
            else {
                if (!_isXP)
                {
                    logKbValidLogCN();
                }
                type = textIssueDesc.Text.Trim();
            }

            if (!this.isRecordIssueSubmitOperate)
            {
                isHelpful = "";
                residenceTime = "";
                // The trimmed description is passed as searchText. The classification is the
                // selected attribute's Tag (or null when none is selected) for the CN region or
                // when not callme; callme outside CN always sends "080F".
                logIssueCloseOperate("close", type, null, null, null, null,false, null, null, _serviceRegion == "CN" || !_isCallMe ? cmbIssueAttributes.SelectedIndex == -1 ? null : ((ComboBoxItem)cmbIssueAttributes.SelectedItem).Tag.ToString() : "080F");
            }
            forceStopFlag = true;
            UnregisterHotKey(m_Hwnd, hotKeyId);
        }

        /// <summary>
        /// 记录搜索有效性的日志 
        /// </summary>
        private void logKbValidLog()
        {
            _searchValidLog.ProductCode = _baseInfo.ProductCode;
            _searchValidLog.Program = txtProgram.Editor.Text.Trim();
            _searchValidLog.ErrorMessage = txtMsg.Editor.Text.Trim();
            _searchValidLog.SearchText = txtHappen.Text.Trim();
            _searchValidLog.KbId = KbLog.ToString().TrimEnd(',');

            _searchValidLog.searchResultCount = _searchResultLog.ResultCount;
            _searchValidLog.bestKbId = bestKbId;
            _searchValidLog.clickBest = clickBest;
            if (!string.IsNullOrEmpty(_searchValidLog.Program) || !string.IsNullOrEmpty(_searchValidLog.ErrorMessage) || !string.IsNullOrEmpty(_searchValidLog.SearchText) || !string.IsNullOrEmpty(_searchValidLog.KbId))
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RecordLogWriteHelper.AddOperationLogV2(LANTAVO.Common.JsonHelper.SerializeObject(_searchValidLog, true), OperateType.ChatFileValidSearch.ToString(), "true", LOG_NAME, kbSearch.userId);
                }));
            }
        }

        /// <summary>
        /// Sets only the description, KB ids and result fields. Program and ErrorMessage keep
        /// whatever _searchValidLog already holds, and the condition below still checks them.
        /// </summary>
        private void logKbValidLogCN()
        {
            _searchValidLog.ProductCode = _baseInfo.ProductCode;
            _searchValidLog.SearchText = textIssueDesc.Text.Trim();
            _searchValidLog.KbId = KbLog.ToString().TrimEnd(',');

            _searchValidLog.searchResultCount = _searchResultLog.ResultCount;
            _searchValidLog.bestKbId = bestKbId;
            _searchValidLog.clickBest = clickBest;
            if (!string.IsNullOrEmpty(_searchValidLog.Program) || !string.IsNullOrEmpty(_searchValidLog.ErrorMessage) || !string.IsNullOrEmpty(_searchValidLog.SearchText) || !string.IsNullOrEmpty(_searchValidLog.KbId))
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RecordLogWriteHelper.AddOperationLogV2(LANTAVO.Common.JsonHelper.SerializeObject(_searchValidLog, true), OperateType.ChatFileValidSearch.ToString(), "true", LOG_NAME, kbSearch.userId);
                }));
            }
        }

        /// <summary>
        /// Chooses the log type. When an AI search mode is set, it is "indepthAI" if indepthAiInfo
        /// exists, otherwise "chatfile" if chatfileInfo exists, otherwise an empty type with no
        /// result. With no AI mode it is "kb" when the knowledge list has items, else empty.
        /// </summary>
        private void combinOperateLog(bool? isSubmitIssue, string issueId)
        {
            bool? invalidChatFileKnowledgeNo = null;
            string type = "";
            string searchText = "";
            string searchResult = null;
            string chatfileKnowledgeNoList = null;
            bool? chatFileEffectiveResult = null;
            if (!string.IsNullOrEmpty(nowAiSearchWay))
            {
                if (indepthAiInfo != null)
                {
                    type = "indepthAI";
                    {
                        invalidChatFileKnowledgeNo = null;
                        // Joins the AI knowledge ids with commas, so ids 5 and 7 give "5,7". An
                        // empty or null list leaves the value null.
                        if (indepthAiInfo != null && indepthAiInfo.aiKbList != null && indepthAiInfo.aiKbList.Count > 0)
                        {
                            chatfileKnowledgeNoList = "";
                            indepthAiInfo.aiKbList.ForEach(x =>
                            {
                                if (chatfileKnowledgeNoList != "")
                                {
                                    chatfileKnowledgeNoList += ",";
                                }
                                chatfileKnowledgeNoList += x.id.ToString();
                            });
                        }
                        searchText = MergeChatfileSearchContent();
                        // An answer together with an error logs both as JSON under an "incomplete"
                        // prefix. An error alone logs with an error prefix, an answer alone logs
                        // as is, and neither leaves the result null.
                        if (!string.IsNullOrEmpty(indepthAiInfo.answer) && !string.IsNullOrEmpty(indepthAiInfo.error))
                        {
                            var ks = JsonConvert.SerializeObject(new { answer = indepthAiInfo.answer, error = indepthAiInfo.error });
                            searchResult = "Indepth AI answer is incomplete. " + ks;
                        }
                        else if (string.IsNullOrEmpty(indepthAiInfo.answer) && !string.IsNullOrEmpty(indepthAiInfo.error))
                        {
                            searchResult = "Indepth AI error. " + indepthAiInfo.error;
                        }
                        else if (!string.IsNullOrEmpty(indepthAiInfo.answer))
                        {
                            searchResult = indepthAiInfo.answer;
                        }
                    }
                }
                else if (chatfileInfo != null)
                {
                    type = "chatfile";
                    // The knowledge numbers counted as valid (false) if any item has an original
                    // subject, and invalid (true) if the list is non-empty but none has one. For
                    // example, subjects "" and "x" give false, while "" and "" give true. A null
                    // or empty list leaves it null.
                    if (chatfileInfo != null && chatfileInfo.knowledgeList != null && chatfileInfo.knowledgeList.Count > 0)
                    {
                        chatfileKnowledgeNoList = "";
                        chatfileInfo.knowledgeList.ForEach(x =>
                        {
                            if (!string.IsNullOrEmpty(x.original_knowledge_subject))
                            {
                                invalidChatFileKnowledgeNo = false;
                            }
                            if (chatfileKnowledgeNoList != "")
                            {
                                chatfileKnowledgeNoList += ",";
                            }
                            chatfileKnowledgeNoList += x.knowledge_no;
                        });
                        if (chatfileInfo.knowledgeList.Count > 0 && !invalidChatFileKnowledgeNo.HasValue)
                        {
                            invalidChatFileKnowledgeNo = true;
                        }
                    }
                    searchText = MergeChatfileSearchContent();
                    // With no answer the result is ineffective and the flag is reset. The message
                    // comes from original_answer, then error, then a timeout note when no top KB
                    // result arrived.
                    if (chatfileInfo == null || string.IsNullOrEmpty(chatfileInfo.answer))
                    {
                        chatFileEffectiveResult = false;
                        invalidChatFileKnowledgeNo = null;
                        if (chatfileInfo != null && !string.IsNullOrEmpty(chatfileInfo.original_answer))
                        {
                            searchResult = "No answer found in the recalled chunks.";
                        }
                        else if (chatfileInfo != null && !string.IsNullOrEmpty(chatfileInfo.error))
                        {
                            searchResult = chatfileInfo.error;
                        }
                        else if (_topKbInfo == null)
                        {
                            searchResult = "Timeout expired with no response.";
                        }
                        else
                        {
                            searchResult = "No answer found in the recalled chunks.";
                        }
                    }
                    else if (!string.IsNullOrEmpty(chatfileInfo.answer))
                    {
                        // With an answer and checking enabled, a null or true flag marks the
                        // result ineffective, while false keeps the answer as effective. With
                        // checking off, the answer is effective and the flag is dropped.
                        if (checkInvalidKnowledgeNo && (invalidChatFileKnowledgeNo == null || invalidChatFileKnowledgeNo == true))
                        {
                            chatFileEffectiveResult = false;
                            searchResult = "chatfile no efficient knowledge No. ";
                        }
                        else if (checkInvalidKnowledgeNo && invalidChatFileKnowledgeNo == false)
                        {
                            chatFileEffectiveResult = true;
                            searchResult = chatfileInfo.answer;
                        }
                        else
                        {
                            chatFileEffectiveResult = true;
                            invalidChatFileKnowledgeNo = null;
                            searchResult = chatfileInfo.answer;
                        }
                    }
                    else
                    {
                        chatFileEffectiveResult = false;
                        invalidChatFileKnowledgeNo = null;
                        searchResult = "";
                    }
                }
            }
            else
            {
                invalidChatFileKnowledgeNo = null;
                string productCode = _baseInfo.ProductCode;
                if (checkSpecialProduct(productCode))
                {
                    searchText = txtHappen.Text.Trim();
                }
                else
                {
                    searchText = textIssueDesc.Text.Trim();
                }
                // Only KB search results with a non-zero top id produce a result, for example
                // "id:12 title:Printer".
                if (listKnowledgeBase.Items.Count > 0)
                {
                    type = "kb";
                    if (_topKbInfo != null && _topKbInfo.id != 0)
                    {
                        searchResult = "id:" + _topKbInfo.id + " title:" + _topKbInfo.title;
                    }
                }
            }
            // The same issue classification rule as in Closing. isAsync is true here, while
            // Closing passes false.
            logIssueCloseOperate(type, searchText, searchResult, chatFileEffectiveResult, isSubmitIssue, issueId,true, invalidChatFileKnowledgeNo, chatfileKnowledgeNoList, _serviceRegion == "CN" || !_isCallMe ? cmbIssueAttributes.SelectedIndex == -1 ? null : ((ComboBoxItem)cmbIssueAttributes.SelectedItem).Tag.ToString() : "080F");
        }

        /// <summary>
        /// 关闭工单时，把最终的工单信息记录到日志
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="searchResult"></param>
        /// <param name="chatFileEffectiveResult"></param>
        /// <param name="submitIssue"></param>
        /// <param name="issueId"></param>
        private void logIssueCloseOperate(string type,string searchText, string searchResult, bool? chatFileEffectiveResult, bool? submitIssue, string issueId, bool isAsync, bool? invalidChatFileKnowledgeNo, string chatfileKnowledgeNoList, string issueClassification)
        {
            // Forwards everything to the submit-operation log on the UI thread. It also adds the
            // trimmed KB id list, clickBest compared with "Y" as a bool, and the shared isHelpful
            // and residenceTime values.
            this.Dispatcher.Invoke(new Action(() =>
            {
                RecordLogWriteHelper.AddIssueSubmitOperationLog(_serviceCode, _baseInfo.ProductCode, _userId,
                    type, searchText, searchResult,
                    chatFileEffectiveResult, submitIssue, issueId, KbLog.ToString().TrimEnd(','),
                    "Y" == clickBest, invalidChatFileKnowledgeNo, chatfileKnowledgeNoList, issueClassification,
                    LOG_NAME, isAsync, isHelpful,residenceTime);
            }));
        }



        private void StackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// OpenSafeFiles splits the selection into blocked and valid files. Blocked files are
        /// reported by their extensions, and valid files are still attached. Any exception is
        /// logged only.
        /// </summary>
        private void btnAddImg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileDialogResult dialogResult = FileDialogHelper.OpenSafeFiles(new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "All(*.*)|*.*",
                    FilterIndex = 1,
                    Multiselect = true,
                    RestoreDirectory = true
                });

                if (dialogResult != null)
                {
                    if (dialogResult.BlockedFiles.Length != 0)
                    {
                        ScpMessageBox.Show(string.Format(TryFindResource("BlockedExtensions") as string, dialogResult.BlockedExtensionsString), MessageBoxImage.Error);
                    }

                    if (dialogResult.ValidFiles.Length != 0)
                    {
                        foreach (var fileName in dialogResult.ValidFiles)
                        {
                            AddAttachment(fileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0005SelectImgERROR") as string, ex);
            }
        }

        private void btnScreenShort_Click(object sender, RoutedEventArgs e)
        {
            CallScreenShot();
        }

        /// <summary>
        /// Closing the window ends the application.
        /// </summary>
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
