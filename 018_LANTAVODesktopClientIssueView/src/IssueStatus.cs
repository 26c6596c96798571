/*
 * Issue statuses as one-letter members, each with a Description attribute holding its Chinese
 * display label.
 */
using System.ComponentModel;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// Members take implicit values 0 to 5 in declaration order, so reordering them changes their
    /// numeric values.
    /// </summary>
    public enum IssueStatus
    {
        [Description("已提交")]
        I,

        [Description("等待客服处理")]
        C,

        [Description("待审核")]
        T,

        [Description("处理中")]
        N,

        [Description("已结案")]
        Y,

        [Description("已退回")]
        D
    }

}
