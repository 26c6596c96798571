/*
 * Finds the application's active window: WindowService walks Application.Current.Windows in order
 * and returns the first whose IsActive is true.
 */
using System.Windows;

namespace LANTAVO.Desktop.WPF.Utility
{
    public interface IWindowService
    {
        Window GetCurrentWindow();
    }
}
namespace LANTAVO.Desktop.WPF.Utility.Implement
{
    public class WindowService : IWindowService
    {
        public System.Windows.Window GetCurrentWindow()
        {
            Window w = null;
            foreach (var i in System.Windows.Application.Current.Windows)
            {
                Window win = i as Window;
                if (win.IsActive)
                {
                    w = win;
                    break;
                }
            }
            // Null when no window of this application is active, for example while another program
            // has focus.
            return w;
        }
    }
}
