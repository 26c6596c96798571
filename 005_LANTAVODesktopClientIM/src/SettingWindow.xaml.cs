/*
 * Backs a settings window that reads the shell configuration when the window loads and then shows
 * the maximum connection count, a start-with-Windows switch, the time zone, and server-loaded
 * lists of languages and service regions. The window attaches the language and region selection
 * handlers only after it has set an initial selection from the stored config. Each handler pushes
 * the change to the server when logged in, or to the local session when not, before writing
 * `_config` and raising `LanguageChanged` or `ServiceRegionChanged`. A changed connection count is
 * sent when the window closes. The autostart checkbox writes or deletes a machine-wide Run
 * registry value.
 */
using Microsoft.Win32;

using RestSharp;

using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Language;
using LANTAVO.Desktop.RestfulService.ServiceRegion;
using LANTAVO.Desktop.WPF.Utility;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LANTAVO.Desktop.Client.IM
{
    /// <summary>
    /// SettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SettingWindow : WindowBase
    {
        /// <summary>
        /// Starting connection count passed in by the caller, shown in the text box and compared
        /// with the box text on close to decide whether to send an update.
        /// </summary>
        private int _maxConnection;
        /// <summary>
        /// Flag from the caller; only the exact value "Y" enables editing of the connection count,
        /// so "y" or null leaves the box disabled.
        /// </summary>
        private string _modifiable;

        /// <summary>
        /// Created and read in `WindowBase_Loaded`, so the selection handlers and the list loaders
        /// depend on Loaded having run first.
        /// </summary>
        private IZentelixShellConfigService _shellConfigService;
        /// <summary>
        /// Shell config shared by both selection handlers: its `Language` and `ServiceRegion` are
        /// the "previous value" each handler compares against, and they are updated and written
        /// back only after a change succeeds.
        /// </summary>
        private ZentelixShellConfig _config;

        /// <summary>
        /// Raised after a language change has been accepted, persisted to the config file and
        /// applied to the loaded resources.
        /// </summary>
        public EventHandler LanguageChanged;
        /// <summary>
        /// Raised only after the region change passed confirmation, sub-process shutdown, the
        /// update call and the config write.
        /// </summary>
        public EventHandler ServiceRegionChanged;

        //开机自启动对应的注册表数据
        private const string WINDOWS_AUTORUN_REGISTRYKEY = "SIM";

        /// <summary>
        /// Folder name resolved one level above the application base directory when building the
        /// autostart command.
        /// </summary>
        private const string UPDATE_FLODER_NAME = "Update";
        /// <summary>
        /// Executable that the autostart registry value launches; autostart can only be enabled
        /// when this file exists.
        /// </summary>
        private const string UPDATE_FILENAME = "LANTAVO.Desktop.Update.exe";

        /// <summary>
        /// Source name used on every log entry written from this window.
        /// </summary>
        private const string LOG_NAME = "SettingWindow";

        /// <summary>
        /// Backing field for the lazily created user service.
        /// </summary>
        private IUserService _userSrv;

        /// <summary>
        /// Creates the `UserService` on first access and reuses it afterwards, so the language,
        /// region and connection-count calls share one instance.
        /// </summary>
        private IUserService UserSrv
        {
            get
            {
                if (_userSrv == null)
                {
                    _userSrv = new UserService();
                }

                return _userSrv;
            }
        }

        /// <summary>
        /// Cached Run key path, filled on the first read of `WindowsAutoRunRegistryPath`.
        /// </summary>
        private string _windowsAutoRunRegistryPath;

        /// <summary>
        /// Chooses the Run subkey under HKLM that autostart reads, writes and deletes. The result
        /// is computed once and then served from the cache.
        /// </summary>
        private string WindowsAutoRunRegistryPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_windowsAutoRunRegistryPath))
                {
                    // On a 64-bit OS the value is kept under the WOW6432Node view of the Run key;
                    // on 32-bit systems the plain Run key is used.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        _windowsAutoRunRegistryPath = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run";
                    }
                    else
                    {
                        _windowsAutoRunRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
                    }
                }

                return _windowsAutoRunRegistryPath;
            }
        }

        /// <summary>
        /// Builds the XAML controls; the controls are filled in later by the Loaded handler, not
        /// here.
        /// </summary>
        public SettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist, and only stores the
        /// values; they are applied to the UI in `WindowBase_Loaded`.
        /// </summary>
        public SettingWindow(int maxConnection, string modifiable)
            : this()
        {
            _maxConnection = maxConnection;
            _modifiable = modifiable;
        }

        /// <summary>
        /// Fills every section of the window. The two list loads are asynchronous, so this method
        /// returns before the language and region combos are populated or have handlers attached.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            SubTitle = "";

            // The config must be read before the list loaders run, because their callbacks read
            // `_config.Language` and `_config.ServiceRegion` to pick the initial selection.
            _shellConfigService = new ZentelixShellConfigService();
            _config = _shellConfigService.Read();

            // The box is filled from the constructor value, so with the parameterless constructor
            // it shows "0".
            tbMaxConnection.Text = _maxConnection.ToString();
            // modifiable == y 表示可修正最大連接數
            tbMaxConnection.IsEnabled = (_modifiable == "Y");

            // 設置選中狀態
            object obj;
            // If the registry read fails, the checkbox keeps its XAML default; when the read
            // succeeds, a missing or blank value counts as unchecked.
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(WINDOWS_AUTORUN_REGISTRYKEY, out obj, WindowsAutoRunRegistryPath))
            {
                chkAutoStart.IsChecked = !string.IsNullOrWhiteSpace(obj == null ? null : obj.ToString());
            }

            // Both lists load asynchronously and independently; their callbacks update the UI
            // through the dispatcher.
            LoadLanguageList();
            LoadServiceRegionList();

            // 加载用户时区（系统级）
            string displayValue = ApplicationContext.Current.TimeZone.DisplayName;
            // The time zone is shown as a single fixed entry taken from the application context,
            // so the combo offers no real choice.
            comTimeZone.Items.Add(displayValue);
            comTimeZone.SelectedIndex = 0;
            comTimeZone.ToolTip = displayValue;
            // Keeps the full time zone name readable as a tooltip even when the combo is disabled.
            ToolTipService.SetShowOnDisabled(comTimeZone, true);
        }

        #region 语言

        /// <summary>
        /// Requests the language list with the current access token and binds it to `comLanguage`
        /// on the UI thread. A null response, a code other than "0", or an empty list is logged and
        /// leaves the combo unbound and without a selection handler.
        /// </summary>
        private void LoadLanguageList()
        {
            ILanguageService languageSrv = new LanguageService();
            List<LanguageInfo> languageList = null;
            // `Execute` starts the request without waiting, so the response and error lambdas run
            // later and must marshal UI work through `Dispatcher.Invoke`.
            new AsyncRequestExecuter<LanguageResponse>()
                .ConfigureRequest(languageSrv.GetLanguageList(ApplicationContext.Current.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    var code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, code is " + code, res.ErrMsg);
                        return;
                    }

                    languageList = res.LanguageInfoList;
                    if (languageList == null || languageList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get language list fail, language list is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    // All combo changes happen inside the dispatcher call because the response
                    // handler is not assumed to be on the UI thread.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        comLanguage.ItemsSource = languageList;
                        comLanguage.SelectedValuePath = "Language";
                        comLanguage.DisplayMemberPath = "DisplayName";

                        // 设置默认选中项
                        string currentLanguage = this._config.Language;
                        if (!string.IsNullOrEmpty(currentLanguage))
                        {
                            // When the stored language is not in the list, the user is warned and
                            // the first entry is selected instead.
                            if (!CheckLanguageCurrentItem(languageList, currentLanguage))
                            {
                                ScpMessageBox.Show(TryFindResource("LanguageListValueNotExist") as string, MessageBoxImage.Exclamation);

                                // The handler is attached before `SelectedIndex = 0`, so that
                                // selection runs `comLanguage_SelectionChanged` and pushes and
                                // persists the first language. For example, a stored "fr" missing
                                // from a list starting with "en" makes "en" the saved language.
                                comLanguage.SelectionChanged += comLanguage_SelectionChanged;
                                comLanguage.SelectedIndex = 0;
                                return;
                            }

                            // Setting the stored value before attaching the handler means this
                            // initial selection does not trigger an update or a config write.
                            comLanguage.SelectedValue = currentLanguage;
                            comLanguage.SelectionChanged += comLanguage_SelectionChanged;
                        }
                    }));
                })
                .Error(response =>
                {
                    // The error detail logged is the exception text, if any, followed by the raw
                    // response content.
                    string errorMsg;
                    var stringBuilder = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        stringBuilder.AppendLine(exception.ToString());
                    }
                    stringBuilder.Append(response.Content);

                    // `TryAnalysisGeneralError` supplies the message when it can interpret the
                    // response; otherwise the generic resource "LanguageListLoadFail" is used.
                    if (!response.TryAnalysisGeneralError(out errorMsg, this.TryFindResource("LoadLanguageList") as string))
                    {
                        errorMsg = this.TryFindResource("LanguageListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, stringBuilder.ToString());

                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Linear scan for an exact, case-sensitive match of `LanguageInfo.Language`; returns false
        /// for an empty list.
        /// </summary>
        private bool CheckLanguageCurrentItem(List<LanguageInfo> languageInfoList, string currentLanguage)
        {
            foreach (var languageInfo in languageInfoList)
            {
                if (languageInfo.Language == currentLanguage)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies a newly chosen language. It returns early when nothing is selected, the value
        /// equals the stored language, or it is blank. The same guard ends the re-entry caused by
        /// the revert below, because the reverted value equals `_config.Language`.
        /// </summary>
        private void comLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string preValue = this._config.Language;
            object currentValue_obj = comLanguage.SelectedValue;
            string currentValue;

            if (currentValue_obj == null || preValue == currentValue_obj.ToString() ||
                string.IsNullOrWhiteSpace(currentValue = currentValue_obj.ToString()))
            {
                return;
            }

            // `UpdateLanguage` blocks until the request completes. On failure it has already shown
            // an error, so this method only restores the previous selection.
            if (!UpdateLanguage(currentValue))
            {
                comLanguage.SelectedValue = preValue;
                return;
            }

            // The config file is written only after the session or server update succeeded, so the
            // file never records a language that was rejected.
            _config.Language = currentValue;
            _shellConfigService.Write(_config);

            // Resources are reloaded before `LanguageChanged` fires, so listeners see the new
            // language strings.
            SwitchLanguage(currentValue);

            if (LanguageChanged != null)
            {
                LanguageChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns true when the language was accepted. When logged out, only the local session is
        /// changed. When logged in, the server is called synchronously and the session is updated
        /// only on a non-null response.
        /// </summary>
        private bool UpdateLanguage(string language)
        {
            var applicationContext = ApplicationContext.Current;
            // 未登录情况
            if (!applicationContext.IsLogin)
            {
                // The session is saved under a fixed name, so the choice survives without a server
                // round trip.
                applicationContext.Language = language;
                applicationContext.PersistUserSession("scp_session_zentelix");

                return true;
            }

            // 对服务器发送请求
            bool isSuccess = false;
            // The log line starts with the user id and the requested language, and the failure
            // reason is appended later, e.g. "u1 update language en fail, response is empty.".
            string userId = applicationContext.UserId;
            string errorMsg = string.Empty;
            var sbLogContent = new StringBuilder(userId);

            sbLogContent.Append(" update language ");
            sbLogContent.Append(language);

            // `ExecuteSynch(true)` waits for completion, which is why `isSuccess` can be read
            // right after it. The lambdas communicate only through the captured `isSuccess`,
            // `errorMsg` and `sbLogContent`.
            new AsyncRequestExecuter<int?>()
                .ConfigureRequest(this.UserSrv.SetUserPersonalInfo(applicationContext.AccessToken, applicationContext.UserId, language))
                .UseResponseHander(res =>
                {
                    // A null response is the only failure this handler checks; any non-null `int?`
                    // counts as success, so no response code is examined here.
                    if (res == null)
                    {
                        sbLogContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    applicationContext.Language = language;
                    applicationContext.PersistUserSession("scp_session_zentelix");

                    isSuccess = true;
                })
                .Error(response =>
                {
                    var stringBuilder = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        stringBuilder.AppendLine(exception.ToString());
                    }
                    stringBuilder.Append(response.Content);

                    // This path sets `errorMsg`. The null-response path leaves it empty, and the
                    // finally handler then falls back to "UpdateLanguageFail".
                    if (!response.TryAnalysisGeneralError(out errorMsg, TryFindResource("UpdateLanguage") as string))
                    {
                        errorMsg = TryFindResource("UpdateLanguageFail") as string;
                    }
                    sbLogContent.Append(errorMsg);
                    LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), stringBuilder.ToString());
                })
                .SetFinallyHandler(() =>
                {
                    // The finally handler is the single place that shows the failure to the user,
                    // covering both the null-response and error paths.
                    if (isSuccess)
                    {
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(errorMsg))
                    {
                        errorMsg = TryFindResource("UpdateLanguageFail") as string;
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .ExecuteSynch(true);

            // False when the request failed, which makes the caller restore the previous combo
            // selection.
            return isSuccess;
        }

        /// <summary>
        /// Reloads the language resources of the listed assemblies and then notifies the
        /// application context, so other windows can refresh.
        /// </summary>
        private void SwitchLanguage(string language)
        {
            LoadLanguageHelper.TryLoadCurrentLanguage(
                language,
                "LANTAVO.Desktop.RestfulService"
                , "LANTAVO.Desktop.WPF.Utility"
                , "LANTAVO.Desktop.Core"
                , "LANTAVO.Desktop.Components.Core"
                , "LANTAVO.Desktop.MessageCenter"
                , "LANTAVO.Desktop.Client.Issue"
                , "LANTAVO.Desktop.Components.Core"
                , "LANTAVO.Desktop.Components.Common"
                , "LANTAVO.Desktop.Components.IM"
                , "LANTAVO.Desktop.Components.Notify"
                , "LANTAVO.Desktop.ExportExcel"
                , "LANTAVO.Desktop.Client.IM"
                , "LANTAVO.Desktop.Remote"
                );

            // The region combo is rebound after the event so its display names are re-read from
            // the resources that were just loaded.
            ApplicationContext.Current.RaiseLanguageChanged();

            // 语言重新加载时需要重载ServiceRegion的DisplayValue
            ReloadServiceRegionDisplayValue(comBoServiceRegion.ItemsSource as List<ServiceRegionInfo>, true);
        }

        #endregion

        #region 区域服务器

        /// <summary>
        /// Replaces each region's `RegionDisplayName` with the resource text under its
        /// `DisplayLanguageKey`. A missing or blank resource keeps the old name. With `reLoadItem`
        /// the combo is rebound so it shows the new names.
        /// </summary>
        private void ReloadServiceRegionDisplayValue(List<ServiceRegionInfo> serviceRegionList, bool reLoadItem = false)
        {
            if (serviceRegionList == null)
            {
                return;
            }

            foreach (var item in serviceRegionList)
            {
                var newDisplayValue = TryFindResource(item.DisplayLanguageKey) as string;
                if (!string.IsNullOrWhiteSpace(newDisplayValue))
                {
                    item.RegionDisplayName = newDisplayValue;
                }
            }

            // Rebinding clears the selection; the handler sees a null value and returns early.
            // Restoring the saved value equals `_config.ServiceRegion`, so it also returns without
            // an update.
            if (reLoadItem)
            {
                object selVal = comBoServiceRegion.SelectedValue;

                var itemSource = comBoServiceRegion.ItemsSource;
                comBoServiceRegion.ItemsSource = null;
                comBoServiceRegion.ItemsSource = itemSource;

                comBoServiceRegion.SelectedValue = selVal;
            }
        }

        /// <summary>
        /// Requests the region list (the second argument is fixed at 0), localizes the display
        /// names, binds the combo on the UI thread and selects the stored region. Failures are
        /// logged, and only HTTP-level errors are shown to the user.
        /// </summary>
        private void LoadServiceRegionList()
        {
            IServiceRegionService serviceRegionSrv = new ServiceRegionService();
            List<ServiceRegionInfo> serviceRegionList = null;
            new AsyncRequestExecuter<ServiceRegionResponse>()
                .ConfigureRequest(serviceRegionSrv.GetServiceRegionList(ApplicationContext.Current.AccessToken, 0))
                .UseResponseHander(res =>
                {
                    // 如果是 null
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    var code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, code is " + code, res.ErrMsg);
                        return;
                    }

                    serviceRegionList = res.ServiceRegionInfoList;
                    if (serviceRegionList == null || serviceRegionList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, language list is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    // Names are localized before binding, so the combo first appears with text in
                    // the current language.
                    ReloadServiceRegionDisplayValue(serviceRegionList);

                    Dispatcher.Invoke(new Action(() =>
                    {
                        comBoServiceRegion.ItemsSource = serviceRegionList;
                        comBoServiceRegion.DisplayMemberPath = "RegionDisplayName";
                        comBoServiceRegion.SelectedValuePath = "Region";

                        // 设置默认选中项
                        string currentServiceRegion = this._config.ServiceRegion;
                        if (!string.IsNullOrEmpty(currentServiceRegion))
                        {
                            string defaultServiceRegion = string.Empty;
                            // `defaultServiceRegion` receives the region flagged `IsDefault`,
                            // which is used as the fallback when the stored region is missing.
                            if (!CheckServiceRegionCurrentItem(serviceRegionList, currentServiceRegion, out defaultServiceRegion))
                            {
                                // Attached before the fallback selection, so the selection below
                                // goes through `comBoServiceRegion_SelectionChanged`. That
                                // includes the sub-process confirmation, the server update and the
                                // config write.
                                comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;

                                if (string.IsNullOrWhiteSpace(defaultServiceRegion))
                                {
                                    LogHelper.OperationLog(LOG_NAME, "fix service region fail by default is empty.");
                                    ScpMessageBox.Show(TryFindResource("ServiceRegionValueNotExist") as string, MessageBoxImage.Exclamation);
                                    // With no default flagged, the first list entry becomes the
                                    // selection.
                                    comBoServiceRegion.SelectedIndex = 0;
                                }
                                else
                                {
                                    ScpMessageBox.Show(TryFindResource("ServiceRegionValueNotExist2") as string, MessageBoxImage.Exclamation);
                                    // When a default exists, that region is selected, e.g. stored
                                    // "X" missing and "B" flagged default leads to selecting "B".
                                    comBoServiceRegion.SelectedValue = defaultServiceRegion;
                                }

                                return;
                            }

                            // The stored region is selected before the handler is attached, so
                            // loading does not trigger an update.
                            comBoServiceRegion.SelectedValue = currentServiceRegion;
                            comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;
                        }
                    }));
                })
                .Error(response =>
                {
                    string errorMsg;
                    var stringBuilder = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        stringBuilder.AppendLine(exception.ToString());
                    }
                    stringBuilder.Append(response.Content);

                    if (!response.TryAnalysisGeneralError(out errorMsg, this.TryFindResource("LoadServiceRegionList") as string))
                    {
                        errorMsg = this.TryFindResource("ServiceRegionListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, stringBuilder.ToString());

                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Returns whether `currentServiceRegion` is in the list, and outputs the default region
        /// seen during the scan. Example: [A(default), B] with current B returns true and "A". [A,
        /// B(default)] with current A continues past the match to find "B". With current absent,
        /// the last `IsDefault` entry is output, or null if there is none.
        /// </summary>
        private bool CheckServiceRegionCurrentItem(IList<ServiceRegionInfo> serviceRegionInfoList, string currentServiceRegion, out string defaultServiceRegion)
        {
            bool result = false;
            defaultServiceRegion = null;

            foreach (var serviceRegionInfo in serviceRegionInfoList)
            {
                if (serviceRegionInfo.IsDefault)
                {
                    defaultServiceRegion = serviceRegionInfo.Region;
                }

                if (serviceRegionInfo.Region == currentServiceRegion)
                {
                    result = true;

                    // The scan stops early only when both the match and a default are known;
                    // otherwise it continues to look for a default.
                    if (!string.IsNullOrWhiteSpace(defaultServiceRegion))
                    {
                        return result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies a new region selection: confirm if sub-processes are running, close them, update
        /// the region, then persist and raise `ServiceRegionChanged`. The opening guard drops null,
        /// blank or unchanged values.
        /// </summary>
        private void comBoServiceRegion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string preValue = this._config.ServiceRegion;
            object currentValue_obj = comBoServiceRegion.SelectedValue;
            string currentValue;

            if (currentValue_obj == null || preValue == currentValue_obj.ToString() ||
                string.IsNullOrWhiteSpace(currentValue = currentValue_obj.ToString()))
            {
                return;
            }

            ISubProcessService subSrv = SubProcessService.Instance;
            IList<string> aoTitle;
            StringBuilder titleBuilder = new StringBuilder();
            // The confirmation text is the first resource string, the non-blank titles joined with
            // "，", and then the second resource string.
            bool hasSubProcess = subSrv.TryGetSubProcessTitle(out aoTitle);
            if (hasSubProcess)
            {
                titleBuilder.Append(TryFindResource("SelectServiceRegionInfoMsg1") as string);

                // `first` records whether any non-blank title was appended, so the trailing
                // separator is removed only then. For example, titles "A", "" and "B" give "A，B".
                bool first = false;
                foreach (var title in aoTitle)
                {
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        continue;
                    }

                    first = true;

                    titleBuilder.Append(title);
                    titleBuilder.Append("，");
                }

                if (first)
                {
                    titleBuilder.Remove(titleBuilder.Length - 1, 1);
                }

                titleBuilder.Append(TryFindResource("SelectServiceRegionInfoMsg2") as string);
            }

            // The dialog is shown only when sub-processes exist; without them the change proceeds
            // with no prompt.
            if (hasSubProcess &&
                ScpMessageBox.Show(this, titleBuilder.ToString(), TryFindResource("UpdateServiceRegion") as string,
                        ScpMessageButtonType.OkCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                // Detaching the handler while restoring the old value keeps the revert from
                // re-entering this method.
                comBoServiceRegion.SelectionChanged -= comBoServiceRegion_SelectionChanged;
                comBoServiceRegion.SelectedValue = preValue;
                comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;
                return;
            }

            try
            {
                // Sub-processes are closed before the region update is sent.
                subSrv.CloseAll();
            }
            catch (Exception ex)
            {
                string msg = TryFindResource("SelectProductInfoError") as string;
                ScpMessageBox.Show(this, msg, MessageBoxImage.Error);

                LogHelper.ExceptionLog("Shell", msg, ex);

                // If closing the sub-processes throws, the error is shown and logged, and the
                // window closes without changing the region or the config.
                this.Close();
                return;
            }

            // 更新区域服务器配置
            if (!UpdateServiceRegion(currentValue))
            {
                // `UpdateServiceRegion` has already shown its error here, so only the selection is
                // restored, with the handler detached as above.
                comBoServiceRegion.SelectionChanged -= comBoServiceRegion_SelectionChanged;
                comBoServiceRegion.SelectedValue = preValue;
                comBoServiceRegion.SelectionChanged += comBoServiceRegion_SelectionChanged;
                return;
            }

            // Config is written only after the update succeeded, keeping the file in step with the
            // session or server.
            _config.ServiceRegion = currentValue;

            _shellConfigService.Write(_config);

            if (ServiceRegionChanged != null)
            {
                ServiceRegionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same flow as `UpdateLanguage`, but a logged-in update also requires response code "0". A
        /// null response or another code is logged, and `isSuccess` stays false.
        /// </summary>
        private bool UpdateServiceRegion(string serviceRegion)
        {
            var applicationContext = ApplicationContext.Current;
            // 未登录情况
            if (!applicationContext.IsLogin)
            {
                applicationContext.ServiceRegion = serviceRegion;
                applicationContext.PersistUserSession("scp_session_zentelix");

                return true;
            }

            // 对服务器发送请求
            bool isSuccess = false;
            // The log text begins with the user id and the requested region, and the failure
            // reason is appended in whichever handler runs.
            string userId = applicationContext.UserId;
            string errorMsg = null;
            StringBuilder sbLogContent = new StringBuilder(userId);

            sbLogContent.Append(" update service region ");
            sbLogContent.Append(serviceRegion);
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(this.UserSrv.UpdateUserServiceRegion(userId, serviceRegion, applicationContext.AccessToken))
                .UseResponseHander(res =>
                {
                    // These failure paths leave `errorMsg` null, so the finally handler shows
                    // "UpdateServiceRegionFail".
                    if (res == null)
                    {
                        sbLogContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), new System.Diagnostics.StackTrace().ToString());
                        return;
                    }

                    var code = res.Code;
                    if (code != "0")
                    {
                        sbLogContent.Append(" fail, code is ");
                        sbLogContent.Append(code);
                        LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), res.ErrMsg);
                        return;
                    }

                    applicationContext.ServiceRegion = serviceRegion;
                    applicationContext.PersistUserSession("scp_session_zentelix");

                    isSuccess = true;
                })
                .Error(response =>
                {
                    var stringBuilder = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        stringBuilder.AppendLine(exception.ToString());
                    }
                    stringBuilder.Append(response.Content);

                    if (!response.TryAnalysisGeneralError(out errorMsg, TryFindResource("UpdateServiceRegion") as string))
                    {
                        errorMsg = TryFindResource("UpdateServiceRegionFail") as string;
                    }
                    sbLogContent.Append(errorMsg);
                    LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), stringBuilder.ToString());
                })
                .SetFinallyHandler(() =>
                {
                    // Runs after either handler; it shows a message only for failures, then
                    // `ExecuteSynch(true)` returns so `isSuccess` is final.
                    if (isSuccess)
                    {
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(errorMsg))
                    {
                        errorMsg = TryFindResource("UpdateServiceRegionFail") as string;
                    }

                    Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .ExecuteSynch(true);

            return isSuccess;
        }

        #endregion

        #region 设置项定位

        /// <summary>
        /// Scrolls `v` so the panel matching the chosen category sits near the top. Nothing happens
        /// if no item is selected or no panel with the derived name exists.
        /// </summary>
        private void lbxCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem selcectedItem = lbxCategory.SelectedItem as ListBoxItem;
            if (selcectedItem == null)
            {
                return;
            }
            // The panel name replaces the item name's first two characters with "wp", e.g. an item
            // named "xxAbout" maps to "wpAbout".
            string wrapPanelName = "wp" + selcectedItem.Name.Substring(2);
            WrapPanel currentWrapPanel = this.FindName(wrapPanelName) as WrapPanel;
            if (currentWrapPanel == null)
            {
                return;
            }
            // Transforming the point (0, current offset) from the panel into `v` gives the panel's
            // position plus the current offset. For example, offset 100 with the panel 250 below
            // the top gives 350, and the scroll target is 350 - 40 = 310.
            var currentOffset = v.VerticalOffset;
            var point = new Point(0, currentOffset);
            var panelOffset = currentWrapPanel.TransformToVisual(v).Transform(point);
            v.ScrollToVerticalOffset(panelOffset.Y - 40);
        }

        #endregion

        #region 更改配置
        //保存在设置窗口更改的设置
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            // The connection count is sent only if the box text differs from the starting number
            // as a string, e.g. start 5 with text "05" still sends.
            string maxConnection = tbMaxConnection.Text;
            // set maxConnection
            if (maxConnection != _maxConnection.ToString())
            {
                setTakeOverSum(maxConnection);
            }
        }
        //设置最大连接数
        private void setTakeOverSum(string takeOverSum)
        {
            // Runs the request on the UI thread and shows an error only if the returned object
            // already reports an `Exception` when checked.
            this.Dispatcher.Invoke(new Action(() =>
            {
                var taskAny = UserSrv.SetUserTakeOverSum(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, takeOverSum);
                try
                {
                    if (taskAny.Exception != null)
                    {
                        ScpMessageBox.Show(taskAny.Exception.Message, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                }
            }));
        }
        //最大连接数择允许数字
        private void tbMaxConnection_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing a non-digit, so only digits reach the box through
            // text input.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Empty key handler; it does nothing with the key.
        /// </summary>
        private void tbMaxConnection_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// 是否开机启动
        /// </summary>
        private void chkAutoStart_Click(object sender, RoutedEventArgs e)
        {
            // Checking registers the update executable to run at startup, and unchecking deletes
            // the registry value; both use the same value name and key path.
            if (chkAutoStart.IsChecked == true)
            {
                // Resolves the executable one folder above the base directory, e.g. base
                // "C:\App\Client\" gives "C:\App\Update\LANTAVO.Desktop.Update.exe".
                string updatePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", UPDATE_FLODER_NAME, UPDATE_FILENAME));
                if (!File.Exists(updatePath))
                {
                    StringBuilder sbError = new StringBuilder(TryFindResource("AutoStartSettingError1") as string);
                    sbError.Append(updatePath);
                    sbError.Append(TryFindResource("AutoStartSettingError2"));
                    ScpMessageBox.Show(sbError.ToString(), MessageBoxImage.Information);
                    chkAutoStart.IsChecked = false;
                    return;
                }

                // The path is quoted so spaces in it stay one argument, followed by the fixed
                // "--SIM true" argument.
                var sbStart = new StringBuilder("\"");
                sbStart.Append(updatePath);
                sbStart.Append("\"");
                sbStart.Append(" --SIM true");
                RegistryReadWriteHelper.WriteHKLMCurrentValue(WINDOWS_AUTORUN_REGISTRYKEY, sbStart.ToString(), WindowsAutoRunRegistryPath);
            }
            else
            {
                // Removing the value turns autostart off; `WindowBase_Loaded` then reads it as
                // unchecked.
                RegistryReadWriteHelper.DeleteHKLMCurrentValue(WINDOWS_AUTORUN_REGISTRYKEY, WindowsAutoRunRegistryPath);
            }
        }

        #endregion
    }
}
