namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 订单类型
    /// </summary>
    public enum OrderTpye { CourseOrder, ServiceOrder }
}
