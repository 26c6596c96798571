/*
 * Maps a fixed set of page keys to WPF Page instances. It builds each page on its first request
 * and returns that same instance for the key afterwards. It also tracks which page the main
 * window's frame is showing. The constructor hooks the frame's Navigated event, so CurrentPage
 * follows whatever content the frame navigates to, whether or not that content came from this
 * cache. RetrievePage only creates and hands back pages, and the caller does the navigating.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    class PageManager
    {
        /// <summary>
        /// Holds one page per key for the lifetime of this manager. Entries are added on first
        /// request and nothing in this class removes them, so a page keeps its state between
        /// visits.
        /// </summary>
        private Dictionary<string, Page> cachePage;

        public PageManager(MainWindow parentWindow)
        {
            this.ParentWindow = parentWindow;
            // Subscribing here keeps CurrentPage in step with the frame from the first navigation
            // on.
            parentWindow.MainFrame.Navigated += NavigationService_Navigated;
            this.cachePage = new Dictionary<string, Page>();
        }
        /// <summary>
        /// Set by NavigationService_Navigated after each navigation. It is null before the first
        /// navigation and whenever the frame's content is not a Page.
        /// </summary>
        public Page CurrentPage { get; set; }
        public MainWindow ParentWindow { get; set; }

        /// <summary>
        /// Returns the cached page for a known key, or creates, wires and caches one. Keys are
        /// case-sensitive, so "GoodsList" falls to the default case and yields null, as does any
        /// unknown or null key.
        /// </summary>
        public Page RetrievePage(string pageName)
        {
            Page page = null;




            switch (pageName)
            {
                case "goodslist":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new GoodsListPage();

                        // Pages that implement ISupportParent get the owning window before they
                        // are cached, so a later cache hit returns a page that is already wired.
                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        // Add would throw on a duplicate key, but the ContainsKey test that chose
                        // this branch rules that out.
                        cachePage.Add(pageName, page);
                    }
                    break;
                case "myOrderList":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new OrderListPage();

                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        cachePage.Add(pageName, page);
                    }
                    break;
                case "myCourseList":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new MyCoursesPage();

                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        cachePage.Add(pageName, page);
                    }
                    break;
                // mall_course and mall_coursepackage are cached under separate keys, so each gets
                // its own CourseDetailPage instance and the two never share state.
                case "mall_course":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new CourseDetailPage();

                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        cachePage.Add(pageName, page);
                    }
                    break;
                case "mall_coursepackage":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new CourseDetailPage();

                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        cachePage.Add(pageName, page);
                    }
                    break;

                case "mall_service":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new ServiceDetailPage();

                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        cachePage.Add(pageName, page);
                    }
                    break;

                case "myServiceList":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new MyServicePage();

                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        cachePage.Add(pageName, page);
                    }
                    break;
                case "videoPlayPage":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new VideoPlayPage();

                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        cachePage.Add(pageName, page);
                    }
                    break;
                case "myCartList":
                    if (cachePage.ContainsKey(pageName)) { page = cachePage[pageName]; }
                    else
                    {
                        page = new CartListPage();

                        if (page != null && page is ISupportParent) { (page as ISupportParent).ParentWindow = this.ParentWindow; }

                        cachePage.Add(pageName, page);
                    }
                    break;

                // Unrecognised keys create nothing and leave the cache untouched, so the method
                // returns null.
                default:
                    break;
            }

            return page;
        }

        private void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            // Uses as rather than a cast, so content that is not a Page sets CurrentPage to null
            // instead of throwing.
            this.CurrentPage = e.Content as Page;
        }
    }
}
