/*
 * Searches a customer's users by the service code typed in, on a background task, and fills the
 * list with each user's details and online state. Search runs from the button or the Enter key,
 * disables the button while it works and returns to the UI thread to show the result. A double
 * click on a row raises ChatAdded with that row's UserView.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The staff member's user search: the users of a customer (by service code) with their online
    /// state; a double click starts a chat (ChatAdded).
    /// </summary>
    public partial class UserListControl : UserControl
    {
        public UserListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised only for a double click on a row whose item is a UserView, and only when a
        /// handler is attached.
        /// </summary>
        public event EventHandler<ChatAddedEventArgs> ChatAdded;

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        private void txtServiceCode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Search();
            }
        }

        private void Search()
        {
            string serviceCode = txtServiceCode.Text.Trim();
            // Blank or whitespace-only input does nothing: no request is sent and the list keeps
            // its rows.
            if (string.IsNullOrEmpty(serviceCode))
            {
                return;
            }
            // Read on the UI thread before the task starts; the task uses this captured user's id
            // and token.
            var user = ChatConst.CurrentUser;
            // Stays disabled until the continuation runs, whatever the search's outcome.
            btnSearch.IsEnabled = false;
            Task.Factory.StartNew(() =>
            {
                var task = new UserSearchService().SearchUserByCustomer(user.UserId, user.AccessToken, serviceCode);
                // Waits at most 10 seconds; after a timeout the status is not RanToCompletion, so
                // infos stays null and an empty list is shown.
                task.Wait(10000);
                List<UserSearchInfo> infos = task.Status == TaskStatus.RanToCompletion && task.Result != null ? task.Result.Data : null;
                if (infos == null)
                {
                    LogHelper.OperationLog("Chat", serviceCode + " search users result is empty.");
                    // An empty list rather than null, so the continuation clears the rows of the
                    // last search.
                    return new List<UserView>();
                }
                IUserChatStatusService statusService = new UserChatStatusService();
                return infos.Select(info =>
                {
                    // One status request per user, made in turn on this background thread, so a
                    // search that finds many users makes as many round trips.
                    bool online = statusService.CheckChatUserIsOnlineV2(info.Id);
                    return new UserView
                    {
                        Id = info.Id,
                        Name = info.Name,
                        NickName = info.NickName,
                        NoteName = info.NoteName,
                        Email = info.Email,
                        Phone = info.Phone,
                        CellPhone = info.CellPhone,
                        Company = info.Company,
                        Status = online,
                        StatusDescription = UserView.GetDescription(online)
                    };
                }).ToList();
            }).ContinueWith(t =>
            {
                // Runs on the UI thread, because the scheduler comes from the context Search was
                // called on, so the controls may be touched here.
                btnSearch.IsEnabled = true;
                if (t.IsFaulted)
                {
                    // On a fault the list keeps the previous results, and the error is only
                    // logged.
                    LogHelper.ExceptionLog("Chat", serviceCode + " search users error.", t.Exception);
                    return;
                }
                lvUsers.ItemsSource = t.Result;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void lvUsers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            UserView view = lvUsers.SelectedItem as UserView;
            // Copied to a local so that the null check and the call see the same delegate.
            var handler = ChatAdded;
            if (view != null && handler != null)
            {
                handler(this, new ChatAddedEventArgs { UserView = view });
            }
        }
    }
}
