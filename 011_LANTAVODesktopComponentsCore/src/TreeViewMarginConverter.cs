/*
 * Indents a TreeViewItem by its nesting depth: Convert asks GetDepth, which recurses through
 * GetParent, and multiplies the depth by Length to get a left margin. GetParent walks the visual
 * tree upward past other elements to the nearest TreeViewItem or TreeView, returning null at a
 * TreeView so the count stops there.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace LANTAVO.Desktop.Components.Core
{
    public class TreeViewMarginConverter : IValueConverter
    {
        public Double Length { get; set; }
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as TreeViewItem;
            if (item == null)
            {
                // Anything that is not a TreeViewItem gets no indent.
                return new Thickness(0);
            }
            var depth = this.GetDepth(item);
            // With Length 19, an item at depth 2 (a grandchild of a root-level item) gets a margin
            // of (38,0,0,0).
            return new Thickness(this.Length * depth, 0, 0, 0);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        public Int32 GetDepth(TreeViewItem item)
        {
            TreeViewItem parent;
            while ((parent = this.GetParent(item)) != null)
            {
                return this.GetDepth(parent) + 1;
            }
            return 0;
        }

        private TreeViewItem GetParent(TreeViewItem item)
        {
            var parent = item == null ? null : VisualTreeHelper.GetParent(item);
            while (parent != null && !(parent is TreeViewItem || parent is TreeView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as TreeViewItem;
        }
    }
}
