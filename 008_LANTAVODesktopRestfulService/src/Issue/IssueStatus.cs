using System.ComponentModel;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// Issue状态
    /// </summary>
    public enum IssueStatus
    {
        /// <summary>
        /// 已提交
        /// </summary>
        [Description("已提交||已提交||Gửi||Submit Case||Submit Case")]
        I,

        /// <summary>
        /// 等待客服处理
        /// </summary>
        [Description("等待客服处理||等待客服處理||Chờ đợi CSKH xử lý||Waiting for customer service||รอการจัดการจากพนักงานบริการ")]
        C,

        /// <summary>
        /// 待审核
        /// </summary>
        [Description("待审核||待審核||Đang chờ duyệt||To be approve||รออนุมัติ")]
        T,

        /// <summary>
        /// 处理中
        /// </summary>
        [Description("处理中||處理中||Đang xử lý||Processing||ดำเนินการอยู่")]
        N,

        /// <summary>
        /// 已结案待評價
        /// </summary>
        [Description("待评价||已結案||Đã kết thúc||Case Resolved||ปิดเคสแล้ว")]
        Y,

        /// <summary>
        /// 已退回
        /// </summary>
        [Description("已退回||已退回||Đã trả lại||Returned||ตีกลับแล้ว")]
        D,

        /// <summary>
        /// 已評價
        /// </summary>
        [Description("已评价||已評價||Đã đánh giá||Reviewed||ได้แสดงความคิดเห็นเรียบร้อย")]
        P,

        /// <summary>
        /// 已作废
        /// </summary>
        [Description("已作废||已作廢||Lỗi thời||Invalid case||ล้าสมัย")]
        V,
    }
}
