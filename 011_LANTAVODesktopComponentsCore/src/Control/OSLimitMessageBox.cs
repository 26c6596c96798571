/*
 * Shows OSLimitMessageBoxWindow modally, centred on screen, and maps its dialog result to OK or
 * Cancel. If building or showing it throws, the error is logged, the plain message text is shown
 * in a standard MessageBox instead, and Cancel is returned.
 */
using System;
using System.Windows;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public static class OSLimitMessageBox
    {
        public static MessageBoxResult Show(string message, bool isSCP = true)
        {
            try
            {
                OSLimitMessageBoxWindow osLimitMessageBox = new OSLimitMessageBoxWindow(isSCP);
                osLimitMessageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                osLimitMessageBox.SizeToContent = SizeToContent.Height;

                //For Making Sure Bring it to Front
                osLimitMessageBox.Topmost = true;
                osLimitMessageBox.Topmost = false;
                bool? b = osLimitMessageBox.ShowDialog();
                // The window sets DialogResult to true whenever it closes, so the normal path
                // returns OK.
                return b.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("OSLimitMessageBoxWindow", "show OSLimit message box error.", ex);
                MessageBox.Show(message);
                return MessageBoxResult.Cancel;
            }
        }
    }
}
