/*
 * Dialog that asks the user to choose between two options, shown as the chkHide and chkExit check
 * boxes, and reports the choice through IsHide. A caller can set IsHide before showing the dialog
 * to preselect a box, then read it after the dialog returns. The confirm and cancel handlers end
 * the dialog through DialogResult, and the click handlers keep the two boxes opposite so that one
 * stays checked.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;


namespace LANTAVO.Desktop.Shell
{
    /// <summary>
    /// CloseChooseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloseChooseWindow : WindowBase
    {
        private bool _isHide = true;
        public CloseChooseWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter also rewrites both check boxes so that they match the stored choice.
        /// </summary>
        public bool IsHide
        {
            get { return _isHide; }
            set
            {
                _isHide = value;
                chkHide.IsChecked = _isHide;
                chkExit.IsChecked = !_isHide;
            }
        }

        #region evnet
        private void btnConfirm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true. The cancel handler below makes it return false.
            this.DialogResult = true;
        }

        private void btnCannel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }

        private void chkHide_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
           
        }

        /// <summary>
        /// Clicking an already checked chkHide unchecks it, so _isHide becomes false and chkExit
        /// becomes checked. Each click flips the choice instead of leaving both boxes empty.
        /// </summary>
        private void chkHide_Click(object sender, RoutedEventArgs e)
        {
            _isHide = (bool)chkHide.IsChecked;
            chkHide.IsChecked = _isHide;
            chkExit.IsChecked = !_isHide;
        }

        private void chkExit_Click(object sender, RoutedEventArgs e)
        {
            
            // The choice is the inverse of chkExit's new state, and both boxes are rewritten so
            // that they stay opposite.
            _isHide = !(bool)chkExit.IsChecked;
            chkHide.IsChecked = _isHide;
            chkExit.IsChecked = !_isHide;
        }
        #endregion
    }
}
