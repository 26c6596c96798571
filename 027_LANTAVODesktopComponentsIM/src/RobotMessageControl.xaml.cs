/*
 * Shows one knowledge-base answer returned by the robot and lets the user open its details.
 * Initial copies the answer text, knowledge number and original query into fields. For types "1"
 * and "3" it also shows a placeholder icon, then loads a preview image from a cached file or
 * starts downloading one into the data folder. Clicking the detail element calls openKnowledge,
 * which first tries the in-process knowledge search with user details gathered by
 * SetUserInfoParameter. If that call returns false, it launches a separate search program with the
 * session data as command-line switches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RobotMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class RobotMessageControl : UserControl
    {
        #region 相关字段
        /// <summary>
        /// File name of the fallback search program; openKnowledge resolves it against the
        /// application base directory.
        /// </summary>
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";

        private ISubProcessService _subProcessSrv = null;

        /// <summary>
        /// Fetches the shared process service on first use, so it is only touched when the fallback
        /// path in openKnowledge runs.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        /// <summary>
        /// Knowledge number as text and the user's original query, both set by Initial and passed
        /// on by openKnowledge, so Initial must run before the detail is opened.
        /// </summary>
        private string _kbId = "";
        private string _descriptionInput = null;
        private KnowledgeCenterRobotReponse _kcContent;
        #endregion

        public RobotMessageControl()
        {
            InitializeComponent();
        }

        public void Initial(KnowledgeCenterRobotReponse kcContent)
        {
            _kcContent = kcContent;
            txbTitle.Text = _kcContent.answer;
            txbTitle.ToolTip = _kcContent.answer;
            _kbId = _kcContent.knowledge_no.ToString();
            _descriptionInput = _kcContent.query_content;
            // Type "1" uses the item_tw icon and type "3" the item_video icon as a placeholder
            // before the preview loads; any other type leaves imgPreview as it is, and the path
            // returned by GetPreviewImageFile is not used.
            if (_kcContent.knowledge_type == "1")
            {
                imgPreview.Source = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/item_tw.png", UriKind.Absolute));
                imgPreview.Visibility = Visibility.Visible;
                this.GetPreviewImageFile(_kcContent.preview_image_path);
            }
            if (_kcContent.knowledge_type == "3")
            {
                imgPreview.Source = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/item_video.png", UriKind.Absolute));
                imgPreview.Visibility = Visibility.Visible;
                this.GetPreviewImageFile(_kcContent.preview_image_path);

            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size newsize = e.NewSize;
            if (e.WidthChanged)//获取改变后的消息控件的宽度
            {
                double width = newsize.Width;
                // Reserves 100 pixels beside the answer column: a width of 350 gives the column
                // 250 pixels, and any width under 100 gives 0 instead of a negative length, which
                // GridLength would reject.
                this.gridCol1.Width = width >= 100 ? new GridLength(width - 100, GridUnitType.Pixel) : new GridLength(0, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// 窗口大小改变时重新设置Width
        /// </summary>
        /// <param name="newWidth"></param>
        public void WindowsSizeChanged(double newWidth)
        {
            // Sets an explicit width from the hosting window; the SizeChanged that follows
            // recomputes gridCol1.
            this.Width = newWidth;
        }

        private void KcViewDeatil_Click(object sender, MouseButtonEventArgs e)
        {
            this.openKnowledge();
        }

        /// <summary>
        /// 根据URL获取预览图的文件路径
        /// </summary>
        /// <param name="fileUrlName"></param>
        /// <returns></returns>
        private string GetPreviewImageFile(string fileUrlName)
        {
            if (String.IsNullOrWhiteSpace(fileUrlName))
            {
                return String.Empty;
            }
            // The cache path is the data folder plus "preImg_" and the URL's last path segment, so
            // a URL ending in /img/b.png maps to preImg_b.png; URLs ending in the same file name
            // share one cache file.
            var imgName = GetFileName(Path.Combine(new FolderService().GetDataFolder(), "preImg_" + Path.GetFileName(fileUrlName)));
            // A cached file is shown at once; otherwise the download runs asynchronously and this
            // method returns the target path before the file exists.
            if (!File.Exists(imgName))
            {
                var webClient = new WebClient();
                webClient.DownloadFileCompleted += (sender, e) =>
                     {
                         // On success the client is only disposed and imgPreview keeps the
                         // placeholder icon; a later call with the same URL finds the cached file.
                         if (!e.Cancelled && e.Error == null)
                         {
                             webClient.Dispose();
                         }
                         else
                         {   //异常时显示源图
                             webClient.Dispose();
                             // On failure or cancellation the captured imgName is switched to the
                             // remote URL and passed to IconUtils.ReadImageFromFile, with the
                             // assignment marshalled to the UI thread through the Dispatcher.
                             imgName = fileUrlName;

                             this.Dispatcher.Invoke(new Action(() =>
                             {
                                 this.imgPreview.Source = IconUtils.ReadImageFromFile(imgName);
                             }));
                         }
                     };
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
        /// Creates the parent directory of the given path when it is missing and returns the path
        /// unchanged, so the download has a folder to write into.
        /// </summary>
        private string GetFileName(string fileName)
        {
            if (!Directory.Exists(new FileInfo(fileName).Directory.FullName))
            {
                Directory.CreateDirectory(new FileInfo(fileName).Directory.FullName);
            }
            return fileName;
        }

        private void openKnowledge()
        {
            KnowledgeSearchCore kcCore = new KnowledgeSearchCore();
            UserInfoParameter userInfoParameter = null;
            this.SetUserInfoParameter(out userInfoParameter);
            // The fallback below runs only when Run returns false. The region argument is "CN"
            // only for a CN service region and "TW" for every other value, including null.
            if (!kcCore.Run(KnowledgeSourceType.SCP,
                            LANTAVO.Desktop.Components.Core.KnowledgeSearch.ModuleType.kb,
                            ChatConst.CurrentUser.AccessToken,
                            LANTAVO.Desktop.Components.Core.KnowledgeSearch.OpenType.kbview,
                            "",
                            _kbId,
                            "",
                            this._descriptionInput,
                            userInfoParameter,
                            ChatConst.CurrentUser.ServiceRegion == "CN" ? "CN" : "TW",
                            "scp_session"))
            {
                // Builds the switch string, skipping each blank value; the nickname and query are
                // Base64-encoded as UTF-8, so spaces in them cannot split an argument. For
                // example, user id u1 adds " -u u1".
                StringBuilder sb = new StringBuilder("-showdetail Y");

                LANTAVO.Desktop.Core.Session.UserSession sessionInfo = ChatConst.CurrentUser;

                //userId
                string userId = sessionInfo.UserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    sb.Append(" -u ");
                    sb.Append(userId);
                }

                //username
                string encodeUserName = Base64Helper.EncodeBase64(Encoding.UTF8, sessionInfo.UserNickName);
                if (!string.IsNullOrWhiteSpace(encodeUserName))
                {
                    sb.Append(" -username ");
                    sb.Append(encodeUserName);
                }

                //at
                string accessToken = sessionInfo.AccessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    sb.Append(" -at ");
                    sb.Append(accessToken);
                }

                //st
                string encodeSearch = Base64Helper.EncodeBase64(Encoding.UTF8, this._descriptionInput);
                if (!string.IsNullOrWhiteSpace(encodeSearch))
                {
                    sb.Append(" -st ");
                    sb.Append(encodeSearch);
                }

                //product_code
                string productCode = sessionInfo.CustomerBasicInfo.ProductInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    sb.Append(" -product ");
                    sb.Append(productCode);
                }

                //ki
                sb.Append(" -ki ");
                sb.Append(_kbId);
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string message;
                // If the launch fails, the service's message is shown in an error box; success
                // shows nothing.
                if (!this.SubProcessSrv.OpenWithParams(System.IO.Path.Combine(baseDirectory, SEARCH_EXE), sb.ToString(), out message))
                {
                    ScpMessageBox.Show(message, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Copies the current session's identity, region, language, product and customer details
        /// into a new UserInfoParameter; the product and customer objects are new instances filled
        /// from the session's CustomerBasicInfo.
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

            //产品信息
            userInfoParameter.currentProductInfo = new ProductInfo
            {
                ProductCode = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode,
                ProductCategory = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCategory
            };

            // LoginId is set only when an application object exists and its Properties hold a
            // "loginLog" entry; a null entry gives an empty string, and without the entry the
            // field is not assigned here.
            if (Application.Current != null)
            {
                System.Collections.IDictionary dictionary = Application.Current.Properties;
                if (dictionary.Contains("loginLog"))
                {
                    var loginLog = (LANTAVO.Desktop.RestfulService.Record.LoginLog)dictionary["loginLog"];
                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }
            }
            userInfoParameter.customerBasicInfo = new CustomerBasicInfo
            {
                CustomerServiceCode = ChatConst.CurrentUser.CustomerBasicInfo.CustomerServiceCode,
                ServiceStaffWorkNo = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffWorkNo,
                ServiceStaffName = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffName,
                ServiceStaffId = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffId,
                ExprityDate = ChatConst.CurrentUser.CustomerBasicInfo.ExprityDate,
                ContractState = ChatConst.CurrentUser.CustomerBasicInfo.ContractState
            };
            userInfoParameter.userBasicInfo = new UserBasicInfo
            {
                NickName = ChatConst.CurrentUser.UserNickName,
                UserId = ChatConst.CurrentUser.UserId,
                UserName = ChatConst.CurrentUser.UserName,
                Cellphone = ChatConst.CurrentUser.UserCellPhone,
                Mail = ChatConst.CurrentUser.UserMail
            };
        }
    }
}
