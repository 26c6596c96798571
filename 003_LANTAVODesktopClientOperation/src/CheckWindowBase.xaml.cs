/*
 * Window based on WindowBase whose constructor only loads its XAML layout. Its Loaded, Closing and
 * Closed handlers have empty bodies, so opening and closing behave as in the base window.
 */
namespace LANTAVO.Desktop.Client.Operation
{
    using LANTAVO.Desktop.Components.Core;
    using System;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// CheckWindowBase.xaml 的互動邏輯
    /// </summary>
    public partial class CheckWindowBase : WindowBase
    {
        public CheckWindowBase()
        {
            InitializeComponent();
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 窗口关闭前
        /// </summary>
        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
        }
    }
}
