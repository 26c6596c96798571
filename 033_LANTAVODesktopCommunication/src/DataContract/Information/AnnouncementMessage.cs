/*
 * Announcement payload with a title, a body and an Id. Its Content property hides
 * MessageBase.Content, so code that holds the object as a MessageBase reads and writes a separate
 * field.
 */
using System;

namespace LANTAVO.Desktop.Communication.DataContract.Information
{
    /// <summary>
    /// 公告消息
    /// </summary>
    public class AnnouncementMessage : MessageBase
    {
        private String title;
        private String content;
        private String id;

        public virtual String Title
        {
            get { return title; }
            set { title = value; }
        }

        public virtual String Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// 公告ID，唯一标识
        /// </summary>
        public String Id
        {

            get { return id; }
            set { id = value; }
        }
    }
}
