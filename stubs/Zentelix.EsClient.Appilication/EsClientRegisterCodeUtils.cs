// Stand-in for the client-agent library's EsClientRegisterCodeUtils (no registry serves it): the
// local register code, derived from this machine's name and its network adapters' MAC addresses.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Zentelix.EsClient.Encryption;

namespace Zentelix.EsClient.Appilication
{
    public static class EsClientRegisterCodeUtils
    {
        public static string ReadLocalRegisterCode()
        {
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                                       .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                                       .Select(n => n.GetPhysicalAddress().ToString())
                                       .Where(m => !string.IsNullOrEmpty(m))
                                       .OrderBy(m => m, StringComparer.Ordinal);

            return MD5Extension.GetHashString(Environment.MachineName + "|" + string.Join(",", macs)).ToUpperInvariant();
        }
    }
}
