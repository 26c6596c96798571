/*
 * Defines the ordered steps an issue passes through, and the two-letter-free single-letter names
 * are what other code sees. Each step carries a Description attribute holding five display labels
 * joined by "||".
 */
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Client.IssueView.Model;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using Newtonsoft.Json;
using System.Windows;
using System.ServiceProcess;

namespace LANTAVO.Desktop.Client.IssueView
{
    public enum IssueProgressStep
    {
        [System.ComponentModel.Description("提交问题||提交問題||Gửi vấn đề||Submit Case||เปิดเคส")]
        C,
        [System.ComponentModel.Description("审核||審核||审核||Verify||审核")]
        T,
        [System.ComponentModel.Description("客服处理中||客服處理中||Đang giải quyết||In process||ดำเนินการอยู่")]
        N,
        [System.ComponentModel.Description("客服处理完毕||客服處理完畢||Hoàn tất||Case Closed||เสร็จสิ้น")]
        Y,
        [System.ComponentModel.Description("评价||評價||评价||Evaluation||评价")]
        P,
        /// <summary>
        /// Return is declared last, so its underlying value is 5, above evaluation (4); any
        /// ordering comparison on this enum treats it as the furthest step.
        /// </summary>
        [System.ComponentModel.Description("退回||退回||退回||Return||退回")]
        D
    }
}
