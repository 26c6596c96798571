/*
 * WPF control whose click handler re-raises the click as PayCompletedClicked, passing the original
 * sender and arguments on unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// PayComplete.xaml 的互動邏輯
    /// </summary>
    public partial class PayComplete : UserControl
    {
        public PayComplete()
        {
            InitializeComponent();
        }

        public event EventHandler<RoutedEventArgs> PayCompletedClicked;

        private void completeButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers the event is null, so the click is dropped.
            if (PayCompletedClicked != null)
            {
                this.PayCompletedClicked(sender, e);
            }
        }
    }
}
