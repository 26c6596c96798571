/*
 * Order payment states.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 订单状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OrderStatus
    {
        Unpaid,
        Modify,
        Paid
    }
}
