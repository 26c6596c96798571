using System.Collections.Generic;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// The answer ZentelixHttp.HTTP reads off the TLS socket: status code, headers and body text.
    /// </summary>
    public class ZentelixHttpResponse
    {
        public string HTTPStatusCode { get; set; }

        public Dictionary<string, string> HTTPResponseHeader { get; set; }

        public string HTTPResponseText { get; set; }
    }
}
