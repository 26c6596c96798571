/*
 * Hosts a visual defined entirely in markup; the constructor only loads the component tree and
 * holds no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// DynamicSign.xaml 的交互逻辑
    /// </summary>
    public partial class DynamicSign : UserControl
    {
        public DynamicSign()
        {
            InitializeComponent();

        }
    }
}
