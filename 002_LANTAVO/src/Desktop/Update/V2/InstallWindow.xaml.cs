/*
 * Hosts the updater's install progress window, which reads shell and local install configuration
 * to pick a UI language and a background image, then hands the command-line arguments to an
 * InstallWorker. The window binds to an UpdateContext; the worker's progress callbacks write
 * stage, percentage and message into it, and its error callback shows a modal error box. The
 * presence of a SIM key in the arguments switches to the Zentelix config service, the "_SIM"
 * language dictionary and the bg_sim_ images. The worker is started only when the window's Loaded
 * event fires.
 */
using Zentelix.Mars.AutoUpdate;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using log4net;
using System.Reflection;

namespace LANTAVO.Desktop.Update.V2
{
    /// <summary>
    /// InstallWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InstallWindow : CWindow
    {
        /// <summary>
        /// Created only by the argument constructor and started from CWindow_Loaded.
        /// </summary>
        private InstallWorker _worker;
        /// <summary>
        /// Assigned as DataContext, so values written by ProcessChanged reach the bound controls.
        /// </summary>
        UpdateContext _updateContext; 

        /// <summary>
        /// Sets only the background image; it creates no worker and no data context.
        /// </summary>
        public InstallWindow()
        {
            InitializeComponent();
            this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_cn.jpg");
        }

        public InstallWindow(Dictionary<string, string> additionalArgs)
        {
            // Only the presence of the SIM key matters; its value is never read.
            bool simUpdate = (additionalArgs != null && additionalArgs.ContainsKey("SIM"));
            string language;
            string region;
            if (simUpdate)
            {
                ZentelixShellConfig shellConfig = InitZentelixShellConfig();
                language = shellConfig.Language;
                region = shellConfig.ServiceRegion;
                // In SIM mode the Update assembly's strings load from a separate "_SIM"
                // dictionary, e.g. "zh-CN" loads "zh-CN_SIM", while core and component strings use
                // the plain language.
                LoadLanguageHelper.TryLoadCurrentLanguage(language, new string[] { "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core" });
                LoadLanguageHelper.TryLoadCurrentLanguage(language + "_" + "SIM", new string[] { "LANTAVO.Desktop.Update" });
            }
            else
            {
                ShellConfig shellConfig = InitShellConfig();
                language = shellConfig.Language;
                region = shellConfig.ServiceRegion;
                LoadLanguageHelper.TryLoadCurrentLanguage(language, new string[] { "LANTAVO.Desktop.Core", "LANTAVO.Desktop.Components.Core", "LANTAVO.Desktop.Update" });
            }

            // Language dictionaries are loaded before the window is built and before the worker is
            // created, so strings later fetched through TryFindResource resolve in the chosen
            // language.
            InitializeComponent();
            _updateContext = new UpdateContext();
            this.DataContext = _updateContext;
            _worker = new InstallWorker(additionalArgs);
            // The worker invokes both handlers from a thread-pool task, not from the UI thread.
            _worker.ProcessChanged += new EventHandler<WorkProcessEventArgs>(ProcessChanged);
            _worker.ExceptionHappened += new EventHandler<WorkExceptionEventArgs>(ExceptionHappened);

            // Background choice: zh-CN with region CN gives the cn image, zh-TW with region TW
            // gives tw, any other language with region TW gives tw_eng, and every other
            // combination gives eng; SIM mode swaps in the bg_sim_ variant. For example, "en-US"
            // with region "TW" and no SIM key gives bg_new_tw_eng.png.
            if (language == "zh-CN")
            {
                if (region == "CN")
                {
                    if (simUpdate)
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_cn.png");
                    }
                    else
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_cn.png");
                    }
                }
                else
                {
                    if (simUpdate)
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_eng.png");
                    }
                    else
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_eng.png");
                    }
                }
            }
            else if (language == "zh-TW")
            {
                if (region == "TW")
                {
                    if (simUpdate)
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_tw.png");
                    }
                    else
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_tw.png");
                    }
                }
                else
                {
                    if (simUpdate)
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_eng.png");
                    }
                    else
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_eng.png");
                    }
                }
            }
            else
            {
                if (region == "TW")
                {
                    if (simUpdate)
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_tw_eng.png");
                    }
                    else
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_tw_eng.png");
                    }
                }
                else
                {
                    if (simUpdate)
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_sim_new_eng.png");
                    }
                    else
                    {
                        this.imgBackground.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.bg_new_eng.png");
                    }
                }
            }
        }
        /// <summary>
        /// Reads the shell config and fills blank fields from the local install config:
        /// ProductFolder from ERPPath and ConnectArea from InstallArea.
        /// </summary>
        private ShellConfig InitShellConfig()
        {
            ShellConfig shellConfig = new ShellConfigService().Read();

            InstallConfig installConfig = new InstallConfigService().ReadLocal();
            if (string.IsNullOrWhiteSpace(shellConfig.ProductFolder))
            {
                shellConfig.ProductFolder = installConfig.ERPPath;
            }
            if (string.IsNullOrWhiteSpace(shellConfig.ConnectArea))
            {
                shellConfig.ConnectArea  = installConfig.InstallArea;
            }

            if (string.IsNullOrWhiteSpace(shellConfig.Language ))
            {
                // A blank language falls back to the current thread culture name, such as "en-US",
                // which then drives the dictionary and image choices.
                shellConfig.Language =System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            return shellConfig;
        }
        
        /// <summary>
        /// Same fallbacks as InitShellConfig, applied to the config read through the Zentelix
        /// service.
        /// </summary>
        private ZentelixShellConfig InitZentelixShellConfig()
        {
            ZentelixShellConfig shellConfig = new ZentelixShellConfigService().Read();

            InstallConfig installConfig = new InstallConfigService().ReadLocal();
            if (string.IsNullOrWhiteSpace(shellConfig.ProductFolder))
            {
                shellConfig.ProductFolder = installConfig.ERPPath;
            }
            if (string.IsNullOrWhiteSpace(shellConfig.ConnectArea))
            {
                shellConfig.ConnectArea = installConfig.InstallArea;
            }

            if (string.IsNullOrWhiteSpace(shellConfig.Language))
            {
                shellConfig.Language = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            return shellConfig;
        }

       
        /// <summary>
        /// 更新界面上显示的安装进度
        /// </summary>
        private void ProcessChanged(object sender, WorkProcessEventArgs e)
        {
            _updateContext.Title = e.Stage;
            // PercentValue keeps the number for the progress bar, while Percent holds display
            // text, e.g. 30 becomes "30%".
            _updateContext.PercentValue = e.Percent;
            _updateContext.Percent = e.Percent + "%";
            _updateContext.Message = e.Description;
        }

        /// <summary>
        /// 处理安装过程中出现的异常
        /// </summary>
        private void ExceptionHappened(object sender, WorkExceptionEventArgs e)
        {
            // Invoke blocks the worker's thread until the message box closes, so the worker shuts
            // the application down only after the user dismisses each error.
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(this, e.Message, this.TryFindResource("Error") as string, ScpMessageButtonType.OK, MessageBoxImage.Error);
                // Set before Invoke returns, so the flag is visible to the caller once the handler
                // finishes.
                e.Operation = EnumExceptionOperation.Abort;
            }));
        }

        /// <summary>
        /// Loads an embedded resource image and converts it into a BitmapImage.
        /// </summary>
        /// <param name="embeddedResource">
        /// full path and name of the file within the assembly; (e.g. "MyAssembly.MyFolder.MyFile.jpg")
        /// </param>
        /// <returns>
        /// BitmapImage or null if exception occurs
        /// </returns>
        public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            // Returns null on any failure, which leaves the background empty rather than failing
            // window construction.
            BitmapImage inlineImage = null;
            try
            {
                // Get the embedded resource from the the Assembly Manifest and load it into a BitmapImage
                inlineImage = new BitmapImage();
                inlineImage.BeginInit();
                // Names are looked up in the assembly containing this code; an unknown name yields
                // a null stream, EndInit then throws, and the catch turns that into null.
                inlineImage.StreamSource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                inlineImage.EndInit();
            }
            catch { inlineImage = null; }
            return inlineImage;
        }

        private void CWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if (e.ChangedButton != MouseButton.Left) return;
            this.DragMove();
        }

        private void CWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Starting here, after the window is shown, lets the first progress stage appear on
            // screen.
            _worker.Run();
        }
    }
}
