namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    /// <summary>
    /// 问题修改或提交接口响应类
    /// </summary>
    public class IssuePutResponse : ResponseBase
    {
    }
}
