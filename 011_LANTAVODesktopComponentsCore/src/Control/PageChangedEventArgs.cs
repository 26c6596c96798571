/*
 * Routed event data carrying the index of the page that has just become current.
 */
using System.Windows;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class PageChangedEventArgs : RoutedEventArgs
    {
        public int CurrentPageIndex { get; set; }
    }
}
