/*
 * Starts the chat subscription for a window by queueing work on that window's dispatcher, so the
 * caller returns at once and the body runs later on the UI thread. The work reads the session for
 * the key and builds a reduced UserSession that holds only the last-login user id, the name and
 * the mail. It then asks the shell message manager's service to connect asynchronously, passing
 * the device id, the value 5 and a customer chat-log record with the machine name. Last, it shows
 * the startup announcement. An exception in any of these steps is logged and shown in a message
 * box with the same localized text.
 */
using System;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;

namespace LANTAVO.Desktop.MessageCenter
{
    public class SubscribeManager
    {
        /// <summary>
        /// The private constructor leaves the static SubscribeChat as the only entry point.
        /// </summary>
        private SubscribeManager() { }

        public static void SubscribeChat(Window parentWindow,string sessionKey)
        {
            // Because of BeginInvoke, exceptions thrown inside the lambda never reach the caller;
            // the catch below is the only place they are handled.
            parentWindow.Dispatcher.BeginInvoke(
               new Action(() =>
               {
                   try
                   {
                       UserSession userSession = UserSession.GetCurrent(sessionKey);
                       Desktop.MessageCenter.ShellMessageManager messageCenter
                           = Desktop.MessageCenter.ShellMessageManager.GetInstance(parentWindow, sessionKey);

                       string machineName = Environment.MachineName;
                       // UserId is taken from LastLoginUserId rather than from the session's own
                       // UserId, and the new object carries no other session fields.
                       UserSession currentUserSession = new UserSession()
                       {
                           UserId = userSession.LastLoginUserId,
                           UserName = userSession.UserName,
                           UserMail = userSession.UserMail
                       };
                       messageCenter.MessageCenterService.AsyncConnect(currentUserSession,
                                                                                userSession.DeviceId,
                                                                                5,
                                                                                     new ChatLogInfo()
                                                                                     {
                                                                                         UserId = currentUserSession.UserId,
                                                                                         IsCustomer = true,
                                                                                         MachineName = machineName
                                                                                     });

                       // Runs right after the AsyncConnect call returns, within the same
                       // dispatcher callback, so a throw from either call skips the announcement
                       // and goes to the catch.
                       Desktop.MessageCenter.AnnouncementManager.Instance(parentWindow, sessionKey).ShowStartupAnnouncemnt();
                   }
                   catch (Exception ex)
                   {
                       // TryFindResource returns null for a missing key, and "as string" yields
                       // null for a non-string resource, so both the log text and the box text can
                       // be null.
                       LogHelper.ExceptionLog(
                           TextChatLogHead.Chat,
                           Application.Current.TryFindResource(StringConstants.SubscribeChatError) as string, ex);
                       ScpMessageBox.Show(Application.Current.TryFindResource(StringConstants.SubscribeChatError) as string,
                           MessageBoxImage.Exclamation);
                   }
               }));
        }
    }
}
