/*
 * Message describing an image by file name, file ids, MD5 hash, size in bytes and local path. Its
 * constructor sets nothing beyond what the base constructor does.
 */
using System.Security.Cryptography;

namespace LANTAVO.Desktop.MessageCenter
{
    public class ImageMessage : MessageBase
    {
        public ImageMessage(string sessionId)
            : base(sessionId)
        {
        }

        public string FileName { get; set; }//消息里面：图片名

        public string FileId { get; set; }//文件id

        public int CloudFileId { get; set; }//文件的cloudFileId

        public string MD5 { get; set; }

        public long TotalBytes { get; set; }

        public string LocalFilePath { get; set; }
    }
}
