/*
 * Event data for download notifications: the record being downloaded, a message text, and flags
 * telling whether the event concerns a file segment and whether the message is meant to be shown.
 */
using System;
namespace LANTAVO.Desktop.Document
{
    public class DownloadingEventArgs : EventArgs
    {
        public FileDownloadRecord FileDownloadRecord { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// 是否是文件片段
        /// </summary>
        public bool IsSegment { get; set; }

        /// <summary>
        /// 是否需要显示的信息
        /// </summary>
        public bool NeedSendMsg { get; set; }


    }
}
