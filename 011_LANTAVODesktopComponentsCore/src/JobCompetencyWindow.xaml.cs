/*
 * Lets the user choose job competencies and save them for a user id. The constructor loads the
 * list from the server through a synchronous execute and adds one JobBox per entry to the stack
 * panel; clicking a box toggles its checked state. Submit works only outside the CN area. It joins
 * the checked competency ids with commas and sends them asynchronously with the access token
 * captured at construction, closing with a true result when the server returns code "0". Load
 * failures that come back as responses are only logged, while request errors also show a message
 * box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.JobCompetency;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// JobCompetencyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class JobCompetencyWindow : WindowBase
    {
        private const string LOG_NAME = "JobCompetencyWindow";
        private string _userId;
        private IUserService _userService;
        private string _accessToken;
        /// <summary>
        /// Stays null until a successful load response arrives; submit uses null to tell that
        /// loading failed.
        /// </summary>
        private List<JobCompetencyInfo> _jobCompetencyList;
        private JobBox CurrentJobBox { get; set; }

        public JobCompetencyWindow(string userId, Window owner)
        {
            InitializeComponent();

            if (owner != null)
            {
                this.Owner = owner;
            }
            _userId = userId;
            // The token is read once here and reused for the save call.
            _accessToken = UserSession.Current.AccessToken;
            _userService = new UserService();

            // Runs inside the constructor with a synchronous execute, so the list is requested
            // before construction completes.
            LoadJobCompetencyList();
        }

        private void LoadJobCompetencyList()
        {
            IJobCompetencyService _jobCompetencyService = new JobCompetencyService();
            var request = _jobCompetencyService.GetJobCompetencyList(UserSession.Current.AccessToken, UserSession.Current.Language);
            new AsyncRequestExecuter<JobCompetencyResponse>().ConfigureRequest(
               request
              ).UseResponseHander(res =>
              {
                  // Null responses, non-zero codes and empty lists are only logged, so the user
                  // sees an empty panel and no message.
                  if (res == null)
                  {
                      LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, response is empty.", new StackTrace().ToString());
                      return;
                  }
                  var code = res.Code;
                  if (code != "0")
                  {
                      LogHelper.ExceptionLog(LOG_NAME, string.Format("get job competency list fail, code is {0}", code), res.ErrMsg);
                      return;
                  }
                  // A null list from the server is treated as a list with no items, so the empty
                  // check below handles both cases.
                  _jobCompetencyList = new List<JobCompetencyInfo>(res.JobCompetencyInfoList ?? Enumerable.Empty<JobCompetencyInfo>());
                  // An empty list is still stored, so a submit with no boxes passes both checks
                  // and saves an empty id string.
                  if (_jobCompetencyList == null || _jobCompetencyList.Count == 0)
                  {
                      LogHelper.ExceptionLog(LOG_NAME, "get job competency list fail, job competency list is empty.", new StackTrace().ToString());
                      return;
                  }
                  // Boxes are created through the dispatcher so the panel is only changed on the
                  // UI thread.
                  Dispatcher.Invoke(new Action(() =>
                  {
                      foreach (var item in _jobCompetencyList)
                      {
                          var itmBox = new JobBox(item);
                          // Each box is toggled through this handler, and the selection is read
                          // later from IsChecked.
                          itmBox.ListBoxMouseLeftButtonDownEvent += Listbox_ListBoxMouseLeftButtonDownEvent;
                          JobCompetencyStackPanel.Children.Add(itmBox);
                      }
                  }));
              }).Error(response =>
              {
                  string errorMsg;
                  // Collects the exception text and raw content for the log, separate from the
                  // message shown to the user.
                  StringBuilder sb = new StringBuilder();
                  if (response.ErrorException != null)
                  {
                      sb.AppendLine(response.ErrorException.ToString());
                  }
                  sb.Append(response.Content);
                  if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, TryFindResource("LoadJobCompetencyList") as string))
                  {
                      // Generic load-failure text, used when the helper cannot produce a message.
                      errorMsg = TryFindResource("JobCompetencyListLoadFail") as string;
                  }
                  LogHelper.ExceptionLog(LOG_NAME, errorMsg, sb.ToString());
                  this.Dispatcher.Invoke(new Action(() =>
                  {
                      ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                  }));
              }
              ).ExecuteSynch(true);    //执行同步请求  
        }

        private void Listbox_ListBoxMouseLeftButtonDownEvent(object sender, EventArgs e)
        {
            try
            {
                // A sender that is not a JobBox makes the cast throw, and the exception is logged
                // instead of propagating.
                if ((JobBox)sender != null)
                {
                    var jobbox = (JobBox)sender;
                    jobbox.IsChecked = !jobbox.IsChecked;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "job click error", ex);
            }
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            var jobCompetency = JobCompetencyShowId();
            // In the CN area submit does nothing.
            if (!UserSession.Current.IsCNArea)
            {
                if (_jobCompetencyList == null)
                {
                    ScpMessageBox.Show(TryFindResource("JobCompetencyListLoadFail") as string, MessageBoxImage.Error);
                    return;
                }
                // At least one checked box is required only when boxes exist. For example, three
                // boxes with none checked shows the error, while an empty panel saves "".
                if (JobCompetencyStackPanel != null && JobCompetencyStackPanel.Children.Count > 0 && string.IsNullOrEmpty(jobCompetency))
                {
                    ScpMessageBox.Show(TryFindResource("JobCompetencyERROR") as string, MessageBoxImage.Error);
                    return;
                }
                SaveJobCompetency(jobCompetency);
            }
        }


        /// <summary>
        /// Walks the panel in display order and joins the CompetencyId of each checked JobBox with
        /// commas. For example, checked ids 4 and 9 give "4,9", and none checked gives an empty
        /// string.
        /// </summary>
        private string JobCompetencyShowId()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in JobCompetencyStackPanel.Children)
            {
                JobBox server = item as JobBox;
                if (server != null && server._jobCompetencyInfo != null && server.IsChecked == true)
                {
                    // A comma goes before every id except the first one appended.
                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                    {
                        sb.Append(",");
                    }
                    sb.Append(server._jobCompetencyInfo.CompetencyId);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends the save asynchronously with a spinner owned by this window. The catch only covers
        /// exceptions raised while building or starting the request, and shows the save error.
        /// </summary>
        private void SaveJobCompetency(string jobCompetency)
        {
            try
            {
                var spinner = new Spinner();
                spinner.Owner = this;
                var request = this._userService.SaveJobCompetency(_userId, jobCompetency, _accessToken);
                new AsyncRequestExecuter<SimpleResponse>().UseSpinner(spinner).ConfigureRequest(
                  request
                 ).UseResponseHander(this.SaveJobCompetencResponseHandler).Error(RequestErrorHandler).Execute();
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("SaveJobCompetency", "Save JobCompetenc fail.", ex.ToString());
                ScpMessageBox.Show(TryFindResource("SaveJobCompetencyERROR").ToString(), MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Only code "0" shows the success message and closes the window
        /// with a true result. Any other code, or a null response, shows the save error and keeps
        /// the window open.
        /// </summary>
        private void SaveJobCompetencResponseHandler(SimpleResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response != null)
                {
                    if (response.Code == "0")
                    {
                        LogHelper.OperationLog("SaveJobCompetency", "Save JobCompetency Success.");
                        ScpMessageBox.Show(TryFindResource("SaveJobCompetencySuccess").ToString(), MessageBoxImage.Information);
                        this.DialogResult = true;
                    }
                    else
                    {
                        LogHelper.ExceptionLog("SaveJobCompetency", "userId:" + _userId, response.ErrMsg);
                        ScpMessageBox.Show(TryFindResource("SaveJobCompetencyERROR").ToString(), MessageBoxImage.Information);
                    }
                }
                else
                {
                    LogHelper.ExceptionLog("SaveJobCompetency", "Save JobCompetency fail.", "response is empty.");
                    ScpMessageBox.Show(TryFindResource("SaveJobCompetencyERROR").ToString(), MessageBoxImage.Information);
                }
            }));
        }

        /// <summary>
        /// Logs the exception and raw content, then shows the helper's message, else the response's
        /// error message, else the generic save error text when both are empty.
        /// </summary>
        private void RequestErrorHandler(RestSharp.IRestResponse<SimpleResponse> response)
        {
            if (response.ErrorException != null)
            {
                LogHelper.ExceptionLog("SaveJobCompetency", "Save JobCompetency error.", response.ErrorException);
            }
            LogHelper.ExceptionLog("SaveJobCompetency", "Save JobCompetency error", response.Content);
            this.Dispatcher.Invoke(new Action(() =>
            {
                string errorMsg;
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, (TryFindResource("SaveJobCompetency") as string)))
                {
                    errorMsg = response.ErrorMessage;
                }

                if (string.IsNullOrEmpty(errorMsg))
                {
                    ScpMessageBox.Show(TryFindResource("SaveJobCompetencyERROR").ToString(), MessageBoxImage.Error);
                }
                else
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }
            }));
        }
    }
}
