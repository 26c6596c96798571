/*
 * Lists the states of an update request, each labelled by a Description. C and T carry the same
 * label, so a lookup by label cannot tell them apart.
 */
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.Client.IssueView
{
    public enum UpdateRequestStatus
    {
        [System.ComponentModel.Description("待提交")]
        I,
        [System.ComponentModel.Description("已提交")]
        C,
        [System.ComponentModel.Description("已提交")]
        T,
        [System.ComponentModel.Description("已审核")]
        N,
        [System.ComponentModel.Description("下载完成")]
        Y,
        [System.ComponentModel.Description("已忽略")]
        D
    }
}
