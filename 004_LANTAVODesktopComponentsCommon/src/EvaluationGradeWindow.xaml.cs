/*
 * Shows a dialog that fetches one evaluation grade per entry in Evaluation_grade_object_List, adds
 * a matching input control for each to the spEva panel, validates and submits what the user
 * entered, and then closes with DialogResult true. The constructors only fill the list and the
 * read-only flag. Nothing is requested until the Loaded event calls LoadEvaluation. Every request
 * goes through AsyncRequestExecuter, and the handlers wrap all control work in Dispatcher.Invoke.
 * After a successful submit, a grade with category id 3 is also summarised as text and sent to the
 * issue service. The same file holds EvaluationKnowledgeSearchWindow, a small dialog that hands
 * back its trimmed text through suggestContent.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using RestSharp;

namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// 评价界面
    /// </summary>
    public partial class EvaluationGradeWindow : WindowBase
    {
        /// <summary>
        /// Tag passed as the first argument to every LogHelper call in this window.
        /// </summary>
        private const string LOG_NAME = "EvaluationGradeWindow";

        private IEvaluationService _evaluationService;
        private IIssueService _issueService;

        /// <summary>
        /// Starts as the session user. The four-argument constructor replaces it, and it is used
        /// both as the grader in the GET request and as the grader id stamped on each loaded grade.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Read from the session once at construction and reused for the load, submit and issue
        /// calls.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Set to true only after a successful submit, so that the Closing handler skips the
        /// discard confirmation when the window closes itself.
        /// </summary>
        private bool _submitSuccessed;
        /// <summary>
        /// Keeps the grades from the last submit click so that SubmitResponseHandler can find the
        /// category 3 grade after the response arrives. Each click replaces it.
        /// </summary>
        private List<EvaluationGrade> _evaluationGradeList = new List<EvaluationGrade>();

        /// <summary>
        /// When true, the submit button is collapsed on Load and the Closing confirmation is
        /// skipped.
        /// </summary>
        private bool SubmitButtonIsReadOnly;

        public EvaluationGradeWindow()
        {
            InitializeComponent();
            // The overloads call Add on this list right after chaining here, so it must exist
            // before their bodies run.
            Evaluation_grade_object_List = new List<EvaluationGradeObject>();
            UserSession _session = LANTAVO.Desktop.Core.Session.UserSession.Current;
            _userId = _session.UserId;
            _accessToken = LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken;
            _evaluationService = new EvaluationService();
            _issueService = new LANTAVO.Desktop.RestfulService.Issue.IssueService();

            _submitSuccessed = false;

            spFastTrack.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// 已知对象进行评价，不指定评价人
        /// </summary>
        /// <param name="evaluation_category"></param>
        /// <param name="evaluation_object"></param>
        public EvaluationGradeWindow(int evaluation_category, string evaluation_object, bool isReadOnly)
            :this()
        {
            // A single entry, so the window's read-only flag simply copies that entry's flag.
            Evaluation_grade_object_List.Add(new EvaluationGradeObject() {
                Evaluation_category = evaluation_category,
                Evaluation_object = evaluation_object,
                IsReadOnly = isReadOnly});
            SubmitButtonIsReadOnly = isReadOnly;
        }

        /// <summary>
        /// 已知对象进行评价，指定评价人
        /// </summary>
        /// <param name="evaluation_category"></param>
        /// <param name="evaluation_object"></param>
        public EvaluationGradeWindow(int evaluation_category, string evaluation_object, bool isReadOnly, string userId)
            : this()
        {
            Evaluation_grade_object_List.Add(new EvaluationGradeObject()
            {
                Evaluation_category = evaluation_category,
                Evaluation_object = evaluation_object,
                IsReadOnly = isReadOnly
            });
            SubmitButtonIsReadOnly = isReadOnly;
            // Replaces the session user, so this id is sent in the GET request and written into
            // each loaded grade's Evaluation_grade_user_id.
            _userId = userId;
        }

        /// <summary>
        /// 传入一组已知对象
        /// </summary>
        /// <param name="evaluation_categoryList"></param>
        public EvaluationGradeWindow(List<int> evaluation_categoryList, string evaluation_object, bool isReadOnly)
            :this()
        {
            // Every category gets the same object id and read-only flag. An empty list gives a
            // window with no controls: validation then passes, and submit sends an empty grade
            // list.
            foreach (int evaluation_category in evaluation_categoryList)
            {
                Evaluation_grade_object_List.Add(new EvaluationGradeObject()
                {
                    Evaluation_category = evaluation_category,
                    Evaluation_object = evaluation_object,
                    IsReadOnly = isReadOnly
                });
            }
            SubmitButtonIsReadOnly = isReadOnly;
        }
         

        public EvaluationGradeWindow(List<EvaluationGradeObject> evaluation_grade_object)
            :this()
        {
            // The caller's list reference is kept, so any changes the caller makes to it before
            // Loaded change what gets fetched.
            Evaluation_grade_object_List = evaluation_grade_object;
            // FindIndex returns -1 when no entry is editable, so the window is read-only only if
            // every entry is read-only or the list is empty. For example, [read-only, editable]
            // gives index 1, which yields false, and the button stays visible.
            SubmitButtonIsReadOnly = Evaluation_grade_object_List.FindIndex(delegate(EvaluationGradeObject o)
            {
                return o.IsReadOnly == false;
            }) < 0;
        }

        /// <summary>
        /// Only the list constructor replaces it after the base constructor has created it.
        /// </summary>
        public List<EvaluationGradeObject> Evaluation_grade_object_List
        {
            get;
            private set;
        }

        /// <summary>
        /// Load事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadEvaluation();
            btnSubmitEvaluation.Visibility = SubmitButtonIsReadOnly ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 加载评价信息
        /// </summary>
        private void LoadEvaluation()
        {
            // Clearing first means a repeated call rebuilds the panel instead of stacking
            // duplicate controls.
            spEva.Children.Clear();
            foreach (EvaluationGradeObject obj in this.Evaluation_grade_object_List)
            {
                // Each entry's request gets its own spinner, owned by this window.
                Spinner spinner = new Spinner();

                spinner.Owner = this;
                // Requests go out one per entry. Each control is appended when its own response is
                // handled.
                new AsyncRequestExecuter<EvaluationGradeGetResponse>().
                    UseSpinner(spinner).
                    ConfigureRequest(_evaluationService.GetEvaluationGrade(_accessToken, obj.Evaluation_category, obj.Evaluation_object, _userId)).
                    UseResponseHander(delegate(EvaluationGradeGetResponse response)
                        {
                            // A null response, a non-"0" code or a null grade each only log and
                            // add no control. That entry is then absent from both validation and
                            // submission.
                            if (response == null)
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "load evaluation fail, response is empty.", new StackTrace().ToString());
                                return;
                            }

                            string code = response.Code;

                            // The code is compared as a string, and only "0" counts as success.
                            if (code != "0")
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "load evaluation fail, code is " + code, response.ErrMsg);
                                return;
                            }

                            EvaluationGrade evaluationGrade = response.EvaluationGrade;

                            if (evaluationGrade == null)
                            {
                                LogHelper.OperationLog(LOG_NAME, "load evaluation grade is empty.");
                                return;
                            }

                            this.Dispatcher.Invoke(new Action(delegate()
                            {
                                // The requested object id and the grader id are written over
                                // whatever the server returned, so the submitted grade carries
                                // these values. Since C# 5, each foreach iteration has its own
                                // obj, so this closure sees the entry that made the request.
                                evaluationGrade.Evaluation_object_id = obj.Evaluation_object;
                                evaluationGrade.Evaluation_grade_user_id = _userId;

                                // Category 8 uses the text control and category 9 the robot
                                // control. Every other id uses the general object control, which
                                // is the same three-way split that IsSumitFormValid and
                                // PrepareEvaluationGrade check with type tests.
                                if (evaluationGrade.Evaluation_category_id == 8)
                                {
                                    EvaluationGradeTextObjectControl evaluationTextControl = new EvaluationGradeTextObjectControl(evaluationGrade, obj.IsReadOnly);
                                    this.spEva.Children.Add(evaluationTextControl);
                                }
                                else if (evaluationGrade.Evaluation_category_id == 9)
                                {
                                    EvaluationRobotObjectControl evaluationRobotControl = new EvaluationRobotObjectControl(evaluationGrade, obj.IsReadOnly);
                                    this.spEva.Children.Add(evaluationRobotControl);
                                }
                                else {
                                    EvaluationGradeObjectControl evaluationObjControl = new EvaluationGradeObjectControl(evaluationGrade, obj.IsReadOnly);
                                    this.spEva.Children.Add(evaluationObjControl);
                                }
                            }));
                        }).
                    Error(delegate(IRestResponse<EvaluationGradeGetResponse> response)
                    {
                        // Errors here are only logged. Nothing is shown to the user, and no
                        // control is added.
                        string message;

                        // When the helper yields no message, the log text is built from the
                        // exception, if any, followed by the raw response body.
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message, "load evaluation"))
                        {
                            StringBuilder stringBuilder = new StringBuilder();

                            if (response.ErrorException != null)
                            {
                                stringBuilder.AppendLine(response.ErrorException.ToString());
                            }

                            stringBuilder.Append(response.Content);

                            message = stringBuilder.ToString();
                        }

                        LogHelper.ExceptionLog(LOG_NAME, "load evaluation error", message);
                    }).
                    Execute();
            }
        }

        /// <summary>
        /// 验证

        /// </summary>
        /// <returns></returns>
        private bool IsSumitFormValid()
        {
            // Walks the controls in panel order and stops at the first unrated item, showing a
            // warning. Robot controls are not checked at all.
            foreach (object obj in this.spEva.Children)
            {
                if (obj is EvaluationGradeObjectControl)
                {
                    foreach (EvaluationGradeItem item in (obj as EvaluationGradeObjectControl).EvaluationItems)
                    {
                        if (item.Evaluation_grade_value <= 0)
                        {
                            // The warning is the item name followed by the "DontEva" resource. A
                            // missing resource is null and concatenates as empty text.
                            ScpMessageBox.Show(this, item.Evaluation_item_name + this.TryFindResource("DontEva"), System.Windows.MessageBoxImage.Warning);

                            return false;
                        }
                    }
                }
                else if (obj is EvaluationGradeTextObjectControl)
                {
                    foreach (EvaluationGradeItem item in (obj as EvaluationGradeTextObjectControl).EvaluationItems)
                    {
                        // Item id 5 in a text control accepts 0 and rejects only negatives, while
                        // every other item needs a value above 0. For example, item 5 with 0
                        // passes, and item 2 with 0 fails.
                        if (item.Evaluation_item_id == 5)
                        {
                            if (item.Evaluation_grade_value < 0)
                            {
                                ScpMessageBox.Show(this, item.Evaluation_item_name + this.TryFindResource("DontEva"), System.Windows.MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        else if (item.Evaluation_grade_value <= 0)
                        {
                            ScpMessageBox.Show(this, item.Evaluation_item_name + this.TryFindResource("DontEva"), System.Windows.MessageBoxImage.Warning);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validates, collects the grades and submits them asynchronously. On error the window
        /// stays open, so the user can click again.
        /// </summary>
        private void btnSubmitEvaluation_Click(object sender, RoutedEventArgs e)
        {
            if (!IsSumitFormValid())
                return;

            // Stored in the field rather than a local because SubmitResponseHandler reads it after
            // the response.
            _evaluationGradeList = this.PrepareEvaluationGrade();

            Spinner spinner = new Spinner();

            spinner.Owner = this;

            new AsyncRequestExecuter<SubmitResponse>().
                        UseSpinner(spinner).
                        ConfigureRequest(_evaluationService.SubmitEvaluationGradeList(_evaluationGradeList, _accessToken)).
                        UseResponseHander(SubmitResponseHandler).
                        Error(delegate(IRestResponse<SubmitResponse> response)
                        {
                            string message;

                            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message, "submit evaluation"))
                            {
                                StringBuilder stringBuilder = new StringBuilder();

                                if (response.ErrorException != null)
                                {
                                    stringBuilder.AppendLine(response.ErrorException.ToString());
                                }

                                stringBuilder.Append(response.Content);

                                message = stringBuilder.ToString();
                            }

                            LogHelper.ExceptionLog(LOG_NAME, "submit evaluation error", message);
                        }).
                        Execute();
        }

        /// <summary>
        /// The whole body runs through the Dispatcher because it shows message boxes and closes the
        /// window. Both failure branches show "SubmitFailed" and leave the window open.
        /// </summary>
        private void SubmitResponseHandler(SubmitResponse response)
        {
            this.Dispatcher.Invoke(new Action(delegate()
            {
                if (response == null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "submit evaluation fail, response is empty.", new StackTrace().ToString());
                    ScpMessageBox.Show(this, this.TryFindResource("SubmitFailed") as string, System.Windows.MessageBoxImage.Error);
                    return;
                }

                string code = response.Code;

                if (code != "0")
                {
                    LogHelper.ExceptionLog(LOG_NAME, "submit evaluation fail, code is " + code, response.ErrMsg);
                    ScpMessageBox.Show(this, this.TryFindResource("SubmitFailed") as string, System.Windows.MessageBoxImage.Error);
                    return;
                }

                // Only the first grade with category id 3 is summarised and sent to the issue
                // service.
                int index = _evaluationGradeList.FindIndex(delegate(EvaluationGrade o)
                {
                    return o.Evaluation_category_id == 3;
                });

                if (index >= 0)
                {
                    EvaluationGrade evaluationGrade = _evaluationGradeList[index];
                    // Example: a total of 4 with items A=5 and B=3 gives the EvaTotalGrade text,
                    // then "4" and the Grade text, followed by the lines "A:5" and "B:3", each
                    // with the Grade text appended. If a comment exists, a Suggest line with the
                    // first comment is added.
                    string strContent = (this.TryFindResource("EvaTotalGrade") as string) + evaluationGrade.Evaluation_grade_value.ToString() + this.TryFindResource("Grade");

                    foreach (EvaluationGradeItem item in evaluationGrade.EvaluationGradeItems)
                    {
                        strContent += "\r\n" + item.Evaluation_item_name + ":" + item.Evaluation_grade_value.ToString() + this.TryFindResource("Grade");
                    }

                    if (evaluationGrade.EvaluateComments != null && evaluationGrade.EvaluateComments.Count > 0)
                    {
                        strContent += "\r\n" + this.TryFindResource("Suggest") + ":" + evaluationGrade.EvaluateComments[0].CommentContent;
                    }
                    // Uses the object id that LoadEvaluation wrote onto this grade.
                    _issueService.EvaluateIssue(evaluationGrade.Evaluation_object_id, _accessToken, strContent);
                }
                // Must be set before Close, because Close raises Closing, which would otherwise
                // ask for confirmation.
                this._submitSuccessed = true;
                ScpMessageBox.Show(this, this.TryFindResource("Submitsuccess") as string, System.Windows.MessageBoxImage.Information);
                // Setting DialogResult requires the window to have been opened with ShowDialog.
                // The caller then gets true back.
                this.DialogResult = true;
                this.Close();
            }));
        }

        /// <summary>
        /// Reads EvaluationGrade from each of the three control types in panel order and skips null
        /// grades and any other children. The robot control's getter rebuilds its grade from the
        /// current UI state on each read.
        /// </summary>
        private List<EvaluationGrade> PrepareEvaluationGrade()
        {
            List<EvaluationGrade> evaluationGradeList = new List<EvaluationGrade>();
            foreach (object obj in this.spEva.Children)
            {
                if (obj is EvaluationGradeObjectControl)
                {
                    EvaluationGradeObjectControl evaluationGradeObjControl = obj as EvaluationGradeObjectControl;
                    if (evaluationGradeObjControl != null && evaluationGradeObjControl.EvaluationGrade != null)
                        evaluationGradeList.Add(evaluationGradeObjControl.EvaluationGrade);
                }else if(obj is EvaluationRobotObjectControl)
                {
                    EvaluationRobotObjectControl evaluationRobotControl = obj as EvaluationRobotObjectControl;
                    if (evaluationRobotControl != null && evaluationRobotControl.EvaluationGrade != null)
                        evaluationGradeList.Add(evaluationRobotControl.EvaluationGrade);
                }
                else if(obj is EvaluationGradeTextObjectControl)
                {
                    EvaluationGradeTextObjectControl evaluationObjControl = obj as EvaluationGradeTextObjectControl;
                    if (evaluationObjControl != null && evaluationObjControl.EvaluationGrade != null)
                        evaluationGradeList.Add(evaluationObjControl.EvaluationGrade);
                }
            }
            return evaluationGradeList;
        }


        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string uriToLaunch = e.Uri.AbsoluteUri;

            // A "?" after the first character means the URL already has a query, so the tracking
            // parameters are joined with "&". Otherwise they start a new query with "?". For
            // example, "page?x=1" becomes "page?x=1&utm_source=…".
            if (uriToLaunch.IndexOf("?") > 0)
            {
                uriToLaunch += "&utm_source=es_EvaluationGrade&hmsr=es_EvaluationGrade&utm_medium=referral&hmpl=referral";
            }
            else
            {
                uriToLaunch += "?utm_source=es_EvaluationGrade&hmsr=es_EvaluationGrade&utm_medium=referral&hmpl=referral";
            }

            // Opens the URL with the system's default handler. Handled = true stops the Hyperlink
            // from also navigating on its own.
            System.Diagnostics.Process.Start(uriToLaunch);
            e.Handled = true;

            UserSession session = UserSession.Current;

            // When IsCNArea is true, the jump is not recorded in the operation log.
            if (session.IsCNArea)
                return;

            RecordLogWriteHelper.AddOperationLog(uriToLaunch, "Jump", LOG_NAME, session.UserId, false);
        }

        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            // Only an editable window that has not submitted asks before closing. Any answer other
            // than OK cancels the close and keeps the window open.
            if (this.SubmitButtonIsReadOnly == false && _submitSuccessed == false)
            {
                if (ScpMessageBox.Show(this, this.TryFindResource("ConfirmCancel") as string, this.TryFindResource("CancelTitle") as string, ScpMessageButtonType.OKCancel, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.OK)
                {
                    this.DialogResult = false;
                    e.Cancel = true;
                }
            }
        }
    }

    /// <summary>
    /// 反馈界面
    /// </summary>
    public partial class EvaluationKnowledgeSearchWindow : WindowBase
    {
        /// <summary>
        /// Public field that the caller reads after the dialog returns true. It is emptied on Load
        /// and set on submit.
        /// </summary>
        public string suggestContent = "";

        public EvaluationKnowledgeSearchWindow()
        {
            InitializeComponent();
            // th-TH, en-US and vi-VN set the row to 85 px. A blank language, zh-CN and zh-TW set
            // it to 65 px. Any other language, such as ja-JP, keeps the height from the XAML.
            if (!string.IsNullOrWhiteSpace(LANTAVO.Desktop.Core.Session.UserSession.Current.Language)
                && !"zh-CN".Equals(LANTAVO.Desktop.Core.Session.UserSession.Current.Language)
                && !"zh-TW".Equals(LANTAVO.Desktop.Core.Session.UserSession.Current.Language))
            {
                if ("th-TH".Equals(LANTAVO.Desktop.Core.Session.UserSession.Current.Language))
                {
                    gridRow1.Height = new GridLength(85, GridUnitType.Pixel);
                }
                else if ("en-US".Equals(LANTAVO.Desktop.Core.Session.UserSession.Current.Language))
                {
                    gridRow1.Height = new GridLength(85, GridUnitType.Pixel);
                }
                else if ("vi-VN".Equals(LANTAVO.Desktop.Core.Session.UserSession.Current.Language))
                {
                    gridRow1.Height = new GridLength(85, GridUnitType.Pixel);
                }
            }
            else
            {
                gridRow1.Height = new GridLength(65, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Load事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Starts empty on each load, so an earlier value is not shown again.
            suggestContent = "";
            this.txtSuggest.Text = suggestContent;
        }

        private void txtSuggest_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The watermark shows only for an empty box. Text made only of spaces still hides it.
            if (this.txtSuggest.Text != "")
            {
                lblWaterMask.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                lblWaterMask.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void btnSubmitSuggest_Click(object sender, RoutedEventArgs e)
        {
            // Trimming means text made only of spaces is returned as "". An empty suggestion is
            // still accepted with DialogResult true.
            this.suggestContent = txtSuggest.Text.Trim();
            this.DialogResult = true;
            this.Close();
        }
    }
}
