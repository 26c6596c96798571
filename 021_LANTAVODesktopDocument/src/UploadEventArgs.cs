/*
 * Event data for upload notifications: the file being uploaded, a message, and flags telling
 * whether the event concerns a segment and whether the message is meant to be shown.
 */
using System;

namespace LANTAVO.Desktop.Document
{
    public class UploadEventArgs : EventArgs
    {
        public LocalUploaderFile LocalUploaderFile { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// 是否是上传分片文件
        /// </summary>
        public bool IsSegment { get; set; }

        /// <summary>
        /// 是否需要显示消息
        /// </summary>
        public bool NeedSendMsg { get; set; }
    }
}
