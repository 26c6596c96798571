/*
 * Shows the AI-generated answer for one issue and collects feedback in one of two ways, chosen by
 * ChatConst.CurrentUser.IsCNArea. In the CN area the user marks the answer correct or not correct,
 * picks a reason category, and the choice is saved when closing through closeBor. Elsewhere only
 * the issue's service user sees like and unlike images. The constructor captures the session and
 * issue, then initData lays out the panels and, in the CN area, chains GetAiEvaluationData,
 * GetAiEvaluateTypeData and SetEvaluateUx. Network callbacks update controls through
 * Dispatcher.Invoke and share _issueEvaluate and _isLike with the click handlers.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using Session = LANTAVO.Desktop.Core.Session;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueAiAnswerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueAiAnswerWindow : WindowBase
    {
        /// <summary>
        /// Raised from WindowBase_Closing, and only if a like or unlike request succeeded while
        /// this window was open.
        /// </summary>
        public event EventHandler<EventArgs> refreshProgress;

        private IIssueService _issueService;
        private IssueInfo _issue = null;
        private string _userId = "";
        private string _accessToken = "";
        private string _crmId = "";
        private string _isLike = "";
        private const string LOG_NAME = "IssueAiAnswerWindow";
        /// <summary>
        /// Evaluation previously stored on the server, or null when none was returned;
        /// SetEvaluateUx restores it and closeBor compares against it to decide whether to save.
        /// </summary>
        private IssueEvaluate _issueEvaluate = null;
        /// <summary>
        /// Set only after a like or unlike response with Status "200", so a failed request never
        /// triggers refreshProgress.
        /// </summary>
        private bool _isClickLike_unLike = false;

        /// <summary>
        /// Creates the service but loads no issue and never calls initData; the issue constructor
        /// chains to it through this().
        /// </summary>
        public IssueAiAnswerWindow()
        {
            InitializeComponent();
            _issueService = new IssueService();
        }

        /// <summary>
        /// The issue must be non-null, because CrmId and issueKbshare are read from it straight
        /// away; user id and token are taken from the session once and reused for later requests.
        /// </summary>
        public IssueAiAnswerWindow(IssueInfo issue)
            : this()
        {
            this._userId = Session.UserSession.Current.UserId;
            this._accessToken = Session.UserSession.Current.AccessToken;
            this._issue = issue;
            this._crmId = _issue.CrmId;
            // _isLike holds "T" (liked), "F" (unliked) or "" (no vote yet), taken from
            // issueKbshare.chatfileHelp. The issue must be non-null by this point; a null
            // issueKbshare counts as no vote.
            _isLike = (_issue.issueKbshare == null || string.IsNullOrEmpty(_issue.issueKbshare.chatfileHelp)) ? "" : _issue.issueKbshare.chatfileHelp;

            // Must run last, since initData reads both _issue and _isLike.
            initData();
        }

        /// <summary>
        /// Picks which panels are visible. For example, a CN-area issue with answer text shows the
        /// evaluation panel and loads data, while a non-CN issue whose ServiceId equals _userId
        /// shows the like and unlike images.
        /// </summary>
        private void initData()
        {
            imgLike.Visibility = Visibility.Collapsed;
            imgUnLike.Visibility = Visibility.Collapsed;
            if (ChatConst.CurrentUser.IsCNArea)
            {
                // With the close button disabled, a CN-area user has to leave through closeBor,
                // which enforces the evaluation rules before closing.
                base.CloseButtonEnable = false;
                sp1Evaluate0.Visibility = Visibility.Collapsed;
                sp1Evaluate1.Visibility = Visibility.Visible;
            }

            // Without answer text there is nothing to rate: the answer panel is hidden and the
            // method returns before any loading or image update, so sp1Evaluate0 stays collapsed
            // and closeBor simply closes.
            if (_issue.issueKbshare == null || string.IsNullOrEmpty(_issue.issueKbshare.chatFileContent))
            {
                sp1.Visibility = Visibility.Collapsed;

                if (ChatConst.CurrentUser.IsCNArea)
                {
                    sp1EvaluateAll.HorizontalAlignment = HorizontalAlignment.Right;
                    sp1EvaluateAll.Margin = new Thickness(0, 0, 0, 0);
                    sp1Evaluate1.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    sp1EvaluateAll.Visibility = Visibility.Collapsed;
                }
                return;
            }
            tbAnswer.Text = _issue.issueKbshare.chatFileContent;
            sp1.Visibility = Visibility.Visible;

            if (ChatConst.CurrentUser.IsCNArea)
            {
                sp1Evaluate0.Visibility = Visibility.Visible;
                // This catch only covers exceptions thrown while building or starting the request;
                // failures inside the asynchronous callbacks go to the Error handler instead.
                try
                {
                    GetAiEvaluationData();
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "AiEvaluateError", ex.Message);
                }
            }
            else
            {
                sp1EvaluateAll.Visibility = Visibility.Collapsed;
                // Only the issue's service user may like or unlike; for anyone else the images
                // stay collapsed, although turnImage still sets their sources.
                if (_userId == _issue.ServiceId)
                {
                    imgLike.Visibility = Visibility.Visible;
                    imgUnLike.Visibility = Visibility.Visible;
                }
            }
            turnImage(_isLike);
        }

        /// <summary>
        /// 取得评估数据
        /// </summary>
        private void GetAiEvaluationData()
        {
            // Kept hidden until a prior evaluation arrives, so an issue that was never rated shows
            // no evaluator name.
            aiAnswerEvaluateUser.Visibility = Visibility.Collapsed;
            var request = new AsyncRequestExecuter<ResBase>()
               .ConfigureRequest(_issueService.GetAiEvaluationData(_issue.IssueId, ChatConst.CurrentUser.AccessToken, ChatConst.CurrentUser.IsCNArea ? "zh-CN" : "zh-TW"))
               .UseResponseHander(res =>
               {
                   // With no prior evaluation the categories are still loaded; _issueEvaluate
                   // stays null, so SetEvaluateUx selects the "-1" placeholder.
                   if (res == null || res.Data == null)
                   {
                       GetAiEvaluateTypeData();
                       return;
                   }
                   // Serializing the untyped Data and deserializing it again turns the response
                   // payload into an IssueEvaluate.
                   IssueEvaluate rs = JsonHelper.DeserializeJsonToObject<IssueEvaluate>(JsonHelper.SerializeObject(res.Data, true, false));
                   base.Dispatcher.Invoke(new Action(() =>
                   {
                       // Stored on the UI thread before GetAiEvaluateTypeData runs, so
                       // SetEvaluateUx can already see the prior evaluation when the categories
                       // arrive.
                       _issueEvaluate = new IssueEvaluate()
                       {
                           issueId = _issue.IssueId,
                           correct = rs.correct,
                           aiEvaluateTypeId = rs.aiEvaluateTypeId,
                           evaluateUserName = rs.evaluateUserName,
                           userId = rs.userId
                       };
                       this.aiAnswerEvaluateUser.Visibility = Visibility.Visible;
                       aiAnswerEvaluateUser.Text = (TryFindResource("AiAnswerEvaluateUser") as string) + this._issueEvaluate.evaluateUserName;
                       GetAiEvaluateTypeData();
                   }));
               })
               .Error(response =>
               {
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "GetAiEvaluationData error", response.ErrorException);
                }
                LogHelper.ExceptionLog(LOG_NAME, "GetAiEvaluationData error", response.Content);
                base.Dispatcher.Invoke(new Action(() =>
                {
                    string msg;
                    // Shows the server's own error text when it can be read, and otherwise the
                    // generic ConnectError resource.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg))
                    {
                        msg = TryFindResource("ConnectError") as string;
                    }
                    ScpMessageBox.Show(msg, MessageBoxImage.Error);
                }));
               });
            request.Execute();
        }

        /// <summary>
        /// 取得评估分类数据
        /// </summary>
        private void GetAiEvaluateTypeData()
        {
            List<AiEvaluateTypeData> aiEvaluateTypeList;
            string id = "1";
            string cacheKey = "NoCorrectClassifications";//取不正确原因列表
            ConcurrentDictionary<string, List<AiEvaluateTypeData>> cacheAiEvaluateTypeList = ChatConst.CacheAiEvaluateTypeList;
            // A hit in the list cached on ChatConst skips the request, so windows opened later
            // reuse the first successful load.
            if (cacheAiEvaluateTypeList != null && cacheAiEvaluateTypeList.TryGetValue(cacheKey, out aiEvaluateTypeList))
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    categoryComboBox.ItemsSource = aiEvaluateTypeList;
                    SetEvaluateUx();
                }));

                return;
            }

            var request = new AsyncRequestExecuter<ResBase>()
                .ConfigureRequest(_issueService.GetAiEvaluateType(id, ChatConst.CurrentUser.AccessToken, ChatConst.CurrentUser.IsCNArea ? "zh-CN" : "zh-TW"))
                .UseResponseHander(res =>
                  {
                      // A null response clears the combo, caches nothing and skips SetEvaluateUx,
                      // so no prior evaluation is restored.
                      if (res == null)
                      {
                          LogHelper.ExceptionLog(LOG_NAME, "get GetAiEvaluateType fail, response is empty.", new StackTrace().ToString());
                          this.Dispatcher.Invoke(new Action(() =>
                          {
                              categoryComboBox.ItemsSource = null;
                          }));
                          return;
                      }
                      object rsObj = res.Data;
                      // Same outcome when the response carries no Data; ErrMsg is logged for
                      // diagnosis.
                      if (rsObj == null)
                      {
                          LogHelper.ExceptionLog(LOG_NAME, "get GetAiEvaluateType fail, result is empty.", res.ErrMsg);
                          this.Dispatcher.Invoke(new Action(() =>
                          {
                              categoryComboBox.ItemsSource = null;
                          }));
                          return;
                      }
                      this.Dispatcher.Invoke(new Action(() =>
                      {
                          var tempAiEvaluateTypeList = JsonHelper.DeserializeJsonToList<AiEvaluateTypeInfo>(JsonHelper.SerializeObject(rsObj, true, false));
                          List<AiEvaluateTypeData> aiEvaluateTypeDatas = new List<AiEvaluateTypeData>();
                          // An empty or unreadable list leaves the combo as it was and caches
                          // nothing, so the next window asks the server again.
                          if (tempAiEvaluateTypeList != null && tempAiEvaluateTypeList.Count > 0)
                          {
                              tempAiEvaluateTypeList.ForEach(item =>
                              {
                                  // Categories whose status is false are dropped from the choices.
                                  if (item.status)
                                  {
                                      aiEvaluateTypeDatas.Add(new AiEvaluateTypeData()
                                      {
                                          AiEvaluateTypeId = item.id,
                                          AiEvaluateTypeName = item.name
                                      });
                                  }
                              });
                              // The "-1" placeholder goes at index 0; closeBor treats index 0 as
                              // no reason chosen, and SaveAiEvaluationData treats "-1" as a
                              // correct answer.
                              aiEvaluateTypeDatas.Insert(0, new AiEvaluateTypeData() { AiEvaluateTypeId = "-1", AiEvaluateTypeName = TryFindResource("AiAnswerPleaseSelectType") as string });
                              // TryAdd keeps whichever list was cached first if another window got
                              // there earlier, but this window still binds its own freshly built
                              // list.
                              cacheAiEvaluateTypeList.TryAdd(cacheKey, aiEvaluateTypeDatas);
                              categoryComboBox.ItemsSource = aiEvaluateTypeDatas;
                              SetEvaluateUx();
                          }
                      }));
                  })
                 .Error(response =>
                 {
                     // The log entry joins the exception text and the response body, so either one
                     // alone is still recorded.
                     StringBuilder exSb = new StringBuilder();
                     var ex = response.ErrorException;
                     if (ex != null)
                     {
                         exSb.AppendLine(ex.ToString());
                     }
                     exSb.Append(response.Content);
                     LogHelper.ExceptionLog(LOG_NAME, "get GetAiEvaluateType error.", exSb.ToString());
                     this.Dispatcher.Invoke(new Action(() =>
                     {
                         categoryComboBox.ItemsSource = null;
                         string msg;
                         if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg, "GetAiEvaluateType"))
                         {
                             msg = TryFindResource("ConnectError") as string;
                         }
                         ScpMessageBox.Show(msg, MessageBoxImage.Error);
                     }));
                 });
            request.Execute();
        }

        /// <summary>
        /// 设置是否准确页面
        /// </summary>
        private void SetEvaluateUx()
        {
            // Runs on the UI thread once the combo has its items; with no prior evaluation only
            // the placeholder is selected and neither check box is set.
            if (_issueEvaluate == null)
            {
                categoryComboBox.SelectedValue = "-1";
                return;
            }
            if (_issueEvaluate.aiEvaluateTypeId == null)
            {
                categoryComboBox.SelectedValue = "-1";
            }
            else
            {
                categoryComboBox.SelectedValue = _issueEvaluate.aiEvaluateTypeId;
            }
            // A correct answer overrides any stored category. For example, correct=true with type
            // "5" becomes "-1" in both the combo and _issueEvaluate, so closing unchanged compares
            // "-1" with "-1" and saves nothing.
            if (_issueEvaluate.correct)
            {
                chkCorrect.IsChecked = true;
                _issueEvaluate.aiEvaluateTypeId = "-1";
                categoryComboBox.SelectedValue = "-1";
            }
            else
            {
                chkNonCorrect.IsChecked = true;
            }
        }

        #region 点赞
        private void imgLike_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when the image is already in the liked state; _isLike changes as soon
            // as the request starts, not when the server answers.
            if (_isLike == null || "T" != _isLike)
            {
                clickLike_unLike(true);
                _isLike = "T";
            }
        }

        private void imgUnLike_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mirrors imgLike_MouseLeftButtonDown for the "F" state.
            if (_isLike == null || "F" != _isLike)
            {
                clickLike_unLike(false);
                _isLike = "F";
            }
        }

        /// <summary>
        /// A clipboard failure is only logged and shows no message; the success message appears
        /// only after SetText returns.
        /// </summary>
        private void imgCopy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CopyTextToClipboard(tbAnswer.Text);
                ScpMessageBox.Show(this, TryFindResource("AiAnswerCopySuccess") as string, MessageBoxImage.Information);
            }
            catch(Exception ex) 
            {
                LogHelper.ExceptionLog(LOG_NAME, "copy value fail.", ex);
            }
        }

        public void CopyTextToClipboard(string text)
        {
            Clipboard.SetText(text, TextDataFormat.UnicodeText);
        }

        /// <summary>
        /// Sends the vote and, only on Status "200", switches the images and marks the window so
        /// closing raises refreshProgress.
        /// </summary>
        private void clickLike_unLike(bool isLike)
        {
            var request = new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(_issueService.IssueAiResultHelp(_issue.IssueId, isLike, _accessToken))
                .UseResponseHander(res =>
                {
                    if (res.Status != "200")
                    {
                        base.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(this, TryFindResource("AiAnswerClickError") as string, MessageBoxImage.Error);
                        }));
                        LogHelper.ExceptionLog(LOG_NAME, "click Like_unLike error", res.Status);
                        return;
                    }
                    turnImage(isLike ? "T" : "F");
                    _isClickLike_unLike = true;
                })
                .Error(response =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "click Like_unLike error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog(LOG_NAME, "click Like_unLike error", response.ErrorException);
                });
            request.Execute();
        }

        /// <summary>
        /// "T" highlights like, "F" highlights unlike, and any other value, including "", shows
        /// both plain; Dispatcher.Invoke lets callers on any thread use it.
        /// </summary>
        private void turnImage(string Like_unLike)
        {
            base.Dispatcher.Invoke(new Action(() =>
            {
                if ("T" == Like_unLike)
                {
                    imgLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/likeClick.png", UriKind.Absolute));
                    imgUnLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/unlike.png", UriKind.Absolute));
                }
                else if ("F" == Like_unLike)
                {
                    imgLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/like.png", UriKind.Absolute));
                    imgUnLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/unlikeClick.png", UriKind.Absolute));
                }
                else
                {
                    imgLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/like.png", UriKind.Absolute));
                    imgUnLike.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/unlike.png", UriKind.Absolute));
                }
            }));
        }
        #endregion

        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Listeners are told only about a vote that actually succeeded; evaluation saves never
            // raise this event.
            if (_isClickLike_unLike && this.refreshProgress != null)
            {
                this.refreshProgress(this, new EventArgs());
            }
        }

        /// <summary>
        /// Choosing "correct" resets the reason to the placeholder and greys out the combo, so the
        /// value saved later becomes correct=true.
        /// </summary>
        private void chkCorrect_Checked(object sender, RoutedEventArgs e)
        {
            this.categoryComboBox.SelectedValue = "-1";
            this.categoryComboBox.IsEnabled = false;
            this.categoryComboBox.Foreground = new SolidColorBrush(Colors.Gray);
        }

        private void chkNonCorrect_Checked(object sender, RoutedEventArgs e)
        {
            // Re-enabling the combo lets the user pick a reason, which closeBor requires before
            // closing.
            this.categoryComboBox.IsEnabled = true;
            this.categoryComboBox.Foreground = new SolidColorBrush(Colors.Black);
        }

        private void categoryComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Picking a real reason checks "not correct" automatically; leaving the placeholder
            // changes nothing.
            if (categoryComboBox.SelectedValue != null && categoryComboBox.SelectedValue.ToString() != "-1")
            {
                this.chkNonCorrect.IsChecked = true;
            }
        }

        private void closeBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // sp1Evaluate0 is visible only in the CN area when there is answer text, so only then
            // are the evaluation rules checked before closing.
            if (sp1Evaluate0.IsVisible)
            {
                if (chkNonCorrect.IsChecked == false && chkCorrect.IsChecked == false)
                {
                    ScpMessageBox.Show(TryFindResource("AiAnswerNonEvaluateInfo") as string, MessageBoxImage.Exclamation);
                    return;
                }
                if (chkNonCorrect.IsChecked == true)
                {
                    // Index 0 is the placeholder and -1 means nothing is selected; both block
                    // closing while "not correct" is checked.
                    if (categoryComboBox.SelectedIndex == 0 || categoryComboBox.SelectedIndex == -1)
                    {
                        ScpMessageBox.Show(TryFindResource("AiAnswerPleaseSelectType") as string, MessageBoxImage.Exclamation);
                        return;
                    }
                }
                if (_issueEvaluate != null)
                {
                    // Saves only when the selected value differs from the stored type. For
                    // example, a stored type "3" left at "3" saves nothing, while switching to
                    // correct gives "-1", which differs, so it saves.
                    if ((categoryComboBox.SelectedValue ?? "-1").ToString() != _issueEvaluate.aiEvaluateTypeId)
                    {
                        SaveAiEvaluationData();
                    }
                }
                else
                {
                    SaveAiEvaluationData();
                }
                // The window closes right after the save starts, without waiting for its response.
                this.Close();
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// 保存评估数据
        /// </summary>
        private void SaveAiEvaluationData()
        {
            // The payload is built from the combo alone: null or "-1" gives correct=true with a
            // null type, and any other value gives correct=false with that id. Check box state
            // matters only because the Checked handlers reset the combo.
            var obj = new IssueEvaluate()
            {
                issueId = _issue.IssueId,
                correct = (categoryComboBox.SelectedValue ?? "-1").ToString() != "-1" ? false : true,//-1为：请选择未回答原因
                aiEvaluateTypeId = (categoryComboBox.SelectedValue ?? "-1").ToString() != "-1" ? categoryComboBox.SelectedValue.ToString() : null,
                userId = ChatConst.CurrentUser.UserId
            };
            var request = new AsyncRequestExecuter<SimpleResponse>()
               .ConfigureRequest(_issueService.SaveAiEvaluationData(obj, _issue.IssueId, ChatConst.CurrentUser.AccessToken))
               .UseResponseHander(res =>
               {
                   // A non-"0" Code is only logged; the window is already closing, so the user is
                   // not told.
                   if (res.Code != "0")
                   {
                       LogHelper.ExceptionLog(LOG_NAME, "SaveAiEvaluationData error", res.ErrMsg);
                   }
               }).Error(response =>
               {
                   if (response.ErrorException != null)
                   {
                       LogHelper.ExceptionLog(LOG_NAME, "SaveAiEvaluationData error", response.ErrorException);
                   }
                   LogHelper.ExceptionLog(LOG_NAME, "SaveAiEvaluationData error", response.ErrorException);
               });
            request.Execute();
        }

    }
}
