/*
 * Drives three promotional areas of the profile page from asynchronous server calls, and keeps a
 * per-service store of experience flags. Every response handler moves onto the UI thread with
 * Dispatcher.BeginInvoke before it touches any control. The announcement marquee keeps a list and
 * an index that the storyboard completion handler and the mouse handlers share; these handlers
 * pause the marquee, resume it and open its current item. The ad banner splits ads into groups,
 * shows one group at a time and rotates through them with a DispatcherTimer. Creating, starting
 * and stopping that timer is spread across SetGroupAds, ShowAdRadioBtn and the tick and mouse
 * handlers. The page image request shows either a remote picture or a packaged default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.FluidKit;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Module.Profile
{
    /// <summary>
    /// Interaction logic for ProfilePage.xaml
    /// </summary>
    public partial class ProfilePage : Page
    {
        #region 主要方法

        /// <summary>
        /// 获取是否体验版
        /// </summary>
        private bool CheckIsExperience(string userId, string serviceCode, string productCode, int i)
        {
            // The config is reread on every call, so a flag written by SaveExperienceDay is seen
            // by the next check without any caching.
            var experienceConfig = ExperienceConfigSrv.Read();
            if (experienceConfig == null || experienceConfig.CustomerInfos == null)
                return false;
            // Only the first entry matching both serviceCode and productCode is used, because
            // every switch branch returns. When nothing matches, the loop falls through to false.
            foreach (var model in experienceConfig.CustomerInfos)
            {
                if (model.ServiceCode == serviceCode && model.ProductCode == productCode)
                {
                    // The tier number maps to a flag: 5 to Is30, 4 to Is10, 3 to Is3, 2 to Is2 and
                    // 1 to Is1. Any other value gives false.
                    switch (i)
                    {
                        case 5:
                            return model.Is30;
                        case 4:
                            return model.Is10;
                        case 3:
                            return model.Is3;
                        case 2:
                            return model.Is2;
                        case 1:
                            return model.Is1;
                        default:
                            return false;
                    }
                }
            }
            return false;
        }
        private void SaveExperienceDay(string userId, string serviceCode, string productCode, int i)
        {
            // This is a read-modify-write of the whole config. It stops without writing when the
            // config or its CustomerInfos list is missing.
            var experienceConfig = ExperienceConfigSrv.Read();
            if (experienceConfig == null || experienceConfig.CustomerInfos == null)
                return;
            bool isExist = false;
            // The first matching entry has the flag for tier i set, and the loop breaks. Other
            // flags already set on that entry stay as they are.
            foreach (var model in experienceConfig.CustomerInfos)
            {
                if (model.ServiceCode == serviceCode && model.ProductCode == productCode)
                {
                    switch (i)
                    {
                        case 5:
                            model.Is30 = true;
                            break;
                        case 4:
                            model.Is10 = true;
                            break;
                        case 3:
                            model.Is3 = true;
                            break;
                        case 2:
                            model.Is2 = true;
                            break;
                        case 1:
                            model.Is1 = true;
                            break;
                    }
                    isExist = true;
                    break;
                }
            }
            // With no matching entry, a new one is appended. If i is outside 1–5, the new entry is
            // added with no flag set.
            if (!isExist)
            {
                var model = new CustomerInfo();
                model.ServiceCode = serviceCode;
                model.ProductCode = productCode;
                switch (i)
                {
                    case 5:
                        model.Is30 = true;
                        break;
                    case 4:
                        model.Is10 = true;
                        break;
                    case 3:
                        model.Is3 = true;
                        break;
                    case 2:
                        model.Is2 = true;
                        break;
                    case 1:
                        model.Is1 = true;
                        break;
                }
                experienceConfig.CustomerInfos.Add(model);
            }
            // The config is written even when i matched no tier, so the file is rewritten
            // unchanged in that case.
            ExperienceConfigSrv.Write(experienceConfig);
        }

        #endregion 主要方法

        #region 滚动保单
        private void InitHorseRaceLampAnn()
        {
            // Without a user id no request is made, and the marquee keeps whatever it showed
            // before.
            if (string.IsNullOrEmpty(_userId))
                return;

            // The list is emptied before the request, so the mouse handlers see an empty list
            // until a response arrives.
            _horseRaceLampAnnList.Clear();
            var res_ann = new AsyncRequestExecuter<AnnListGetResponse>()
                .ConfigureRequest(_announcementService.GetHorseRaceLampAnnList(ApplicationContext.Current.AccessToken,
                                                                               ApplicationContext.Current.UserId, ApplicationContext.Current.DeviceId,
                                                                               ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode,
                                                                               Core.Session.UserSession.Current.ServiceRegion,
                                                                               ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode))
                .UseResponseHander(delegate(AnnListGetResponse res)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // When the response has announcements, the first one is shown right away.
                        // Its Id goes into the label's Tag so that a click can open it.
                        if (res != null && res.AnnInfo != null && res.AnnInfo.Count > 0)
                        {
                            this._horseRaceLampAnnList = res.AnnInfo;
                            n_index = 0;
                            labcanva1.Text = _horseRaceLampAnnList[n_index].Title;
                            this.canva1.ToolTip = _horseRaceLampAnnList[n_index].Title;
                            labcanva1.Tag = _horseRaceLampAnnList[n_index].Id;

                            // The animation slides spcanva1 along Canvas.Left using the two preset
                            // key frames. The key frames are cleared first so that repeated loads
                            // do not stack them.
                            Storyboard.SetTarget(_horseRaceLampAnimation, spcanva1);
                            Storyboard.SetTargetProperty(_horseRaceLampAnimation, new PropertyPath("(Canvas.Left)"));

                            _horseRaceLampAnimation.KeyFrames.Clear();
                            _horseRaceLampAnimation.KeyFrames.Add(_k1_img1);
                            _horseRaceLampAnimation.KeyFrames.Add(_k2_img1);

                            // Removing the animation before adding it keeps the storyboard at one
                            // copy of it when this method runs again.
                            _storyboard_imgs.Children.Remove(_horseRaceLampAnimation);
                            _storyboard_imgs.Children.Add(_horseRaceLampAnimation);
                            _storyboard_imgs.FillBehavior = FillBehavior.HoldEnd;
                            _storyboard_imgs.Duration = TimeSpan.FromSeconds(10);

                            // The Completed handler is detached before it is attached so that
                            // reloading never runs the advance step twice per cycle.
                            _storyboard_imgs.Completed -= new EventHandler(Storyboard_imgs_Completed);
                            _storyboard_imgs.Completed += new EventHandler(Storyboard_imgs_Completed);
                            canva1.Cursor = bdHorseRaceLamp.Cursor = Cursors.Hand;
                            _storyboard_imgs.Begin();
                        }
                        else
                        {
                            // With no announcements the label is blanked and the hand cursor is
                            // dropped, because the click handler would do nothing.
                            labcanva1.Text = "";
                            canva1.Cursor = bdHorseRaceLamp.Cursor = Cursors.Arrow;
                        }
                    }));
                })
                .Error(delegate(RestSharp.IRestResponse<AnnListGetResponse> response)
                {
                    // The exception is logged only if there is one, while the error message and
                    // the raw content are always logged.
                    if (response.ErrorException != null)
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting Horse Race Lamp Ann List", response.ErrorException);
                    LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting Horse Race Lamp Ann List", new Exception(response.ErrorMessage));
                    LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting Horse Race Lamp Ann List", new Exception(response.Content));
                });
            res_ann.Execute();
        }
        private void Storyboard_imgs_Completed(object sender, EventArgs e)
        {
            // Each 10-second pass moves to the next title and wraps to 0 after the last. With 3
            // items the index runs 0, 1, 2, 0.
            n_index = n_index == _horseRaceLampAnnList.Count - 1 ? 0 : n_index + 1;
            labcanva1.Text = _horseRaceLampAnnList[n_index].Title;
            this.canva1.ToolTip = _horseRaceLampAnnList[n_index].Title;
            labcanva1.Tag = _horseRaceLampAnnList[n_index].Id;
            // Restarting the storyboard here makes the marquee loop forever, one title per pass.
            _storyboard_imgs.Begin();
        }

        private void canva1_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            labcanva1.Foreground = _advsForeground;
            labcanva1.TextDecorations = null;
            // With nothing loaded there is no title to advance to, so only the hover styling is
            // undone.
            if (_horseRaceLampAnnList.Count == 0)
                return;

            // Scrolling resumes three seconds after the pointer leaves. Every leave queues its own
            // delayed advance, so two leaves within three seconds move two titles on.
            Task.Factory.StartNew(new Action(() =>
            {
                Thread.Sleep(3000);
                // Controls may only be touched on the UI thread, so the index update and the
                // restart are marshalled back from the worker task.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    n_index = n_index == _horseRaceLampAnnList.Count - 1 ? 0 : n_index + 1;
                    labcanva1.Text = _horseRaceLampAnnList[n_index].Title;
                    this.canva1.ToolTip = _horseRaceLampAnnList[n_index].Title;
                    labcanva1.Tag = _horseRaceLampAnnList[n_index].Id;
                    _storyboard_imgs.Begin();
                }));
            }));
        }
        private void canva1_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            labcanva1.Foreground = _advsHighlighForeground;
            labcanva1.TextDecorations = TextDecorations.Underline;
            // Stopping the storyboard holds the current title still while the pointer is over it,
            // so that it can be clicked.
            _storyboard_imgs.Stop();
        }
        private void canva1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The Tag holds the Id of the title on screen. Both guards stop a click from opening
            // anything before announcements have loaded.
            if (labcanva1.Tag == null || string.IsNullOrWhiteSpace(labcanva1.Tag.ToString()))
                return;
            if (_horseRaceLampAnnList == null || _horseRaceLampAnnList.Count <= 0)
                return;
            var announcementViewWindow = new AnnouncementViewWindow();
            announcementViewWindow.AnnId = long.Parse(labcanva1.Tag.ToString());
            // ShowDialog is modal, so the page waits until the announcement window is closed.
            announcementViewWindow.ShowDialog();
        }
        private void Image_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            OpenAnnouncementCore();
        }
        private void OpenAnnouncementCore()
        {
            // A non-empty string from the customer state check blocks the launch and is shown to
            // the user instead.
            string error = ApplicationContext.Current.CheckCustomerState(false);
            if (!string.IsNullOrWhiteSpace(error))
            {
                ScpMessageBox.Show(error, MessageBoxImage.Exclamation);
                return;
            }

            RecordLogWriteHelper.AddOperationLog("Announcement", OperateType.Announcement.ToString(), LOG_NAME, null, true);

            // Builds an argument string such as "-u abc -at tok -et A". Each value goes through
            // QuoteArgument so that a space or quote in it cannot split or end the argument.
            var sbParams = new StringBuilder("-u ");
            sbParams.Append(QuoteArgument(_userId));
            sbParams.Append(" -at ");
            sbParams.Append(QuoteArgument(_accessToken));
            sbParams.Append(" -et A");

            // The executable is resolved against, and started in, a shared subfolder of the
            // application base directory.
            var subFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string feedback;
            // If OpenWithParams reports failure, its feedback text is shown as an error.
            if (!SubProcessSrv.OpenWithParams(Path.Combine(subFolder, ANNOUNCEMENT_EXE), sbParams.ToString(),
                subFolder, out feedback))
                ScpMessageBox.Show(feedback, MessageBoxImage.Error);
        }
        private static string QuoteArgument(string value)
        {
            // Values with no space, tab or quote are passed bare. Null or empty values are also
            // returned unchanged, which leaves nothing after the switch.
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return value;
            // Backslashes that come right before a quote are doubled and the quote is escaped. For
            // example, a"b becomes a\"b, and a\"b becomes a\\\"b.
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so that they do not escape the closing quote. For
            // example, x y\ is wrapped as "x y\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
        #endregion 滚动保单

        #region 广告栏
        private void DefaultAds()
        {
            // The old timer is stopped and its handler detached before the timer is dropped, so a
            // timer from a previous load cannot keep rotating the banner.
            if (_adTimer != null)
            {
                _adTimer.Stop();
                _adTimer.Tick -= new EventHandler(AdTimer_Tick);
                _adTimer = null;
            }
            gridAdGroup.Visibility = Visibility.Hidden;
            gridAd.Visibility = Visibility.Hidden;
            gridAd.Children.Clear();
            spAdRadioBtn.Visibility = Visibility.Hidden;
            spAdRadioBtn.Children.Clear();
            // The index is set to -1 and the count to 0 so that nothing is treated as current
            // until SetGroupAds sets up a new list.
            adList.Clear();
            _adGroupCount = 0;
            _adGroupIndex = -1;
        }
        /// <summary>
        /// 初始化Ad广告
        /// </summary>
        private void InitAdAnns()
        {
            // Ads are only requested for a logged-in session.
            if (!ApplicationContext.Current.IsLogin)
                return;

            // The banner is cleared before the request. An empty or failed response therefore
            // leaves the banner hidden rather than stale.
            DefaultAds();
            var userSession = Core.Session.UserSession.Current;
            var res_ann = new AsyncRequestExecuter<AdsPublishedGetResponse>()
                .ConfigureRequest(_announcementService.GetEscloudAds(userSession.ServiceRegion,
                                                                           AdLaunchArea.MainFunctionAreaAllianceBanner.ToString(),
                                                                           userSession.AccessToken, _userId, Core.Session.UserSession.Current.ServiceCode))
                .UseResponseHander(delegate(AdsPublishedGetResponse res)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Only a non-empty ad list replaces the cleared state and builds the
                        // groups.
                        if (res != null && res.Ads != null && res.Ads.Count > 0)
                        {
                            this.adList = res.Ads;
                            SetGroupAds();
                        }
                    }));
                })
                .Error(delegate(RestSharp.IRestResponse<AdsPublishedGetResponse> response)
                {
                    if (response.ErrorException != null)
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting Ad Ann List", response.ErrorException);
                    LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting Ad Ann List", new Exception(response.ErrorMessage));
                    LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting Ad Ann List", new Exception(response.Content));
                });
            res_ann.Execute();
        }


        private void SetGroupAds()
        {
            // The transition setting is read again for every load, so changing it applies on the
            // next load.
            isCloseAdTransition = SystemConfigManager.Instance.SystemConfig.CloseAdTransition;
            // The group count rounds up. For example, 7 ads with a group size of 5 gives 7/5 =
            // 1.4, which rounds up to 2 groups.
            _adGroupCount = (int)Math.Ceiling(adList.Count / _adGroupSize);
            _adGroupIndex = 0;
            //生成切换按钮
            if (_adGroupCount > 1)
            {
                for (int i = 0; i < _adGroupCount; i++)
                {
                    var b = new Border();
                    // The Tag holds the group index as a boxed int. Both highlighting and clicks
                    // compare it with _adGroupIndex through int.Equals(object).
                    b.Tag = i;
                    b.Cursor = System.Windows.Input.Cursors.Hand;
                    b.Height = 8;
                    b.Margin = new Thickness(2, 0, 3, 0);
                    b.CornerRadius = new CornerRadius(4);
                    b.Width = 8;
                    b.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4F6287"));
                    b.MouseDown += new MouseButtonEventHandler(SpAdBorderBtn_MouseDown);
                    spAdRadioBtn.Children.Add(b);
                }
            }
            // ShowAdRadioBtn must run before the timer check, because that is where the timer is
            // first created when buttons exist.
            ShowAdRadioBtn();
            if (_adTimer != null)
            {
                _adTimer.Start();
            }
            ShowAdGrid();
        }
        /// <summary>
        /// 显示当前组的切换按钮状态
        /// </summary>
        private void ShowAdRadioBtn()
        {
            // The tick handler only increments the index, so the wrap back to 0 happens here. With
            // 2 groups, index 2 becomes 0.
            if (_adGroupIndex >= _adGroupCount)
            {
                _adGroupIndex = 0;
            }
            if (spAdRadioBtn.Children.Count > 0)
            {
                foreach (Border b in spAdRadioBtn.Children)
                {
                    // The current group's dot is widened to 20 and drawn in a brighter colour, and
                    // every other dot goes back to 8.
                    if (!_adGroupIndex.Equals(b.Tag))
                    {
                        b.Width = 8;
                        b.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4F6287"));
                    }
                    else
                    {
                        b.Width = 20;
                        b.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#618CE2"));
                    }
                }
                spAdRadioBtn.Visibility = System.Windows.Visibility.Visible;
                // The timer is created here only once. runAdTimer does not start it, so the
                // callers start it themselves.
                if (_adTimer == null)
                {
                    runAdTimer();
                }
            }
            else
            {
                spAdRadioBtn.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// 显示广告界面
        /// </summary>
        private void ShowAdGrid()
        {
            // The same wrap as in ShowAdRadioBtn is repeated so that this method also works when
            // it is called on its own.
            if (_adGroupIndex >= _adGroupCount)
            {
                _adGroupIndex = 0;
            }
            if (adList != null && adList.Count > 0)
            {
                // This gives a half-open slice of adList. For example, group 1 of size 5 over 7
                // ads gives start 5 and end 10, which is clipped to 7, so ads 5 and 6 are shown.
                int start = _adGroupIndex * Convert.ToInt32(_adGroupSize);
                int end = (_adGroupIndex + 1) * Convert.ToInt32(_adGroupSize);
                end = end > adList.Count ? adList.Count : end;

                int x1 = 0;
                int y1 = 0;
                // The columns and children are rebuilt on every switch, so images from the
                // previous group are replaced rather than added to.
                gridAd.ColumnDefinitions.Clear();
                gridAd.Children.Clear();
                for (; start < end; start++)
                {
                    // Ads without an image URL get no column, and x1 does not advance, so the
                    // remaining ads close up with no gap.
                    if (!String.IsNullOrEmpty(adList[start].AdImgUrl))
                    {
                        var adColumn = new ColumnDefinition();
                        adColumn.Width = new GridLength(80);
                        gridAd.ColumnDefinitions.Add(adColumn);
                        CubeTransition tr = null;
                        // When transitions are turned off in the config, the presenter gets a null
                        // transition.
                        if (!isCloseAdTransition)
                        {
                            tr = new CubeTransition();
                            tr.Rotation = Direction.Right;
                        }
                        var trans = new TransitionPresenter();

                        trans.Name = "_transContainer_" + adList[start].Id.ToString();
                        // Each presenter loops, resting 2.5 seconds between its two images,
                        // separately from the 6-second group timer.
                        trans.RestDuration = new Duration(new TimeSpan(0, 0, 0, 0, 2500));
                        trans.IsLooped = true;
                        trans.Transition = tr;
                        trans.Height = 60; trans.Width = 60;
                        trans.Margin = new Thickness(10, 0, 10, 0);
                        //image 必须添加name属性，否则该使用的特效trans不识别

                        var image1 = new Image();
                        image1.Name = "_image_" + adList[start].Id.ToString();
                        // Two Image copies of the same ad are loaded with the suffixes 1 and 2, so
                        // each gets its own temp-file key for the presenter to alternate between.
                        LoadAdAnns(image1, adList[start], 1);

                        var image2 = new Image();
                        image2.Name = "_image_" + adList[start].Id.ToString();
                        LoadAdAnns(image2, adList[start], 2);

                        trans.Items.Add(image1);
                        trans.Items.Add(image2);
                        trans.ApplyTransition(image2.Name, image1.Name);
                        gridAd.Children.Add(trans);
                        Grid.SetColumn(trans, x1); Grid.SetRow(trans, y1);
                        // Ads fill one row from left to right, and y1 stays 0.
                        x1++;
                    }
                }
                gridAd.Visibility = System.Windows.Visibility.Visible;
                gridAdGroup.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // With no ads, both banner grids are hidden.
                gridAd.Visibility = System.Windows.Visibility.Hidden;
                gridAdGroup.Visibility = System.Windows.Visibility.Hidden;
            }
        }


        private void SpAdBorderBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var border = sender as Border;
            // A click on the dot that is already current does nothing, and so does a click on a
            // dot with no Tag.
            if (border.Tag != null && !_adGroupIndex.Equals(border.Tag))
            {
                _adGroupIndex = System.Convert.ToInt32(border.Tag);
                // Stopping and then starting the timer resets the 6-second interval, so the chosen
                // group stays on screen for a full interval. Nothing is refreshed if no timer
                // exists.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_adTimer != null)
                    {
                        _adTimer.Stop();
                        ShowAdRadioBtn();
                        _adTimer.Start();
                        ShowAdGrid();
                    }
                }));
            }
        }

        private void runAdTimer()
        {
            // Any earlier timer is stopped and its handler detached so that it cannot tick
            // alongside the new one.
            if (_adTimer != null)
            {
                _adTimer.Stop();
                _adTimer.Tick -= new EventHandler(AdTimer_Tick);
                _adTimer = null;
            }
            // The DispatcherTimer ticks on the UI thread. It is left stopped, and the caller
            // decides when to start it.
            _adTimer = new DispatcherTimer();
            _adTimer.Interval = TimeSpan.FromSeconds(6);
            _adTimer.Tick += new EventHandler(AdTimer_Tick);
        }
        private void AdTimer_Tick(object sender, EventArgs e)
        {
            // The index can pass the last group here. ShowAdRadioBtn and ShowAdGrid wrap it back
            // to 0.
            _adGroupIndex++;
            // The timer is stopped while the banner is rebuilt and then restarted, so the next
            // interval is measured from the refresh.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_adTimer != null)
                {
                    _adTimer.Stop();
                    ShowAdRadioBtn();
                    _adTimer.Start();
                    ShowAdGrid();
                }
            }));
        }
        void LoadAdAnns(Image image, LANTAVO.Desktop.RestfulService.Announcement.Ad ad, int index)
        {
            // The ad is stored in the image's Tag, and the click handler below uses the captured
            // ad.
            image.Tag = ad;
            image.Cursor = Cursors.Hand;
            image.Stretch = Stretch.Fill;
            // The image is loaded through a temp file named by ad Id and copy index, for example
            // 42_1 and 42_2.
            LoadUIImageHelper.LoadAdUriImageByTempFile(image, ad.AdImgUrl, ad.Id.ToString() + "_" + index, Dispatcher, null, LOG_NAME);
            image.ToolTip = ad.AdTitle;
            // A click sends a read receipt without waiting for it and only logs failures, then
            // navigates whatever the result of the receipt.
            image.MouseLeftButtonUp += (object o, MouseButtonEventArgs e) =>
            {
                //广告阅读回执接口调用
                var log = new AdReadLog() { AdId = ad.Id, CustomerServiceCode = Core.Session.UserSession.Current.ServiceCode, UserId = Core.Session.UserSession.Current.UserId };
                new AsyncRequestExecuter<SimpleResponse>()
                    .ConfigureRequest(_announcementService.ReadAd(Core.Session.UserSession.Current.AccessToken, log))
                    .UseResponseHander(delegate(RestfulService.SimpleResponse response)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {

                        }));
                    })
                    .Error(delegate(RestSharp.IRestResponse<RestfulService.SimpleResponse> response)
                    {
                        if (response.ErrorException != null)
                            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error read ad", response.ErrorException);
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error read ad", new Exception(response.ErrorMessage));
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error read ad", new Exception(response.Content));
                    }).Execute();
                // A URL containing /scpcontroller past its first character opens in the knowledge
                // window. A match at position 0 is not counted, because IndexOf returns 0 there.
                if (ad.AdUrl.IndexOf("/scpcontroller") > 0)
                {
                    knowledgeSearchCore.ShowKnowledgeWindowByUrl(ad.AdUrl);
                }
                else
                {
                    // Other URLs get the ad suffix for this Id added and are trimmed before
                    // validation.
                    var adUrl = UrlHelper.UrlAddAdSuffix(ad.AdUrl, ad.Id.ToString()).Trim();
                    Uri adUri;
                    // Only absolute http or https URLs are handed to the shell. Anything else is
                    // dropped without a message.
                    if (Uri.TryCreate(adUrl, UriKind.Absolute, out adUri)
                        && (adUri.Scheme == Uri.UriSchemeHttp || adUri.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(adUrl);
                    }
                }
            };
            // Hovering an ad pauses group rotation, and leaving it starts the timer again, which
            // restarts the full 6-second interval.
            image.MouseLeave += new MouseEventHandler(AdImage_MouseLeave);
            image.MouseMove += new MouseEventHandler(AdImage_MouseMove);
        }
        private void AdImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (_adTimer != null)
            {
                _adTimer.Stop();
            }
        }
        private void AdImage_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_adTimer != null)
            {
                _adTimer.Start();
            }
        }
        #endregion 广告

        #region 首页图片设置
        private void InitLantavoMain()
        {
            var appContext = ApplicationContext.Current;
            var res_img = new AsyncRequestExecuter<ImageSettingGetResponse>()
                .ConfigureRequest(_announcementService.GetEscloudImage(appContext.ServiceRegion, AdLaunchArea.MainFunctionAreaAllianceBanner.ToString()))
                .UseResponseHander(delegate(ImageSettingGetResponse res)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A configured image URL gets the larger 227×285 frame and is loaded
                        // through memory, and the URL is kept in imageUrl.
                        if (res != null && res.imageSetting != null && res.imageSetting.ImgUrl != null)
                        {
                            StaticSign.Width = 227;
                            StaticSign.Height = 285;
                            StaticSign.Margin = new Thickness(80, 58, 586, 136);
                            imageUrl = res.imageSetting.ImgUrl;
                            LoadUIImageHelper.LoadImageByMemory(StaticSign, res.imageSetting.ImgUrl, Dispatcher, LOG_NAME);
                        }
                        else
                        {
                            // Without a URL, the packaged default image is shown in a 200×200
                            // frame and imageUrl is cleared.
                            StaticSign.Width = 200;
                            StaticSign.Height = 200;
                            StaticSign.Margin = new Thickness(107, 58, 586, 156);
                            StaticSign.Source = new BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/profile_view.png", UriKind.Relative));

                            imageUrl = "";
                        }
                        // The load is marked done for both a remote image and the default. A
                        // failed request leaves it unset.
                        isLoadImage = true;
                    }));
                })
                .Error(delegate(RestSharp.IRestResponse<ImageSettingGetResponse> response)
                {
                    // As with the other requests, the exception is logged only if there is one,
                    // and the message and content are always logged.
                    if (response.ErrorException != null)
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting image", response.ErrorException);
                    LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting image", new Exception(response.ErrorMessage));
                    LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Error getting image", new Exception(response.Content));
                });
            res_img.Execute();
        }
        #endregion

    }
}
