/*
 * Extends FileMetadata with cloud record fields: id, sender and receiver, creation time, type,
 * source, MD5 and status.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.CloudDrive
{
    public class CloudFileMetadata : FileMetadata
    {
        public CloudFileMetadata()
        {
            // A new instance is stamped with the local now. Json.NET runs this constructor first,
            // so a CreateTime in the payload then overwrites it.
            this.CreateTime = EsCloudDateTimeService.Instence().LocalNow;
        }
        public Int32 Id { get; set; }
        public String FromUserId { get; set; }
        public String FromUserName { get; set; }
        public String ToUserId { get; set; }
        public String ToUserName { get; set; }

        /// <summary>
        /// CreateTime is read and written through TimeZoneTransferConverter instead of the default
        /// date handling.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(LANTAVO.Desktop.Core.TimeZoneTransferConverter))]
        public DateTime CreateTime { get; set; }
        public FileType FileType { get; set; }
        public FileSource FileSource { get; set; }
        public String Md5 { get; set; }
        public FileStatus Status { get; set; }
    }
}
