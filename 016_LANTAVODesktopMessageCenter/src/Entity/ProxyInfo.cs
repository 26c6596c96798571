/*
 * Declares an internal, memberless ProxyInfo class in the entity namespace.
 */
namespace LANTAVO.Desktop.MessageCenter.Entity
{
    class ProxyInfo
    {
    }
}
