using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Generic
{
    /// <summary>
    /// One page of query results, with paging metadata. Pages, IsFirstPage and IsLastPage are set
    /// from outside and are not computed from Total and PageSize.
    /// </summary>
    public class PageInfo<T>
    {
        public PageInfo()
        {
            // List starts empty, so an unfilled page can be enumerated safely.
            this.List = new List<T>();
        }
        /// <summary>
        /// The given list is stored by reference; callers share it, and a null argument leaves List
        /// null.
        /// </summary>
        public PageInfo(IList<T> list)
        {
            this.List = list;
        }
        /// <summary>
        /// 当前页数
        /// </summary>
        public int PageNum { get; set; }
        /// <summary>
        /// 每页大小
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 数据总量
        /// </summary>
        public long Total { get; set; }
        /// <summary>
        /// 页数
        /// </summary>
        public int Pages { get; set; }
        /// <summary>
        /// 查询出来的数据
        /// </summary>
        public IList<T> List { get; set; }
        /// <summary>
        /// 第一页
        /// </summary>
        public bool IsFirstPage { get; set; }
        /// <summary>
        /// 最后一页
        /// </summary>
        public bool IsLastPage { get; set; }
        /// <summary>
        /// 扩展 返回其他内容
        /// </summary>
        public object Extra { get; set; }
    }
}
