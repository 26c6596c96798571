/*
 * XML-serialized store of upload records: FileUploadConfig is the root holding the list, each
 * FileUploadRecord naming a local path, the file's ids and its name.
 */
using LANTAVO.Desktop.Core.Services.File;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LANTAVO.Desktop.Document
{
    [XmlRoot("FileUploadData")]
    public class FileUploadConfig : ConfigFile<FileUploadConfig>
    {
        [XmlArray("UploadRecords")]
        [XmlArrayItem("UploadRecord")]
        public Collection<FileUploadRecord> UploadRecords { get; set; }

        /// <summary>
        /// Default instance with an empty list, so callers can add records without a null check.
        /// </summary>
        public override FileUploadConfig CreateDefault()
        {
            return new FileUploadConfig()
            {
                UploadRecords = new Collection<FileUploadRecord>()
            };
        }
    }

    public class FileUploadRecord
    {
        /// <summary>
        /// 本地路径
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// 文件Id
        /// </summary>
        public string FileId { get; set; }

        //文件ID
        public int CloudFileId { get; set; }
        /// <summary>
        ///  文件名称
        /// </summary>
        public string FileName { get; set; }
    }
}
