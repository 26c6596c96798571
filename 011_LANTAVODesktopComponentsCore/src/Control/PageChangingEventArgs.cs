/*
 * Routed event data for a pending page change, holding the old and new indexes and an IsCancel
 * flag that handlers can set.
 */
using System;
using System.Windows;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class PageChangingEventArgs : RoutedEventArgs
    {
        public int OldPageIndex { get; set; }

        public int NewPageIndex { get; set; }

        public Boolean IsCancel { get; set; }
    }
}
