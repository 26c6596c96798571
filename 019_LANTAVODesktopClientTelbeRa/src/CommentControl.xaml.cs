/*
 * Shows the star rating and comment list for one goods item. InitData stores the goods id, asks
 * the evaluation service whether the signed-in user has already graded it, and sets the stars,
 * edit icon and label to match. It then clears the list and calls LoadComment after 1.5 s. Grading
 * runs through starRank's GradeComfirmed event, which is hooked on Loaded. A successful post locks
 * the stars, shows the edit icon and raises GradeChanged. Posting a comment clears the input box
 * and reloads the list after 800 ms. Each service call blocks for up to five seconds.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    public partial class CommentControl : UserControl
    {
        /// <summary>
        /// Category name passed to LogHelper for every failure logged here.
        /// </summary>
        private const string LOG_NAME = "Mall";
        /// <summary>
        /// True once the user's grade is known, whether loaded by InitData or just posted.
        /// GradeComfirmed checks it so the label switches to the "MyRating" text only the first
        /// time.
        /// </summary>
        private bool _isGrade = false;

        private bool _isBuy = true;

        /// <summary>
        /// The backing field starts true without going through this setter, so myCommentSp keeps
        /// its XAML visibility until IsBuy is assigned.
        /// </summary>
        public bool IsBuy
        {
            get { return _isBuy; }
            set
            {
                _isBuy = value;
                if (_isBuy)
                {
                    myCommentSp.Visibility = Visibility.Visible;
                }
                else
                {
                    myCommentSp.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Raised after a grade post returns no error, on the same thread that raised
        /// GradeComfirmed.
        /// </summary>
        public event EventHandler GradeChanged;

        public CommentControl()
        {
            InitializeComponent();

            this.Loaded += CommentControl_Loaded;
            // The edit icon stays hidden until a grade exists; InitData and GradeComfirmed show
            // it.
            starEdit.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Needs a signed-in user and a GoodsId set by InitData. It posts the grade held by the
        /// StarRank that raised the event.
        /// </summary>
        private void GradeComfirmed(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                ScpMessageBox.Show(this.TryFindResource("LoginMSG") as string, MessageBoxImage.Exclamation);
                return;
            }
            StarRank senderRank = sender as StarRank;
            var task = ServiceFactory.EvaluationService.PostGrade(UserSession.Current.AccessToken, UserSession.Current.UserId, 7, GoodsId, senderRank.Grade);
            task.Wait(5000);
            // On an error the stars stay enabled, so the user can confirm again to retry.
            if (task.Result.ErrorException != null)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("PostRatingERROR") as string, task.Result.ErrorException);
                ScpMessageBox.Show(task.Result.ErrorMessage, MessageBoxImage.Asterisk);
                return;
            }

            // Locks the stars and offers the edit icon, so a new grade needs a click on starEdit
            // first.
            Dispatcher.Invoke(new Action(() =>
           {
               starEdit.Visibility = Visibility.Visible;
               starRank.IsEnabled = false;
               if (!_isGrade)
               {
                   myText.Text = this.TryFindResource("MyRating") as string;
                   _isGrade = true;
               }

           }));

            if (GradeChanged != null)
            {
                GradeChanged(this, new EventArgs());
            }
        }

        private void CommentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps a second Loaded, for example after the
            // control is re-added to the tree, from posting each grade twice.
            starRank.GradeComfirmed -= GradeComfirmed;
            starRank.GradeComfirmed += GradeComfirmed;
        }

        /// <summary>
        /// Set only by InitData; every service call in this control reads it.
        /// </summary>
        private string GoodsId {
            get;
            set;
        }

        public void InitData(string goodsId)
        {
            GoodsId = goodsId;
            // Signed-out branch: no service calls, the stars stay enabled, and the count and list
            // are emptied.
            if (!string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                var task = ServiceFactory.EvaluationService.GetPrivateStatus(UserSession.Current.AccessToken, UserSession.Current.UserId, 7, GoodsId);
                task.Wait(5000);
                EvaluationPrivateStatus status = task.Result.Data;
                // A null status, meaning no data came back, is handled like "not graded".
                if (status != null)
                {
                    if (status.Graded)
                    {
                        starRank.Grade = status.Grade;
                        starRank.IsEnabled = false;
                        starEdit.Visibility = Visibility.Visible;
                        myText.Text = this.TryFindResource("MyRating") as string;
                        _isGrade = true;
                    }
                    else
                    {
                        starRank.IsEnabled = true;
                        starRank.Grade = 0;
                        starEdit.Visibility = Visibility.Collapsed;
                        myText.Text = this.TryFindResource("Rate") as string;
                        _isGrade = false;
                       
                    }
                }
                else
                {
                    starRank.Grade = 0;
                    myText.Text = this.TryFindResource("Rate") as string;
                    _isGrade = false;
                    starRank.IsEnabled = true;
                    starEdit.Visibility = Visibility.Collapsed;
                }
                // Clearing the list first keeps the previous goods' comments from showing during
                // the 1500 ms before LoadComment replaces them.
                lbCommentTotalCount.Text = "0";
                spCommentList.Children.Clear();
                WindowTask.Delay(()=>
                {
                    LoadComment();
                }, 1500);
            }
            else
            {
                starRank.IsEnabled = true;
                starEdit.Visibility = Visibility.Collapsed;

                lbCommentTotalCount.Text = "0";
                spCommentList.Children.Clear();
            }
           
        }

        /// <summary>
        /// Fetches all comments for GoodsId and rebuilds the list, newest first. On a null or empty
        /// result the list is left as it is.
        /// </summary>
        private void LoadComment()
        {
            var task = ServiceFactory.EvaluationService.GetAllComments(UserSession.Current.AccessToken, UserSession.Current.UserId, 7, GoodsId);
            task.Wait(5000);
            var comments = task.Result.Data;
            if (comments != null && comments.Count > 0)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    lbCommentTotalCount.Text = comments.Count.ToString();
                    spCommentList.Children.Clear();

                    // A comment at 10:00 is listed above one at 09:00.
                    foreach (var item in comments.OrderByDescending(e => e.CommentTime))
                    {
                        Comment comment = new Comment(item.CommentUserNickName, item.CommentTime.ToString(), item.CommentContent);
                        spCommentList.Children.Add(comment);
                    }
                }));
            }
        }

        private void btnComment_Click(object sender, RoutedEventArgs e)
        {
            // At least 5 characters after trimming: "abcd  " trims to 4 and is rejected.
            if (tbxCommentInput.Text.Trim().Length < 5)
            {
                ScpMessageBox.Show(this.TryFindResource("EnterCommentMSG") as string, MessageBoxImage.Exclamation);
                return;
            }

            if (string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                ScpMessageBox.Show(this.TryFindResource("LoginMSG") as string, MessageBoxImage.Exclamation);
                return;
            }

            // The post is waited on for up to five seconds so a failure can be reported and the
            // input kept. The reload after 800 ms assumes the server has stored the comment by then.
            var task = ServiceFactory.EvaluationService.PostComment(UserSession.Current.AccessToken, UserSession.Current.UserId, tbxCommentInput.Text, null, 7, GoodsId);
            // If Wait times out, the condition is false, so the box is still cleared and the
            // reload still runs.
            if (task.Wait(5000) && !task.Result.IsSuccessful)
            {
                LogHelper.ExceptionLog(LOG_NAME, task.Result.ErrorMessage ?? task.Result.StatusDescription, task.Result.ErrorException);
                ScpMessageBox.Show(task.Result.ErrorMessage ?? task.Result.StatusDescription, MessageBoxImage.Asterisk);
                return;
            }
            tbxCommentInput.Clear();

            WindowTask.Delay(()=>
            {
                  LoadComment();
            }, 800);
          
        }

        /// <summary>
        /// Re-enables the stars so the next confirm posts a new grade through GradeComfirmed.
        /// </summary>
        private void starEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            starRank.IsEnabled = true;
            starEdit.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Makes the scroll viewer sv exactly as tall as the stack panel it tracks.
        /// </summary>
        private void sp_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                sv.Height = e.NewSize.Height;
            }
        }
    }
}
