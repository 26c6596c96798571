/*
 * A modal dialog with two check boxes, both ticked by default. OK copies their states into the
 * public fields and sets DialogResult to true; Cancel sets it to false and leaves the fields at
 * their defaults.
 */
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Windows;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// VNCServerSafeControl.xaml 的交互逻辑
    /// </summary>
    public partial class VNCServerSafeControl : WindowBase
    {
        public Boolean isShowAcceptWindow = true;
        public Boolean isAgreeTransferFile = true;
        
        public VNCServerSafeControl()
        {
            InitializeComponent();
            cbkAcceptWindow.IsChecked = true;
            cbkAgreeTransfeFile.IsChecked = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The caller reads these fields after the dialog returns, so they only follow the
            // check boxes once OK is clicked.
            isShowAcceptWindow = cbkAcceptWindow.IsChecked.Value;
            isAgreeTransferFile = cbkAgreeTransfeFile.IsChecked.Value;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
