using System.ComponentModel;
using System.Windows;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// Shows the progress of a background worker (the remote tool starting) and closes when the
    /// worker completes; Cancel asks the worker to stop.
    /// </summary>
    public partial class ExecuteProgressWindow : Window
    {
        private readonly BackgroundWorker _worker;

        public ExecuteProgressWindow(BackgroundWorker worker, Window owner, string message, bool isIndeterminate, bool canCancel)
        {
            InitializeComponent();
            _worker = worker;
            Owner = owner;
            Title = message;
            txtMessage.Text = message;
            progressBar.IsIndeterminate = isIndeterminate;
            btnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
            worker.ProgressChanged += (s, e) => Dispatcher.Invoke(() => progressBar.Value = e.ProgressPercentage);
            worker.RunWorkerCompleted += (s, e) => Dispatcher.Invoke(Close);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            btnCancel.IsEnabled = false;
            _worker.CancelAsync();
        }
    }
}
