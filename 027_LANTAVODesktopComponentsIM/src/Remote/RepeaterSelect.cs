/*
 * Shows a dialog where the user picks a repeater area and a VNC start mode, then saves both
 * choices. The constructor reads the shell config first, because both Load_ methods read it. It
 * then builds two radio-button groups, checking the buttons that match Repeater and StartMode.
 * Clicking a button updates the matching property. OK writes both values to the shell config. If
 * the start mode differs from the system config, OK also warns when the remote service has VNC
 * ids, then saves the system config.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Components.IM.Utils;
using LANTAVO.Desktop.Remote;

namespace LANTAVO.Desktop.Components.IM.Remote
{
    public partial class RepeaterSelect : WindowBase
    {
        /// <summary>
        /// The selected repeater key. Load_RepeaterItem sets it, Rdo_Click changes it, and
        /// btnOK_Click stores it as config.RepeaterArea.
        /// </summary>
        public int Repeater { get { return _repeater; } set { _repeater = value; } }
        private int _repeater = 0;

        /// <summary>
        /// The selected start mode. It stays false unless Load_StartItem or Rdo1_Click sets it.
        /// </summary>
        public bool StartMode { get { return _startMode; } set { _startMode = value; } }
        private bool _startMode = false;
        private ShellConfig config;
        LANTAVO.Desktop.Core.Configuration.IShellConfigService shellconfigService = new ShellConfigService();
        public RepeaterSelect()
        {

            InitializeComponent();
            // Must run before the two Load_ calls, since Load_RepeaterItem reads config without a
            // null check.
            config = shellconfigService.Read();
            Load_RepeaterItem();
            Load_StartItem();
        }

        IRemoteService _remoteSrv;
        /// <summary>
        /// Fetches the current user's remote service on first access and keeps it in _remoteSrv for
        /// later calls.
        /// </summary>
        private IRemoteService RemoteSrv { get { return _remoteSrv = (_remoteSrv ?? RemoteServiceManager.GetInstance().GetRemoteService(ApplicationContext.Current.UserId)); } }

        private void Load_RepeaterItem()
        { 
            panelRepeater.Children.Clear();

            // Keys 0, 3, 4 and 5 belong to regions TW, VN, MY and TH. A saved key tied to a
            // different region is replaced by the current region's key. For example, RepeaterArea
            // 3 with region TW gives Repeater 0. If the region is none of the four, the saved
            // value is kept.
            if ((config.RepeaterArea == 0 && config.ServiceRegion != "TW") || (config.RepeaterArea == 3 && config.ServiceRegion != "VN")
                || (config.RepeaterArea == 4 && config.ServiceRegion != "MY") ||
                (config.RepeaterArea == 5 && config.ServiceRegion != "TH"))
            {
                if (config.ServiceRegion == "TW")
                {
                    Repeater = 0;
                }
                else if (config.ServiceRegion == "VN")
                {
                    Repeater = 3;
                }
                // 东南亚也要添加马来做新的中继
                else if (config.ServiceRegion == "MY")
                {
                    Repeater = 4;
                }
                // 东南亚添加泰国
                else if (config.ServiceRegion == "TH")
                {
                    Repeater = 5;
                }
                else
                {
                    Repeater = config.RepeaterArea;
                }
            }
            else
            {
                Repeater = config.RepeaterArea;
            }

            // Uses the same key-to-region pairing as above. Each region-bound key is listed only
            // for its own region, and all other keys are always listed.
            foreach (KeyValuePair<int, string> item in RepeaterUtil.RepeaterItems)
            {
                if (item.Key == 0 && config.ServiceRegion != "TW")
                {
                    continue;
                }
                if (item.Key == 3 && config.ServiceRegion != "VN")
                {
                    continue;
                }
                if (item.Key == 4 && config.ServiceRegion != "MY")
                {
                    continue;
                }
                if (item.Key == 5 && config.ServiceRegion != "TH")
                {
                    continue;
                }
                panelRepeater.Children.Add(CreateRepeaterRadioButton(item));
            }

            // 列表靠左有点特殊
            if ("th-TH".Equals(config.Language))
            {
                // th-TH uses the same offsets as the default branch below.
                panelRepeater.Margin = new Thickness(35, 0, 0, 0);
                panelStartMode.Margin = new Thickness(35, 0, 0, 0);
                tbStartMode.Margin = new Thickness(50, 0, 0, 0);
                tbRepeaterTitle.Margin = new Thickness(50, 0, 0, 0);
            }
            else if ("en-US".Equals(config.Language))
            {
                panelRepeater.Margin = new Thickness(15, 0, 0, 0);
                panelStartMode.Margin = new Thickness(15, 0, 0, 0);
                tbStartMode.Margin = new Thickness(25, 0, 0, 0);
                tbRepeaterTitle.Margin = new Thickness(25, 0, 0, 0);
            }
            else if ("vi-VN".Equals(config.Language))
            {
                // vi-VN removes the panel indent and uses the smallest title indent.
                panelRepeater.Margin = new Thickness(0, 0, 0, 0);
                panelStartMode.Margin = new Thickness(0, 0, 0, 0);
                tbStartMode.Margin = new Thickness(15, 0, 0, 0);
                tbRepeaterTitle.Margin = new Thickness(15, 0, 0, 0);
            }
            else
            {
                panelRepeater.Margin = new Thickness(35, 0, 0, 0);
                panelStartMode.Margin = new Thickness(35, 0, 0, 0);
                tbStartMode.Margin = new Thickness(50, 0, 0, 0);
                tbRepeaterTitle.Margin = new Thickness(50, 0, 0, 0);
            }
        }

        private RadioButton CreateRepeaterRadioButton(KeyValuePair<int, string> item)
        {
            RadioButton radio = new RadioButton();
            radio.Margin = new Thickness(15, 10, 0, 0);
            radio.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            radio.GroupName = "RepeaterItems";
            radio.Foreground = new SolidColorBrush(Colors.Black);
            radio.FontSize = 15;
            radio.FontFamily = new FontFamily("Microsoft YaHei,SimSun");
            // item.Value is a resource key. The tooltip uses the same key with "1" appended. A
            // missing resource gives null content or a null tooltip.
            radio.Content = TryFindResource(item.Value.ToString()) as string;
            // Stores the key in Tag so Rdo_Click can read it back.
            radio.Tag = item.Key;
            radio.ToolTip = TryFindResource(item.Value.ToString() + "1") as string;
            radio.Click += new RoutedEventHandler(this.Rdo_Click);
            // Checks the button matching the current Repeater. The shared GroupName keeps at most
            // one button in the group checked.
            if (this.Repeater == item.Key)
            {
                radio.IsChecked = true;
            }
            return radio;
        }

        
        private void Load_StartItem()
        {
            panelStartMode.Children.Clear();
           
            if (SystemConfigManager.Instance.SystemConfig != null||config!=null)
            {
                // Multi-mode is on if either the system config or the shell config enables it.
                // With both null, StartMode keeps its default of false.
                StartMode = (SystemConfigManager.Instance.SystemConfig != null && SystemConfigManager.Instance.SystemConfig.VNCStartByMultiMode) || (config != null && config.VNCStartByMultiMode);
            }

          

            foreach (KeyValuePair<bool, string> item in RepeaterUtil.StartItems)
            {
                panelStartMode.Children.Add(CreateStartRadioButton(item));
            }
        }

        private RadioButton CreateStartRadioButton(KeyValuePair<bool, string> item)
        {
            RadioButton radio = new RadioButton();
            radio.Margin = new Thickness(15, 10, 0, 0);
            radio.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            radio.GroupName = "StartItems";
            radio.Foreground = new SolidColorBrush(Colors.Black);
            radio.FontSize = 15;
            radio.FontFamily = new FontFamily("Microsoft YaHei,SimSun");
            radio.Content = TryFindResource(item.Value.ToString()) as string;
            radio.Tag = item.Key;
            // Only the false option gets the service-mode tooltip.
            if(item.Key==false)
            {
                radio.ToolTip = TryFindResource("VNCModeServiceTip") as string;
            }
            radio.Click += new RoutedEventHandler(this.Rdo1_Click);
            if (this.StartMode == item.Key)
            {
                radio.IsChecked = true;
            }
            return radio;
        }

         private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking a double click handled stops it from routing on to the dialog's elements.
            if (e.ClickCount == 2)
            {
                e.Handled = true;
            }
        }

        private void Rdo_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if (radio == null) return;
            if (radio.IsChecked == true)
            {
                // Tag holds the int key boxed by CreateRepeaterRadioButton, so the conversion
                // returns that key.
                Repeater = Convert.ToInt32(radio.Tag);
            }
        }

        private void Rdo1_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if (radio == null) return;
            if (radio.IsChecked == true)
            {
                // Tag holds the bool key from RepeaterUtil.StartItems.
                StartMode = Convert.ToBoolean(radio.Tag);
            }
        }

       
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog. The rest of this
            // handler still runs.
            DialogResult = true;

            // The shell config is written only if it was read.
            if (config != null)
            {
                config.RepeaterArea = Repeater;
                config.VNCStartByMultiMode = StartMode;

                shellconfigService.Write(config);
            }
            // The system config is updated only when the chosen mode differs from it. The warning
            // appears only when the remote service lists at least one VNC id. The message box
            // result is not checked, so the new mode is saved either way.
            if (StartMode != SystemConfigManager.Instance.SystemConfig.VNCStartByMultiMode)
            {
                IList<string> list = this.RemoteSrv.VNCIds;
                if (list != null && list.Count > 0) {
                    Window owner = Window.GetWindow(this);
                    ScpMessageBox.Show(TryFindResource("VNCModeMessage") as string, TryFindResource("VNCWarning") as string, ScpMessageButtonType.ConfirmAndCancel, MessageBoxImage.Warning, null, true);
                }
                SystemConfigManager.Instance.SystemConfig.VNCStartByMultiMode = StartMode;
                SystemConfigManager.Instance.WriteConfig();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without writing either config.
            DialogResult = false;
        }

    }

   
}
