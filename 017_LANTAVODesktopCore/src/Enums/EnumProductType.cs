/*
 * Product kinds the client distinguishes, numbered from zero in declaration order.
 */
namespace LANTAVO.Desktop.Core.Enums
{
    public enum EnumProductType
    {
        E10,
        YiFei,
        ErpFramework,
        Ezbs,
        K3,
    }
}
