/*
 * Shows one bound service code as a small tile with switch and delete actions. The owner sets the
 * public fields serviceCode, isApproving and isShowSwitch before the control loads.
 * UserControl_Loaded then copies the code into the text and into the Tag of each clickable
 * element, and sets visibility. Clicks are not handled here; they are re-raised as
 * ReferenceSwitchServiceCodeClick or ReferenceDeleteServiceCodeClick with the clicked element as
 * sender, so a subscriber can read the code from that element's Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;
using System.Resources;
using RestSharp;
using System.Windows.Threading;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.MutiServiceCode;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Client.Announcement;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Client.Announcement
{
    public partial class MutiServiceCodeControl : UserControl
    {
        #region Inner Variable
        public event EventHandler ReferenceSwitchServiceCodeClick;
        public event EventHandler ReferenceDeleteServiceCodeClick;
        /// <summary>
        /// Set by the owner from the code's approved flag. When true, borApproving is hidden; it
        /// must also be true for the switch border to show.
        /// </summary>
        public bool isApproving = false;
        public bool isShowSwitch = true;
        public string serviceCode = "";
        #endregion

        #region Constructor
        public MutiServiceCodeControl()
        {
            InitializeComponent();
        }
        #endregion

        #region inner event

        private void spServiceCode_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void spServiceCode_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void imgSwitchServiceCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void imgDeleteServiceCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ReferenceDeleteServiceCodeClick != null)
            {
                ReferenceDeleteServiceCodeClick(sender, EventArgs.Empty);
            }
        }
        #endregion

        #region Tool Function

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbServiceCode.Text = this.serviceCode;
            borSwitch.Tag = this.serviceCode;
            imgSwitchServiceCode.Tag = this.serviceCode;
            imgDeleteServiceCode.Tag = this.serviceCode;
            borApproving.Visibility = isApproving == true ? Visibility.Collapsed : Visibility.Visible;
            ShowSwitchImg();
        }

        /// <summary>
        /// Shows the switch border only when both flags are true; for example, isShowSwitch true
        /// with isApproving false collapses it. Called on load, and again by the owning menu each
        /// time it changes isShowSwitch.
        /// </summary>
        public void ShowSwitchImg()
        {
            if (this.isShowSwitch && this.isApproving)
            {
                this.borSwitch.Visibility = Visibility.Visible;
            }
            else
            {
                this.borSwitch.Visibility = Visibility.Collapsed;
            }
        }

        private void borSwitch_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ReferenceSwitchServiceCodeClick != null)
            {
                ReferenceSwitchServiceCodeClick(sender, EventArgs.Empty);
            }
        }
        #endregion
    }
}
