/*
 * Hosts the updater window. The dictionary constructor decides whether this is a SIM update, loads
 * language resources, creates an UpdateWorker and an UpdateContext bound as DataContext, hooks
 * four worker events and picks a background image by language and region. The Loaded handler then
 * starts the worker, and its events reach the window through the handlers below. Handlers that
 * touch controls or show dialogs go through Dispatcher.Invoke, which blocks the raising thread
 * until the UI work finishes, so answers written into event args are in place when the event
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Reflection;
using LANTAVO.Desktop.Components.Core;
using System.Resources;
using System.Threading;
using LANTAVO.Destop.Update.V2.Views;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Threading;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Update.V2.Utils;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Update.V2
{
    /// <summary>
    /// MainWindow.
    /// </summary>
    public partial class MainWindow : CWindow
    {
        /// <summary>
        /// Created in the dictionary constructor with the startup arguments and started in
        /// CWindow_Loaded.
        /// </summary>
        private UpdateWorker _worker;
        /// <summary>
        /// Becomes the DataContext; ProcessChanged writes progress into it.
        /// </summary>
        private UpdateContext _updateContext;
        /// <summary>
        /// Cache for IsWin7Sp1Later; null means the OS version has not been checked yet.
        /// </summary>
        private bool? _isWin7Sp1Later = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Uses the same non-SIM background that the other constructor picks for zh-CN with
            // region CN; a failed load leaves Source null.
            imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_cn.png");
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        /// <param name="additionalArgs">更多参数</param>
        public MainWindow(Dictionary<string, string> additionalArgs)
        {
            // Directory of the running executable; ProductConfig.xml is looked up one level above
            // it.
            var curDirectory = new FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).DirectoryName;
            // A SIM key passed by the caller wins; otherwise ProductConfig.xml decides. When the
            // caller passed a dictionary, the added key lands in that same object.
            if (additionalArgs == null || !additionalArgs.ContainsKey("SIM"))
            {
                if (additionalArgs == null)
                {
                    additionalArgs = new Dictionary<string, string>();
                }
                string fProductConfig = System.IO.Path.Combine(curDirectory, "..", "ProductConfig.xml");
                // Gives empty text when the file or the ProductType element is missing; malformed
                // XML makes Load throw out of this constructor.
                var sProductType = GetProductInfo(fProductConfig, "ProductType");
                if (!string.IsNullOrEmpty(sProductType)) 
                {
                    if (sProductType == "SIM") 
                    {
                        additionalArgs.Add("SIM", "true");
                    }
                }

            }

            // Only the presence of the key counts, so SIM=false from the caller still selects a
            // SIM update.
            bool simUpdate = additionalArgs != null && additionalArgs.ContainsKey("SIM");

            string language;
            string serviceRegion;
            // A SIM update reads its own shell config and loads the Update assembly's resources
            // under the suffixed name, e.g. "zh-CN_SIM", while the core assemblies use the plain
            // name.
            if (simUpdate) 
            {
                ZentelixShellConfig dc = this.InitZentelixShellConfig();
                language = dc.Language;
                serviceRegion = dc.ServiceRegion;
                LoadLanguageHelper.TryLoadCurrentLanguage(language, new string[] { "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core" });
                LoadLanguageHelper.TryLoadCurrentLanguage(language + "_SIM", new string[] { "LANTAVO.Desktop.Update" });
            }
            else
            {
                ShellConfig shellConfig = this.InitShellConfig();
                language = shellConfig.Language;
                serviceRegion = shellConfig.ServiceRegion;
                LoadLanguageHelper.TryLoadCurrentLanguage(language, new string[] { "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core", "LANTAVO.Desktop.Update" });
            }
            // Language resources are loaded before the XAML is built.
            InitializeComponent();
            _worker = new UpdateWorker(additionalArgs);
            _updateContext = new UpdateContext();
            DataContext = _updateContext;
            // Handlers are attached here, before CWindow_Loaded calls Run, so no event from the
            // worker is raised without a listener.
            _worker.ProcessChanged += ProcessChanged;
            _worker.ExceptionHappened += ExceptionHappened;
            _worker.WorkConfirming += WorkConfirming;
            _worker.LocalVersionRetrieved += LocalVersionRetrieved;
            // zh-CN with region CN and zh-TW with region TW get their native image. Other
            // languages with region TW get tw_eng, and every other case gets eng; each has a sim_
            // variant. Example: language en-US, region TW and a SIM update give
            // bg_sim_new_tw_eng.png. All comparisons are exact and case-sensitive.
            if (language == "zh-CN")
            {
                if (serviceRegion == "CN")
                {
                    if (simUpdate)
                    {
                        imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_cn.png");
                    }
                    else
                    {
                        imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_cn.png");
                    }
                }
                else
                {
                    if (simUpdate)
                    {
                        imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_eng.png");
                    }
                    else
                    {
                        imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_eng.png");
                    }
                }
            }
            else if (language == "zh-TW")
            {
                if (serviceRegion == "TW")
                {
                    if (simUpdate)
                    {
                        imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_tw.png");
                    }
                    else
                    {
                        imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_tw.png");
                    }
                }
                else
                {
                    if (simUpdate)
                    {
                        imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_eng.png");
                    }
                    else
                    {
                        imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_eng.png");
                    }
                }
            }
            else if (serviceRegion == "TW")
            {
                if (simUpdate)
                {
                    imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_tw_eng.png");
                }
                else
                {
                    imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_tw_eng.png");
                }
            }
            else
            {
                if (simUpdate)
                {
                    imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_eng.png");
                }
                else
                {
                    imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_eng.png");
                }
            }
        }

        /// <summary>
        /// Reads the shell config and fills each blank field from the local install config.
        /// Language falls back to the thread's culture name, e.g. "zh-CN", and ServiceRegion and
        /// ConnectArea both fall back to InstallArea.
        /// </summary>
        private ShellConfig InitShellConfig()
        {
            ShellConfig config = new ShellConfigService().Read();
            InstallConfig installConfig = new InstallConfigService().ReadLocal();
            if (string.IsNullOrWhiteSpace(config.ProductFolder))
            {
                config.ProductFolder = installConfig.ERPPath;
            }
            if (string.IsNullOrWhiteSpace(config.ConnectArea))
            {
                config.ConnectArea = installConfig.InstallArea;
            }
            if (string.IsNullOrWhiteSpace(config.Language))
            {
                config.Language = Thread.CurrentThread.CurrentCulture.Name;
            }
            if (string.IsNullOrWhiteSpace(config.ServiceRegion))
            {
                config.ServiceRegion = installConfig.InstallArea;
            }
            return config;
        }

        /// <summary>
        /// Applies the same fallbacks as InitShellConfig to the SIM config read by
        /// ZentelixShellConfigService.
        /// </summary>
        private ZentelixShellConfig InitZentelixShellConfig()
        {
            ZentelixShellConfig config = new ZentelixShellConfigService().Read();
            InstallConfig installConfig = new InstallConfigService().ReadLocal();
            if (string.IsNullOrWhiteSpace(config.ProductFolder))
            {
                config.ProductFolder = installConfig.ERPPath;
            }
            if (string.IsNullOrWhiteSpace(config.ConnectArea))
            {
                config.ConnectArea = installConfig.InstallArea;
            }
            if (string.IsNullOrWhiteSpace(config.Language))
            {
                config.Language = Thread.CurrentThread.CurrentCulture.Name;
            }
            if (string.IsNullOrWhiteSpace(config.ServiceRegion))
            {
                config.ServiceRegion = installConfig.InstallArea;
            }
            return config;
        }

        private void ProcessChanged(object sender, WorkProcessEventArgs e)
        {
            // Compares the stage text with the localized "Starting" resource. A match recentres
            // the title and adds 2 to its font size, and the size grows again with every further
            // Starting event.
            if (e.Stage == TryFindResource("Starting") as string)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    textBlockTitle.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    textBlockTitle.Margin = new Thickness(0, 129, 0, 0);
                    textBlockTitle.FontSize += 2;
                }));
                
            }
            // These assignments run on the raising thread, outside the Dispatcher, and each one
            // raises PropertyChanged. Percent is display text, e.g. 45 gives "45%", while
            // PercentValue keeps the number.
            _updateContext.Title = e.Stage;
            _updateContext.PercentValue = e.Percent;
            _updateContext.Percent = e.Percent + "%";
            _updateContext.Message = e.Description;
        }

        private void ExceptionHappened(object sender, WorkExceptionEventArgs e)
        {
            // Invoke waits for the message box to close, so Operation is already Abort when the
            // worker's event call returns.
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(this, e.Message, this.TryFindResource("Error") as string, ScpMessageButtonType.Ok, MessageBoxImage.Error);
                e.Operation = EnumExceptionOperation.Abort;
            }));
        }

        private void WorkConfirming(object sender, WorkConfirmEventArgs e)
        {
            // Confirmed is true only when the box returns Yes; any other result sets false. The
            // Countdown case uses the overload that takes the flag first.
            Dispatcher.Invoke(new Action(() =>
            {
                if (e.Countdown) //二次下载确认
                {
                    if (ScpMessageBox.Show(e.Countdown, e.Message, this.TryFindResource("Mark") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        e.Confirmed = true;
                    }
                    else
                    {
                        e.Confirmed = false;
                    }
                }
                else
                {
                    if (ScpMessageBox.Show(e.Message, this.TryFindResource("Mark") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        e.Confirmed = true;
                    }
                    else
                    {
                        e.Confirmed = false;
                    }
                }
            }));
        }

        private void LocalVersionRetrieved(object sender, LocalVersionRetrieveEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // If the CurrentVersion resource is missing, TryFindResource gives null and the
                // text shows only the version.
                textBlockVersion.Text = (this.TryFindResource("CurrentVersion") as string) + e.Version;
            }));
        }

        #region 方法:加载内嵌资源图片
        /// <summary>
        /// 加载内嵌资源图片
        /// </summary>
        /// <param name="embeddedResource">内嵌资源名称，如：SCP.Desktop.Update.V2.Resources.bg_new_cn.png</param>
        /// <returns>图片</returns>
        public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            // Any failure, such as a resource name that is not in the assembly, is caught and
            // returns null instead of throwing.
            BitmapImage image = null;
            try
            {
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                image.EndInit();
            }
            catch
            {
                image = null;
            }
            return image;
        }
        #endregion

        private void CWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so other buttons return early.
            if(e.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return;
            }
            DragMove();
        }

        private void CWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the update once the window has loaded, after the constructor has attached
            // every handler.
            _worker.Run();
        }

        string GetProductInfo(string fileName, string nodeName)
        {

            // Returns the inner text of the named element, or empty when the file or the element
            // is missing.
            if (File.Exists(fileName))
            {
                var xdoc = new System.Xml.XmlDocument();
                // With no resolver, DTDs or external entities the file refers to are not fetched.
                xdoc.XmlResolver = null;
                xdoc.Load(fileName);
                // Descendant search, e.g. "//ProductType", returns the first element with that
                // name anywhere in the document.
                var node = xdoc.SelectSingleNode("//" + nodeName);
                return node == null ? string.Empty : node.InnerText;
            }
            return string.Empty;
        }

        private bool IsWin7Sp1Later
        {
            get
            {
                // Computed once and then cached. Version 6.1 needs build 7601 or higher, and 6.2
                // and up or a major above 6 pass: 6.1.7600 gives false, 6.1.7601 gives true.
                if (!_isWin7Sp1Later.HasValue)
                {
                    if ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 1) && (Environment.OSVersion.Version.Build >= 7601))
                    {
                        _isWin7Sp1Later = true;
                    }
                    else if ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor >= 2))
                    {
                        _isWin7Sp1Later = true;
                    }
                    else if (Environment.OSVersion.Version.Major > 6)
                    {
                        _isWin7Sp1Later = true;
                    } 
                    else
                    {
                        _isWin7Sp1Later = false;
                    }
                }
                return _isWin7Sp1Later.Value;
            }
        }
        private static bool CheckFor46DotVersion()
        {
            // Opens the NDP v4 Full key in the 32-bit registry view of the local machine hive.
            using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                // A missing Release value converts to 0 and returns false; only values at or above
                // 393295 return true.
                int releaseKey = Convert.ToInt32(ndpKey.GetValue("Release"));
                if (releaseKey >= 393295)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
