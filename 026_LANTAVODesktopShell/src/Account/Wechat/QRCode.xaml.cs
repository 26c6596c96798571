/*
 * Shows a login QR code for a fresh random token and waits for the scan to be authorized. On load
 * it formats the token into the configured WeChat URL, renders the code to a PNG in the image
 * folder and displays it. It then starts two timers: a UI-thread countdown that raises
 * RefreshClicked after 90 seconds, and a thread-pool timer that polls the authorize service with
 * the token. When a poll returns user data, the user info and the token are stored in the
 * application properties and NextClicked is raised. Unloading sets a flag and disposes both
 * timers, so no later poll restarts itself.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Drawing.Imaging;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.Shell.Account.Share;
using System.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using LANTAVO.Desktop.Components.Core.Control;
using System.IO;

namespace LANTAVO.Desktop.Shell.Account.Wechat
{
    /// <summary>
    /// QRCode.xaml 的交互逻辑
    /// </summary>
    public partial class QRCode : CNavPage
    {
        /// <summary>
        /// UI-thread countdown timer; it is set to null once it is stopped at zero or on unload.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Thread-pool timer that drives one poll at a time; each tick disposes it, and a new one
        /// is created only through RestartServiceTimer.
        /// </summary>
        private Timer _serviceTimer;

        /// <summary>
        /// Serializes creating the poll timer in RestartServiceTimer against disposing it on
        /// unload.
        /// </summary>
        private readonly object _timerLock = new object();

        /// <summary>
        /// Written on the UI thread at unload and read by the thread-pool poll, hence volatile;
        /// once set, no poll timer is restarted.
        /// </summary>
        private volatile bool _isUnloaded;

        private IWechatAuthorizeService _wechatAuthorizeService;
        private IFolderService _folderService;

        public QRCode()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            _wechatAuthorizeService = new WechatAuthorizeService();
            _folderService = new FolderService();
            base.OnInitialized(e);
        }

        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The 32-hex-digit token identifies this login attempt to the service and is handed to
            // every poll as the timer state.
            string tokenSeed = Guid.NewGuid().ToString("N");
            string codeText = string.Format(ApplicationParameter.WechatUrl, tokenSeed);
            string logoName = "logo.ico";
            string codePath = System.IO.Path.Combine(_folderService.GetImageFolder(), "tmpQRCode.png");

            // An older code image is removed before the new one is written to the same path.
            if (System.IO.File.Exists(codePath))
            {
                System.IO.File.Delete(codePath);
            }

            QRCodeHelper.Generate(codeText, logoName, codePath, ImageFormat.Png);

            // The image is decoded from memory, so the file is not held open and can be deleted
            // and rewritten on the next load.
            BitmapImage bitmap = ReadImageFromFile(codePath);
            this.img.Source = bitmap;


            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += new EventHandler(Timer_Tick);
            _timer.Start();



            _isUnloaded = false;
            // The first poll fires one second after load; the period matters little because each
            // tick disposes the timer before it polls.
            _serviceTimer = new Timer(ServiceTimer_Tick, tokenSeed, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Count of countdown ticks since the timer started; nothing on this page resets it.
        /// </summary>
        private int coundownSecond = 0;

        private void Timer_Tick(object sender, EventArgs e)
        {
            coundownSecond++;
            // Example: the first tick gives 89 seconds left, and the 90th gives 0, which stops the
            // countdown and raises RefreshClicked instead of updating the text.
            int secondsLeft = 90 - coundownSecond;
            if (secondsLeft == 0)
            {
                _timer.Stop();
                _timer = null;

                RefreshClicked(this, new EventArgs());
            }
            else
            {
                // The label is built from two localized resource strings placed around the
                // remaining seconds.
                tbl.Text = (TryFindResource("WechatScan1") as string) + secondsLeft + TryFindResource("WechatScan2");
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

            // Disposing the timer before the request means a slow request cannot overlap a second
            // tick; polling resumes only through RestartServiceTimer.
            _serviceTimer?.Dispose();
            _serviceTimer = null;
            try
            {
                var responseTask = _wechatAuthorizeService.GetAuthorizeResult(tokenSeed);
                // Waits at most 6 seconds. A faulted or unfinished request is polled again a second
                // later, until the page is unloaded.
                try
                {
                    // Wait returns after 6 seconds even if the request has not finished; an
                    // unfinished task then fails the status check below and is polled again.
                    responseTask.Wait(6000);
                }
                catch (AggregateException)
                {
                }
                // Checked after the wait, so a result that arrives after unload is dropped and no
                // timer is restarted.
                if (_isUnloaded)
                {
                    return;
                }
                if (responseTask.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
                {
                    RestartServiceTimer(tokenSeed);
                    return;
                }

                var restResponse = responseTask.Result;
                if (restResponse == null)
                {
                    RestartServiceTimer(tokenSeed);
                    return;
                }

                if (responseTask.Exception == null)
                {
                    var response = restResponse.Data;

                    // Empty Data means the scan is not authorized yet, so polling continues.
                    if (!string.IsNullOrEmpty(response.Data))
                    {
                        var wechatUserInfo = JsonHelper.DeserializeJsonToObject<WechatUserInfo>(response.Data);
                        // Application.Properties.Add throws on an existing key, hence the removal
                        // first; the scan result page reads both entries.
                        if (System.Windows.Application.Current.Properties.Contains("wechatUserInfo"))
                        {
                            System.Windows.Application.Current.Properties.Remove("wechatUserInfo");
                        }
                        System.Windows.Application.Current.Properties.Add("wechatUserInfo", wechatUserInfo);

                        if (System.Windows.Application.Current.Properties.Contains("tokenSeed"))
                        {
                            System.Windows.Application.Current.Properties.Remove("tokenSeed");
                        }
                        System.Windows.Application.Current.Properties.Add("tokenSeed", tokenSeed);

                        // No timer is restarted here, so polling ends once the next page is
                        // requested.
                        NextClicked(this, new EventArgs());
                    }
                    else
                    {
                        RestartServiceTimer(tokenSeed);
                        return;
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
        /// Reads the whole file into a byte array and decodes the image from a MemoryStream, so the
        /// file handle is closed when the method returns.
        /// </summary>
        private BitmapImage ReadImageFromFile(string filePath)
        {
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

        private void CNavPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Set first, so an in-flight poll sees it after its wait and returns.
            _isUnloaded = true;
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }

            // Taking the same lock as RestartServiceTimer means a restart racing with unload
            // either finishes before the disposal or sees the flag and does nothing.
            lock (_timerLock)
            {
                if (_serviceTimer != null)
                {
                    _serviceTimer.Dispose();
                    _serviceTimer = null;
                }
            }
        }

        /// <summary>
        /// Creates a fresh one-second poll timer for the same token, unless the page has been
        /// unloaded.
        /// </summary>
        private void RestartServiceTimer(string tokenSeed)
        {
            lock (_timerLock)
            {
                if (!_isUnloaded)
                {
                    _serviceTimer = new Timer(ServiceTimer_Tick, tokenSeed, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                }
            }
        }
    }
}
