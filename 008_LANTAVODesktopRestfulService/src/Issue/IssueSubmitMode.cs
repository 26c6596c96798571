namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// 客服单提交方式
    /// </summary>
    public enum IssueSubmitMode
    {
        /// <summary>
        /// 正常提交
        /// </summary>
        Normal,

        /// <summary>
        /// 提单失败回拨
        /// </summary>
        CallMe,

        /// <summary>
        /// 优惠券提单
        /// </summary>
        CouponUse
    }
}
