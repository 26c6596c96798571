/*
 * A ListBox that scrolls the last newly added item into view whenever items change, then hands the
 * change on to the base ListBox.
 */
using System.Collections.Specialized;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class ScrollingListBox : ListBox
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets carry no NewItems, so they skip scrolling.
            if (e.NewItems != null)
            {
                int newItemsCount = e.NewItems.Count;
                if (newItemsCount > 0)
                {
                    this.ScrollIntoView(e.NewItems[newItemsCount - 1]);
                }
            }
            base.OnItemsChanged(e);
        }
    }
}
