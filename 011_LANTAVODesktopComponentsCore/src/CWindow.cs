/*
 * Base window that opens centered on its owner and swaps the standard frame for a WindowChrome
 * with no caption area, no glass, square corners and no native non-client edges.
 */
using System.Windows.Shell;
using System.Windows;
using System.Windows.Interop;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// 此处主要是自定义Window，因为自定义Window安装包不打包问题
    /// </summary>
    public class CWindow : Window
    { 
        public CWindow():base()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            
            // The chrome is attached in the constructor, so it is in place before the window is
            // shown.
            FixSomething();
        }

        #region Fix
        
        /// <summary>
        /// 修复
        /// </summary> 
        private void FixSomething()
        {
            WindowChrome frame = new WindowChrome();//邊緣
            frame.UseAeroCaptionButtons = false;
            frame.CornerRadius = new CornerRadius(0);
            frame.GlassFrameThickness = new Thickness(0);
            // A zero caption height leaves no region that drags the window by default.
            frame.CaptionHeight = 0;
            frame.NonClientFrameEdges = NonClientFrameEdges.None;
            WindowChrome.SetWindowChrome(this, frame);
           
        }
        #endregion
    }
}
