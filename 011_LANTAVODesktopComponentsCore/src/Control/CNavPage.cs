/*
 * Page base class that carries handler fields for next, previous and refresh actions; because they
 * are public delegate fields rather than events, any code may assign or invoke them.
 */
using System;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class CNavPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// 下一步
        /// </summary>
        public EventHandler<System.EventArgs> NextClicked;

        /// <summary>
        /// 上一步
        /// </summary>
        public EventHandler<System.EventArgs> PrevClicked;
        /// <summary>
        /// 刷新
        /// </summary>
        public EventHandler<System.EventArgs> RefreshClicked; 
    }
}
