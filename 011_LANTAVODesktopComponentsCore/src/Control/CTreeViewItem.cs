/*
 * Subclasses the WPF TreeViewItem to add bindable text, number and visibility properties for its
 * header. The static constructor points the default style key at this type, so the look comes from
 * a style keyed by CTreeViewItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class CTreeViewItem:TreeViewItem
    {
        #region 文本表头

        /// <summary>
        /// The default is an empty string rather than null, so bound text starts blank.
        /// </summary>
        public static readonly DependencyProperty ItemHeaderProperty = DependencyProperty.Register("ItemHeader", typeof(string), typeof(CTreeViewItem), new FrameworkPropertyMetadata(""));
        public string ItemHeader
        {
            get { return (string)GetValue(ItemHeaderProperty); }
            set { SetValue(ItemHeaderProperty, value); }
        }
        /// <summary>
        /// Stored as a string, so it can hold any text, not only digits.
        /// </summary>
        public static readonly DependencyProperty ItemNumProperty = DependencyProperty.Register("ItemNum", typeof(string), typeof(CTreeViewItem), new FrameworkPropertyMetadata(""));
        public string ItemNum
        {
            get { return (string)GetValue(ItemNumProperty); }
            set { SetValue(ItemNumProperty, value); }
        }
        public static readonly DependencyProperty ItemNumVisibilityProperty = DependencyProperty.Register("ItemNumVisibility", typeof(Visibility), typeof(CTreeViewItem), new FrameworkPropertyMetadata(null));
        public Visibility ItemNumVisibility
        {
            get { return (Visibility)GetValue(ItemNumVisibilityProperty); }
            set { SetValue(ItemNumVisibilityProperty, value); }
        }
        #endregion

        #region 图片表头
        /// <summary>
        /// The image part of the header is shown by default.
        /// </summary>
        public static readonly DependencyProperty ItemImageVisibilityProperty = DependencyProperty.Register("ItemImageVisibility", typeof(Visibility), typeof(CTreeViewItem), new FrameworkPropertyMetadata(Visibility.Visible));
        public Visibility ItemImageVisibility
        {
            get { return (Visibility)GetValue(ItemImageVisibilityProperty); }
            set { SetValue(ItemImageVisibilityProperty, value); }
        }
        #endregion
        /// <summary>
        /// Runs once per type. Without this override, WPF would use TreeViewItem's default style,
        /// and the added properties would have no visual effect.
        /// </summary>
        static CTreeViewItem()
        {
            DependencyProperty initializer = FrameworkElement.DefaultStyleKeyProperty;
            Type forType = typeof(CTreeViewItem); 
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(typeof(CTreeViewItem));
            initializer.OverrideMetadata (forType,  metadata);
        }
    }
}
