/*
 * Pages a list for an owner that loads one page at a time. PageIndex, PageSize and TotalCount are
 * dependency properties whose change callback redraws the page label and the four buttons. Each
 * button goes through OnPageChanging, which clamps the target page, raises the cancellable
 * PageChanging, sets PageIndex (which redraws the pager) and only then raises PageChanged. Both
 * events bubble, so a parent element can handle them too.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// Pager for lists loaded a page at a time. Pages are numbered from 1; PageCount follows from
    /// TotalCount and PageSize (at least 1). Moving to another page raises PageChanging, which a
    /// handler may cancel, then PageChanged; the owner reloads its list on PageChanged.
    /// </summary>
    public partial class DataPager : UserControl
    {
        public static readonly RoutedEvent PageChangingEvent = EventManager.RegisterRoutedEvent(
            "PageChanging", RoutingStrategy.Bubble, typeof(PageChangingRouteEventHandler), typeof(DataPager));

        public static readonly RoutedEvent PageChangedEvent = EventManager.RegisterRoutedEvent(
            "PageChanged", RoutingStrategy.Bubble, typeof(PageChangedRouteEventHandler), typeof(DataPager));

        /// <summary>
        /// All three properties share OnPagingChanged, so setting TotalCount after a load also
        /// re-checks whether Next and Last can be used.
        /// </summary>
        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register(
            "PageIndex", typeof(int), typeof(DataPager), new PropertyMetadata(1, OnPagingChanged));

        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(
            "PageSize", typeof(int), typeof(DataPager), new PropertyMetadata(10, OnPagingChanged));

        public static readonly DependencyProperty TotalCountProperty = DependencyProperty.Register(
            "TotalCount", typeof(int), typeof(DataPager), new PropertyMetadata(0, OnPagingChanged));

        public DataPager()
        {
            InitializeComponent();
            // The default values from the metadata do not call OnPagingChanged, so the label and
            // buttons are drawn once here for 1 of 1.
            Refresh();
        }

        public event PageChangingRouteEventHandler PageChanging
        {
            add { AddHandler(PageChangingEvent, value); }
            remove { RemoveHandler(PageChangingEvent, value); }
        }

        public event PageChangedRouteEventHandler PageChanged
        {
            add { AddHandler(PageChangedEvent, value); }
            remove { RemoveHandler(PageChangedEvent, value); }
        }

        /// <summary>Current page, from 1.</summary>
        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        /// <summary>Records on one page.</summary>
        public int PageSize
        {
            get { return (int)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        /// <summary>Records in the whole list.</summary>
        public int TotalCount
        {
            get { return (int)GetValue(TotalCountProperty); }
            set { SetValue(TotalCountProperty, value); }
        }

        /// <summary>Number of pages; an empty list still has one.</summary>
        public int PageCount
        {
            get
            {
                // A PageSize of zero or less counts as 1 so the division below cannot fail.
                int size = PageSize > 0 ? PageSize : 1;
                // This is ceiling division: 25 records at 10 a page gives (25 + 9) / 10 = 3 pages,
                // and 0 records gives 0, which is raised to 1 below.
                int count = (TotalCount + size - 1) / size;
                return count > 0 ? count : 1;
            }
        }

        /// <summary>
        /// Moves to newPageIndex (kept within 1..PageCount): raises PageChanging and, unless a
        /// handler sets IsCancel, sets PageIndex and raises PageChanged.
        /// </summary>
        public void OnPageChanging(int newPageIndex)
        {
            // With 3 pages, a target of 5 becomes 3 and a target of 0 becomes 1.
            int pageIndex = Math.Max(1, Math.Min(newPageIndex, PageCount));
            var changing = new PageChangingEventArgs
            {
                RoutedEvent = PageChangingEvent,
                OldPageIndex = PageIndex,
                NewPageIndex = pageIndex
            };
            RaiseEvent(changing);
            // When the change is cancelled, PageIndex keeps its old value and PageChanged is not
            // raised.
            if (changing.IsCancel)
            {
                return;
            }
            // Setting PageIndex runs Refresh through OnPagingChanged before PageChanged is raised,
            // so handlers see a pager that is already updated.
            PageIndex = changing.NewPageIndex;
            RaiseEvent(new PageChangedEventArgs { RoutedEvent = PageChangedEvent, CurrentPageIndex = PageIndex });
        }

        private static void OnPagingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataPager)d).Refresh();
        }

        private void Refresh()
        {
            txtPage.Text = string.Format("{0} / {1}", PageIndex, PageCount);
            // With only one page, this line and the next disable all four buttons.
            btnFirst.IsEnabled = btnPrev.IsEnabled = PageIndex > 1;
            btnNext.IsEnabled = btnLast.IsEnabled = PageIndex < PageCount;
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            OnPageChanging(1);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            OnPageChanging(PageIndex - 1);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Clamping keeps Next at PageCount on the last page, but Refresh has already disabled
            // the button there.
            OnPageChanging(PageIndex + 1);
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            OnPageChanging(PageCount);
        }
    }
}
