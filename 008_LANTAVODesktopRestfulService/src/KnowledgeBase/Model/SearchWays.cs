/*
 * Search modes: SCP=0, E10=1 and Other=2, numbered by declaration order.
 */
namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    /// <summary>
    /// 搜索方式
    /// </summary>
    public enum SearchWays
    {
        SCP,
        E10,
        Other,
    }
}
