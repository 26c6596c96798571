/*
 * Sends one HTTP/1.1 request over TLS with the BouncyCastle TLS client and parses the raw reply
 * into a ZentelixHttpResponse. HTTP connects to the URL's host on port 443 and runs the handshake
 * through ZentelixTlsClient. That client hands the host to ZentelixTlsAuthentication, which checks
 * the server's certificate chain and names during the handshake. The request goes out as one UTF-8
 * block, and the reply is read into memory until it looks complete. The status line, headers and
 * body are then split out, with a chunked body joined from its chunks. Any exception that reaches
 * the outer handler is logged and the method returns null.
 */
using LANTAVO.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Crypto.Tls;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Keeps the host name so each handshake's authentication object can match it against the
    /// server certificate; all other TLS settings come from DefaultTlsClient.
    /// </summary>
    public class ZentelixTlsClient : DefaultTlsClient
    {
        private readonly string _host;

        public ZentelixTlsClient(string host)
        {
            _host = host;
        }

        /// <summary>
        /// The protocol calls this during the handshake, and each call makes a fresh authentication
        /// object carrying the host.
        /// </summary>
        public override TlsAuthentication GetAuthentication()
        {
            return new ZentelixTlsAuthentication(_host);
        }
    }

    class ZentelixTlsAuthentication : TlsAuthentication
    {
        private readonly string _host;

        public ZentelixTlsAuthentication(string host)
        {
            _host = host;
        }

        /// <summary>
        /// Returning null sends no client certificate when the server asks for one.
        /// </summary>
        public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest)
        {
            return null;
        }

        /// <summary>
        /// Throwing TlsFatalAlert here aborts the handshake, so Connect in HTTP throws and HTTP
        /// returns null after logging.
        /// </summary>
        public void NotifyServerCertificate(Certificate serverCertificate)
        {
            Org.BouncyCastle.Asn1.X509.X509CertificateStructure[] certificates = serverCertificate == null ? null : serverCertificate.GetCertificateList();
            if (certificates == null || certificates.Length == 0)
            {
                throw new TlsFatalAlert(AlertDescription.bad_certificate);
            }

            // The chain is built against the platform's trusted roots, and revocation is not
            // checked.
            var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
            chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
            // Index 0 is the server's own certificate; the rest are offered as intermediates
            // through ExtraStore, so the chain can be built without them being installed locally.
            for (int i = 1; i < certificates.Length; i++)
            {
                chain.ChainPolicy.ExtraStore.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(certificates[i].GetEncoded()));
            }

            var serverCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificates[0].GetEncoded());
            // Either a chain that fails to build or a certificate that does not name the host
            // rejects the server.
            if (!chain.Build(serverCert) || !NamesHost(certificates[0]))
            {
                throw new TlsFatalAlert(AlertDescription.bad_certificate);
            }
        }

        /// <summary>
        /// True when a DNS name of the certificate is the host, or a wildcard (*.example.com) that
        /// stands for the host's first label.
        /// </summary>
        private bool NamesHost(Org.BouncyCastle.Asn1.X509.X509CertificateStructure certificate)
        {
            System.Collections.ICollection names = new Org.BouncyCastle.X509.X509Certificate(certificate).GetSubjectAlternativeNames();
            // dot marks the end of the host's first label. For api.example.com, dot is 3 and
            // Substring(dot) is .example.com, which equals *.example.com with its star removed. A
            // host with no dot (-1), or one starting with a dot (0), never matches a wildcard.
            int dot = _host.IndexOf('.');
            foreach (System.Collections.IList name in names ?? new object[0])
            {
                // Each entry pairs a tag with a value; entries that are not DNS names become an
                // empty string, which can neither equal a non-empty host nor start with "*.".
                string dnsName = (int)name[0] == Org.BouncyCastle.Asn1.X509.GeneralName.DnsName ? (string)name[1] : "";
                if (string.Equals(dnsName, _host, StringComparison.OrdinalIgnoreCase)
                    || (dnsName.StartsWith("*.") && dot > 0 && string.Equals(dnsName.Substring(1), _host.Substring(dot), StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class ZentelixHttp
    {
        /// <summary>
        /// type is the request verb and postdata is the body; auth is appended after "Basic"
        /// unchanged, so it must already be the encoded credentials.
        /// </summary>
        public static ZentelixHttpResponse HTTP(string type, string url, string auth = "", string postdata = "", string cookie = "")
        {
            Encoding encoding = Encoding.UTF8;
            int port = 80;
            try
            {
                // Only URLs starting with https go on; any other scheme throws, which the outer
                // catch logs before returning null.
                if (url.StartsWith("https", System.StringComparison.OrdinalIgnoreCase))
                {
                    port = 443;
                }
                else
                {
                    throw new NotSupportedException();
                }

                Uri uri = new Uri(url);
                TcpClient socket = new TcpClient(uri.Host, port);
                TlsClientProtocol protocol = new TlsClientProtocol(socket.GetStream(), new Org.BouncyCastle.Security.SecureRandom());
                ZentelixTlsClient client = new ZentelixTlsClient(uri.Host);
                // Connect completes the handshake, including the certificate checks, before any
                // request bytes are written.
                protocol.Connect(client);

                var data = System.Text.Encoding.UTF8.GetBytes(postdata);
                StringBuilder request = new StringBuilder();
                request.Append(type + " " + uri.PathAndQuery + " " + "HTTP/1.1\r\n");
                request.Append("Host: " + uri.Host + "\r\n");
                // Content-Length counts the UTF-8 bytes of postdata, the same bytes appended after
                // the headers below.
                request.Append("Content-Length: " + data.Length + "\r\n");
                if (!string.IsNullOrEmpty(auth))
                {
                    request.Append("Authorization: Basic " + auth + "\r\n");
                }
                // The blank line ends the headers, and the body follows it directly.
                request.Append("\r\n");
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(request.ToString() + postdata);

                protocol.Stream.Write(bytes, 0, bytes.Length);
                protocol.Stream.Flush();
                MemoryStream memoryStream = new MemoryStream();
                byte[] buffer = new byte[1024000];
                int readCount = 0;
                try
                {
                    // Reads until the response is complete: Content-Length bytes after the
                    // headers, the last chunk of a chunked body, or the server closing.
                    while ((readCount = protocol.Stream.Read(buffer, 0, 1024000)) > 0)
                    {
                        memoryStream.Write(buffer, 0, readCount);
                        // All bytes so far are decoded again on each pass. As ASCII text they keep
                        // one character per byte, so lengths compare with Content-Length's byte
                        // count. Example: headers ending at index 100 with Content-Length 20 stop
                        // reading once 124 characters are held.
                        string received = Encoding.ASCII.GetString(memoryStream.ToArray());
                        int headerEnd = received.IndexOf("\r\n\r\n");
                        if (headerEnd < 0)
                        {
                            continue;
                        }
                        Match contentLength = Regex.Match(received.Substring(0, headerEnd), @"\r\nContent-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                        if (contentLength.Success ? received.Length >= headerEnd + 4 + long.Parse(contentLength.Groups[1].Value) : received.EndsWith("\r\n0\r\n\r\n"))
                        {
                            break;
                        }
                    }
                }
                catch
                {

                }
                // Read errors are swallowed above, so parsing works on whatever bytes arrived.
                memoryStream.Position = 0;
                byte[] responseDatas = memoryStream.ToArray();
                string response = System.Text.Encoding.UTF8.GetString(responseDatas);
                // If no blank line arrived, headerIndex is -1 and Substring throws, sending
                // control to the outer catch.
                int headerIndex = response.IndexOf("\r\n\r\n");
                var headers = response.Substring(0, headerIndex).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, string> HTTPResponseHeader = new Dictionary<string, string>();
                for (int i = 0; i < headers.Length; i++)
                {
                    // Lines without ": ", such as the status line, are skipped, and so is a value
                    // that itself contains ": ". A repeated header keeps only its last value.
                    var keyValue = headers[i].Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValue.Length == 2)
                    {
                        if (HTTPResponseHeader.ContainsKey(keyValue[0]))
                        {
                            HTTPResponseHeader[keyValue[0]] = keyValue[1];
                        }
                        else
                        {
                            HTTPResponseHeader.Add(keyValue[0], keyValue[1]);
                        }
                    }
                }

                var responseInfo = new ZentelixHttpResponse();
                responseInfo.HTTPResponseHeader = HTTPResponseHeader;
                // For "HTTP/1.1 200 OK" there are three parts and the code is 200; a status line
                // without a reason phrase gives two parts, and 400 is reported.
                var statusLineParts = headers[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (statusLineParts.Length > 2)
                {
                    responseInfo.HTTPStatusCode = statusLineParts[1];
                }
                else
                {
                    responseInfo.HTTPStatusCode = "400";
                }
                string body = encoding.GetString(Encoding.UTF8.GetBytes(response.Substring(headerIndex + 4)));
                if (Regex.IsMatch(response.Substring(0, headerIndex), @"\r\nTransfer-Encoding:\s*chunked", RegexOptions.IgnoreCase))
                {
                    // A chunked body is joined from its chunks. Each size line gives the chunk's
                    // length in bytes, in hex, so the chunks are cut from the bytes (their ASCII
                    // text keeps one character per byte); a size of 0 ends the body.
                    string received = Encoding.ASCII.GetString(responseDatas);
                    MemoryStream chunks = new MemoryStream();
                    // position starts at the first size line. Example: size line "1a;ext" gives 26
                    // bytes after its CRLF, and position then skips those bytes plus the CRLF
                    // closing the chunk.
                    int position = received.IndexOf("\r\n\r\n") + 4;
                    int sizeEnd, size;
                    while ((sizeEnd = received.IndexOf("\r\n", position)) >= 0 && (size = Convert.ToInt32(received.Substring(position, sizeEnd - position).Split(';')[0], 16)) > 0)
                    {
                        chunks.Write(responseDatas, sizeEnd + 2, size);
                        position = sizeEnd + 2 + size + 2;
                    }
                    // The joined bytes are decoded only after joining, so a character split across
                    // two chunks stays whole.
                    body = encoding.GetString(chunks.ToArray());
                }
                responseInfo.HTTPResponseText = body;
                return responseInfo;
            }
            catch (Exception ex)
            {
                // The failure is logged with the URL under the tag ZentelixTlsClient, and a null
                // result tells the caller the request failed.
                LogHelper.ExceptionLog("ZentelixTlsClient", url, ex);
                return null;
            }
        }
    }
}
