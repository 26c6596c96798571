/*
 * Window that hosts one control passed to its constructor. It stores the control, places it in
 * mainGrid on Loaded, and removes it again after closing.
 */
using System.Windows;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// Interaktionslogik für KnowledgeBaseAloneWindow.xaml
    /// </summary>
    public partial class KnowledgeBaseAloneWindow : WindowBase
    {
        private FrameworkElement _innerControl;

        public KnowledgeBaseAloneWindow(FrameworkElement ctrl)
        {
            InitializeComponent();
            _innerControl = ctrl;
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement ctrl = _innerControl;
            // A null control leaves the XAML content of mainGrid as it is.
            if (ctrl == null)
            {
                return;
            }

            System.Windows.Controls.UIElementCollection EleCollection = this.mainGrid.Children;
            // Clearing first makes the supplied control the only child of mainGrid.
            EleCollection.Clear();

            EleCollection.Add(ctrl);
            return;
        }


        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            // Removing the child detaches the control from this window so it can later be given
            // another parent.
            this.mainGrid.Children.Clear();
        }
    }
}
