/*
 * Hosts one platform entry in the power list. The parent sets Platform, and on Loaded a
 * PowerListItem_Platform built from it is added to the panel.
 */
using LANTAVO.Desktop.RestfulService.Account.Model;
using System.Windows;
using System.Windows.Controls;
namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// Power list
    /// </summary>
    public partial class PowerListItemControl : UserControl
    {
        private SinglePlatform _platform;
        /// <summary>
        /// Main Window
        /// </summary>
        public Window MainWindow { get; set; }
        /// <summary>
        /// Platform
        /// </summary>
        public SinglePlatform Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        public PowerListItemControl()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Platform must be set before Loaded, and each Loaded event adds another child to the
            // panel.
            PowerListItem_Platform platformItem = new PowerListItem_Platform(_platform);
            spPowerlist.Children.Add(platformItem);
        }
    }
}
