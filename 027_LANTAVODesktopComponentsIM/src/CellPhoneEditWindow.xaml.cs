/*
 * Edits the signed-in user's cell phone number in a dialog. The constructor fills the text box
 * from the session and reads the contact config. OK runs CheckTelephone, and only when that passes
 * does SaveUserInfo send the update through AsyncRequestExecuter. A success response leads to
 * ResetUserSessionAndConfig, which rewrites the session in the mapped file "scp_session" and the
 * matching contact entries, then notifies the main window and closes with DialogResult true. A
 * failed response or request closes with false.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Common.NativeMethods;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core.Communication.SharedMemory;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// CellPhoneEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CellPhoneEditWindow : WindowBase
    {
        #region Properties
        private IAnnouncementService _announcementSrv;
        private UserSession _currentUser;
        /// <summary>
        /// Starts as the session's number and is replaced by the text box value only after the
        /// server has accepted the update.
        /// </summary>
        public string _cellPhone = "";
        private const string LOG_NAME = "Announcement";
        private IShellConfigService _shellConfigService;      //个人配置文件
        private IContactInfoConfigService _contactInfoConfigService;       //联系人配置
        private ShellConfig _config;        //主配置
        private ContactInfoConfig _contactInfoconfig;       //联系人信息
        #endregion

        #region Constructors
        /// <summary>
        /// Expects a session with its access token, id and profile fields set. Those fields, not
        /// the text box, supply every value except the phone number in the update request. Both
        /// config objects are read once here and kept in memory, so later writes save this
        /// snapshot.
        /// </summary>
        public CellPhoneEditWindow(UserSession currentUser)
        {
            InitializeComponent();

            this._announcementSrv = new AnnouncementService();
            this._currentUser = currentUser;
            this.Title = this.TryFindResource("CellPhoneEditWindow") as string;
            cellphone.Text = this._currentUser.UserCellPhone;
            _cellPhone = this._currentUser.UserCellPhone;
            _shellConfigService = new ShellConfigService();
            _contactInfoConfigService = new ContactInfoConfigService(_currentUser.UserId);
            _config = _shellConfigService.Read();
            _contactInfoconfig = _contactInfoConfigService.Read();
        }
        #endregion

        #region  Method
        /// <summary>
        /// 按钮点击确定事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string errMsg;
            // Validation stops at the first failing rule. On failure the dialog stays open with
            // the message shown, so the user can correct the number.
            if (!CheckTelephone(out errMsg))
            {
                ScpMessageBox.Show(errMsg,MessageBoxImage.Asterisk);
                return;
            }

            this.SaveUserInfo();
        }

        /// <summary>
        /// 保存用户信息
        /// </summary>
        private void SaveUserInfo()
        {
            try
            {
                // The spinner is owned by this window and handed to the executer for the duration
                // of the request.
                Spinner spinner = new Spinner { Owner = this };


                // Only the phone number comes from the text box, sent as typed without trimming.
                // Nickname, mail and language are resent unchanged from the session. A response
                // goes to SaveUserInfoResponseHandler and a request failure to
                // RequestErrorHandler.
                new AsyncRequestExecuter<SimpleResponse>()
                               .UseSpinner(spinner)
                               .ConfigureRequest(
                                   this._announcementSrv.UpdateUserBaseInfo(this._currentUser.AccessToken,
                                                                            this._currentUser.UserId,
                                                                            this._currentUser.UserNickName,
                                                                            this.cellphone.Text,
                                                                            this._currentUser.UserMail,
                                                                            this._currentUser.Language, "", "", null))
                               .UseResponseHander(this.SaveUserInfoResponseHandler)
                               .Error(this.RequestErrorHandler)
                               .Execute();
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// 保存用户信息应答处理
        /// </summary>
        /// <param name="response">应答数据</param>
        private void SaveUserInfoResponseHandler(SimpleResponse response)
        {
            // The body runs through the window's Dispatcher because it sets DialogResult and shows
            // message boxes, which need the UI thread.
            Dispatcher.Invoke(new Action(()=> {
                // Code "0" is the only value treated as success, and a null response takes the
                // failure branch.
                if (response != null && response.Code == "0")
                {
                    // Local session and config are changed only after the server has confirmed the
                    // update.
                    ResetUserSessionAndConfig();
                    // The main window is found by its localized title. If none is found the notice
                    // is skipped and the dialog still closes with true.
                    IntPtr hWnd = User32.FindWindow(null, this.TryFindResource("MainTitle") as string);
                    if (hWnd != IntPtr.Zero)
                    {
                        User32.CopyDataStruc dataStruc = new User32.CopyDataStruc();
                        dataStruc.lpData = this._currentUser.UserNickName;
                        dataStruc.dwData = IntPtr.Zero;
                        // The count is one more than the nickname's byte length in the system
                        // default encoding, leaving room for a terminating zero; for "Amy" that is
                        // 3 + 1 = 4.
                        dataStruc.cbData = Encoding.Default.GetByteCount(dataStruc.lpData) + 1;
                        // The data sent is the unchanged nickname, not the phone number.
                        // SendMessage blocks until the main window has handled the message.
                        User32.SendMessage(hWnd, 1026, 0, ref dataStruc);
                    }
                    this.DialogResult = true;
                }
                else
                {
                    ScpMessageBox.Show(this, this.TryFindResource("SaveInfoError") as string, MessageBoxImage.Error);
                    // The server's ErrMsg is wrapped in an exception for the log; with a null
                    // response that message is null.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("SaveInfoError") as string, new Exception(response != null ? response.ErrMsg : null));
                    this.DialogResult = false;
                }
            })); //end--Dispatcher.Invoke
        }

        /// <summary>
        /// 请求失败的处理
        /// </summary>
        /// <param name="response"></param>
        private void RequestErrorHandler(IRestResponse<SimpleResponse> response)
        {
            // The log text is the exception's full ToString on its own line, when there is one,
            // followed by the raw response body.
            StringBuilder errorContent = new StringBuilder();
            Exception resException = response.ErrorException;
            if (resException != null)
            {
                errorContent.AppendLine(resException.ToString());
            }
            errorContent.Append(response.Content);

            LogHelper.ExceptionLog(LOG_NAME, "Save User Phone error.", errorContent.ToString());

            this.DialogResult = false;
        }

        /// <summary>
        /// 校验Tel文本框是否有效
        /// </summary>
        /// <returns></returns>
        private bool CheckTelephone(out string errorMessage)
        {
            bool result = true;
            errorMessage = string.Empty;

            string phone = cellphone.Text;
            // Whitespace-only input counts as empty here, so CheckBig5MaxLength never decides on
            // such text.
            if (string.IsNullOrWhiteSpace(phone))
            {
                errorMessage = this.TryFindResource("CellPhoneIsEmpty") as string;
                result = false;
            }
            else if (!CheckPhoneNeedDigit(phone))
            {
                errorMessage = this.TryFindResource("CellPhoneNeedDigit") as string;
                result = false;
            }
            else if (!CheckBig5MaxLength(cellphone))
            {
                errorMessage = this.TryFindResource("CellPhoneTooLong") as string;
                result = false;
            }

            return result;
        }


        /// <summary>
        /// 校验手机号码是否必须有数字
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        private bool CheckPhoneNeedDigit(string phone)
        {
            // One digit anywhere is enough: "abc1" passes and "---" fails. Char.IsDigit also
            // accepts other Unicode decimal digits, such as full-width ones.
            bool result = false;
            foreach (char c in phone)
            {
                if (Char.IsDigit(c))
                {
                    result = true;
                    break;
                }

            }
            return result;
        }

        /// <summary>
        /// 检查输入的最大值是否超出范围
        /// </summary>
        /// <param name="textbox"></param>
        private bool CheckBig5MaxLength(TextBox textbox)
        {
            var result = true;
            // Length is measured in Big5 bytes, not characters. ASCII digits, spaces and dashes
            // take one byte each and Chinese characters two, so with a limit of 20 a 20-digit
            // number fits but 11 Chinese characters (22 bytes) do not.
            Encoding big5 = Encoding.GetEncoding("Big5");
            if (big5 != null)
            {
                var str = textbox.Text;

                if (string.IsNullOrWhiteSpace(str))
                {
                    return result;
                }
                // The trimmed text is encoded, so leading and trailing spaces do not count toward
                // the limit.
                var length = big5.GetBytes(str.Trim());

                // The limit is the text box's own MaxLength, the same property that caps how many
                // characters can be typed.
                if (length.Length > textbox.MaxLength)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 按钮点击取消事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing with false leaves the session, the contact config and _cellPhone untouched.
            this.DialogResult = false;
        }

        /// <summary>
        /// Runs only after the server accepted the new number, and runs before the main window is
        /// notified.
        /// </summary>
        private void ResetUserSessionAndConfig()
        {
            //修改联系人
            string oldNickName = UserSession.Current.UserNickName;
            // The freshly constructed session is replaced by the value from UserSession.Current,
            // which receives the new number and is the one serialized below.
            UserSession userSession = new UserSession();
            userSession = UserSession.Current;
            string elephone = userSession.UserCellPhone = cellphone.Text;
            _cellPhone = cellphone.Text;

            // The session goes into the mapped file "scp_session" as an Int32 byte count followed
            // by exactly that many bytes, so a reader can take the length first.
            byte[] data = SerializeHelper.BinarySerializeObject(userSession);
            using (var memoryMappedFile = new MappedFileClient("scp_session"))
            {
                memoryMappedFile.WriteInt32(data.Length);
                memoryMappedFile.WriteBytes(data, data.Length);
            }


            //修改配置文件
            foreach (ContactInfo item in _contactInfoconfig.ContactInfos)
            {
                if (item.ContactName.Equals(oldNickName))
                {
                    item.Telphone = cellphone.Text;
                    _contactInfoConfigService.Write(_contactInfoconfig);
                }
            }


        }
        #endregion
    }
}
