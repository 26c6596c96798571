/*
 * Turns information frames into AnnouncementMessage events, with no filtering by product or user;
 * the JSON body supplies the title, content and id.
 */
namespace LANTAVO.Desktop.Communication.MessageProcessor
{
    using LANTAVO.Common;
    using LANTAVO.Desktop.Communication.DataContract.Information;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Desktop.Core.Communication.Websocket;
    using LANTAVO.Desktop.Core.Events;


    /// <summary>
    /// Handles Information messages: the frame body is an information message (title, content,
    /// id) and is raised as AnnouncementMessage.
    /// </summary>
    public class InformationMessageProcessor : IMessageProcesser
    {
        public InformationMessageProcessor()
        {
        }

        public System.EventHandler<ConfirmRequestEventArgs> ConfirmRequest { get; set; }

        public System.EventHandler<AnnouncementMessageEventArgs> AnnouncementMessage { get; set; }

        public System.EventHandler<ChatMessageEventArgs> ChatMessage { get; set; }

        public void Handle(StompFrame frame)
        {
            // A frame with no body, or a processor with no subscriber, is skipped before parsing,
            // so nothing is deserialized when no one is listening.
            if (frame.Content == null || this.AnnouncementMessage == null)
            {
                return;
            }
            AnnouncementMessage message = JsonHelper.DeserializeJsonToObject<AnnouncementMessage>(frame.Content, false);
            AnnouncementMessageEventArgs e = new AnnouncementMessageEventArgs();
            e.Title = message.Title;
            e.Content = message.Content;
            // Unlike the announcement processor, this takes the id from the body rather than from
            // an annId header.
            e.Id = message.Id;
            this.AnnouncementMessage(this, e);
        }
    }
}
