// Stand-in for the client-agent library's NetworkUtils (no registry serves it): the calls the
// programs make to the agent's services on a server (the ERP version check, the agent's config and
// licence services). The library's own protocol is not known; this stand-in asks over HTTP:
// POST http://{serverIp}[:{port}]/{service}/{functionName}. The version check sends its arguments
// as form fields arg0, arg1, ... and reads the answer as text; the config and licence services send
// their argument as XML and read an XML result (EsResult, or TestConnectionResult for
// TestConnection).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    public enum EsResultStatus
    {
        Ok,
        Fail
    }

    public class EsResult
    {
        public EsResultStatus StatusCode { get; set; }
    }

    public class TestConnectionResult : EsResult
    {
        public string CustomerID { get; set; }
        public string RegisterCode { get; set; }
        public string ServiceCode { get; set; }
        public string EsAccount { get; set; }
        public string ProxyAddress { get; set; }
        public bool AgreeToUxImproving { get; set; }
        public bool AgreeToE10Examination { get; set; }
        public bool AgreeToTMS { get; set; }
    }

    public static partial class NetworkUtils
    {
        public static object DoFunctionEsClientERPVersionCheckService(string serverIp, string[] ports, string functionName, params object[] args)
        {
            var body = string.Join("&", (args ?? new object[0]).Select((a, i) => "arg" + i + "=" + Uri.EscapeDataString(a == null ? string.Empty : a.ToString())));
            var text = Post(serverIp, ports, "ERPVersionCheckService/" + functionName, "application/x-www-form-urlencoded", body);
            return text.Length == 0 ? null : text;
        }

        public static object DoFunctionEsClientConfigService(string serverIp, string[] ports, string functionName, params object[] args)
        {
            return XmlCall(serverIp, ports, "EsClientConfigService/" + functionName, functionName == "TestConnection" ? typeof(TestConnectionResult) : typeof(EsResult), args);
        }

        public static object DoFunctionEsClientLicenseService(string serverIp, string[] ports, string functionName, params object[] args)
        {
            return XmlCall(serverIp, ports, "EsClientLicenseService/" + functionName, typeof(EsResult), args);
        }

        private static object XmlCall(string serverIp, string[] ports, string path, Type resultType, object[] args)
        {
            var argument = args != null && args.Length > 0 && args[0] != null ? SerializationUtils.XmlSerialize(args[0]) : string.Empty;
            var text = Post(serverIp, ports, path, "application/xml", argument);
            if (text.Length == 0) return null;
            using (var reader = new StringReader(text))
                return new XmlSerializer(resultType).Deserialize(reader);
        }

        /// <summary>
        /// Posts to the agent at serverIp, trying the given ports in turn (none: the default HTTP
        /// port), and returns the answer's body; the last failure is thrown when no port answers.
        /// </summary>
        internal static string Post(string serverIp, string[] ports, string path, string contentType, string body)
        {
            Exception failure = null;
            foreach (var port in ports == null || ports.Length == 0 ? new string[] { null } : ports)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create("http://" + serverIp + (string.IsNullOrEmpty(port) ? string.Empty : ":" + port) + "/" + path);
                    request.Method = "POST";
                    request.ContentType = contentType;
                    var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                    request.ContentLength = bytes.Length;
                    using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
                    using (var response = request.GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        return reader.ReadToEnd();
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
