/*
 * Shows one reply to a user's description search, either as plain answer text or as a knowledge
 * card with a title and a preview image. The user can open the knowledge viewer from it or close
 * the dialog. The caller creates the window with the search text and then calls one of RobotReply,
 * KnowledgeCenterReply or ChatFileReply, each of which toggles between the text border and the
 * card border. Clicking the card or the more-search area runs openKnowledge, which first tries
 * KnowledgeSearchCore and, if that returns false, starts a separate search executable with
 * command-line arguments. The two buttons end the dialog with false or true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Core.Services;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RobotSearchResultWindow.xaml 的互動邏輯
    /// </summary>
    public partial class RobotSearchResultWindow : WindowBase
    {
        public string _classificationNo;
        /// <summary>
        /// The executable name is resolved against the application base directory and is used only
        /// when the in-process knowledge search does not run.
        /// </summary>
        const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        private ISubProcessService _subProcessSrv = null;

        /// <summary>
        /// Fetches SubProcessService.Instance on first use and caches it in the field.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (null == _subProcessSrv)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        /// <summary>
        /// Knowledge number of the last card reply, passed as the item to open in detail view; it
        /// stays empty for text-only replies.
        /// </summary>
        private string _kbId = "";

        private string _kbcategory = "";
        /// <summary>
        /// The original search text, reused as the query when opening knowledge search.
        /// </summary>
        private string _descriptionInput;

        public RobotSearchResultWindow(string descriptionInput)
        {
            Initialize(descriptionInput);
        }

        private void Initialize(string descriptionInput)
        {
            this.InitializeComponent();
            // The title is capped at 255 characters, so a 300-character description shows only its
            // first 255, while the full text is still kept in _descriptionInput.
            this.Title = descriptionInput.Length > 255 ? descriptionInput.Substring(0, 255) : descriptionInput; ;
            _descriptionInput = descriptionInput;
            _kbId = "";
        }

        /// <summary>
        ///  robot 
        /// </summary>
        /// <param name="robotReponse"></param>
        public void RobotReply(LANTAVO.Desktop.MessageCenter.RobotReponse robotReponse)
        {

            string answer = RobotAnswerUtils.HandleContent(robotReponse.answer);

            ///robot 的应答中，如果返回的字符串中包含多知识点，只显示第一个知识点。
            //专门应对“您也可以参考”这几个字往后的字符串。    
            ///robot 的应答中，如果返回的字符串中不包含多知识点，默认显示返回的字符串。 
            this.txtSearchResult_text.Text = answer.Contains("您也可以參考") ? answer.Substring(0, answer.IndexOf("您也可以參考")) : answer;

            this.borSearchResult.Visibility = Visibility.Collapsed;
            this.borSearchResult_text.Visibility = Visibility.Visible;
        }

        public void KnowledgeCenterReply(KnowledgeCenterRobotReponse knowledgeCenterReponse)
        {
            // Type "0" is a text answer; any other type is shown as a clickable card titled with
            // the answer text.
            if (knowledgeCenterReponse.knowledge_type == "0")
            {
                // Turns each bare LF into Environment.NewLine and leaves existing CRLF pairs
                // alone, so "a", LF, "b", CRLF, "c" becomes "a", CRLF, "b", CRLF, "c" on Windows.
                string answer = Regex.Replace(knowledgeCenterReponse.answer, @"(?<!\r)\n", Environment.NewLine); 
                this.txtSearchResult_text.Text = answer;


                this.borSearchResult_text.Visibility = Visibility.Visible;
                this.borSearchResult.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Stored for openKnowledge so that clicking the card opens this item in detail
                // view.
                _kbId = knowledgeCenterReponse.knowledge_no.ToString();
                this.txtSearchResult.Text = knowledgeCenterReponse.answer;
                this.txtSearchResult.ToolTip = knowledgeCenterReponse.answer;
                if (knowledgeCenterReponse.knowledge_type == "1")
                {
                    // Types "1" and "3" first show a bundled placeholder icon, which
                    // GetPreviewImageFile replaces with the real preview once it is available;
                    // other card types leave imgPreview as it was.
                    this.imgPreview.Source = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/item_tw.png", UriKind.Absolute));
                    this.imgPreview.Visibility = System.Windows.Visibility.Visible;
                    this.GetPreviewImageFile(knowledgeCenterReponse.preview_image_path);

                }
                else if (knowledgeCenterReponse.knowledge_type == "3")
                {
                    this.imgPreview.Source = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/item_video.png", UriKind.Absolute));
                    this.imgPreview.Visibility = System.Windows.Visibility.Visible;
                    this.GetPreviewImageFile(knowledgeCenterReponse.preview_image_path);

                }
                this.borSearchResult_text.Visibility = Visibility.Collapsed;
                this.borSearchResult.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 工作取向对话
        /// </summary>
        /// <param name="chatFileReponse"></param>
        public void ChatFileReply(ChatFileReponse chatFileReponse)
        {
            // Applies the same line-ending normalisation as the text branch of
            // KnowledgeCenterReply.
            string answer = Regex.Replace(chatFileReponse.answer, @"(?<!\r)\n", Environment.NewLine);
            this.txtSearchResult_text.Text = answer;

            this.borSearchResult_text.Visibility = Visibility.Visible;
            this.borSearchResult.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Resolves a local cache path for the preview under the data folder, named preImg_ plus
        /// the URL's file name, and shows the image from disk if it is already cached, otherwise
        /// after an asynchronous download. Returns that cache path, or an empty string for a blank
        /// URL; the image itself is set later by the Dispatcher callbacks.
        /// </summary>
        private string GetPreviewImageFile(string fileUrlName)
        {
            if (string.IsNullOrWhiteSpace(fileUrlName)) return string.Empty;

            // GetFileName creates the data folder if needed, so the download has a directory to
            // write into.
            string imgName = GetFileName(Path.Combine(new FolderService().GetDataFolder(), "preImg_" + Path.GetFileName(fileUrlName)));
            if (!File.Exists(imgName))
            {
                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler((o, e) =>
                {
                    // On cancel or error, the image is read from the original URL instead of from
                    // the cache path.
                    if (e.Cancelled || e.Error != null)
                    {
                        webClient.Dispose();
                        imgName = fileUrlName;
                        // Dispatcher.Invoke runs the image update on the window's UI thread,
                        // whichever thread raises the completion event.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.imgPreview.Source = IconUtils.ReadImageFromFile(imgName);
                        }));
                        return;
                    }
                    webClient.Dispose();

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        imgPreview.Source = IconUtils.ReadImageFromFile(imgName);
                    }));

                    return;
                }
                );
                // The download starts here and returns at once, so the method returns the cache
                // path before the file exists.
                webClient.DownloadFileAsync(new Uri(fileUrlName), imgName);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.imgPreview.Source = IconUtils.ReadImageFromFile(imgName);
                }));
            }
            return imgName;
        }

        /// <summary>
        /// Makes sure the parent directory of the given path exists and returns the path unchanged.
        /// </summary>
        private string GetFileName(string fileName)
        {
            if (!Directory.Exists(new FileInfo(fileName).Directory.FullName))
            {
                Directory.CreateDirectory(new FileInfo(fileName).Directory.FullName);
            }
            return fileName;
        }

        /// <summary>
        /// Setting DialogResult closes the modal window; this button yields false and the service
        /// button below yields true.
        /// </summary>
        private void btnSolve_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DialogResult = false;
        }

        private void btnService_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DialogResult = true;
        }


        /// <summary>
        /// When isShowDetail is true, the stored _kbId opens in view mode; when false, a search for
        /// _descriptionInput opens with no item id. The external-program fallback runs only when
        /// KnowledgeSearchCore.Run returns false.
        /// </summary>
        private void openKnowledge(bool isShowDetail)
        {
            KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
            UserInfoParameter userInfoParameter;
            this.SetUserInfoParameter(out userInfoParameter);

            // Any region other than CN is treated as TW.
            string clientDevice = (ChatConst.CurrentUser.ServiceRegion == "CN" ? "CN" : "TW");
            if (!knowledgeSearchCore.Run(KnowledgeSourceType.SCP, ModuleType.kb, ChatConst.CurrentUser.AccessToken, isShowDetail ? OpenType.kbview : OpenType.kbsearch, "", isShowDetail ? _kbId : "", "", _descriptionInput, userInfoParameter, clientDevice, "scp_session"))
            {
                // Builds the argument string for the external search program, for example
                // "-showdetail Y -u <id> -username <base64 nickname> -at <token> -st <base64
                // search text> -product <code> -ki <kbId>" in detail mode. Each optional part is
                // left out when its value is blank.
                System.Text.StringBuilder sb;
                if (isShowDetail)
                    sb = new System.Text.StringBuilder("-showdetail Y");
                else
                    sb = new System.Text.StringBuilder("-showdetail N");

                var user = ChatConst.CurrentUser;
                string userId = user.UserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    sb.Append(" -u ");
                    sb.Append(userId);
                }
                string userName = user.UserNickName;

                // The nickname and the search text are Base64-encoded as UTF-8, so neither can put
                // spaces into the single argument string.
                string encodeBase64 = Base64Helper.EncodeBase64(Encoding.UTF8, userName);

                if (!string.IsNullOrWhiteSpace(encodeBase64))
                {
                    sb.Append(" -username ");
                    sb.Append(encodeBase64);
                }

                string token = user.AccessToken;
                if (!string.IsNullOrWhiteSpace(token))
                {
                    sb.Append(" -at ");
                    sb.Append(token);
                }

                string searchText = Base64Helper.EncodeBase64(Encoding.UTF8, _descriptionInput);
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    sb.Append(" -st ");
                    sb.Append(searchText);
                }

                string pcode = user.CustomerBasicInfo.ProductInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(pcode))
                {
                    sb.Append(" -product ");
                    sb.Append(pcode);
                }

                // Detail mode also passes the knowledge number, so the external program knows
                // which item to show.
                if(isShowDetail)
                {
                    sb.Append(" -ki ");
                    sb.Append(_kbId);
                }

                string absPath = AppDomain.CurrentDomain.BaseDirectory;
                string msg;
                // If the executable cannot be started, the message returned by the sub-process
                // service is shown.
                if (!this.SubProcessSrv.OpenWithParams(Path.Combine(absPath, SEARCH_EXE), sb.ToString(), out msg))
                {
                    ScpMessageBox.Show(msg, MessageBoxImage.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// Copies the current user's session, product, customer and contact fields from
        /// ChatConst.CurrentUser into new objects for KnowledgeSearchCore.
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

            ProductInfo productInfo = new ProductInfo();

            productInfo.ProductCode = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            productInfo.ProductCategory = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCategory;

            userInfoParameter.currentProductInfo = productInfo;

            // LoginId is filled only when an application object exists and its Properties hold a
            // loginLog entry; otherwise it keeps its default.
            var wnd = Application.Current;
            if (wnd != null)
            {
                System.Collections.IDictionary props = wnd.Properties;
                LoginLog loginLog = null;
                if (props.Contains("loginLog"))
                {
                    loginLog = (LoginLog)props["loginLog"];

                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }
            }


            CustomerBasicInfo customerBasicInfo = new CustomerBasicInfo();

            customerBasicInfo.CustomerServiceCode = ChatConst.CurrentUser.CustomerBasicInfo.CustomerServiceCode;
            customerBasicInfo.ServiceStaffWorkNo = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffWorkNo;
            customerBasicInfo.ServiceStaffName = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffName;
            customerBasicInfo.ServiceStaffId = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffId;
            customerBasicInfo.ExprityDate = ChatConst.CurrentUser.CustomerBasicInfo.ExprityDate;
            customerBasicInfo.ContractState = ChatConst.CurrentUser.CustomerBasicInfo.ContractState;

            userInfoParameter.customerBasicInfo = customerBasicInfo;

            UserBasicInfo userBasicInfo = new UserBasicInfo();

            userBasicInfo.NickName = ChatConst.CurrentUser.UserNickName;
            userBasicInfo.UserId = ChatConst.CurrentUser.UserId;
            userBasicInfo.UserName = ChatConst.CurrentUser.UserName;
            userBasicInfo.Cellphone = ChatConst.CurrentUser.UserCellPhone;
            userBasicInfo.Mail = ChatConst.CurrentUser.UserMail;

            userInfoParameter.userBasicInfo = userBasicInfo;
        }

        /// <summary>
        /// Clicking the card title opens the current knowledge item in detail view.
        /// </summary>
        private void txtSearchResult_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            openKnowledge(true);
        }

        /// <summary>
        /// Clicking the more-search area opens a search for the original description instead.
        /// </summary>
        private void stkMoreSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            openKnowledge(false);
        }
    }
}
