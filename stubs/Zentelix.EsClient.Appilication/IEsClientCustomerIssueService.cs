// Stand-in for the client-agent library's customer-issue service (no registry serves it): the agent
// on the ERP AP server that tells the issue programs the customer code and proxy it is set up with.
// As NetworkUtils.DoFunctionEsClientERPVersionCheckService, it asks over HTTP:
// POST http://{serverIp}[:{port}]/EsClientCustomerIssueService/GetCustomerInfo; the answer's lines
// are the customer code, the context and the proxy address.
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    public interface IEsClientCustomerIssueService
    {
        void GetCustomerInfo(out string customerCode, out string context, out string proxyAddress);
    }

    public static partial class NetworkUtils
    {
        /// <summary>The customer-issue service of the agent at serverIp (ports tried in turn; none: the default HTTP port).</summary>
        public static IEsClientCustomerIssueService GetEsClientCustomerIssueService(string serverIp, string[] ports = null)
        {
            return new EsClientCustomerIssueService(serverIp, ports);
        }

        private class EsClientCustomerIssueService : IEsClientCustomerIssueService
        {
            private readonly string _serverIp;
            private readonly string[] _ports;

            public EsClientCustomerIssueService(string serverIp, string[] ports)
            {
                _serverIp = serverIp;
                _ports = ports;
            }

            public void GetCustomerInfo(out string customerCode, out string context, out string proxyAddress)
            {
                using (var reader = new StringReader(Post(_serverIp, _ports, "EsClientCustomerIssueService/GetCustomerInfo", "text/plain", string.Empty)))
                {
                    customerCode = reader.ReadLine();
                    context = reader.ReadLine();
                    proxyAddress = reader.ReadLine();
                }
            }
        }
    }
}
