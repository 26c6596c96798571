// Stand-in for the client-agent library's NetworkUtils (no registry serves it): only the call the
// operation program makes, the ERP version-check service of the agent on the ERP AP server. The
// library's own protocol is not known; this stand-in asks over HTTP:
// POST http://{serverIp}[:{port}]/ERPVersionCheckService/{functionName}, form fields arg0, arg1, ...
// holding the arguments as text. The answer's body is the result as text (null when empty).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Zentelix.EsClient.Appilication
{
    public static class NetworkUtils
    {
        /// <summary>
        /// Calls functionName on the agent at serverIp, trying the given ports in turn (none: the
        /// default HTTP port); the last failure is thrown when no port answers.
        /// </summary>
        public static object DoFunctionEsClientERPVersionCheckService(string serverIp, string[] ports, string functionName, params object[] args)
        {
            var body = string.Join("&", (args ?? new object[0]).Select((a, i) => "arg" + i + "=" + Uri.EscapeDataString(a == null ? string.Empty : a.ToString())));
            Exception failure = null;
            foreach (var port in ports == null || ports.Length == 0 ? new string[] { null } : ports)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create("http://" + serverIp + (string.IsNullOrEmpty(port) ? string.Empty : ":" + port) + "/ERPVersionCheckService/" + functionName);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    var bytes = Encoding.UTF8.GetBytes(body);
                    using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        var text = reader.ReadToEnd();
                        return text.Length == 0 ? null : text;
                    }
                }
                catch (WebException ex)
                {
                    failure = ex;
                }
            }
            throw failure;
        }
    }
}
