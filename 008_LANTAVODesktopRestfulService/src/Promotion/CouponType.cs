namespace LANTAVO.Desktop.RestfulService.Promotion
{
    /// <summary>
    /// 优惠券类型
    /// </summary>
    public enum CouponType
    {
        //现金抵扣
        CASH_MINUS,
        //折扣
        DISCOUNT
    }
}
