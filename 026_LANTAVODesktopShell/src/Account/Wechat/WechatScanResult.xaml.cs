/*
 * Completes a WeChat QR login after the scan has been authorized. On load it reads the user info
 * and the token that the QR page stored in the application properties, shows the user's head image
 * and nickname, and starts a thread-pool timer. That timer polls the authorize service with the
 * token, one request per tick. A result carrying a user id is checked against the known response
 * codes, which may show a message or send the user back. Otherwise the code fills the application
 * context, saves the per-user shell configuration, subscribes to session messages, records the
 * login and raises LoginSuccess. Results without a user id go back, move on to registration or
 * rebinding, or keep polling until the service reports confirmation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Common;
using System.Windows.Media.Imaging;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using System.Threading;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Shell.Commands;
using RestSharp;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.MessageCenter;
using Microsoft.Win32;
using System.IO;
using System.Net;
using LANTAVO.Desktop.Core.Enums;
using System.Text;

namespace LANTAVO.Desktop.Shell.Account.Wechat
{
    /// <summary>
    /// WechatScanResult.xaml 的交互逻辑
    /// </summary>
    public partial class WechatScanResult : CNavPage
    {
        private IFolderService _folderService;

        /// <summary>
        /// Raised when a poll result has no user id and its code is User_Not_Found.
        /// </summary>
        public EventHandler<EventArgs> UserRegisterRequired;

        /// <summary>
        /// Raised for User_Not_Bind, after the account's earlier basic info is stored under
        /// oldUserBasicInfo.
        /// </summary>
        public EventHandler<EventArgs> UserRebindRequired;

        /// <summary>
        /// Raised at the end of a successful login, after the context has raised its logged-in
        /// notice.
        /// </summary>
        public EventHandler<EventArgs> LoginSuccess;
        /// <summary>
        /// Window that hosts this page, captured on load and passed to the session subscription.
        /// </summary>
        private Window _parentWindow;

        /// <summary>
        /// Poll timer; each tick disposes it, and only RestartServiceTimer creates the next one.
        /// </summary>
        private Timer _serviceTimer;

        /// <summary>
        /// Guards the poll timer between the restart path and the unload handlers.
        /// </summary>
        private readonly object _timerLock = new object();

        /// <summary>
        /// Read by the thread-pool poll after its wait, so an unload during a request stops further
        /// polling.
        /// </summary>
        private volatile bool _isUnloaded;

        /// <summary>
        /// 服务调用接口。
        /// </summary>
        private IWechatAuthorizeService _wechatAuthorizeService;

        /// <summary>
        /// 类的初始化。
        /// </summary>
        public WechatScanResult()
        {
            InitializeComponent();
            // Loaded is wired here in code, and its handler starts polling.
            this.Loaded += new RoutedEventHandler(WechatScanResult_Loaded);
        }

        private void WechatScanResult_Unloaded(object sender, RoutedEventArgs e)
        {
            lock (_timerLock)
            {
                // The flag is set under the lock, so RestartServiceTimer cannot create a timer
                // after this runs.
                _isUnloaded = true;
                if (_serviceTimer != null)
                {
                    _serviceTimer.Dispose();
                    _serviceTimer = null;
                }
            }
        }

        private void WechatScanResult_Loaded(object sender, RoutedEventArgs e)
        {
            // Both application-property entries are written by the QR code page before it
            // navigates here.
            var wechatUserInfo = System.Windows.Application.Current.Properties["wechatUserInfo"] as WechatUserInfo;
            _folderService = new FolderService();
            _parentWindow = Window.GetWindow(this);
            DisplayWechatInfo(wechatUserInfo);

            object tokenSeedInfo = System.Windows.Application.Current.Properties["tokenSeed"];
            _isUnloaded = false;
            // The token from the QR page becomes the state passed to every poll.
            _serviceTimer = new Timer(ServiceTimer_Tick, tokenSeedInfo, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        protected override void OnInitialized(EventArgs e)
        {
            _wechatAuthorizeService = new WechatAuthorizeService();
            base.OnInitialized(e);
        }

        /// <summary>
        /// 获取指定键值的value
        /// </summary>
        /// <param name="key">键值.</param>
        /// <returns>Value.</returns>
        private string GetInstallInfo(string key)
        {
            try
            {
                var strValue = "";
                // On a 64-bit OS the value is read through the Wow6432Node path, the 32-bit
                // registry view.
                bool is64Bit = Environment.Is64BitOperatingSystem;
                var registryPath = @"SOFTWARE\RENBELIX\SCP";
                if (is64Bit)
                {
                    registryPath = @"SOFTWARE\Wow6432Node\RENBELIX\SCP";
                }

                RegistryKey hklm = Registry.LocalMachine;
                RegistryKey software = hklm.OpenSubKey(registryPath, false);
                // A missing key or value leaves the result empty, and any exception also yields an
                // empty string.
                if (null != software && null != software.GetValue(key))
                {
                    strValue = software.GetValue(key).ToString();
                }

                software.Close();
                hklm.Close();
                return strValue;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 获取微信授权结果
        /// </summary>
        /// <param name="state"></param>
        private void ServiceTimer_Tick(object state)
        {
            if (state == null)
                return;

            string tokenSeed = state.ToString();
            if (string.IsNullOrEmpty(tokenSeed))
                return;

            // The timer is disposed before the request so ticks never overlap; polling continues
            // only if a branch below restarts it.
            _serviceTimer?.Dispose();
            _serviceTimer = null;
            try
            {
                var responseTask = _wechatAuthorizeService.GetAuthorizeResult(tokenSeed);
                try
                {
                    responseTask.Wait(6000);
                }
                catch (AggregateException)
                {
                    // A faulted or cancelled request is retried on the next tick.
                }
                if (_isUnloaded)
                {
                    return;
                }
                // Covers a wait that timed out (the task is not completed) as well as faulted or
                // cancelled requests.
                if (!responseTask.IsCompleted || responseTask.IsFaulted || responseTask.IsCanceled)
                {
                    RestartServiceTimer(tokenSeed);
                    return;
                }
                RestSharp.IRestResponse<WechatAuthorizeResponse> restResponse = responseTask.Result;

                if (restResponse == null)
                {
                    RestartServiceTimer(tokenSeed);
                    return;
                }

                if (responseTask.Exception == null)
                {
                    var response = restResponse.Data;
                    if (_serviceTimer != null)
                    {
                        _serviceTimer.Dispose();
                        _serviceTimer = null;
                    }
                    // A non-blank user id marks an account the service has resolved; all other
                    // cases are decided by Data, Code and Confirmed further down.
                    var publicUserId = response.UserId;
                    if (!string.IsNullOrWhiteSpace(publicUserId))
                    {
                        string message = string.Empty;
                        MessageBoxImage msgImage = MessageBoxImage.Error;
                        ResponseCode responseCode;
                        var authCode = response.Code;

                        // A code that is not in the known list skips the message and goes straight
                        // on to login.
                        if (ResponseCode.TryFindResponseCode(authCode, out responseCode))
                        {
                            var otherResponseData = response.OtherResponseData;
                            string title = responseCode.Title;
                            // A successful code with extra data means other devices are signed in,
                            // so the duplicate-login warning replaces the normal message.
                            if (authCode == ResponseCode.SUCCESS.ToString() && otherResponseData != null)
                            {
                                message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                            }
                            else
                            {
                                message = responseCode.Msg;
                            }
                            msgImage = responseCode.MsgImage;

                            // The non-short-circuit | makes HaveOtherDataInfo run even when
                            // NeedShowMessage is already true, so the device list is always filled
                            // into the message.
                            if (responseCode.NeedShowMessage | HaveOtherDataInfo(otherResponseData, ref message))
                            {
                                // The poll runs on a thread-pool thread, so the message box goes
                                // through the dispatcher; Invoke blocks this poll until the box is
                                // dismissed.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    ScpMessageBox.Show(message, title, ScpMessageButtonType.OK, msgImage);
                                }));
                            }
                            // A code that does not allow continuing sends the user back and ends
                            // polling, because no timer is restarted.
                            if (!responseCode.IsContinue)
                            {
                                PrevClicked(this, EventArgs.Empty);
                                return;
                            }
                        }

                        //用户登录信息.
                        var wechatUserInfo = JsonHelper.DeserializeJsonToObject<WechatUserInfo>(response.Data);

                        //扫描成功用户信息.
                        var context = ApplicationContext.Current;
                        context.UserId = publicUserId;
                        // Each chained assignment stores the value on the shared context and keeps
                        // a local copy for InitLoginUserInfo.
                        var accessToken = context.AccessToken = response.AccessToken;
                        var customerCode = context.CustomerCode = response.CustomerCode;
                        var eid = context.Eid = response.Eid;
                        var sid = context.Sid = response.Sid;

                        var shellConfigSerivce = new ShellConfigService();
                        // This configuration, read without a user id, supplies the hide-on-close
                        // and remember settings that become defaults for the per-user
                        // configuration.
                        var shellConfig = shellConfigSerivce.Read();

                        var isHideWhenClosed = shellConfig.IsHideWhenClosed;
                        var isRemember = shellConfig.IsRemember;

                        var command = new CommandBase();
                        command.InitLoginUserInfo(EnumUserType.WechatMP, accessToken, publicUserId, customerCode, eid, sid);
                        // Read after InitLoginUserInfo, keyed by the user id.
                        shellConfig = shellConfigSerivce.Read(publicUserId);
                        var customerBaseInfo = context.CustomerBasicInfo;

                        // The per-user configuration is updated and written only when the context
                        // holds customer basic info.
                        if (customerBaseInfo != null)
                        {
                            shellConfig.ServiceCode = customerBaseInfo.CustomerServiceCode;
                            var productInfo = customerBaseInfo.ProductInfo;
                            if (productInfo != null)
                            {
                                shellConfig.ProductType = productInfo.ProductType;
                            }
                            shellConfig.AccessToken = response.AccessToken;

                            shellConfig.OpenId = wechatUserInfo.Openid;
                            shellConfig.NickName = context.UserBasicInfo == null ? null : context.UserBasicInfo.NickName;
                            shellConfig.IsAutoLogin = true;
                            shellConfig.UserType = EnumUserType.WechatMP.ToString();
                            shellConfig.LastLoginUserId = publicUserId;
                            shellConfig.Eid = eid;
                            shellConfig.Sid = sid;
                            var connecArea = shellConfig.ConnectArea;
                            if (string.IsNullOrWhiteSpace(connecArea))
                            {
                                // An empty connect area falls back to the InstallArea registry
                                // value, which is empty when it cannot be read.
                                connecArea = shellConfig.ConnectArea = GetInstallInfo("InstallArea");
                            }
                            if (string.IsNullOrWhiteSpace(shellConfig.Language))
                            {
                                shellConfig.Language = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                            }
                            if (string.IsNullOrWhiteSpace(shellConfig.ServiceRegion))
                            {
                                shellConfig.ServiceRegion = context.ServiceRegion;
                            }
                            // Unset per-user flags inherit the values read from the configuration
                            // before login.
                            if (!shellConfig.IsHideWhenClosed.HasValue)
                            {
                                shellConfig.IsHideWhenClosed = isHideWhenClosed;
                            }
                            if (!shellConfig.IsRemember.HasValue)
                            {
                                shellConfig.IsRemember = isRemember;
                            }
                            shellConfigSerivce.Write(shellConfig, publicUserId);
                        }

                        //多端登录消息订阅
                        SubscribeManager.SubscribeChat(_parentWindow, "scp_session");

                        //成功登录记录.
                        LoginLogoutRecordManager.Instance.AddLoginRecord(publicUserId, context.DeviceId);

                        // Raised before LoginSuccess, so context listeners see the logged-in state
                        // first.
                        context.RaiseLoggedIn();

                        //通知
                        LoginSuccess(this, new EventArgs());
                    }
                    else if (string.IsNullOrEmpty(response.Data))
                    {
                        // No user id and no data ends the attempt, and the page goes back.
                        PrevClicked(this, new EventArgs());
                    }
                    else if (response.Code == ResponseCode.User_Not_Found.ToString())
                    {
                        //用户未注册,跳转到注册页面
                        UserRegisterRequired(this, new EventArgs());
                    }
                    else if (response.Code == ResponseCode.User_Not_Bind.ToString())
                    {
                        ////获取解绑用户的原始信息
                        var userInfo = JsonHelper.DeserializeJsonToObject<UserBasicInfo>(response.Data);
                        // Remove and then Add, because Properties.Add throws on a duplicate key.
                        if (System.Windows.Application.Current.Properties.Contains("oldUserBasicInfo"))
                        {
                            System.Windows.Application.Current.Properties.Remove("oldUserBasicInfo");
                        }
                        System.Windows.Application.Current.Properties.Add("oldUserBasicInfo", userInfo);
                        UserRebindRequired(this, new EventArgs());
                    }
                    else
                    {
                        //api返回已经确认
                        if (response.Confirmed)
                        {
                            // A confirmed result without a user id ends the attempt; an
                            // unconfirmed one keeps polling.
                            PrevClicked(this, new EventArgs());
                        }
                        else
                        {
                            RestartServiceTimer(tokenSeed);
                            return;
                        }
                    }
                }
                else
                {
                    RestartServiceTimer(tokenSeed);
                }
            }
            catch (Exception exception)
            {
                //中断异常
                LoggerUtils.Error("Shell", this.TryFindResource("SecondERROR") as string, exception);
            }
        }

        /// <summary>
        /// 判断是否有其他信息要显示
        /// <param name="message">原先的提示文案</param>
        /// </summary>
        private bool HaveOtherDataInfo(OtherResponseData otherResponseData, ref string message)
        {
            // Without extra data or with an empty device list, the message is left unchanged and
            // false is returned.
            if (otherResponseData == null)
            {
                return false;
            }
            List<string> alreadyLoginUsers = otherResponseData.AlreadyLoginUsers;
            if (alreadyLoginUsers.Count <= 0)
            {
                return false;
            }
            StringBuilder stringBuilder = new StringBuilder();
            var app = System.Windows.Application.Current;
            var winUser = app.TryFindResource("WindowsLoginUser") as string;
            var machine = app.TryFindResource("MechineName") as string;
            var currentDeviceId = ApplicationContext.Current.DeviceId;
            // Blank entries and the current device's id are skipped; each other entry has $
            // replaced by the WindowsLoginUser text, is wrapped in 「」 after the MechineName text,
            // and is followed by a comma.
            foreach (var item in alreadyLoginUsers)
            {
                if (!string.IsNullOrWhiteSpace(item) && !item.Equals(currentDeviceId))
                {
                    stringBuilder.Append("「");
                    stringBuilder.Append(machine);
                    stringBuilder.Append(item.Replace("$", winUser));
                    stringBuilder.Append("」,");
                }
            }
            // Example: entries "A$" and "B" with machine text M and user text U give 「MAU」,「MB」
            // once the trailing comma is dropped; if every entry was skipped, the builder is empty
            // and false is returned.
            var length = stringBuilder.Length;
            if (length > 0)
            {
                stringBuilder.Remove(length - 1, 1);
            }
            else
            {
                return false;
            }
            // The incoming message must hold a {0} placeholder for the list of devices.
            message = string.Format(message, stringBuilder.ToString());
            return true;
        }

        /// <summary>
        /// 通过文件读取图片信息.
        /// </summary>
        /// <param name="filePath">图片路径.</param>
        /// <returns>图片信息</returns>
        private BitmapImage ReadImageFromFile(string filePath)
        {
            // The whole file is read into a byte array and decoded from a MemoryStream, so the
            // file handle is closed on return.
            BitmapImage bitmapImg = null;
            using (BinaryReader br = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                FileInfo fi = new FileInfo(filePath);
                var imageBytes = br.ReadBytes((int)fi.Length);
                br.Close();
                bitmapImg = new BitmapImage();
                bitmapImg.BeginInit();
                bitmapImg.StreamSource = new MemoryStream(imageBytes);
                bitmapImg.EndInit();
                bitmapImg.CacheOption = BitmapCacheOption.OnLoad;
            }
            return bitmapImg;
        }

        /// <summary>
        /// 显示微信用户信息
        /// </summary>
        /// <param name="wechatUserInfo">微信用户对象.</param>
        private void DisplayWechatInfo(WechatUserInfo wechatUserInfo)
        {
            // Any failure to download or decode the image is ignored and leaves the image unset;
            // the nickname is still shown.
            try
            {
                WebClient webClient = new WebClient();
                string imagePath = Path.Combine(_folderService.GetHeadImageFolder(), "headImg.png");
                // The old head image is deleted first, so a failed download cannot show a stale
                // picture.
                if (File.Exists(imagePath))
                {
                    File.Delete(imagePath);
                }
                // The download runs synchronously on the UI thread while Loaded is being handled.
                webClient.DownloadFile(wechatUserInfo.Headimgurl, imagePath);
                BitmapImage bitmap = ReadImageFromFile(imagePath);
                this.img.Source = bitmap;
            }
            catch (Exception)
            {
                //ignore
            }
            tbl.Text = wechatUserInfo.Nickname;
        }

        private void CNavPage_Unloaded(object sender, RoutedEventArgs e)
        {
            lock (_timerLock)
            {
                // Set under the lock for the same reason as in the other unload handler: no
                // restart can follow it.
                _isUnloaded = true;
                if (_serviceTimer != null)
                {
                    _serviceTimer.Dispose();
                    _serviceTimer = null;
                }
            }
        }

        private void RestartServiceTimer(string tokenSeed)
        {
            lock (_timerLock)
            {
                if (!_isUnloaded)
                {
                    // Only a still-loaded page gets a new poll timer for the same token.
                    _serviceTimer = new Timer(ServiceTimer_Tick, tokenSeed, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                }
            }
        }
    }
}
