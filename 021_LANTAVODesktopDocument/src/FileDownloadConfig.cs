/*
 * XML-serialized store of download records. FileDownloadConfig is the root that holds the list.
 * Each FileDownloadRecord describes one downloaded file with its ids, local path, MD5, name and
 * transfer progress.
 */
using LANTAVO.Desktop.Core.Services.File;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LANTAVO.Desktop.Document
{
    [XmlRoot("FileDownloadData")]
    public class FileDownloadConfig : ConfigFile<FileDownloadConfig>
    {
        [XmlArray("DownloadRecords")]
        [XmlArrayItem("DownloadRecord")]
        public Collection<FileDownloadRecord> DownloadRecords { get; set; }

        /// <summary>
        /// Default instance with an empty list, so a new store starts with no records instead of a
        /// null collection.
        /// </summary>
        public override FileDownloadConfig CreateDefault()
        {
            return new FileDownloadConfig()
            {
                DownloadRecords = new Collection<FileDownloadRecord>()
            };
        }
    }

    public class FileDownloadRecord
    {
        public FileDownloadRecord()
        {
            // Progress starts as a fresh TransmissionStatus with zero completed and total bytes,
            // so it is not null for a new record.
            TransmissionStatus = new TransmissionStatus();
        }

        public int CloudFileId { get; set; }

        public string FileId { get; set; }

        /// <summary>
        /// 本地下载后保存的路径
        /// </summary>
        public string LocalPath { get; set; }

        public string MD5 { get; set; }

        public TransmissionStatus TransmissionStatus { get; set; }

        public string FileName { get; set; }
    }
}
