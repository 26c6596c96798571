/*
 * Service package states numbered 0 to 2 by order.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 服务包状态
    /// </summary>
    public enum ServiceStatus
    {
        UnService,
        Servicing,
        Serviced
    }
}
