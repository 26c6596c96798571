using System;

namespace LANTAVO.Destop.Update.V2.Views
{
    /// <summary>
    /// Specifies the buttons that are displayed on a message box. Use this enumeration as an argument of the System.Windows.MessageBox.Show(System.String)
    /// method to specify which buttons to display on the message box.
    /// </summary>
    public enum ScpMessageButtonType
    {
        /// <summary>
        /// The message box displays a Continue button and an Exit button.
        /// </summary>
        ContinueExit,
        /// <summary>
        /// The message box displays an OK button and a Cancel button.
        /// </summary>
        OkCancel,
        /// <summary>
        /// The message box displays a Yes button and a No button.
        /// </summary>
        YesNo,
        /// <summary>
        /// The message box displays an OK button only.
        /// </summary>
        Ok,
    }
}
