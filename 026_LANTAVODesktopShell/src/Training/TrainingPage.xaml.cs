using System.Windows.Controls;

namespace LANTAVO.Desktop.Module.Training
{
    /// <summary>
    /// The page of the shell's Training tab (once its own module assembly); MainWindow only creates
    /// it and shows it in the main frame, so it holds an empty grid like WaitingPage.
    /// </summary>
    public partial class TrainingPage : Page
    {
        public TrainingPage()
        {
            InitializeComponent();
        }
    }
}
