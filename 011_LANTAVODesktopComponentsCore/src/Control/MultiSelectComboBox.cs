/*
 * Keeps a set of checked items next to the ComboBox's normal selection. Each item container gets a
 * CheckBox bound to its item, and ticking or clearing the box adds the item to or removes it from
 * _checkedItems. Every change to that collection, whether from the boxes or from the owner,
 * rebuilds the editable Text and brings the visible check boxes back in step. Containers created
 * later read their first state from the collection, so the two directions agree.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// A combo box whose items carry check boxes. The checked items are in CheckedItems (the
    /// owner may also add or clear them), and the box shows them joined by commas.
    /// </summary>
    public class MultiSelectComboBox : ComboBox
    {
        private readonly ObservableCollection<object> _checkedItems = new ObservableCollection<object>();

        public MultiSelectComboBox()
        {
            // Editable so that Text can show the joined names, with text search off so that typing
            // does not pick an item.
            IsEditable = true;
            IsTextSearchEnabled = false;
            StaysOpenOnEdit = true;
            _checkedItems.CollectionChanged += CheckedItems_CollectionChanged;
        }

        public ObservableCollection<object> CheckedItems
        {
            get { return _checkedItems; }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as ComboBoxItem;
            if (container == null)
            {
                return;
            }
            // With an empty DisplayMemberPath the binding path is empty, so the box shows the item
            // itself.
            var checkBox = new CheckBox { IsChecked = _checkedItems.Contains(item) };
            checkBox.SetBinding(ContentControl.ContentProperty, new Binding(DisplayMemberPath ?? string.Empty) { Source = item });
            // The Contains check stops a second add when IsChecked is set back from
            // CheckedItems_CollectionChanged.
            checkBox.Checked += (s, e) => { if (!_checkedItems.Contains(item)) _checkedItems.Add(item); };
            checkBox.Unchecked += (s, e) => _checkedItems.Remove(item);
            container.Content = checkBox;
        }

        private void CheckedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilt in collection order, e.g. A then C checked gives "A,C". Containers not yet
            // generated return null and are skipped; they get their state in
            // PrepareContainerForItemOverride.
            Text = string.Join(",", _checkedItems.Select(DisplayTextOf));
            foreach (var item in Items)
            {
                var container = ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
                var checkBox = container == null ? null : container.Content as CheckBox;
                if (checkBox != null)
                {
                    checkBox.IsChecked = _checkedItems.Contains(item);
                }
            }
        }

        private string DisplayTextOf(object item)
        {
            if (item == null)
            {
                return string.Empty;
            }
            // DisplayMemberPath is read as one property name; if no such property exists, the
            // item's own ToString is used.
            var property = string.IsNullOrEmpty(DisplayMemberPath) ? null : item.GetType().GetProperty(DisplayMemberPath);
            var value = property == null ? item : property.GetValue(item, null);
            return value == null ? string.Empty : value.ToString();
        }
    }
}
