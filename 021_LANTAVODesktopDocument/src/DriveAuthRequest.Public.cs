/*
 * Holds a list of authorization items. The list is created with the object and is exposed directly
 * through Items, so callers fill it in place.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.Document
{
    /// <summary>
    /// 权限对象数据模型.
    /// </summary>
    public class DriveAuthRequest
    {
        /// <summary>
        /// 初始化类的新实例.
        /// </summary>
        public DriveAuthRequest()
        {
        }

        /// <summary>
        /// 获取权限对象数组.
        /// </summary>
        public IList<DriveAuthItem> Items { get { return _items; } }

        private List<DriveAuthItem> _items = new List<DriveAuthItem>(); 
    }
}
