/*
 * Event data that carries the list box item that was affected.
 */
using System;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
  public  class ChangeItemArgs : EventArgs
    {
        public ListBoxItem Item { get; set; }
    }
}
