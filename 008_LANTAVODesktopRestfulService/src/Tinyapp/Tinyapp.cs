/*
 * Holds one tinyapp record: identity, name, icon, file details, release date and version,
 * descriptive text, category, screenshots, online and free flags, a __Version__ counter and a URL,
 * each exposed through a plain get/set property.
 */
using LANTAVO.Desktop.Core;
using System;

namespace LANTAVO.Desktop.RestfulService.Tinyapp
{
    public class Tinyapp
    {
        private string tinyappId;
        private string tinyappName;
        private string tinyappIconName;
        /// <summary>
        /// An int, so a size above int.MaxValue (2147483647) cannot be stored.
        /// </summary>
        private int tinyappFileSize;
        private string tinyappFilePath;
        private DateTime tinyappReleaseDate;
        private string tinyappLatestVersion;
        private string tinyappSlogan;
        private string tinyappDescription;
        private int tinyappCategoryId;
        /// <summary>
        /// Kept apart from tinyappCategoryId; neither setter updates the other, so the id and the
        /// nested category can disagree.
        /// </summary>
        private TinyappCategory tinyappCategory;
        /// <summary>
        /// Screenshots are held as a single string; this class does no splitting or parsing.
        /// </summary>
        private string tinyappScreenshots;
        private bool isOnline;
        private bool isFree;
        /// <summary>
        /// A numeric long counter, separate from the string tinyappLatestVersion.
        /// </summary>
        private long __version__;
        private string tinyappUrl;

        public string TinyappId
        {
            get { return tinyappId; }
            set { tinyappId = value; }
        }

        public string TinyappName
        {
            get { return tinyappName; }
            set { tinyappName = value; }
        }

        public int TinyappCategoryId
        {
            get { return tinyappCategoryId; }
            set { tinyappCategoryId = value; }
        }

        public string TinyappIconName
        {
            get { return tinyappIconName; }
            set { tinyappIconName = value; }
        }

        public int TinyappFileSize
        {
            get { return tinyappFileSize; }
            set { tinyappFileSize = value; }
        }

        public string TinyappFilePath
        {
            get { return tinyappFilePath; }
            set { tinyappFilePath = value; }
        }

        /// <summary>
        /// Newtonsoft.Json reads and writes this date through TimeZoneTransferConverter instead of
        /// its default date handling.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime TinyappReleaseDate
        {
            get { return tinyappReleaseDate; }
            set { tinyappReleaseDate = value; }
        }

        public string TinyappLatestVersion
        {
            get { return tinyappLatestVersion; }
            set { tinyappLatestVersion = value; }
        }

        public string TinyappSlogan
        {
            get { return tinyappSlogan; }
            set { tinyappSlogan = value; }
        }

        public string TinyappDescription
        {
            get { return tinyappDescription; }
            set { tinyappDescription = value; }
        }

        public TinyappCategory TinyappCategory
        {
            get { return tinyappCategory; }
            set { tinyappCategory = value; }
        }

        public string TinyappScreenshots
        {
            get { return tinyappScreenshots; }
            set { tinyappScreenshots = value; }
        }

        public bool IsOnline
        {
            get { return isOnline; }
            set { isOnline = value; }
        }

        public bool IsFree
        {
            get { return isFree; }
            set { isFree = value; }
        }

        public long __Version__
        {
            get { return __version__; }
            set { __version__ = value; }
        }

        public string TinyappUrl
        {
            get { return tinyappUrl; }
            set { tinyappUrl = value; }
        }
    }
}
