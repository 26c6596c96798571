/*
 * Describes a local file prepared for upload: its path, the CloudFileMetadata for the drive, and
 * how many bytes have been transferred so far.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using System.IO;

namespace LANTAVO.Desktop.Document
{
    public class LocalUploaderFile
    {
        public LocalUploaderFile(string localPath)
        {
            // This constructor reads the file itself. FileInfo.Length throws if the file does not
            // exist. MD5Helper is then given the same path.
            var fileInfo = new FileInfo(localPath);
            _cloudFileMetadata = new CloudFileMetadata();
            _cloudFileMetadata.Name = fileInfo.Name;
            _cloudFileMetadata.Length = fileInfo.Length;
            _cloudFileMetadata.Extension = fileInfo.Extension;
            fileInfo = null;
            _cloudFileMetadata.Md5 = MD5Helper.GetMD5HashFromFile(localPath);
            // A newly built metadata object starts in the Saved status.
            _cloudFileMetadata.Status = LANTAVO.Desktop.RestfulService.CloudDrive.FileStatus.Saved;
            this._localPath = localPath;
        }

        public LocalUploaderFile(CloudFileMetadata file, string localPath)
        {
            // This constructor takes existing metadata as is, without touching the file.
            _cloudFileMetadata = file;
            this._localPath = localPath;
        }

        private CloudFileMetadata _cloudFileMetadata;

        public CloudFileMetadata CloudFileMetadata
        {
            get
            {
                return this._cloudFileMetadata;
            }
        }

        private string _localPath;

        public string LocalPath
        {
            get
            {
                return this._localPath;
            }
        }

        /// <summary>
        /// Settable counter of transferred bytes; nothing in this class updates it.
        /// </summary>
        public long CompletedBytes
        {
            get;
            set;
        }
    }
}
