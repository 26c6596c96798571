/*
 * Collects a service code in the bind wizard's first step and checks it against the customer
 * license list kept in application properties. It then stores the code and its matching customer
 * code back into application properties for later steps, and raises NextClicked. The license flag
 * and list are read once during initialization. The text box shows a localized hint while empty
 * and clears it on focus. On load, the page adds a three-step progress display set to step 1.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LANTAVO.Desktop.Shell.Account.Bind.VerifyCodeChannel
{
    /// <summary>
    /// BindInformationPage.xaml 的交互逻辑
    /// </summary>
    public partial class BindInformationPage : CNavPage
    {
        IUserBindService _userBindService;

        /// <summary>
        /// Set only when the "LicenseDuplicated" property exists; it gates the empty-code check in
        /// the click handler.
        /// </summary>
        private bool licenseDuplicated = false;

        /// <summary>
        /// Stays null unless both properties exist and the stored value really is a
        /// List&lt;CustomerLicenseInfo&gt;, because the as cast yields null for any other type.
        /// </summary>
        private List<CustomerLicenseInfo> infos = null;

        public BindInformationPage()
        {
            InitializeComponent();
            _userBindService = new UserBindService();
        }

        protected override void OnInitialized(EventArgs e)
        {
            if (Application.Current.Properties.Contains("LicenseDuplicated"))
            {
                licenseDuplicated = true;

                if (Application.Current.Properties.Contains("CustomerLicenseInfo"))
                {
                    infos = Application.Current.Properties["CustomerLicenseInfo"] as List<CustomerLicenseInfo>;
                }

                
            }

            base.OnInitialized(e);
        }

        private void tbxServiceCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty or whitespace-only box is refilled with the "EnterServiceCode" resource
            // text as a hint.
            if (tbxServiceCode.Text.Trim() == "")
            {
                tbxServiceCode.Text = TryFindResource("EnterServiceCode") as string;
            }
        }

        private void tbxServiceCode_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbxServiceCode.Text.Trim() == (TryFindResource("EnterServiceCodeTrim") as string))
            {
                // The single space counts as empty after Trim in the checks below.
                tbxServiceCode.Text = " ";
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(licenseDuplicated)
            {
                // An empty box and one still showing the hint text both count as no code entered.
                if (tbxServiceCode.Text.Trim() == "" || tbxServiceCode.Text.Trim() == (TryFindResource("EnterServiceCode") as string))
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("ServiceCodeNotNull") as string, MessageBoxImage.Hand);
                    return;
                }
            }

            // The code is matched against the list only when the list is non-empty. For example,
            // with codes "A1" and "B2", an input of " B2 " passes because it is trimmed first.
            if(licenseDuplicated && infos != null && infos.Count > 0)
            {
                if(!infos.Any(o=>o.ServiceCode == tbxServiceCode.Text.Trim()))
                {
                    Components.Core.Control.ScpMessageBox.Show(TryFindResource("ServiceCodeIsWrong") as string, MessageBoxImage.Hand);
                    return;
                }
            }

            // Uses the customer code of the first license whose service code equals the trimmed
            // input.
            var customerCode = infos.First(p => p.ServiceCode == tbxServiceCode.Text.Trim()).CustomerCode;

            // Removing before Add replaces any earlier value, because Add on an existing key of
            // the properties dictionary throws.
            if (Application.Current.Properties.Contains("ServiceCode"))
            {
                Application.Current.Properties.Remove("ServiceCode");
            }
            Application.Current.Properties.Add("ServiceCode", tbxServiceCode.Text.Trim());

            if (Application.Current.Properties.Contains("customerCode"))
            {
                Application.Current.Properties.Remove("customerCode");
            }
            Application.Current.Properties.Add("customerCode", customerCode);

            // NextClicked is raised only after both properties are stored.
            NextClicked(this, new EventArgs());
        }

        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
            var p = new ProgressDisplayControl();
            // ActualWidth is only filled in after layout, which has run by the time Loaded fires;
            // the bar is 20 narrower than its container.
            p.Width = progress.ActualWidth - 20;
            p.Height = 100;
            p.StepCount = 3;
            // Marks the first of three steps, labelled by the three resources below in order.
            p.CurrentStepNum = 1;
            p.ProgressStepCompletionTime = new List<string>()
            { 
                TryFindResource("FillInServiceCode") as string, 
                TryFindResource("VerifyInformation") as string, 
                TryFindResource("BindingSuccess") as string 
            };
            progress.Children.Add(p);
            p.LoadProgress();
        }


     
    }
}
