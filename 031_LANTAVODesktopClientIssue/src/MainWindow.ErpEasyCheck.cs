/*
 * Runs the window's drop-down helpers and its ERP easy-check flow. The site and company text boxes
 * open a popup of choices on focus and copy the chosen item back into the text, and the
 * program-code box selects a system code by matching prefixes. When the issue attribute tagged 002
 * is chosen under region TW, language zh-TW and product code 02 or 10, an external check program
 * is started. Its result comes back later as JSON through ErpEasyCheckReturn, is checked again
 * against the same condition and stored in issueErpEasyCheckInfo. The file it reports can then be
 * turned into an issue attachment.
 */
namespace LANTAVO.Desktop.Client.Issue
{
    using LANTAVO.Common;
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.RestfulService.Issue;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        private static readonly object writeLock = new object();

        /// <summary>
        /// 当选择环境改变时
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">参数</param>
        private void SiteSelectItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection on focus also raises this event with a null item, so the null
            // check keeps the typed text from being wiped.
            if (siteSelectItem.SelectedItem != null)
            {
                txtSite.Text = siteSelectItem.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// 当环境文本框获得焦点时
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">参数</param>
        private void txtSite_GotFocus(object sender, RoutedEventArgs e)
        {
            // The selection is cleared first so that picking the same entry again still counts as
            // a change and copies it into the text box. The popup only opens when there is
            // something to choose.
            if (siteSelectItem.Items.Count > 0)
            {
                siteSelectItem.SelectedItem = null;
                popSite.IsOpen = true;
            }
        }

        /// <summary>
        /// 当环境文本框失去焦点时
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">参数</param>
        private void txtSite_LostFocus(object sender, RoutedEventArgs e)
        {
            // Closing on focus loss keeps the popup from staying open after the user tabs or
            // clicks away.
            popSite.IsOpen = false;
        }

        /// <summary>
        /// 当公司别选择改变时
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">参数</param>
        private void enterpriseNoSelectItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var selectItem = sender as string;
            this.txtEnterpriseNo.Text = selectItem;
        }

        /// <summary>
        /// 当公司别选择改变时
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">参数</param>
        private void enterpriseNoSelectItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the null selection caused by the reset in txtEnterpriseNo_GotFocus.
            if (enterpriseNoSelectItem.SelectedItem != null)
            {
                txtEnterpriseNo.Text = enterpriseNoSelectItem.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// 当对象获得焦点时，弹出下拉框
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">参数</param>
        private void txtEnterpriseNo_GotFocus(object sender, RoutedEventArgs e)
        {
            // This uses the same clear-then-open pattern as the site box, so choosing an already
            // selected company still updates the text.
            if (enterpriseNoSelectItem.Items.Count > 0)
            {
                enterpriseNoSelectItem.SelectedItem = null;
                popEnterpriseNo.IsOpen = true;
            }
        }

        /// <summary>
        /// 当公司别文本失去焦点事件时
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">参数</param>
        private void txtEnterpriseNo_LostFocus(object sender, RoutedEventArgs e)
        {
            popEnterpriseNo.IsOpen = false;
        }

        /// <summary>
        /// 当作用程序代号有改变时将系统代号设置到选中状态
        /// </summary>
        /// <param name="sender"> 触发对象 </param>
        /// <param name="e">参数</param>
        private void programCodeComboBox_TextChanged(object sender, RoutedEventArgs e)
        {
            string inputText = this.programCodeComboBox.Text;

            // Inputs shorter than 3 characters leave the current system code selection unchanged.
            if (!string.IsNullOrEmpty(inputText) && inputText.Length >= 3)
            {
                // This is the comparison key: the first 4 characters when there are at least 4,
                // otherwise the first 3. For example, "ABCD12" gives "ABCD" and "ABC" stays "ABC".
                string sub4Str = inputText.Length >= 4 ? inputText.Substring(0, 4)  : inputText.Substring(0, 3);

                // Each tag is cut the same way (4 characters when it has at least 4, otherwise 3)
                // before a case-insensitive compare. A 3-character tag therefore never matches a
                // 4-character key: "ABC" does not match "ABCD".
                ComboBoxItem selected4Item = this.systemCodeComboBox.Items
                    .OfType<ComboBoxItem>()
                    .FirstOrDefault(x => x.Tag != null && x.Tag.ToString().Length >= 3 && (x.Tag.ToString().Length >= 4 ? x.Tag.ToString().Substring(0, 4) : x.Tag.ToString().Substring(0, 3)).ToUpper().Equals(sub4Str.ToUpper(), StringComparison.InvariantCultureIgnoreCase));

                int selected4ItemIndex = systemCodeComboBox.Items.IndexOf(selected4Item);

                // The input is narrowed to 3 characters for a looser second pass, so "ABCD12"
                // becomes "ABC" and can match a tag such as "ABCX".
                inputText = inputText.Substring(0, 3);

                ComboBoxItem selected3Item = this.systemCodeComboBox.Items
                    .OfType<ComboBoxItem>()
                    .FirstOrDefault(x => x.Tag != null && x.Tag.ToString().Length >= 3 && x.Tag.ToString().Substring(0, 3).ToUpper().Equals(inputText.ToUpper(), StringComparison.InvariantCultureIgnoreCase));

                int selected3ItemIndex = systemCodeComboBox.Items.IndexOf(selected3Item);

                // The 4-character match takes priority over the 3-character one. If neither pass
                // finds an item, the first entry is selected below.
                if (selected4ItemIndex != -1)
                {
                    this.systemCodeComboBox.SelectedIndex = selected4ItemIndex;
                    return;
                }

                if (selected3ItemIndex != -1)
                {
                    this.systemCodeComboBox.SelectedIndex = selected3ItemIndex;
                    return;
                }

                this.systemCodeComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 问题属性改变
        /// </summary>
        private void cmbIssueAttributes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every branch other than the one that opens the check resets the stored result, so a
            // result never stays attached to another attribute, product or region.
            if ("TW" == _serviceRegion && "zh-TW" == _language)
            {
                if (("02" == _baseInfo.ProductCode || "10" == _baseInfo.ProductCode))
                {
                    // The short-circuit order makes sure an item exists before its Tag is read.
                    // The cast assumes the items are ComboBoxItem objects whose Tag is set.
                    if (((ComboBox)sender).SelectedIndex != -1 && ((ComboBox)sender).SelectedItem != null
                                           && "002" == (((ComboBox)sender).SelectedItem as ComboBoxItem).Tag.ToString())
                    {
                        this.OpenErpEasyCheck();
                    }
                    else
                    {
                        issueErpEasyCheckInfo.DefaultErpEasyCheckInfo();
                    }
                }
                else
                {
                    issueErpEasyCheckInfo.DefaultErpEasyCheckInfo();
                }
            }
            else
            {
                issueErpEasyCheckInfo.DefaultErpEasyCheckInfo();
            }
        }

        /// <summary>
        /// 打开简易检测
        /// </summary>
        private void OpenErpEasyCheck()
        {
            // Builds three quoted arguments, each followed by a space: the issue executable path
            // under the app folder, the product code and the language. For example: "C:\app\x.exe"
            // "02" "zh-TW".
            StringBuilder sb = new StringBuilder();
            sb.Append("\"");
            string _issueExePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ISSUE_EXE);
            sb.Append(_issueExePath);
            sb.Append("\" ");
            sb.Append("\"");
            sb.Append(_baseInfo.ProductCode);
            sb.Append("\" ");
            sb.Append("\"");
            // When no language is set, region CN maps to zh-CN and any other region maps to zh-TW.
            sb.Append(string.IsNullOrEmpty(_language) ? ("CN" == this._serviceRegion ? "zh-CN" : "zh-TW") : _language);
            sb.Append("\" ");

            LogHelper.OperationLog(LOG_NAME, "OpenErpEasyCheck param:" + sb);

            string error = "";
            // Passes the product code, the folder one level above the app folder and the built
            // argument string. On failure, error holds the reason.
            if (!erpEasyCheck.OpenProductCenterConnectorExe(_baseInfo.ProductCode, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."), sb.ToString(), out error))
            {
                // Only the exact text "exe not exist" gets the first message. Any other failure
                // uses the second message, and its log entry also records the argument string.
                if ("exe not exist" == error)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("OpenErpEasyCheck_fail01") as string, error);
                    ScpMessageBox.Show(this.TryFindResource("OpenErpEasyCheck_fail01") as string, MessageBoxImage.Error);
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("OpenErpEasyCheck_fail02") as string + " param:" + sb.ToString(), error);
                    ScpMessageBox.Show(this.TryFindResource("OpenErpEasyCheck_fail02") as string, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// 判断用简易检测
        /// </summary>
        private bool isErpEasyCheckCondition()
        {
            // This is the same rule the attribute selection handler applies, but it reads
            // cmbIssueAttributes directly so it can be checked when a result arrives.
            if ("TW" == _serviceRegion && "zh-TW" == _language)
            {
                if (("02" == _baseInfo.ProductCode || "10" == _baseInfo.ProductCode))
                {
                    if (cmbIssueAttributes.SelectedIndex != -1 && cmbIssueAttributes.SelectedItem != null
                                           && "002" == (cmbIssueAttributes.SelectedItem as ComboBoxItem).Tag.ToString())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 简易检查返回数据
        /// </summary>
        private void ErpEasyCheckReturn(string innerData)
        {
            LogHelper.OperationLog(LOG_NAME, "ErpEasyCheckReturn：" + innerData);

            // innerData is JSON from the external check program. The second argument is passed
            // straight through to JsonHelper.
            LANTAVO.Common.Command.CommandArgs _args = JsonHelper.DeserializeJsonToObject<LANTAVO.Common.Command.CommandArgs>(innerData, true);

            // Input that is unparsable or has no parameters is ignored without any message to the
            // user.
            if (null == _args || _args.Params == null)
            {
                return;
            }

            // At least five parameters are required because SaveErpEasyCheckResult reads positions
            // 0 to 4 directly. The first parameter must be "erpeasycheck", compared
            // case-insensitively.
            if (_args.Params.Count >= 5)
            {
                if ("erpeasycheck".Equals(_args.Params[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    SaveErpEasyCheckResult(_args);
                }
            }
        }

        /// <summary>
        /// 简易检查数据保存
        /// </summary>
        private void SaveErpEasyCheckResult(LANTAVO.Common.Command.CommandArgs _args)
        {
            try
            {
                // The condition is re-checked when the result arrives, so a result for a different
                // product, or one that arrives after the attribute has changed, is dropped.
                if (isErpEasyCheckCondition() && _args.Params[1] == _baseInfo.ProductCode)
                {
                    issueErpEasyCheckInfo.infoType = _args.Params[0];
                    issueErpEasyCheckInfo.productCode = _args.Params[1];
                    issueErpEasyCheckInfo.checkDescription = _args.Params[2];
                    issueErpEasyCheckInfo.uploadfile = _args.Params[3];
                    issueErpEasyCheckInfo.uploadfileUrl = _args.Params[4];
                    // Records the local arrival time with minute precision in the form yyyy-MM-dd
                    // HH:mm.
                    issueErpEasyCheckInfo.returnTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the user sees no message and the previous info
                // stays as it was.
                LogHelper.OperationLog(LOG_NAME, "Set ErpEasyCheck Info error. " + ex.ToString());
            }
        }

        /// <summary>
        /// 将简易检测的检测结果附加到问题附件中
        /// </summary>
        /// <param name="filePath">路径</param>
        /// <param name="currentIssueAttachmentCount">问题附件数</param>
        /// <param name="erpEasyCheckAttachment">返回附件</param>
        private bool AddErpEasyCheckAttachmentToIssue(string filePath, int currentIssueAttachmentCount, out IssueAttachment erpEasyCheckAttachment)
        {
            // The out value is a new, non-null object on every path, including failures. Callers
            // should rely on the returned bool instead.
            erpEasyCheckAttachment = new IssueAttachment();

            if (!string.IsNullOrWhiteSpace(filePath))
            {
                try
                {
                    // 判断文件是否存在
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // The stream is closed before ReadAttachmentFile opens the same path.
                        fileStream.Close();

                        // The attachment takes the current attachment count as its sequence
                        // number, so an issue that already has 2 attachments gives this one the
                        // value 2.
                        erpEasyCheckAttachment.sequeceNum = currentIssueAttachmentCount;
                        erpEasyCheckAttachment.attachment = this.ReadAttachmentFile(filePath);
                        // Extension includes the leading dot, for example ".zip".
                        erpEasyCheckAttachment.fileType = new FileInfo(filePath).Extension;
                        erpEasyCheckAttachment.fileName = new FileInfo(filePath).Name;

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.OperationLog(LOG_NAME, "Add ErpEasyCheckAttachment To Issue error. " + ex.ToString());
                    return false;
                }
            }

            // Reached only for a null, empty or whitespace path, because every other path returns
            // inside the try or catch.
            LogHelper.OperationLog(LOG_NAME, "Add ErpEasyCheckAttachment To Issue error. FilePath is empty.");
            return false;
        }
    }
}
