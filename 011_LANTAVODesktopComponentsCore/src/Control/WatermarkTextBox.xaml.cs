/*
 * Code-behind for a user control whose only behaviour is building its XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// WatermarkTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class WatermarkTextBox : UserControl
    {   
        public WatermarkTextBox()
        {
            InitializeComponent();
        }
    }
}
