/*
 * Edits the application's proxy settings, stored as named values through RegistryReadWriteHelper.
 * On Loaded the values are read into the form. The host window's Closing event then validates them
 * and cancels the close with a message box if manual settings are invalid, and its Closed event
 * writes them back. The proxy type combo box enables the address, port, credential and domain
 * fields only for manual proxy, and the text entry handlers admit digits only. The password is
 * written, encrypted with DESEncrypt, only if the user edited it.
 */
using System;
using System.Windows;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using LANTAVO.Common;
using System.Text;
using System.Text.RegularExpressions;
using SCP.Encryption;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public partial class ProxySettingControl : UserControl
    {
        /// <summary>
        /// Matches one or more ASCII digits and nothing else, so an empty string does not match.
        /// </summary>
        private static readonly Regex _regex = new Regex(@"^[0-9]+$"); //only input number

        /// <summary>
        /// Type read at load time; WriteSetting compares against it to decide whether to show the
        /// setup-completed message.
        /// </summary>
        private ProxySetHelper.ProxyType _oldProxyType = ProxySetHelper.ProxyType.None;

        /// <summary>
        /// Set by PasswordChanged. The box is filled with the stored, already encrypted value, so
        /// writing it back unchanged would encrypt it a second time.
        /// </summary>
        private bool _passwordHasChanged = false;

        public ProxySettingControl()
        {
            InitializeComponent();
            // Subscribed before ReadSetting sets SelectedItem, so the enabled state of the fields
            // follows the loaded proxy type.
            cmbProxySetting.SelectionChanged += new SelectionChangedEventHandler(cmbProxySetting_SelectionChanged);
        }

        private void ProxySettingControl_Loaded(object sender, RoutedEventArgs e)
        {
            ReadSetting();
            Window parent = Window.GetWindow(this);
            if (parent != null)
            {
                parent.Closing += (ss, ee) =>
                {
                    string errorMsg = string.Empty;
                    if (!CheckProxySetting(out errorMsg))
                    {
                        ScpMessageBox.Show(errorMsg, this.TryFindResource("ProxySetFail") as string, ScpMessageButtonType.Ok, MessageBoxImage.Asterisk);
                        ee.Cancel = true;
                    }
                };

                parent.Closed += (ss, ee) =>
                {
                    WriteSetting();
                };
            }

            // Subscribed only after ReadSetting has filled the password box, so loading the stored
            // value does not count as an edit.
            pwbPassword.PasswordChanged += new RoutedEventHandler(pwbPassword_PasswordChanged);
        }

        private void ReadSetting()
        {
            object o; ProxySetHelper.ProxyType p = ProxySetHelper.ProxyType.None;
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyType", out o))
            {
                // Enum.TryParse also accepts numeric text. On failure it leaves p at the enum's
                // zero value, and any value not listed below selects cbiProxyNone.
                Enum.TryParse<ProxySetHelper.ProxyType>(o.ToString(), out p);
            }
            _oldProxyType = p;
            switch (p)
            {
                case ProxySetHelper.ProxyType.ByBrowser: cmbProxySetting.SelectedItem = cbiProxyBrowser; break;
                case ProxySetHelper.ProxyType.ByManual: cmbProxySetting.SelectedItem = cbiManualProxy; break;
                case ProxySetHelper.ProxyType.None: default: cmbProxySetting.SelectedItem = cbiProxyNone; break;
            }
            
            object proxyIPObj;
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyIp", out proxyIPObj))
            {
                txtProxyIP.Text = proxyIPObj.ToString();
            }
            else
            {
                txtProxyIP.Text = string.Empty;
            }

            object proxyPortObj;
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyPort", out proxyPortObj))
            {
                txtProxyPort.Text = proxyPortObj.ToString();
            }
            else
            {
                txtProxyPort.Text = string.Empty;
            }

            object proxyUsernameObj;
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyUsername", out proxyUsernameObj))
            {
                txtUsername.Text = proxyUsernameObj.ToString();
            }
            else
            {
                txtUsername.Text = string.Empty;
            }

            object proxyPasswordObj;
            // The registry value is put into the box as stored, without decrypting it.
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyPwd", out proxyPasswordObj))
            {
                pwbPassword.Password = proxyPasswordObj.ToString();
            }
            else
            {
                pwbPassword.Password = string.Empty;
            }

            object proxyDomainObj;
            if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyDomain", out proxyDomainObj))
            {
                txtDomain.Text = proxyDomainObj.ToString();
            }
            else
            {
                txtDomain.Text = string.Empty;
            }
        }

        private bool CheckProxySetting(out string errorMessage)
        {
            errorMessage = null;
            StringBuilder strb = new StringBuilder();
            // Only manual proxy is validated; other modes pass with errorMessage left null.
            if (cmbProxySetting.SelectedItem != cbiManualProxy)
                return true;

            string proxyIP = txtProxyIP.Text;
            // Errors are collected, one per line, rather than returned at the first failure.
            if (string.IsNullOrWhiteSpace(proxyIP))
            {
                strb.AppendLine(this.TryFindResource("ProxyIpIsEmpty") as string);
            }
            if (proxyIP.IndexOf("://") == -1)
            {
                proxyIP = "http://" + proxyIP;
            }

            if (!Uri.IsWellFormedUriString(proxyIP, UriKind.Absolute))
            {
                strb.AppendLine(this.TryFindResource("ProxyIpIncorrect") as string);
            }

            string proxyPort = txtProxyPort.Text;
            if (string.IsNullOrWhiteSpace(proxyPort))
            {
                strb.AppendLine(this.TryFindResource("ProxyPortIsEmpty") as string);
            }

            int portNumber = 0;
            // An empty port fails both this check and the one above, giving two messages.
            if (!int.TryParse(proxyPort, out portNumber) || portNumber < 0)
            {
                strb.AppendLine(this.TryFindResource("ProxyPortIncorrect") as string);
            }

            if (strb.Length > 0)
            {
                errorMessage = strb.ToString();
                return false;
            }
            else
            {
                return true;
            }
        }

        private void WriteSetting()
        {
            var tag = cmbProxySetting.SelectedItem as ComboBoxItem;

            ProxySetHelper.ProxyType pType = ProxySetHelper.ProxyType.None;
            if (tag != null)
            {
                // Each combo box item's Tag must hold a ProxySetHelper.ProxyType value, or this
                // cast throws.
                pType = (ProxySetHelper.ProxyType)tag.Tag;
            }

            // All values except the password are written every time, trimmed, with whitespace-only
            // input stored as an empty string.
            RegistryReadWriteHelper.WriteHKLMCurrentValue("ProxyType", pType.ToString());
            string proxyIp = txtProxyIP.Text;
            proxyIp = string.IsNullOrWhiteSpace(proxyIp) ? string.Empty : proxyIp.Trim();
            RegistryReadWriteHelper.WriteHKLMCurrentValue("ProxyIp", proxyIp);

            string proxyPort = txtProxyPort.Text;
            proxyPort = string.IsNullOrWhiteSpace(proxyPort) ? string.Empty : proxyPort.Trim();
            RegistryReadWriteHelper.WriteHKLMCurrentValue("ProxyPort", proxyPort);

            string username = txtUsername.Text;
            username = string.IsNullOrWhiteSpace(username) ? string.Empty : username.Trim();
            RegistryReadWriteHelper.WriteHKLMCurrentValue("ProxyUsername", username);

            if (_passwordHasChanged)
            {
                string password = pwbPassword.Password;
                // Clearing the password stores an empty string rather than an encrypted empty
                // value.
                password = string.IsNullOrEmpty(password) ? string.Empty : DESEncrypt.Encrypt(password);
                RegistryReadWriteHelper.WriteHKLMCurrentValue("ProxyPwd", password);
            }

            string domain = txtDomain.Text;
            domain = string.IsNullOrWhiteSpace(domain) ? string.Empty : domain.Trim();
            RegistryReadWriteHelper.WriteHKLMCurrentValue("ProxyDomain", domain);

            // The confirmation appears only when the type differs from the one read at load;
            // changing just the address or port shows nothing.
            if (_oldProxyType != pType)
            {
                ScpMessageBox.Show(this.TryFindResource("ProxySetupCompleted") as string, MessageBoxImage.Asterisk);
            }
        }

        private void cmbProxySetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var items = e.AddedItems;
            if (items == null || items.Count == 0)
            {
                return;
            }

            ComboBoxItem selectItem = items[0] as ComboBoxItem;
            if (selectItem == null)
            {
                return;
            }

            // Manual proxy enables all five input fields; browser and none disable them, though
            // their values are still written on close.
            if ((ProxySetHelper.ProxyType)selectItem.Tag == ProxySetHelper.ProxyType.ByManual)
            {
                txtProxyIP.IsEnabled = txtProxyPort.IsEnabled = true;
                txtUsername.IsEnabled = pwbPassword.IsEnabled = true;
                txtDomain.IsEnabled = true;
            }
            else
            {
                txtProxyIP.IsEnabled = txtProxyPort.IsEnabled = false;
                txtUsername.IsEnabled = pwbPassword.IsEnabled = false;
                txtDomain.IsEnabled = false;
            }
        }

        private void pwbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _passwordHasChanged = true;
        }

        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox)
            {
                // Marking the event handled drops any typed text that contains a non-digit.
                e.Handled = !IsTextAllowed(e.Text);
            }
        }

        private static bool IsTextAllowed(string text)
        {
            return _regex.IsMatch(text);
        }

        // Use the DataObject.Pasting Handler 
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text data is always refused; text is refused unless it is all digits, so "8080"
            // pastes but "80 80" does not.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void txtProxyPort_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because a TextBox does not pass a typed space through
            // PreviewTextInput, so the digit filter would miss it.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
