/*
 * Animates page changes in a Frame by intercepting navigation. The first Navigating event away
 * from a loaded page is cancelled and its arguments are kept, and a hide storyboard is played on
 * the old page. When that storyboard completes, the stored navigation is replayed with
 * _allowDirectNavigation set so it passes through once. After the new page loads, a show
 * storyboard matching the stored navigation mode runs on it. Forward and Back use the journal when
 * it has history, and otherwise step through NavPages based on the current Source. Next, previous
 * and refresh events from CNavPage pages call these methods on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// 可支持滑动切换动作的Frame
    /// </summary>
    public class CFrame : Frame
    {
        /// <summary>
        /// 是否允许直接导航(不触发动画效果等)
        /// </summary>
        private Boolean _allowDirectNavigation = false;

        /// <summary>
        /// CFrame的原来的导航事件参数
        /// </summary>
        private NavigatingCancelEventArgs _navArgs = null;

        /// <summary>
        /// 是否跳转的路径中包含了当前的页面
        /// </summary>
        private Boolean _hasNavSamePage = false;

        /// <summary>
        /// 滑动方向 默认为水平滑动
        /// </summary>
        public Orientation SlideOrientation { private get; set; }

        /// <summary>
        /// 动画时间
        /// </summary>
        private Duration _duration = new Duration(TimeSpan.FromSeconds(0.1));

        /// <summary>
        /// 导航的页面
        /// </summary>
        public List<string> NavPages { private get; set; }

        /// <summary>
        /// The storyboards looked up with FindResource come from the CFrame.xaml dictionary merged
        /// here; FindResource throws if a key is not found.
        /// </summary>
        public CFrame()
        {
            this.Navigating += CFrame_Navigating;
            this.Navigated += CFrame_Navigated;
            this.LoadCompleted += CFrame_LoadCompleted;
            this.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/LANTAVO.Desktop.Components.Core;component/Themes/CFrame.xaml", UriKind.Relative) });
        }

        /// <summary>
        /// 导航到下一个页面
        /// </summary>
        public void Forward()
        {
            //当有历史记录需要前进时
            if (NavigationService.CanGoForward)
            {
                // This raises Navigating with mode Forward, which CFrame_Navigating intercepts so
                // that the change is animated.
                NavigationService.GoForward();
            }
            //当没有历史记录时
            else if (NavigationService.Content != null 
                && NavPages != null
                && NavPages.Count > 1)
            {
                //查找当前页面是否在导航中存在
                int currentPageIndex = NavPages.FindLastIndex(a => a.Equals(this.Source.OriginalString));

                // The match must exist and must not be the last entry. For example, with NavPages
                // {"A","B","C"} and Source "B", the index is 1 and the frame goes to "C"; with
                // Source "C", the index is 2, equal to Count - 1, so nothing happens. The
                // comparison is exact string equality against Source.OriginalString, and
                // FindLastIndex picks the last match when an entry appears more than once.
                if (currentPageIndex >= 0
                    && currentPageIndex < NavPages.Count - 1)
                {
                    //跳转到下一页面
                    NavigationService.Navigate(new Uri(NavPages[currentPageIndex + 1], UriKind.RelativeOrAbsolute));
                }
            }
        }

        /// <summary>
        /// 导航到上一个页面
        /// </summary>
        public void Back()
        {
            //当有历史记录需要回退时
            if (NavigationService.CanGoBack)
            {
                // The cancelled navigation leaves the journal unchanged, so the GoBack replayed
                // after the hide animation still has the same entry to return to.
                NavigationService.GoBack();
            }
            //当没有历史记录时
            else if (NavigationService.Content != null 
                && NavPages != null
                && NavPages.Count > 1)
            {

                //查找当前页面是否在导航中存在
                int currentPageIndex = NavPages.FindLastIndex(a => a.Equals(this.Source.OriginalString));
                // With NavPages {"A","B","C"}, Source "B" (index 1) navigates to "A", while Source
                // "A" (index 0) or a Source not in the list (index -1) does nothing.
                if (currentPageIndex > 0)
                {
                    //跳转到上一页面
                    NavigationService.Navigate(new Uri(NavPages[currentPageIndex - 1], UriKind.RelativeOrAbsolute));
                }
            }
        }

        /// <summary>
        /// 拦截导航
        /// </summary>
        /// <param name="sender">发生导航的frame</param>
        /// <param name="e">导航的参数</param>
        private void CFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // The outgoing content is captured before anything changes. A first navigation (when
            // Content is null) and a replayed navigation (when the flag is set) are not cancelled.
            object previousContent = this.Content;
            //如果前一个页面不为空 且 不允许直接导航时
            if (previousContent != null && !_allowDirectNavigation)
            {
                //取消原来的导航事件
                e.Cancel = true;

                //保存原来的导航事件
                _navArgs = e;

                //如果跳转到的页面路径与当前页面相同
                if (e.Content == previousContent) //浏览器中，点击刷新事件会触发此种情况
                {
                    // This is a reference comparison, so it only matches when the same page object
                    // is the target. The flag moves the start of the show animation from
                    // Page_Loaded to CFrame_LoadCompleted.
                    _hasNavSamePage = true;
                }
                else
                {
                    _hasNavSamePage = false;
                }

                //卸载前一个页面
                UnloadPage(previousContent as Page, _navArgs.NavigationMode);
            }
            // The flag is cleared on every call, so only the one replayed navigation is let
            // through; every later navigation is intercepted again.
            _allowDirectNavigation = false;
        }

        /// <summary>
        /// 关闭页面 
        /// </summary>
        /// <param name="page"></param>
        /// <param name="mode"></param>
        private void UnloadPage(Page page, NavigationMode mode)
        {
            // Content that is not a Page, or a null value, returns here without starting a hide
            // storyboard.
            if (page == null)
            {
                return;
            }

            // The storyboard is chosen by mode: Back uses SlideAndFadeOut-Back, Refresh uses
            // FadeOut, and New or Forward use the vertical or horizontal slide according to
            // SlideOrientation. Clone gives each run its own modifiable copy, so the shared
            // resource is never changed.
            Storyboard hideStoryboard = null;
            if (mode == NavigationMode.Back)
            {
                hideStoryboard = (FindResource("SlideAndFadeOut-Back") as Storyboard).Clone();
            }
            else if (mode == NavigationMode.Refresh)
            {
                hideStoryboard = (FindResource("FadeOut") as Storyboard).Clone();
            }
            else 
            {
                if (SlideOrientation == Orientation.Vertical)
                {
                    hideStoryboard = (FindResource("SlideAndFadeOut-Vertical") as Storyboard).Clone();
                }
                else
                {
                    hideStoryboard = (FindResource("SlideAndFadeOut") as Storyboard).Clone();
                }
            }
            // Removing the handler before adding it keeps exactly one subscription, even if this
            // storyboard instance already had one.
            hideStoryboard.Completed -= hideStoryboard_Completed;
            hideStoryboard.Completed += hideStoryboard_Completed;
            hideStoryboard.Begin(page);
        }

        void hideStoryboard_Completed(object sender, EventArgs e)
        {
            // This must be set before the replay below, so that the Navigating event it raises is
            // not cancelled again.
            _allowDirectNavigation = true;
            if (_navArgs == null)
            {
                return;
            }
            // The stored mode chooses how to repeat the request. A New navigation may target a Uri
            // or an object; for object content the Uri is null, so the content is navigated to
            // directly. Back, Forward and Refresh replay through the frame's own methods, and
            // these four cases cover every NavigationMode value.
            switch (_navArgs.NavigationMode)
            {
                case NavigationMode.New:
                    Uri source = _navArgs.Uri;
                    if (source == null)
                    {
                        Navigate(_navArgs.Content);
                    }
                    else
                    {
                        Navigate(source);
                    }
                    break;
                case NavigationMode.Back:
                    GoBack();
                    break;
                case NavigationMode.Forward:
                    GoForward();
                    break;
                case NavigationMode.Refresh:
                    Refresh();
                    break;
            }

            var timeline = (sender as Timeline);
            if (timeline != null)
            {
                timeline.Completed -= hideStoryboard_Completed;
            }
        }

        /// <summary>
        /// The Loaded handler is removed before it is added, so that a page instance returned to
        /// through the journal or a refresh does not receive a second handler.
        /// </summary>
        private void CFrame_Navigated(object sender, NavigationEventArgs e)
        {
            Page page = e.Content as Page;
            if (page != null)
            {
                page.Loaded -= Page_Loaded;
                page.Loaded += Page_Loaded;
            }
            //如果页面支持上一步 下一步 重新加载事件 则将CFrame的方法绑定到相应的事件
            CNavPage navPage = (e.Content as CNavPage);
            // Pages that are not CNavPage still get the show animation through Page_Loaded, but no
            // next, previous or refresh wiring.
            if (navPage == null)
            {
                return;
            }
            // Each handler is removed and then added again, so that a CNavPage instance shown
            // again keeps a single subscription per event.
            navPage.NextClicked -= navPage_NextClicked;
            navPage.NextClicked += navPage_NextClicked;
            navPage.PrevClicked -= navPage_PrevClicked;
            navPage.PrevClicked += navPage_PrevClicked;
            navPage.RefreshClicked -= navPage_RefreshClicked;
            navPage.RefreshClicked += navPage_RefreshClicked;
        }

        private void Page_Loaded(object sender, EventArgs e)
        {
            // For a same-page navigation, CFrame_LoadCompleted starts the show animation instead,
            // so it does not run twice.
            if (_hasNavSamePage)
            {
                return;
            }
            LoadCurrentPage();
        }

        /// <summary>
        /// Uses the mode of the stored, intercepted navigation, not the mode of the replay. Before
        /// any navigation has been intercepted, _navArgs is null, so the first page shown gets no
        /// animation.
        /// </summary>
        private void LoadCurrentPage()
        {
            if (_navArgs == null)
            {
                return;
            }
            Page pageAfter = this.Content as Page;
            if (pageAfter == null)
            {
                return;
            }
            Storyboard showStoryboard = null;
            // These choices mirror UnloadPage: Back uses the -Back slide, Refresh uses the fade,
            // and anything else slides according to SlideOrientation.
            if (_navArgs.NavigationMode == NavigationMode.Back)
            {
                showStoryboard = (FindResource("SlideAndFadeIn-Back") as Storyboard).Clone();
            }
            else if (_navArgs.NavigationMode == NavigationMode.Refresh)
            {
                showStoryboard = (FindResource("FadeIn") as Storyboard).Clone();
            }
            else 
            {
                if (SlideOrientation == Orientation.Vertical)
                {
                    showStoryboard = (FindResource("SlideAndFadeIn-Vertical") as Storyboard).Clone();
                }
                else 
                {
                    showStoryboard = (FindResource("SlideAndFadeIn") as Storyboard).Clone();
                }
            }
            showStoryboard.Begin(pageAfter);
        }

        private void navPage_NextClicked(object sender, EventArgs e)
        {
            // CheckAccess is true on the frame's dispatcher thread. Otherwise, Dispatcher.Invoke
            // runs Forward synchronously on that thread and blocks the raising thread until it
            // finishes, because the navigation methods must run on the UI thread.
            if (CheckAccess()) 
            {
                this.Forward();
            }
            else
            {
                this.Dispatcher.Invoke(new Action(()=> 
                {
                   this.Forward();
                }));
            }
            
        }

        private void navPage_PrevClicked(object sender, EventArgs e)
        {
            if (this.CheckAccess())
            {
                this.Back();
            }
            else
            {
                this.Dispatcher.Invoke(new Action(()=> 
                {
                   this.Back();
                }));
            }
            
        }

        private void navPage_RefreshClicked(object sender, EventArgs e)
        {
            if (CheckAccess())
            {
                // Refresh raises Navigating with mode Refresh, which leads to the FadeOut and
                // FadeIn storyboards.
                this.Refresh();
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Refresh();
                }));
            }
        }

        /// <summary>
        /// Handles only the same-page case left out by Page_Loaded, so exactly one of the two
        /// handlers starts the show animation.
        /// </summary>
        private void CFrame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (!_hasNavSamePage)
            {
                return;
            }
            LoadCurrentPage();
        }
    }
}
