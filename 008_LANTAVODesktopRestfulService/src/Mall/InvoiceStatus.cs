/*
 * Invoice states for mall orders.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 发票状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum InvoiceStatus
    {
        Unapplied,
        Applying,
        applyed
    }
}
