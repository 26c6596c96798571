/*
 * Code-behind that only loads the control's markup and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class RobotLoadingControl : UserControl
    {
        public RobotLoadingControl()
        {
            InitializeComponent();
        }
    }
}
