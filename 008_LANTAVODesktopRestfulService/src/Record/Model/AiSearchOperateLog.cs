/*
 * Holds one AI search record: the search text, its result and the result before editing, with ids
 * for the request, message, user and product, and the sources of the action and the search.
 */
namespace LANTAVO.Desktop.RestfulService.Record.Model
{
    /// <summary>
    /// searchTime is kept as text, and recommend is a nullable bool, so it can stay unset as well
    /// as being true or false.
    /// </summary>
    public class AiSearchOperateLog
    {
        // 查询单据号
        public string applyId { get; set; }

        // 消息ID
        public string messageId { get; set; }

        // 服务区域
        public string serviceRegion { get; set; }

        // 产品服務代碼
        public string productCode { get; set; }

        // action来源
        public string source { get; set; }

        // 搜索来源
        public string searchSource { get; set; }

        // 搜索问题
        public string searchText { get; set; }

        // 搜索结果
        public string searchResult { get; set; }

        // 搜索结果修改前
        public string editSearchResult { get; set; }

        // 搜索时间
        public string searchTime { get; set; }

        // 使用者ID
        public string userId { get; set; }

        // 是否推薦
        public bool? recommend { get; set; }
    }
}
