/*
 * Connects a user's message streams to desktop prompts and notification windows. SubscribeChat
 * registers three processors with CommunicationCenter.Instance: one for announcements, one for
 * remote-assistance requests tied to the user, and one for chat on the user's personal chat topic.
 * SubscribeDocument registers a document processor on the user's personal document topic. Every
 * event handler runs on the dispatcher of the passed control. It either shows a notification or
 * asks a yes/no question and writes the answer back into the event arguments.
 */
using System;
using log4net;
using System.Windows.Threading;
using LANTAVO.Desktop.Communication.MessageProcessor;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Desktop.Domain;
using System.Windows;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Remote;
using System.Windows.Controls;
using System.Linq.Expressions;
using LANTAVO.Desktop.Communication.DataContract;
using LANTAVO.Common;
using LANTAVO.Desktop.Document;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Communication
{
    public class SubscribeManager
    {
        /// <summary>
        /// Shared by every notification handler registered through this instance.
        /// </summary>
        public IMessageNotificationWindowService _messageNotificationWindowService;
        public SubscribeManager()
        {
            this._messageNotificationWindowService = new MessageNotificationWindowService();
            // Replaces the application's first merged dictionary so the RemoteRequest and
            // DocumentRequest keys resolve. The setter throws if no merged dictionary exists.
            ResourceDictionary dicD = new ResourceDictionary();
            dicD.Source = new Uri("/LANTAVO.Desktop.Components.Remote;component/Resources/Language/zh_CN.xaml", UriKind.Relative);
            System.Windows.Application.Current.Resources.MergedDictionaries[0]=dicD;
        }

        /// <summary>
        /// 订阅远程协助消息
        /// </summary>
        /// <param name="userId">消息接收者</param>
        /// <param name="remoteService">远程协助服务</param>
        /// <param name="control">当前对象</param>
        public void SubscribeChat(String userId, IRemoteService remoteService, DispatcherObject control)
        {
            // Makes the service reachable application-wide through Application.Current.Properties
            // under the key remoteService.
            System.Windows.Application.Current.Properties["remoteService"] = remoteService;
            //公告消息
            IMessageProcesser announcementMessageProcess = new AnnouncementMessageProcessor(CommunicationCenter.Instance, ApplicationContext.Current);
           
            announcementMessageProcess.AnnouncementMessage += (oo, ee) =>
            {
                control.Dispatcher.Invoke(new Action<AnnouncementMessageEventArgs>(ev =>
                {
                    // Announcements pass an empty string as the last argument, while the chat
                    // notifications below pass the sender's UserId.
                    this._messageNotificationWindowService.Show(ee.Title, ee.Content, MessageType.Announcement.ToString(), "");
                }), ee);
            };
            // Registered without a user id, unlike the remote-request processor below, which is
            // tied to userId.
            CommunicationCenter.Instance.Listen(announcementMessageProcess);
            //接收远程协助消息监听器
            IMessageProcesser remoteMessageProcess = new RemoteMessageProcesser(remoteService, CommunicationCenter.Instance, ApplicationContext.Current);
            remoteMessageProcess.ConfirmRequest += (oo, ee) =>
            {
                // Invoke is synchronous, so the user has answered and Confirmed is set by the time
                // control returns to the code that raised ConfirmRequest. Here ev and ee are the
                // same object.
                control.Dispatcher.Invoke(new Action<ConfirmRequestEventArgs>(ev =>
                {
                    if (ScpMessageBox.Show(ev.Message, System.Windows.Application.Current.TryFindResource("RemoteRequest") as String, ScpMessageButtonType.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ee.Confirmed = true;
                    }
                    else
                    {
                        ee.Confirmed = false;
                    }
                }), ee);
            };
            CommunicationCenter.Instance.Listen(userId, remoteMessageProcess);
            IMessageProcesser remoteChatMessageProcess=new ChatMessageProcessor(remoteService, CommunicationCenter.Instance, ApplicationContext.Current);
            remoteChatMessageProcess.ChatMessage += (oo, ee) =>
            {
                control.Dispatcher.Invoke(new Action<ChatMessageEventArgs>(ev =>
                {
                    this._messageNotificationWindowService.Show(ee.Title, ee.Message, MessageType.Chat.ToString(), ee.UserId);
                }), ee);
            };
            // Chat arrives on a topic derived from userId, through Subscribe rather than Listen.
            CommunicationCenter.Instance.Subscribe(CommunicationCenter.Instance.GetPersonalChatTopic(userId), remoteChatMessageProcess);
        }

        /// <summary>
        /// 订阅传送文档消息
        /// </summary>
        /// <param name="userId">消息接收者</param>
        /// <param name="remoteService">远程协助服务</param>
        /// <param name="control">当前对象</param>
        public void SubscribeDocument(String userId, IRemoteService remoteService, DispatcherObject control)
        {
            // Each call builds and registers a new processor; nothing here removes one registered
            // earlier.
            IMessageProcesser documentMessageProcess = new DocMessageProcessor(remoteService, CommunicationCenter.Instance, ApplicationContext.Current);
            documentMessageProcess.ConfirmRequest += (oo, ee) =>
            {
                control.Dispatcher.Invoke(new Action<ConfirmRequestEventArgs>(ev =>
                {
                    if (ScpMessageBox.Show(ev.Message, System.Windows.Application.Current.TryFindResource("DocumentRequest") as String, ScpMessageButtonType.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Both branches record the subscribing userId, so the processor learns who
                        // answered whichever choice the user made.
                        ee.Confirmed = true;
                        ee.CurrentUserId = userId;
                    }
                    else
                    {
                        ee.Confirmed = false;
                        ee.CurrentUserId = userId;
                    }
                }), ee);
            };
            documentMessageProcess.ChatMessage += (oo, ee) =>
            {
                control.Dispatcher.Invoke(new Action<ChatMessageEventArgs>(ev =>
                {
                    this._messageNotificationWindowService.Show(ee.Title, ee.Message, MessageType.Chat.ToString(), ee.UserId);
                }), ee);
            };
            CommunicationCenter.Instance.Subscribe(CommunicationCenter.Instance.GetPersonalDocumentTopic(userId), documentMessageProcess);
        }
    }
}
