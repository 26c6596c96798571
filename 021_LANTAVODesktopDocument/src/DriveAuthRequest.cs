/*
 * Serializable request model for drive tokens: DriveAuthRequest holds a collection of
 * DriveAuthItem entries, each naming a bucket, an action, an object type and an object id.
 */
using System;
using System.Collections.ObjectModel;

namespace LANTAVO.Desktop.Document
{
    [Serializable]
    internal class DriveAuthRequest
    {
        /// <summary>
        /// Created in the constructor and exposed without a setter, so callers add items to this
        /// one collection instead of replacing it, and Items is never null.
        /// </summary>
        private Collection<DriveAuthItem> _items;

        public Collection<DriveAuthItem> Items
        {
            get
            {
                return this._items;
            }
        }

        public DriveAuthRequest()
        {
            this._items = new Collection<DriveAuthItem>();
        }
    }

    /// <summary>
    /// driveToken请求项目
    /// </summary>
    [Serializable]
    public class DriveAuthItem
    {
        /// <summary>
        /// 上传下载请求的Bucket id
        /// </summary>
        public string Bucket { get; set; }

        /// <summary>
        /// 访问权限
        /// </summary>
        public DriveAuthRequestAction ActionName { get; set; }

        /// <summary>
        /// 对象类型
        /// </summary>
        public DriveAuthRequestObjectType ObjectType { get; set; }

        /// <summary>
        /// 对象的ID
        /// </summary>
        public string ObjectId { get; set; }
    }
}
