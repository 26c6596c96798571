/*
 * Dialog whose submit button waits through a ten-second countdown before it can be clicked. The
 * constructor starts a BackgroundWorker that reports 10 down to 1 at one-second steps, and each
 * report rewrites the tbSumbit label. When the worker completes, the label returns to the plain
 * restart text and btnSubmit is enabled. The two click handlers set DialogResult to true or false,
 * which closes the dialog and tells the caller which button was chosen.
 */
using LANTAVO.Desktop.Components.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueAuthInstallRestartWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueAuthInstallRestartWindow : WindowBase
    {
        public IssueAuthInstallRestartWindow()
        {
            InitializeComponent();

            // Runs after InitializeComponent so tbSumbit and btnSubmit exist when the progress
            // handlers touch them.
            DelayButton();
        }

        private void btnClosed_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void DelayButton()
        {
            using (BackgroundWorker buttonDalay = new BackgroundWorker
            {
                WorkerReportsProgress = true
            })
            {
                buttonDalay.DoWork += (ss, ee) =>
                {
                    // Reports i = 10, 9, … 1 as the progress value and sleeps one second after
                    // each, so the countdown takes about ten seconds.
                    for (int i = 10; i > 0; i--)
                    {
                        buttonDalay.ReportProgress(i);
                        Thread.Sleep(1000);
                    }
                };

                // ProgressChanged is raised on the thread that called RunWorkerAsync, here the UI
                // thread, so tbSumbit can be set directly; the text is the restart resource, a
                // space, the seconds left and the SecondClick resource, for example "<restart>
                // 7<SecondClick>".
                buttonDalay.ProgressChanged += (ss, ee) =>
                 {
                     var progressValue = $"{TryFindResource("OperationStatusDisplay_Restart") as string} {ee.ProgressPercentage}{TryFindResource("SecondClick") as string}";

                     tbSumbit.Text = progressValue;
                 };

                buttonDalay.RunWorkerCompleted += (ss, ee) =>
                 {
                     buttonDalay.Dispose();

                     // The seconds are dropped from the label once the countdown ends.
                     tbSumbit.Text = TryFindResource("OperationStatusDisplay_Restart") as string;
                     btnSubmit.IsEnabled = true;
                 };

                buttonDalay.RunWorkerAsync();
            }
        }
    }
}
