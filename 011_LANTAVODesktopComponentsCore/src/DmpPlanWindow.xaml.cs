/*
 * Shows queued plan popups one at a time in a window placed at the bottom-right of the screen, and
 * acts on the buttons each popup defines. Callers add plans through AddDmpPlanInfo, which appends
 * to the queue, redraws the current entry through ViewInfo and shows the window. The previous and
 * next arrows move _viewIndex through the queue. A popup button can close its entry, open a link
 * in the browser, or raise DmpPlanSpecifyApp after saving a screenshot of the window. A one-shot
 * timer clears the queue and hides the window at the next midnight. Closing the window from the UI
 * hides it the same way, and only CloseWindow really closes it.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.DmpPlan;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace LANTAVO.Desktop.Components.Core
{
    public partial class DmpPlanWindow : WindowBase
    {
        /// <summary>
        /// Used both as the subfolder under the runtime folder and as the prefix of the screenshot
        /// file name that SpecifyAppClick writes.
        /// </summary>
        private const string DMPPLAN_FOLDER_NAME = "DmpPlan";//本机资源对应的文件夹
        private const string RUNTIME_FOLDER_NAME = "Runtime";

        /// <summary>
        /// One-shot timer that clears the queue and hides the window. StartTimer creates it lazily,
        /// and it is closed and set to null whenever the queue is emptied, so the next ShowWindow
        /// builds a fresh one with a newly computed interval.
        /// </summary>
        private Timer _timer;
        private OpenBrowser _openBrowser;
        /// <summary>
        /// Created on first use and then reused for every link the window opens.
        /// </summary>
        private OpenBrowser OpenBrowser
        {
            get
            {
                if (_openBrowser == null)
                {
                    _openBrowser = new OpenBrowser();
                }
                return _openBrowser;
            }
        }

        /// <summary>
        /// Queue of plans waiting to be viewed; _viewIndex is the position of the one currently
        /// drawn, and every method that reads it checks it against Count first.
        /// </summary>
        private List<DmpPlan> _dmpPlanInfo;
        private int _viewIndex;

        /// <summary>
        /// Places the window and clears all controls to their default look before any plan is
        /// added.
        /// </summary>
        public DmpPlanWindow()
        {
            InitializeComponent();

            // WorkArea excludes the taskbar, so Right and Bottom give the usable edge; subtracting
            // the window size plus 10 keeps a 10 pixel margin from the bottom-right corner.
            double screenWidth = System.Windows.SystemParameters.WorkArea.Right;//获取工作区宽
            double screenHeight = System.Windows.SystemParameters.WorkArea.Bottom;//获取工作区高
            this.Left = screenWidth - this.Width - 10;//UI左侧距离边界10像素
            this.Top = screenHeight - this.Height - 10;//UI顶部侧距离边界10像素

            _dmpPlanInfo = new List<DmpPlan>();
            this.InitialView();
        }

        /// <summary>
        /// Matches on the plan's id field only, so callers can use it to skip adding a plan that is
        /// already queued; returns false when the queue is empty.
        /// </summary>
        public bool IsFindPlanId(long planId)
        {
            if (_dmpPlanInfo == null || _dmpPlanInfo.Count <= 0)
            {
                return false;
            }
            if (_dmpPlanInfo.Find(x => x.id == planId) != null)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Appends without moving _viewIndex, so the plan already on screen stays visible and the
        /// new one is reached with the next arrow; on an empty queue the index is 0 and the new
        /// plan is drawn at once.
        /// </summary>
        public void AddDmpPlanInfo(DmpPlan dmpPlanInfo)
        {
            _dmpPlanInfo.Add(dmpPlanInfo);
            this.ViewInfo();
            this.ShowWindow();
        }

        /// <summary>
        /// ui的信息设定
        /// </summary>
        private void ViewInfo()
        {
            // Draws nothing and hides the window when the index is not inside the queue, for
            // example after the queue has been emptied.
            if (_dmpPlanInfo != null && _dmpPlanInfo.Count > 0 && _dmpPlanInfo.Count > _viewIndex)
            {
                // Invoke runs the update synchronously on the UI thread, which lets AddDmpPlanInfo
                // and timer-driven code call this from other threads.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    var dmpPlanTriggerPopup = _dmpPlanInfo[_viewIndex].dmpPlanTriggerPopup;
                    if (dmpPlanTriggerPopup != null)
                    {
                        if (string.IsNullOrEmpty(dmpPlanTriggerPopup.bgPicUrl))
                        {
                            this.imgDetail.Source = null;
                        }
                        else
                        {
                            // The background URL must be absolute, because a relative string makes
                            // the Uri constructor throw.
                            this.imgDetail.Source = new BitmapImage(new Uri(dmpPlanTriggerPopup.bgPicUrl, UriKind.Absolute));
                        }

                        if (string.IsNullOrEmpty(dmpPlanTriggerPopup.title))
                        {
                            this.tbTitle.Text = "";
                        }
                        else
                        {
                            this.tbTitle.Text = dmpPlanTriggerPopup.title;
                            // A style is applied only when there is text, so an empty title keeps
                            // whatever style the previous plan left on the control.
                            this.ChangeStyle("title", dmpPlanTriggerPopup.titleStyle);
                        }

                        if (string.IsNullOrEmpty(dmpPlanTriggerPopup.content))
                        {
                            this.tbContent.Text = "";
                        }
                        else
                        {
                            this.tbContent.Text = dmpPlanTriggerPopup.content;
                            this.ChangeStyle("content", dmpPlanTriggerPopup.contentStyle);
                        }

                        // Only the first two entries of the button list are used; any further
                        // buttons are ignored.
                        if (dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns != null && dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns.Count > 0)
                        {
                            if (dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns.Count == 1)
                            {
                                this.tbFirst.Text = dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns[0].btn;
                                this.ChangeStyle("btn1", dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns[0].btnStyle);

                                // One button takes the full 360 width and the second is collapsed.
                                // With two buttons each gets 173, so the pair plus their spacing
                                // fill the same row. ChangeStyle with btn1 or btn2 is what makes a
                                // button visible again.
                                this.btnFirst.Width = 360;
                                this.btnSecond.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                this.tbFirst.Text = dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns[0].btn;
                                this.ChangeStyle("btn1", dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns[0].btnStyle);

                                this.tbSecond.Text = dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns[1].btn;
                                this.ChangeStyle("btn2", dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns[1].btnStyle);

                                this.btnFirst.Width = 173;
                                this.btnSecond.Width = 173;
                            }
                        }
                        else
                        {
                            // With no buttons defined, both are collapsed so no buttons from an
                            // earlier plan stay visible.
                            this.btnSecond.Visibility = this.btnFirst.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    // Runs even when the plan has no popup data, so the arrows still reflect the
                    // queue position.
                    this.ShowLastNextBtn();
                }));
                
            }
            else
            {
                this.Hide();
            }
        }

        #region 初始界面并改变样式

        /// <summary>
        /// Default look applied once from the constructor; ChangeStyle falls back to similar
        /// defaults when a style field is empty.
        /// </summary>
        private void InitialView()
        {
            this.tbTitle.Text = "";
            this.tbTitle.FontSize = 16;
            this.tbTitle.FontWeight = FontWeights.Bold;
            this.tbTitle.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#333333");
            this.tbTitle.TextAlignment = TextAlignment.Center;
            this.tbTitle.TextDecorations = null;

            this.tbContent.Text = "";
            this.tbContent.FontSize = 14;
            this.tbContent.FontWeight = FontWeights.Normal;
            this.tbContent.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#666666");
            this.tbContent.TextAlignment = TextAlignment.Left;
            this.tbContent.TextDecorations = null;

            this.btnFirst.Visibility = System.Windows.Visibility.Collapsed;
            this.btnFirst.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#488FFF");
            this.btnFirst.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#797979");
            this.btnFirst.CornerRadius =new System.Windows.CornerRadius(20);
            this.tbFirst.Text = "";
            this.tbFirst.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#666666");

            this.btnSecond.Visibility = System.Windows.Visibility.Collapsed;
            this.btnSecond.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#488FFF");
            this.btnSecond.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#797979");
            this.btnSecond.CornerRadius = new System.Windows.CornerRadius(20);
            this.tbSecond.Text = "";
            this.tbSecond.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#666666");

            this.borLast.Visibility = System.Windows.Visibility.Collapsed;
            this.borNext.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Applies one JSON style string to the title, the content or one of the two buttons, as
        /// selected by objectType; each empty field falls back to a fixed default.
        /// </summary>
        private void ChangeStyle(string objectType, string styleStr)
        {
            // The style is stored as a JSON string in the plan, so it is deserialized again on
            // each call.
            var style = JsonHelper.DeserializeJsonToObject<DmpPlanTriggerPopupStyle>(styleStr,false);
            switch (objectType)
            {
                case "title":
                    // Sizes are given in CSS form, so "18px" becomes 18 after the suffix is
                    // removed; an empty value falls back to 16.
                    this.tbTitle.FontSize = string.IsNullOrEmpty(style.fontSize) ? 16 : Double.Parse(style.fontSize.Replace("px", ""));
                    // Only "bold", in any case, gives bold text; every other weight value gives
                    // normal text.
                    this.tbTitle.FontWeight = string.IsNullOrEmpty(style.fontWeight) ? FontWeights.Normal : ("bold".Equals(style.fontWeight, StringComparison.CurrentCultureIgnoreCase) ? FontWeights.Bold : FontWeights.Normal);
                    this.tbTitle.Foreground = string.IsNullOrEmpty(style.color) ? (SolidColorBrush)new BrushConverter().ConvertFromString("#333333") : (SolidColorBrush)new BrushConverter().ConvertFromString(style.color);
                    // "left" and "right" are matched in any case, and any other value, as well as
                    // an empty one, centers the text.
                    this.tbTitle.TextAlignment = string.IsNullOrEmpty(style.textAlign) ? TextAlignment.Center : ("left".Equals(style.textAlign, StringComparison.CurrentCultureIgnoreCase) ? TextAlignment.Left : ("right".Equals(style.textAlign, StringComparison.CurrentCultureIgnoreCase) ? TextAlignment.Right : TextAlignment.Center));
                    // Only "underline" adds a decoration; other values and empty values clear it.
                    this.tbTitle.TextDecorations = string.IsNullOrEmpty(style.textDecoration) ? null : ("underline".Equals(style.textDecoration, StringComparison.CurrentCultureIgnoreCase) ? TextDecorations.Underline : null);
                    break;
                case "content":
                    this.tbContent.FontSize = string.IsNullOrEmpty(style.fontSize) ? 16 : Double.Parse(style.fontSize.Replace("px", ""));
                    this.tbContent.FontWeight = string.IsNullOrEmpty(style.fontWeight) ? FontWeights.Normal : ("bold".Equals(style.fontWeight, StringComparison.CurrentCultureIgnoreCase) ? FontWeights.Bold : FontWeights.Normal);
                    this.tbContent.Foreground = string.IsNullOrEmpty(style.color) ? (SolidColorBrush)new BrushConverter().ConvertFromString("#333333") : (SolidColorBrush)new BrushConverter().ConvertFromString(style.color);
                    this.tbContent.TextAlignment = string.IsNullOrEmpty(style.textAlign) ? TextAlignment.Center : ("left".Equals(style.textAlign, StringComparison.CurrentCultureIgnoreCase) ? TextAlignment.Left : ("right".Equals(style.textAlign, StringComparison.CurrentCultureIgnoreCase) ? TextAlignment.Right : TextAlignment.Center));
                    this.tbContent.TextDecorations = string.IsNullOrEmpty(style.textDecoration) ? null : ("underline".Equals(style.textDecoration, StringComparison.CurrentCultureIgnoreCase) ? TextDecorations.Underline : null);
                    break;
                case "btn1":
                    this.btnFirst.Background = string.IsNullOrEmpty( style.backgroundColor)? (SolidColorBrush)new BrushConverter().ConvertFromString("#488FFF"): (SolidColorBrush)new BrushConverter().ConvertFromString(style.backgroundColor);
                    this.btnFirst.BorderBrush = string.IsNullOrEmpty(style.borderColor) ? (SolidColorBrush)new BrushConverter().ConvertFromString("#797979") : (SolidColorBrush)new BrushConverter().ConvertFromString(style.borderColor);
                    // borderRadius is a nullable number; when it is missing the radius is 20, and
                    // otherwise its text form is parsed back into a double for a uniform corner
                    // radius.
                    this.btnFirst.CornerRadius = !style.borderRadius.HasValue? new System.Windows.CornerRadius(20) :new System.Windows.CornerRadius(Double.Parse(style.borderRadius.ToString()));
                    this.tbFirst.Foreground = string.IsNullOrEmpty(style.color) ? (SolidColorBrush)new BrushConverter().ConvertFromString("#666666") : (SolidColorBrush)new BrushConverter().ConvertFromString(style.color);

                    // Showing the button here is what makes it appear, since InitialView collapses
                    // both buttons.
                    this.btnFirst.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "btn2":
                    this.btnSecond.Background = string.IsNullOrEmpty(style.backgroundColor) ? (SolidColorBrush)new BrushConverter().ConvertFromString("#488FFF") : (SolidColorBrush)new BrushConverter().ConvertFromString(style.backgroundColor);
                    this.btnSecond.BorderBrush = string.IsNullOrEmpty(style.borderColor) ? (SolidColorBrush)new BrushConverter().ConvertFromString("#797979") : (SolidColorBrush)new BrushConverter().ConvertFromString(style.borderColor);
                    this.btnSecond.CornerRadius = !style.borderRadius.HasValue ? new System.Windows.CornerRadius(20) : new System.Windows.CornerRadius(Double.Parse(style.borderRadius.ToString()));
                    this.tbSecond.Foreground = string.IsNullOrEmpty(style.color) ? (SolidColorBrush)new BrushConverter().ConvertFromString("#666666") : (SolidColorBrush)new BrushConverter().ConvertFromString(style.color);

                    this.btnSecond.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// 上一个和下一个按钮的显示
        /// </summary>
        private void ShowLastNextBtn()
        {
            // With three plans, index 0 shows only next, index 2 shows only previous, and index 1
            // shows both; with one plan or none, both arrows are hidden.
            if (_dmpPlanInfo == null || _dmpPlanInfo.Count <= 1)
            {
                this.borLast.Visibility = System.Windows.Visibility.Collapsed;
                this.borNext.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            if (_viewIndex <= 0)
            {
                this.borLast.Visibility = System.Windows.Visibility.Collapsed;
                this.borNext.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            if (_dmpPlanInfo.Count - 1 == _viewIndex)
            {
                this.borLast.Visibility = System.Windows.Visibility.Visible;
                this.borNext.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            this.borLast.Visibility = System.Windows.Visibility.Visible;
            this.borNext.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 上一个点击事件
        /// </summary>
        private void borLast_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stops at the first plan so the index never becomes negative.
            if (_viewIndex <= 0)
            {
                return;
            }
            _viewIndex --;
            this.ViewInfo();
        }

        /// <summary>
        /// 下一个点击事件
        /// </summary>
        private void borNext_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Relies on the next arrow being hidden on the last plan by ShowLastNextBtn.
            _viewIndex++;
            this.ViewInfo();
        }

        /// <summary>
        /// 第一个按钮点击
        /// </summary>
        private void btnFirst_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BtnClick(0);
        }

        /// <summary>
        /// 第二个按钮点击
        /// </summary>
        private void btnSecond_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BtnClick(1);
        }

        /// <summary>
        /// 按钮的点击
        /// </summary>
        /// <param name="btnIndex">按钮的序列号</param>
        private void BtnClick(int btnIndex)
        {
            // Maps the clicked button position to the button definition of the current plan and
            // runs its clickEvent. It does nothing when the plan or the button at that position is
            // missing.
            if (_dmpPlanInfo != null && _dmpPlanInfo.Count > 0 && _dmpPlanInfo.Count > _viewIndex)
            {
                var dmpPlanTriggerPopup = _dmpPlanInfo[_viewIndex].dmpPlanTriggerPopup;
                if (dmpPlanTriggerPopup != null && dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns != null &&
                    dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns.Count > 0 &&
                    dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns.Count > btnIndex)
                {
                    var dmpPlanTriggerPopupBtn = dmpPlanTriggerPopup.dmpPlanTriggerPopupBtns[btnIndex];

                    if (dmpPlanTriggerPopupBtn != null)
                    {
                        // The click is recorded before the action runs, so it is logged even when
                        // the action ends up doing nothing.
                        RecordLogWriteHelper.AddDmpPlanOperationRecordLog(dmpPlanTriggerPopup.planId, "PLAN_BUTTON_CLICK",dmpPlanTriggerPopupBtn.id);
                        // A clickEvent value that matches none of the cases is only logged.
                        switch (dmpPlanTriggerPopupBtn.clickEvent)
                        {
                            case "CLOSE_POPUP"://关闭弹窗
                                BtnClose();
                                break;
                            case "SPECIFY_PAGE"://指定地址添加token
                                CreateWebLink(dmpPlanTriggerPopupBtn, true);
                                break;
                            case "CUSTOM_LINK"://自定义链接
                                CreateWebLink(dmpPlanTriggerPopupBtn, false);
                                break;
                            case "SPECIFY_APP"://指定应用
                                // Passes the queued plan's own id, which also names the screenshot
                                // file, while the log call above uses the popup's planId.
                                SpecifyAppClick(_dmpPlanInfo[_viewIndex].id, dmpPlanTriggerPopupBtn);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 按钮的关闭点击事件 会处理_dmpPlanInfo的移除当前项
        /// </summary>
        private void BtnClose()
        {
            // Removes the plan being viewed; when the queue becomes empty the timer is discarded
            // and the window hides, otherwise a neighbouring plan is drawn.
            _dmpPlanInfo.RemoveAt(_viewIndex);
            if (_dmpPlanInfo.Count == 0)
            {
                if (_timer != null)
                {
                    _timer.Close();
                }
                _timer = null;
                this.Hide();
            }
            else
            {
                //移除后当前序列号超出数量的处理
                if (_dmpPlanInfo.Count-1 < _viewIndex)
                {
                    // Clamps the index after removing the last entry: with three plans at index 2,
                    // removal leaves two plans, so the index becomes 1.
                    _viewIndex = _dmpPlanInfo.Count-1;
                }
                this.ViewInfo();
            }
        }

        /// <summary>
        /// 创建打开链接并判断是否需要token
        /// </summary>
        /// <param name="dmpPlanTriggerPopupBtn">按钮模型</param>
        /// <param name="needToken">是否需要token</param>
        private void CreateWebLink(DmpPlanTriggerPopupBtn dmpPlanTriggerPopupBtn,bool needToken)
        {
            // Builds the final URL in three steps: session placeholders are replaced, then button
            // parameters are appended, then the session token is added when needed. The URL is
            // then opened in the browser. An empty webUrl does nothing.
            if (!string.IsNullOrEmpty(dmpPlanTriggerPopupBtn.webUrl))
            {
                // Trimming first keeps stray whitespace from ending up in front of the appended
                // query string.
                StringBuilder urlStr = new StringBuilder(dmpPlanTriggerPopupBtn.webUrl.Trim());
                urlStr = replaceParamter(urlStr);
                //添加链接参数
                if (!string.IsNullOrEmpty(dmpPlanTriggerPopupBtn.webParam) && !"[]".Equals(dmpPlanTriggerPopupBtn.webParam, StringComparison.CurrentCultureIgnoreCase))
                {
                    // An empty value or a literal "[]" is skipped before parsing; a parse result
                    // of null adds no parameters.
                    List<DmpPlanTriggerPopupBtnParam> webParamForDes = JsonHelper.DeserializeJsonToObject<List<DmpPlanTriggerPopupBtnParam>>(dmpPlanTriggerPopupBtn.webParam,false);
                    if (webParamForDes != null)
                    {
                        StringBuilder parStr = new StringBuilder();
                        webParamForDes.ForEach(e =>
                        {
                            // Puts an ampersand before every pair except the first, so pairs a=1
                            // and b=2 give "a=1&b=2". Keys and values are appended as they are,
                            // without encoding.
                            if (!string.IsNullOrWhiteSpace(parStr.ToString()))
                            {
                                parStr.Append("&");
                            }
                            parStr.Append(e.key);
                            parStr.Append("=");
                            parStr.Append(e.value);
                        });
                        if (!string.IsNullOrWhiteSpace(parStr.ToString()))
                        {
                            // Chooses "?" when the URL has no query yet and "&" when it already
                            // has one, so a URL without a query gets "?a=1&b=2".
                            if (! urlStr.ToString().Contains("?"))
                            {
                                urlStr.Append("?");
                            }
                            else
                            {
                                urlStr.Append("&");
                            }
                            urlStr.Append(parStr.ToString());
                        }
                    }
                }
                //添加token
                if (needToken)
                {
                    // The same check runs after the parameters are added, so the token follows
                    // them with "&", or starts the query with "?" when no parameters were added.
                    var userSession = UserSession.Current;
                    if (urlStr.ToString().Contains("?"))
                    {
                        urlStr.Append("&");
                        urlStr.Append("token");
                        urlStr.Append("=");
                        urlStr.Append(userSession.Token);
                    }
                    else
                    {
                        urlStr.Append("?");
                        urlStr.Append("token");
                        urlStr.Append("=");
                        urlStr.Append(userSession.Token);
                    }
                }
                this.BtnOpenLink(urlStr.ToString());
            }
        }

        /// <summary>
        /// Replaces session placeholders in the link. StringBuilder.Replace edits the builder in
        /// place and returns it, so the chained calls all work on the same instance.
        /// </summary>
        private StringBuilder replaceParamter(StringBuilder link)
        {
            var userSession = UserSession.Current;
            link = link.Replace("{{esUserId}}", userSession.UserId)
            .Replace("{{serviceCode}}", userSession.ServiceCode)
            .Replace("{{eid}}", userSession.Eid.ToString())
            .Replace("{{esUserName}}", userSession.UserName)
            .Replace("{{esUserId}}", userSession.UserId);
            // A UserSid of 0 is treated as missing, and the placeholder is replaced with an empty
            // string instead of "0".
            if (userSession.UserSid!= 0)
            {
                link = link.Replace("{{userSid}}", userSession.UserSid.ToString());
            }
            else
            {
                link = link.Replace("{{userSid}}", "");
            }
            return link;
        }
        /// <summary>
        /// 指定应用
        /// </summary>
        private void SpecifyAppClick(long dmpPlanId, DmpPlanTriggerPopupBtn dmpPlanTriggerPopupBtn)
        {
            // Acts only when the button has a URL and a non-empty parameter list that includes a
            // productcode key. It saves a screenshot of the window and then raises
            // DmpPlanSpecifyApp for subscribers.
            if (!string.IsNullOrEmpty(dmpPlanTriggerPopupBtn.webUrl) && !string.IsNullOrEmpty(dmpPlanTriggerPopupBtn.webParam) && !"[]".Equals(dmpPlanTriggerPopupBtn.webParam, StringComparison.CurrentCultureIgnoreCase))
            {
                List<DmpPlanTriggerPopupBtnParam> webParamForDes =
                    JsonHelper.DeserializeJsonToObject<List<DmpPlanTriggerPopupBtnParam>>(dmpPlanTriggerPopupBtn.webParam,false);
                if (webParamForDes != null)
                {
                    // The key is matched in any case, so "ProductCode" also qualifies.
                    var productcodeWebParam = webParamForDes.Find(x => x.key.Equals("productcode", StringComparison.InvariantCultureIgnoreCase));
                    if (productcodeWebParam != null)
                    {
                        string fileSaveFullName = "";
                        // For plan id 42 the file is named DmpPlan42.png, so each plan overwrites
                        // its own earlier screenshot.
                        string fileSaveName = DMPPLAN_FOLDER_NAME.ToString() + dmpPlanId.ToString()+".png";
                        InstallConfig installConfig = new InstallConfigService().ReadLocal();
                        // Without an install path the screenshot is skipped, but the event below
                        // is still raised.
                        if (installConfig != null && !string.IsNullOrEmpty(installConfig.SCPPath))
                        {
                            fileSaveFullName = Path.Combine(installConfig.SCPPath, RUNTIME_FOLDER_NAME, DMPPLAN_FOLDER_NAME);
                            if (!Directory.Exists(fileSaveFullName))
                            {
                                Directory.CreateDirectory(fileSaveFullName);
                            }
                            fileSaveFullName = Path.Combine(fileSaveFullName, fileSaveName);
                            // The window is captured before the event is raised, so the file
                            // exists by the time subscribers handle it.
                            this.SaveWindowContent(this, fileSaveFullName);
                        }

                        if (DmpPlanSpecifyApp != null)
                        {
                            DmpPlanSpecifyApp(this, new DmpPlanArgs(dmpPlanTriggerPopupBtn, dmpPlanId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 按钮打开链接
        /// </summary>
        /// <param name="linkstr"></param>
        private void BtnOpenLink(string linkstr)
        {
            // When no supported browser opens the link, the message the helper returns is placed
            // between two localized resource strings and shown in a message box.
            string message = "";
            if (!OpenBrowser.OpenLinkByBrowser(linkstr, out message))
            {
                StringBuilder stringBuilderTemp = new StringBuilder(TryFindResource("NotInstallSupportBorwser1") as string);
                stringBuilderTemp.Append(message);
                stringBuilderTemp.Append(TryFindResource("NotInstallSupportBorwser2") as string);
                ScpMessageBox.Show(stringBuilderTemp.ToString(), System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Raised by SpecifyAppClick with the clicked button and the plan id, so code outside the
        /// window can launch the app.
        /// </summary>
        public event EventHandler<DmpPlanArgs> DmpPlanSpecifyApp;

        #region 控制窗口
        /// <summary>
        /// Marshals to the UI thread, shows the window and starts the midnight timer.
        /// </summary>
        public void ShowWindow()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Show();
                StartTimer();
                // Setting Topmost and then clearing it brings the window to the front once without
                // keeping it above other windows.
                Topmost = true;
                Topmost = false;
            }));
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stays false until CloseWindow sets it, so closes from the UI become a hide.
        /// </summary>
        private bool isCloseWindow = false;
        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Cancels the close and instead clears the queue, resets the index, discards the timer
            // and hides, which leaves the window reusable for later plans.
            if (this.isCloseWindow == false)
            {
                e.Cancel = true;
                // BeginInvoke defers the reset until the Closing handler has returned.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _dmpPlanInfo.Clear();
                    _viewIndex = 0;
                    if (_timer != null)
                    {
                        _timer.Close();
                    }
                    _timer = null;
                    this.Hide();
                }));
            }
        }

        /// <summary>
        /// 真正的关闭事件
        /// </summary>
        public void CloseWindow()
        {
            // The flag must be set before Close so that the Closing handler lets the close
            // proceed.
            this.isCloseWindow = true;
            this.Close();
        }

        /// <summary>
        /// 开启定时器
        /// </summary>
        private void StartTimer()
        {
            // An existing timer is reused and restarted with the interval it was given at
            // creation; a new one is created with AutoReset off, so it fires only once.
            Timer myTimer = _timer;
            if (myTimer == null)
            {
                myTimer = new Timer() { AutoReset = false, Interval = GetCloseTime() };
                myTimer.Elapsed += _timer_Elapsed;
                _timer = myTimer;
            }

            _timer.Start();
        }

        /// <summary>
        /// 下一个0点关闭
        /// </summary>
        /// <returns></returns>
        private double GetCloseTime()
        {
            // Returns the milliseconds from the current time to the next midnight. At 22:30 the
            // span is 90 minutes, which is 5,400,000 ms.
            try
            {
                // The time comes from the date-time service rather than the local clock.
                DateTime nowDatetime = EsCloudDateTimeService.Instence().Now;
                DateTime tomorrowDatetime = nowDatetime.AddDays(1).Date;
                TimeSpan tomorrowTimeSpan = tomorrowDatetime - nowDatetime;
                LogHelper.OperationLog("DmpPlanWindow", "tomorrowDatetime:" + tomorrowDatetime.ToString()+"  nowDatetime:"+ nowDatetime.ToString());
                return tomorrowTimeSpan.TotalMilliseconds;
            }
            catch
            {
                // If reading the time throws, the window closes after 30 minutes, which is
                // 1,800,000 ms.
                return TimeSpan.FromMinutes(30).TotalMilliseconds;
            }
        }

        /// <summary>
        /// 定时器关闭的回调
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Returns early when the timer has already been discarded by a close or by clearing
            // the queue.
            if (_timer == null)
            {
                return;
            }
            // The queue is emptied here and _viewIndex is reset, so the next added plan is shown
            // from the start of the list.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                _dmpPlanInfo.Clear();
                _viewIndex = 0;
                if (_timer != null)
                {
                    _timer.Close();
                }
                _timer = null;
                this.Hide();
            }));
        }

        /// <summary>
        /// 保存窗口截图
        /// </summary>
        /// <param name="source"></param>
        /// <param name="fileName"></param>
        private void SaveWindowContent(DmpPlanWindow source, string fileName)
        {
            // Renders the window at 96 DPI using its Width and Height, so the image is exactly
            // that many pixels, and encodes it as PNG.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)this.Width, (int)this.Height, 96, 96, PixelFormats.Default);

            bmp.Render(source);



            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            // FileMode.Create replaces any existing file with the same name.
            using (Stream stream = File.Open(fileName, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        #endregion
    }


}
