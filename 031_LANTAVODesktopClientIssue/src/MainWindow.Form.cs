/*
 * Validates the issue-submission form and turns its controls into an Issue object for sending.
 * getKbList reads the knowledge-base search items shown in the list. IsSumitFormValid runs its
 * checks in a fixed order, shows a message for the first failure and returns false. It also
 * rewrites two controls: it drops the trailing break from the description box and normalises the
 * cc box. GetCustomerIssue then reads those controls, _baseInfo, _topKbInfo and the AI results
 * (indepthAiInfo, chatfileInfo) to fill the Issue. It also updates the shared chatfile flags that
 * getChatfileKbShareUrl and later calls read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using Zentelix.EsClient.Appilication;
using Markdig;
using Newtonsoft.Json;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.AutoCompleteTextBox;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.ChatFile;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using System.Windows.Controls.Primitives;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using System.Windows.Interop;
using ToolBar = System.Windows.Controls.ToolBar;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : WindowBase
    {
		 #region functions
        /// <summary>
        /// Builds one KbInfo per knowledge-base entry, starting at index 1 so the first list item
        /// is skipped; a list with zero or one item gives an empty result. For example, four items
        /// give three KbInfo objects taken from items 1 to 3.
        /// </summary>
        private List<KbInfo> getKbList()
        {
            List<KbInfo> list = new List<KbInfo>();
            if (listKnowledgeBase.Items.Count > 1)
            {
                for (int i = 1; i < listKnowledgeBase.Items.Count; i++)
                {
                    // Each value comes from the generated ListBoxItem's content control rather
                    // than from Items[i], so it reflects what the displayed
                    // IssueKbSearchItemControl holds.
                    IssueKbSearchItemControl issueKbSearchItemControl = ((ListBoxItem)listKnowledgeBase.ItemContainerGenerator.ContainerFromIndex(i)).Content as IssueKbSearchItemControl;
                    KbInfo kbInfo = new KbInfo();
                    kbInfo.title = issueKbSearchItemControl.Title;
                    kbInfo.contentNoHtml = issueKbSearchItemControl.Context;
                    kbInfo.category = issueKbSearchItemControl.KnowledgeBaseCategory;
                    kbInfo.id = issueKbSearchItemControl.KnowledgeBaseId;
                    list.Add(kbInfo);
                }
            }

            return list;
        }

        /// <summary>
        /// Each check shows a localised message box and returns false at the first failure, so only
        /// one problem is reported per call. Reading this property is not side-effect free: it can
        /// shorten the rich-text description and rewrite ccUser.Text.
        /// </summary>
        private bool IsSumitFormValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_baseInfo.ProductCode))
                {
                    ScpMessageBox.Show(this, TryFindResource("SelectIssueProduct") as string, MessageBoxImage.Exclamation);
                    return false;
                }
                // Category is required only for call-me submissions outside the CN region. Index 0
                // counts as no choice here, while the attribute combo below rejects only -1.
                if (_serviceRegion != "CN" && _isCallMe && cmbIssueCategory.SelectedIndex <= 0)
                {
                    ScpMessageBox.Show(this, TryFindResource("SelectIssueCategory") as string, MessageBoxImage.Exclamation);
                    return false;
                }

                // Outside call-me mode an attribute must be picked whenever the combo has items;
                // an empty combo passes. The message depends on whether tbIssueApp is visible,
                // which is the same test GetCustomerIssue uses to decide where the chosen Tag
                // goes.
                if (!_isCallMe)
                {
                    if (tbIssueApp.Visibility == Visibility.Visible)
                    {
                        if (cmbIssueAttributes.Items.Count > 0 && cmbIssueAttributes.SelectedIndex == -1)
                        {
                            ScpMessageBox.Show(this, TryFindResource("SelectIssueApp") as string, MessageBoxImage.Exclamation);
                            return false;
                        }
                    }
                    else if (cmbIssueAttributes.Items.Count > 0 && cmbIssueAttributes.SelectedIndex == -1)
                    {
                        ScpMessageBox.Show(this, TryFindResource("SelectIssueAttributes") as string, MessageBoxImage.Exclamation);
                        return false;
                    }
                }

                // Products that pass checkSpecialProduct use structured fields instead of the free
                // description, so only those fields are checked in this branch.
                if (checkSpecialProduct(_baseInfo.ProductCode))
                {
                    string programName = txtProgram.Editor.Text.Trim();
                    string erpDocNo = txtErpDocNo.Text.Trim();
                    string msg = txtMsg.Editor.Text.Trim();
                    string happen = txtHappen.Text.Trim();
                    string when = cbWhen.Text;
                    string whereTxt = txtWhere.Text.Trim();
                    string where = cbWhere.Text;
                    string times = cbTimes.Text;
                    string level = txtLevel.Text.Trim();

                    if (string.IsNullOrWhiteSpace(programName))
                    {
                        ScpMessageBox.Show(this, TryFindResource("SelectProgramName") as string, MessageBoxImage.Exclamation);
                        return false;
                    }

                    // An ERP document number is required unless the product is HR or the program
                    // name equals the localised None or Empty resource text.
                    if (_baseInfo.ProductCode != "HR" && !string.IsNullOrWhiteSpace(programName) && !programName.Equals(TryFindResource("None") as string) && !programName.Equals(TryFindResource("Empty") as string))
                    {
                        if (string.IsNullOrWhiteSpace(erpDocNo))
                        {
                            ScpMessageBox.Show(this, TryFindResource("InputErpDocNo") as string, MessageBoxImage.Exclamation);
                            return false;
                        }
                    }

                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        ScpMessageBox.Show(this, TryFindResource("InputMsg") as string, MessageBoxImage.Exclamation);
                        return false;
                    }

                    if (string.IsNullOrWhiteSpace(happen))
                    {
                        ScpMessageBox.Show(this, TryFindResource("InputHappenEvent") as string, MessageBoxImage.Exclamation);
                        return false;
                    }

                    // Any one of the three time combos being blank fails the check with the same
                    // single message.
                    if (string.IsNullOrWhiteSpace(when) || string.IsNullOrWhiteSpace(where) || string.IsNullOrWhiteSpace(times))
                    {
                        ScpMessageBox.Show(this, TryFindResource("InputHappenTime") as string, MessageBoxImage.Exclamation);
                        return false;
                    }

                }
                else
                {
                    // For the other products the description comes from the whole rich-text
                    // document.
                    TextRange textRange = new TextRange(textIssueDesc.Document.ContentStart, textIssueDesc.Document.ContentEnd);
                    string issueDesc = textRange.Text;
                    // TextRange.Text of a RichTextBox ends with the paragraph's "\r\n", so the
                    // last two characters are dropped. For example, "abc\r\n" becomes "abc". The
                    // shortened text is written back into the box, so later reads of the document
                    // see it without the break.
                    if (issueDesc.Length >= 2) // 富文本框时的回车，换行 符号
                    {
                        issueDesc = issueDesc.Substring(0, issueDesc.Length - 2);
                        textRange.Text = issueDesc;
                    }
                    if (string.IsNullOrWhiteSpace(issueDesc))
                    {
                        ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg1") as string, MessageBoxImage.Exclamation);
                        return false;
                    }
                    // Outside CN, products 100 and 194 need a program code, either selected or
                    // typed, and then a site.
                    if (_serviceRegion != "CN")
                    {
                        if (_baseInfo.ProductCode == "100" || _baseInfo.ProductCode == "194")
                        {

                            if (programCodeComboBox.SelectedValue == null && string.IsNullOrEmpty(programCodeComboBox.Text.Trim()))
                            {
                                ScpMessageBox.Show(this, TryFindResource("SelectProgramCode") as string, MessageBoxImage.Exclamation);
                                return false;
                            }
                            else if (string.IsNullOrWhiteSpace(txtSite.Text))
                            {
                                ScpMessageBox.Show(this, TryFindResource("SelectSite") as string, MessageBoxImage.Exclamation);
                                return false;
                            }
                        }
                    }
                    // In CN, products that pass checkTProduct need a selected system code and a
                    // program code typed into txtProgramCode.
                    if (_serviceRegion == "CN" && checkTProduct(_baseInfo.ProductCode))
                    {

                        if (systemCodeComboBox.SelectedValue == null)
                        {
                            ScpMessageBox.Show(this, TryFindResource("SelectSystemCode") as string, MessageBoxImage.Exclamation);
                            return false;
                        }
                        if (string.IsNullOrWhiteSpace(txtProgramCode.Text))
                        {
                            ScpMessageBox.Show(this, TryFindResource("SelectProgramCode") as string, MessageBoxImage.Exclamation);
                            return false;
                        }
                    }
                    // The description length is checked in Big5 bytes against one of three limits.
                    // T products use their own limit in every region; otherwise CN and the
                    // remaining regions each have a limit.
                    if (checkTProduct(_baseInfo.ProductCode))
                    {
                        if (!TextLengthHelper.CheckBig5Length(issueDesc, MAXDESCRIPTIONBYTESLENGTHFORTWT100))
                        {
                            ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg3") as string, MessageBoxImage.Exclamation);
                            return false;
                        }
                    }
                    else if (_serviceRegion == "CN")
                    {
                        if (!TextLengthHelper.CheckBig5Length(issueDesc, MAXDESCRIPTIONBYTESLENGTH))
                        {
                            ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg3") as string, MessageBoxImage.Exclamation);
                            return false;
                        }
                    }
                    else if (!TextLengthHelper.CheckBig5Length(issueDesc, MAXDESCRIPTIONBYTESLENGTHFORTW))
                    {
                        ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg3") as string, MessageBoxImage.Exclamation);
                        return false;
                    }
                }

                // Issuer name and mail are both required, and at least one of telephone or
                // cellphone must be filled.
                if (string.IsNullOrWhiteSpace(_baseInfo.Issuer) || string.IsNullOrWhiteSpace(_baseInfo.IssuerMail) ||
                    (string.IsNullOrWhiteSpace(_baseInfo.IssuerTelephone) && string.IsNullOrWhiteSpace(_baseInfo.IssuerCellphone)))
                {
                    ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg2") as string, MessageBoxImage.Exclamation);
                    return false;
                }
                if (!string.IsNullOrEmpty(ccUser.Text) &&
                    !string.IsNullOrEmpty(ccUser.Text.Trim()))
                {
                    string[] ccUsers = ccUser.Text.Split(';');

                    string ccReallyUsers = "";
                    List<string> usersList = new List<string>();

                    for (var i = 0; i < ccUsers.Length; i++)
                    {
                        string email = ccUsers[i];
                        if (!CheckMail(email))
                        {
                            ScpMessageBox.Show(this, TryFindResource("ErrorEmail") as string,
                                               MessageBoxImage.Exclamation);
                            return false;
                        }
                        //判断是否存在重复邮箱
                        if (usersList.Contains(email.Trim()))
                        {
                            ScpMessageBox.Show(this, TryFindResource("ExistEmail") as string,
                                               MessageBoxImage.Exclamation);
                            return false;
                        }
                        // The trimmed entry is recorded before blanks are skipped, so a second
                        // blank entry that passes CheckMail is reported as a duplicate.
                        usersList.Add(email.Trim());
                        if (string.IsNullOrWhiteSpace(email.Trim())) continue
    ;
                        if (string.IsNullOrEmpty(ccReallyUsers))
                        {
                            ccReallyUsers += email.Trim();
                        }
                        else
                        {
                            ccReallyUsers += ";" + email.Trim();
                        }

                    }

                    // The normalised list replaces the box text, and GetCustomerIssue sends that
                    // text as ccUser.
                    ccUser.Text = ccReallyUsers;
                }



                StringBuilder sb = new StringBuilder();

                // Each attachment is opened for reading and closed at once. Any exception, such as
                // a file locked by another process or a removed file, adds its path to the
                // message.
                bool isHasFileOccupation = false;

                // The message is a header line, one line per failing path, then a closing text,
                // and it is shown only if at least one file failed.
                string str = TryFindResource("FileOccupation1") as string;
                sb.AppendLine(str);
                foreach (string item in _baseInfo.AttachmentFileNames)
                {
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(item, FileMode.Open, FileAccess.Read);
                        fs.Close();
                    }
                    catch
                    {
                        sb.AppendLine(item);
                        isHasFileOccupation = true;
                    }

                }

                if (isHasFileOccupation == true)
                {
                    sb.Append(TryFindResource("FileOccupation2") as string);

                    ScpMessageBox.Show(this, sb.ToString(), MessageBoxImage.Exclamation);
                    return false;
                }

                // The CN submission-frequency check runs last, so it is reached only when every
                // other check has passed.
                if (_serviceRegion == "CN" && !CanSubmitIssueInfo())
                {
                    ScpMessageBox.Show(this, TryFindResource("SubmitIssueFrequently") as string, MessageBoxImage.Exclamation);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Builds the Issue from the form. The description starts as the raw rich-text content and
        /// may then be replaced, prefixed or extended by the product, call-me, region and
        /// ERP-easy-check branches below, in that order.
        /// </summary>
        private LANTAVO.Desktop.RestfulService.Issue.Issue GetCustomerIssue()
        {
            Desktop.RestfulService.Issue.Issue issue = new Desktop.RestfulService.Issue.Issue();
            issue.serviceCode = _baseInfo.ServiceCode;
            issue.productCode = _baseInfo.ProductCode;
            issue.productVersion = _baseInfo.ProductVersion;
            // Because validation may already have written back a shortened description, this reads
            // the box after that trim.
            TextRange textRange = new TextRange(textIssueDesc.Document.ContentStart, textIssueDesc.Document.ContentEnd);
            string str = textRange.Text;
            PhoneAndPhoneExt phoneAndPhoneExt;
            issue.issueDescription = str;
            // For special products the free description is replaced by labelled lines: level if
            // set, event, message, program, document number if set, and then the time line.
            if (checkSpecialProduct(_baseInfo.ProductCode))//HR、福利、考勤问题单内容结构
            {
                string programName = txtProgram.Editor.Text.Trim();
                string erpDocNo = txtErpDocNo.Text.Trim();
                string msg = txtMsg.Editor.Text.Trim();
                string happen = txtHappen.Text.Trim();
                string when = cbWhen.Text;
                string whereTxt = txtWhere.Text.Trim();
                string where = cbWhere.Text;
                string times = cbTimes.Text;
                string level = txtLevel.Text.Trim();

                StringBuilder text = new StringBuilder();

                //紧急程度 
                if (!string.IsNullOrWhiteSpace(level))
                {
                    text.Append((TryFindResource("IssueContent_6") as string) + level + Environment.NewLine);
                }

                //发生事件
                text.Append((TryFindResource("IssueContent_1") as string) + happen + Environment.NewLine);

                //错误讯息
                text.Append((TryFindResource("IssueContent_3") as string) + msg + Environment.NewLine);

                //作业模块
                text.Append((TryFindResource("IssueContent_2") as string) + programName + Environment.NewLine);

                //单据编号
                if (!string.IsNullOrWhiteSpace(erpDocNo))
                {
                    text.Append((TryFindResource("IssueContent_4") as string) + erpDocNo + Environment.NewLine);
                }

                //发生时间
                text.Append((TryFindResource("IssueContent_5") as string) + when + TryFindResource("IssueContent3") + where);
                if (!string.IsNullOrWhiteSpace(whereTxt))
                {
                    text.Append("(" + whereTxt + ")");
                }
                text.Append(times + Environment.NewLine);

                issue.issueDescription = text.ToString();   //单据头+详细描述整合到一起，不在后台整合

                issue.issueKbshare.productCode = _baseInfo.ProductCode;


                //HR、福利、考勤推解答并写知识库进度
                if (_topKbInfo != null && _topKbInfo.id != 0)
                {
                    if (_serviceRegion != "TW" || _isCallMe || !(_baseInfo.ProductCode == "02" || _baseInfo.ProductCode == "10" || _baseInfo.ProductCode == "61" || _baseInfo.ProductCode == "POS"))
                    {
                        IssueProgress progress = new IssueProgress()
                        {
                            description = TryFindResource("ProgressTitle") as string,
                            processType = IssueProcessType.TryItOut.ToString(),
                            replyType = IssueReplyType.Blank.ToString()
                        };
                        issue.issueProgresses.Add(progress);
                    }
                }
            }

            //知识库类
            if (_topKbInfo != null && _topKbInfo.id != 0)
            {
                issue.issueKbshare.productCode = _baseInfo.ProductCode;
                issue.issueKbshare.kbid = _topKbInfo.id.ToString();
                issue.issueKbshare.searchText = _searchContentLog.SearchText;
                issue.issueKbshare.shareUrl = getKbShareUrl(_topKbInfo.id);

                StringBuilder sbContent = new StringBuilder();
                sbContent.Append(issue.issueKbshare.shareUrl + "\r\n");
                sbContent.Append("Q:" + _topKbInfo.title + "\r\n");
                sbContent.Append("A:" + _topKbInfo.contentNoHtml);

                if (sbContent.ToString().Length > 250)
                {
                    issue.issueKbshare.shareContent = sbContent.ToString().Substring(0, 250) + TryFindResource("ProgressContent") + "\r\n";
                }
                else
                {
                    issue.issueKbshare.shareContent = sbContent.ToString() + "\r\n";
                }
            }


            //对话式AI
            if (!string.IsNullOrEmpty(nowAiSearchWay))
            {
                issue.issueKbshare.productCode = _baseInfo.ProductCode;
                //转值区分场景,区分chatfile和indepthAI
                issue.issueKbshare.finishSearchChatFile = "T";
                issue.issueKbshare.chatFileSearchText = ChatfileSearchContent;
                //区分结果
                if (indepthAiInfo != null)  //indepthAI搜索
                {
                    issue.issueKbshare.aiSource = "indepthAI";
                    if (indepthAiInfo.aiKbList != null && indepthAiInfo.aiKbList.Count > 0)
                    {
                        //对话式AI显示知识单列表
                        string knowledgeList = "";
                        // Knowledge ids are joined with commas; for example, ids 12 and 15 give
                        // "12,15".
                        indepthAiInfo.aiKbList.ForEach(x =>
                        {
                            if (knowledgeList != "")
                            {
                                knowledgeList += ",";
                            }
                            knowledgeList += x.id.ToString();

                        });
                        issue.issueKbshare.chatfileKnowledgeList = knowledgeList;
                    }
                    
                    // With both an answer and an error, the content is the answer plus the top
                    // knowledge-base fallback, and the error info is a JSON object holding answer
                    // and error. This branch and the next read _topKbInfo without the null check
                    // used above, so they need it set.
                    if (!string.IsNullOrEmpty(indepthAiInfo.answer) && !string.IsNullOrEmpty(indepthAiInfo.error))
                    {
                        StringBuilder sbContent = new StringBuilder();
                        sbContent.Append(TryFindResource("indepthAiAnswer3") as string);
                        sbContent.Append(indepthAiInfo.answer);
                        sbContent.Append(", " + TryFindResource("chatfileAnswer2"));
                        sbContent.Append(getKbShareUrl(_topKbInfo.id) + "\r\n");
                        sbContent.Append("Q:" + _topKbInfo.title + "\r\n");
                        sbContent.Append("A:" + _topKbInfo.contentNoHtml);
                        issue.issueKbshare.chatFileContent = sbContent.ToString();
                        string jsonSb = JsonConvert.SerializeObject(new { indepthAiInfo.answer, indepthAiInfo.error });
                        issue.issueKbshare.chatFileErrorInfo = jsonSb;
                    }
                    else if (string.IsNullOrEmpty(indepthAiInfo.answer) && !string.IsNullOrEmpty(indepthAiInfo.error))
                    {
                        StringBuilder sbContent = new StringBuilder();
                        sbContent.Append(TryFindResource("indepthAiAnswer2") as string);
                        sbContent.Append(", " + TryFindResource("chatfileAnswer3"));
                        sbContent.Append(getKbShareUrl(_topKbInfo.id) + "\r\n");
                        sbContent.Append("Q:" + _topKbInfo.title + "\r\n");
                        sbContent.Append("A:" + _topKbInfo.contentNoHtml);
                        issue.issueKbshare.chatFileContent = sbContent.ToString();
                        issue.issueKbshare.chatFileErrorInfo = indepthAiInfo.error;
                    }
                    else if (!string.IsNullOrEmpty(indepthAiInfo.answer))
                    {
                        StringBuilder sbContent = new StringBuilder();
                        sbContent.Append(TryFindResource("indepthAiAnswer1") as string);
                        sbContent.Append(indepthAiInfo.answer);
                        issue.issueKbshare.chatFileContent = sbContent.ToString();
                    }
                }
                else if (chatfileInfo != null)  //chatfile搜索
                {
                    issue.issueKbshare.aiSource = "chatfile";
                    if (chatfileInfo.knowledgeList != null && chatfileInfo.knowledgeList.Count > 0)
                    {
                        //知识库列表拼接
                        //hasChatfileKnowledge为false表示只有chatfile知识库，如果为true则表示chatfile和本地知识库都有。
                        string knowledgeList = "";
                        // hasChatfileKnowledge is a field: it is reset here and set true if any
                        // item has a non-empty original_knowledge_subject. With a null or empty
                        // list this block is skipped, so the field keeps its value from an earlier
                        // call.
                        hasChatfileKnowledge = false;
                        chatfileInfo.knowledgeList.ForEach(x =>
                        {
                            if (x.original_knowledge_subject != null && x.original_knowledge_subject != "")
                            {
                                hasChatfileKnowledge = true;
                            }
                            if (knowledgeList != "")
                            {
                                knowledgeList += ",";
                            }
                            knowledgeList += x.knowledge_no;

                        });
                        issue.issueKbshare.chatfileKnowledgeList = knowledgeList;
                    }
                    // An error takes precedence over the answer flags, and in that case no
                    // chatFileContent is written.
                    if (!string.IsNullOrEmpty(chatfileInfo.error))
                    {
                        issue.issueKbshare.chatFileErrorInfo = chatfileInfo.error;
                    }
                    else if (chatfileInfo.invalidChatFileAnswer == true)
                    {
                        issue.issueKbshare.invalidChatFileAnswer = true;
                        StringBuilder sbContent = new StringBuilder();
                        sbContent.Append(TryFindResource("chatfileAnswer1") as string);
                        sbContent.Append(chatfileInfo.original_answer);
                        sbContent.Append("\r\n," + TryFindResource("chatfileAnswer3"));
                        sbContent.Append(getKbShareUrl(_topKbInfo.id) + "\r\n");
                        sbContent.Append("Q:" + _topKbInfo.title + "\r\n");
                        sbContent.Append("A:" + _topKbInfo.contentNoHtml);
                        issue.issueKbshare.chatFileContent = sbContent.ToString();
                    }
                    else if (chatfileInfo.invalidChatFileAnswer == false)
                    {
                        // A valid answer is prefixed with "ChatFile:" and followed by share links
                        // for the listed knowledge entries that have subjects.
                        StringBuilder sbContent = new StringBuilder();
                        sbContent.Append("ChatFile:");
                        sbContent.Append(chatfileInfo.answer);
                        if (chatfileInfo.knowledgeList != null && chatfileInfo.knowledgeList.Count > 0)
                        {
                            sbContent.Append(getChatfileKbShareUrl());
                        }
                        issue.issueKbshare.chatFileContent = sbContent.ToString();

                        //根据gpt返回的知识单号判断比例数据库中是否有，没有则判定为错误
                        if (checkInvalidKnowledgeNo && hasChatfileKnowledge == false)
                        {
                            chatfileInfo.invalidChatFileAnswer = true;
                            issue.issueKbshare.invalidChatFileAnswer = true;
                            invalidChatFileKnowledgeNo = true;
                            issue.issueKbshare.invalidChatFileKnowledgeNo = true;
                            StringBuilder sbInvalidAnswerContent = new StringBuilder();
                            sbInvalidAnswerContent.Append(TryFindResource("chatfileAnswer4") as string);
                            sbInvalidAnswerContent.Append(chatfileInfo.original_answer);
                            sbInvalidAnswerContent.Append("\r\n," + TryFindResource("chatfileAnswer3"));
                            sbInvalidAnswerContent.Append(getKbShareUrl(_topKbInfo.id) + "\r\n");
                            sbInvalidAnswerContent.Append("Q:" + _topKbInfo.title + "\r\n");
                            sbInvalidAnswerContent.Append("A:" + _topKbInfo.contentNoHtml);
                            issue.issueKbshare.chatFileContent = sbInvalidAnswerContent.ToString();
                        }
                        else if (checkInvalidKnowledgeNo && hasChatfileKnowledge == true)
                        {
                            invalidChatFileKnowledgeNo = false;
                            issue.issueKbshare.invalidChatFileKnowledgeNo = false;
                        }
                        else if (checkInvalidKnowledgeNo == false)
                        {
                            invalidChatFileKnowledgeNo = null;
                            issue.issueKbshare.invalidChatFileKnowledgeNo = null;
                        }
                    }
                }

            }

            // Submission time comes from _esCloudDateTimeSrv, formatted with the invariant culture
            // so digits and separators do not depend on the machine locale.
            issue.submitTime = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            issue.userContact.userId = _userId;
            issue.userContact.name = _baseInfo.Issuer;
            // The telephone text is split into number and extension, which go to phone01 and
            // phone02.
            phoneAndPhoneExt = PhoneSplitHelper.SplitPhone(_baseInfo.IssuerTelephone);
            issue.userContact.phone01 = phoneAndPhoneExt.Phone;
            issue.userContact.phone02 = phoneAndPhoneExt.PhoneExt;
            // The cellphone goes to phone03 only outside CN, and null becomes an empty string.
            if (_serviceRegion != "CN")
            {
                issue.userContact.phone03 = _baseInfo.IssuerCellphone == null ? "" : _baseInfo.IssuerCellphone;
            }
            issue.userContact.email = _baseInfo.IssuerMail;
            issue.userContact.qq = _baseInfo.IssuerQQ == null ? "" : _baseInfo.IssuerQQ;
            issue.ccUser = ccUser.Text;
            issue.issueStack = _baseInfo.StackTrace;
            issue.userId = _userId;
            // The submit way records the client version, as "SCP_" followed by
            // VersionHelper.GetVersion().
            issue.submitWay = "SCP_" + VersionHelper.GetVersion();
            issue.issueStatus = "C";
            // The ERP-easy-check archive is appended to this list further down, so its index is
            // this list's count.
            issue.issueAttachments = GetAttachments();
            issue.crmId = "";
            issue.issueType = "P";
            issue.syncStatus = "N";
            issue.issueSubmitMode = IssueSubmitMode.Normal.ToString();
            issue.machineRegion = _machineRegion;
            issue.serviceRegion = _serviceRegion;
            // The selected attribute's Tag becomes the ERP system code when the app box is visible
            // and the classification number otherwise; with nothing selected it is an empty
            // string.
            if (!_isCallMe)
            {
                if (tbIssueApp.Visibility == Visibility.Visible)
                {
                    issue.issueCasedetail.erpSystemCode = cmbIssueAttributes.SelectedIndex == -1 ? "" : ((ComboBoxItem)cmbIssueAttributes.SelectedItem).Tag.ToString();
                }
                else
                {
                    issue.issueClassificationNo = cmbIssueAttributes.SelectedIndex == -1 ? "" : ((ComboBoxItem)cmbIssueAttributes.SelectedItem).Tag.ToString();
                }
                issue.warningId = txtWarningId.Text;
                issue.isTrial = IsTrail;  //是否为试用版
            }
            // For call-me outside CN the category name comes from the IssueCategory value equal to
            // the combo index, and Enum.GetName gives null if no member has that value. The
            // description is replaced by "[category text]" plus the raw text, for example
            // "[Billing]abc", which drops any structured special-product description.
            if (_serviceRegion != "CN" && _isCallMe)
            {
                issue.issueSubmitMode = IssueSubmitMode.CallMe.ToString();
                issue.issueCategory = Enum.GetName(typeof(IssueCategory), cmbIssueCategory.SelectedIndex);
                issue.issueCasedetail.issueClassification = "080F";
                issue.issueDescription = "[" + cmbIssueCategory.Text + "]" + textRange.Text;
            }
            if (checkTProduct(_baseInfo.ProductCode))
            {
                if (systemCodeComboBox.SelectedValue != null)
                {
                    issue.issueCasedetail.erpSystemCode = (systemCodeComboBox.SelectedItem as ComboBoxItem).Tag.ToString();
                }
                else
                {
                    issue.issueCasedetail.erpSystemCode = "";
                }
                if (_serviceRegion != "CN")
                {
                    if (programCodeComboBox.SelectedValue != null)
                    {
                        // A selected program code uses its Tag. Typed text uses the part before
                        // the first ':', so "ABC01:Order entry" gives "ABC01", and text without a
                        // colon is used whole.
                        issue.issueCasedetail.programCode = (programCodeComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "";
                    }
                    else if (!string.IsNullOrEmpty(programCodeComboBox.Text.Trim()))
                    {
                        if (programCodeComboBox.Text.Trim().Split(':').Length > 0)
                        {
                            issue.issueCasedetail.programCode = programCodeComboBox.Text.Trim().Split(':')[0];
                        }

                        else
                        {
                            issue.issueCasedetail.programCode = "";
                        }
                    }
                    else
                    {
                        issue.issueCasedetail.programCode = "";
                    }
                }
                else
                {
                    issue.issueCasedetail.programCode = txtProgramCode.Text;
                }
                issue.environment = cmbEnvironment.Text;
                issue.site = txtSite.Text;
                // IsChecked.Value throws if the checkbox is in the indeterminate state, so the
                // checkbox must be checked or unchecked here.
                issue.emergency = chkEmergency.IsChecked.Value;
                // The enterprise number is sent for every region except CN, where it is sent only
                // for products 100 and 194.
                if (_serviceRegion != "CN")
                {
                    issue.ent = txtEnterpriseNo.Text;
                }
                else if(_baseInfo.ProductCode == "100" || _baseInfo.ProductCode == "194")
                {
                    issue.ent = txtEnterpriseNo.Text;
                }
                // Outside CN, labelled lines for emergency, system code, program code and
                // environment are put before the description, each only when set. For example, an
                // emergency with system code "S1" gives two lines ahead of the text.
                if (_serviceRegion != "CN")
                {
                    StringBuilder sbContent = new StringBuilder();
                    if (issue.emergency)
                    {
                        sbContent.Append(TryFindResource("IsEmergency") as string + "：" + TryFindResource("Yes") + Environment.NewLine);
                    }

                    if (!string.IsNullOrWhiteSpace(issue.issueCasedetail.erpSystemCode))
                    {
                        sbContent.Append((TryFindResource("ErpSystemCode") as string) + "：" + issue.issueCasedetail.erpSystemCode + Environment.NewLine);
                    }
                    if (!string.IsNullOrWhiteSpace(issue.issueCasedetail.programCode))
                    {
                        sbContent.Append((TryFindResource("ProgramCode") as string) + "：" + issue.issueCasedetail.programCode + Environment.NewLine);
                    }
                    if (!string.IsNullOrWhiteSpace(issue.environment))
                    {
                        sbContent.Append((TryFindResource("Environment") as string) + "：" + issue.environment + Environment.NewLine);
                    }

                    issue.issueDescription = sbContent.ToString() + issue.issueDescription;
                }
            }
            // Products selected by checkOtherProductShowEmergency also take the emergency flag,
            // read from the same checkbox.
            if (checkOtherProductShowEmergency(_baseInfo.ProductCode))
            {
                issue.emergency = chkEmergency.IsChecked.Value;
            }
            /*
             如果出现工具类标识的工具类附件，则需要写入问题单描述
             */
            if (isErpEasyCheckCondition()
                && "erpeasycheck".Equals(issueErpEasyCheckInfo.infoType, StringComparison.InvariantCultureIgnoreCase))
            {
                StringBuilder sbContent = new StringBuilder();
                sbContent.Append(TryFindResource("ErpEasyCheckContent01") as string);
                sbContent.Append(issueErpEasyCheckInfo.returnTime + " ");
                sbContent.Append(TryFindResource("ErpEasyCheckContent02") as string);
                if (!string.IsNullOrWhiteSpace(issueErpEasyCheckInfo.checkDescription))
                {
                    sbContent.Append("(");
                    // Line breaks in the check description are replaced with spaces so the
                    // parenthesised note stays on one line.
                    sbContent.Append(issueErpEasyCheckInfo.checkDescription.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " "));
                    sbContent.Append(")");
                }
                //工具类生成的支持包上传成功了，则继续上传
                if ("1" == issueErpEasyCheckInfo.uploadfile)
                {
                    IssueAttachment erpEasyCheckZip;   //工具类支持附件
                    if (AddErpEasyCheckAttachmentToIssue(issueErpEasyCheckInfo.uploadfileUrl
                        , issue.issueAttachments.Count
                        , out erpEasyCheckZip))
                    {
                        issue.issueAttachments.Add(erpEasyCheckZip);
                        sbContent.Append(TryFindResource("ErpEasyCheckContent03") as string);
                        sbContent.Append(TryFindResource("ErpEasyCheckContent06") as string);
                    }
                    else
                    {
                        sbContent.Append(TryFindResource("ErpEasyCheckContent05") as string);
                        sbContent.Append(TryFindResource("ErpEasyCheckContent07") as string);
                    }
                }
                else
                {
                    sbContent.Append(TryFindResource("ErpEasyCheckContent04") as string);
                    sbContent.Append(TryFindResource("ErpEasyCheckContent06") as string);
                }
                sbContent.Append(Environment.NewLine);
                // The note is appended last, so it comes after any prefix or replacement made
                // above.
                issue.issueDescription += sbContent.ToString();
            }


            return issue;
        }



        /// <summary>
        /// Returns a header line followed by one share URL per knowledge entry that has a non-empty
        /// subject and a numeric knowledge_no. For example, entries "101" with a subject, "x12"
        /// with a subject and "103" without one produce one URL. It reads
        /// chatfileInfo.knowledgeList directly, so the list must be non-null; the caller checks
        /// this.
        /// </summary>
        private string getChatfileKbShareUrl()
        {
            string urlStr = "";
            string kbUrlStr = "";
            int kbCount = 0;
            int kbId = -1;
            string content = "\r\n" + TryFindResource("chatfileAnswer2");
            chatfileInfo.knowledgeList.ForEach(x =>
            {
                if (x.original_knowledge_subject != null && x.original_knowledge_subject != "" && int.TryParse(x.knowledge_no, out kbId))
                {
                    kbUrlStr = "";
                    kbUrlStr = getKbShareUrl(kbId);
                    urlStr += "\r\n" + kbUrlStr;
                    kbCount += 1;
                }
            });
            // When no entry qualifies the header is not added, so the result is an empty string
            // and the caller appends nothing.
            if (urlStr.Trim().Length > 0)
            {
                urlStr = content + urlStr;
            }
            return urlStr;
            
        }
        #endregion functions
    }
}
