/*
 * User control that shows a time string; the public constructor chains to the private one so the
 * XAML layout loads first.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// TimeDisControl.xaml 的交互逻辑
    /// </summary>
    public partial class TimeDisControl : UserControl
    {
        private TimeDisControl()
        {
            this.InitializeComponent();
        }

        public TimeDisControl(string textTime)
            : this()
        {
            // timeTX exists only after InitializeComponent has run.
            timeTX.Text = textTime;
        }
    }
}
