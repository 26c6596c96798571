/*
 * Describes one announcement in AnnListResponse: its id, sender, send time, title, content,
 * product code, announcement code and state. Every member is a virtual property over a private
 * field with no checks, so each value from the response is stored exactly as given.
 */
namespace LANTAVO.Desktop.RestfulService.Announcement.Model
{
    public class AnnouncementInfo
    {
        /// <summary>
        /// Id is a long, while SetAnnouncementRead and SetsetLastestAck take the id as a string, so
        /// passing it there needs a conversion to text.
        /// </summary>
        virtual public long Id
        {
            get
            {
                return id;
            }
            set
            {
                this.id = value;
            }
        }

        virtual public string SenderId
        {
            get
            {
                return senderId;
            }
            set
            {
                this.senderId = value;
            }
        }

        /// <summary>
        /// The send time is kept as the raw string from the service and is not parsed here, so its
        /// format is whatever the server sends.
        /// </summary>
        virtual public string SenderTime
        {
            get
            {
                return senderTime;
            }
            set
            {
                this.senderTime = value;
            }
        }

        virtual public string Content
        {
            get
            {
                return content;
            }
            set
            {
                this.content = value;
            }
        }


        virtual public string ProductCode
        {
            get
            {
                return productCode;
            }
            set
            {
                this.productCode = value;
            }
        }


        virtual public string Title
        {
            get
            {
                return title;
            }
            set
            {
                this.title = value;
            }
        }


        virtual public string AnnouncementCode
        {
            get
            {
                return announcementCode;
            }
            set
            {
                this.announcementCode = value;
            }
        }


        /// <summary>
        /// State is free text; no allowed values are defined or checked here.
        /// </summary>
        virtual public string State
        {
            get
            {
                return state;
            }
            set
            {
                this.state = value;
            }
        }

        private long id;
        private string senderId;
        private string senderTime;
        private string title;
        private string content;
        private string productCode;
        private string announcementCode;
        private string state;
    }
}
