// Stand-in for the REST backend: the request a route handler is given and the response it returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace BackendStandIn
{
    public class BackendRequest
    {
        public string Method { get; internal set; }
        /// <summary>The request target as sent: absolute-form (through the proxy) or origin-form.</summary>
        public string RawTarget { get; internal set; }
        /// <summary>Host (and port) from the absolute URL, else from the Host header; routing ignores it.</summary>
        public string Host { get; internal set; }
        /// <summary>Path without the query, still escaped, e.g. /userservice/api/userInfoById.</summary>
        public string Path { get; internal set; }
        public string QueryString { get; internal set; }
        public IDictionary<string, string> Query { get; internal set; }
        public IDictionary<string, string> Headers { get; internal set; }
        /// <summary>Values of {name} segments of the matched route template.</summary>
        public IDictionary<string, string> RouteValues { get; internal set; }
        public byte[] Body { get; internal set; }
        public BackendServer Server { get; internal set; }
        /// <summary>The address of the client the request came from.</summary>
        public string RemoteAddress { get; internal set; }

        public BackendStore Store { get { return Server.Store; } }

        public string BodyText { get { return Body == null ? string.Empty : Encoding.UTF8.GetString(Body); } }

        public string ContentType { get { return Header("Content-Type") ?? string.Empty; } }

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Query value by name (case-insensitive), null when absent.</summary>
        public string Q(string name)
        {
            string value;
            return Query.TryGetValue(name, out value) ? value : null;
        }

        public string Route(string name)
        {
            string value;
            return RouteValues.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Form fields of an application/x-www-form-urlencoded body.</summary>
        public IDictionary<string, string> Form
        {
            get { return ContentType.IndexOf("x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0 ? ParseQuery(BodyText) : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
        }

        /// <summary>The JSON body as a token (object, array or value), null when the body is empty.</summary>
        public JToken Json
        {
            get
            {
                var text = BodyText;
                if (string.IsNullOrWhiteSpace(text)) return null;
                return ParseJson(text);
            }
        }

        public T JsonAs<T>()
        {
            return JsonConvert.DeserializeObject<T>(BodyText);
        }

        /// <summary>A value from the query, else the form, else the top level of a JSON object body (case-insensitive).</summary>
        public string Value(string name)
        {
            var v = Q(name);
            if (v != null) return v;
            string f;
            if (Form.TryGetValue(name, out f)) return f;
            var obj = SafeJsonObject();
            var t = obj == null ? null : obj.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        /// <summary>Parses JSON keeping date-like strings as strings, so they are sent back as received.</summary>
        public static JToken ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        internal JObject SafeJsonObject()
        {
            try { return Json as JObject; } catch (JsonException) { return null; }
        }

        internal static IDictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(query)) return result;
            foreach (var pair in query.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                var key = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
                var value = eq < 0 ? string.Empty : Unescape(pair.Substring(eq + 1));
                result[key] = result.ContainsKey(key) ? result[key] + "," + value : value;
            }
            return result;
        }

        internal static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        public override string ToString()
        {
            return Method + " " + RawTarget;
        }
    }

    public class BackendResponse
    {
        /// <summary>JSON is written camelCase, as a Java backend does; the client reads names case-insensitively.</summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatString = "yyyy-MM-dd HH:mm:ss"
        };

        public int StatusCode { get; set; }
        public string Reason { get; set; }
        public IDictionary<string, string> Headers { get; private set; }
        public byte[] Body { get; set; }
        /// <summary>
        /// When set (e.g. for a 101 Switching Protocols answer to a WebSocket upgrade), the server
        /// writes the status line and headers only, then hands the connection to this action.
        /// </summary>
        public Action<BackendTunnel> TakeOver { get; set; }

        public BackendResponse(int statusCode = 200)
        {
            StatusCode = statusCode;
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Body = new byte[0];
        }

        public string BodyText { get { return Encoding.UTF8.GetString(Body ?? new byte[0]); } }

        public static BackendResponse Json(object value, int statusCode = 200)
        {
            var text = value is JToken ? ((JToken)value).ToString(Formatting.None) : JsonConvert.SerializeObject(value, JsonSettings);
            return Text(text, "application/json; charset=utf-8", statusCode);
        }

        public static BackendResponse Text(string text, string contentType = "text/plain; charset=utf-8", int statusCode = 200)
        {
            var r = new BackendResponse(statusCode) { Body = Encoding.UTF8.GetBytes(text ?? string.Empty) };
            r.Headers["Content-Type"] = contentType;
            return r;
        }

        public static BackendResponse Bytes(byte[] data, string contentType = "application/octet-stream", int statusCode = 200)
        {
            var r = new BackendResponse(statusCode) { Body = data ?? new byte[0] };
            r.Headers["Content-Type"] = contentType;
            return r;
        }

        public static BackendResponse Status(int statusCode, string text = null)
        {
            return Text(text ?? string.Empty, "text/plain; charset=utf-8", statusCode);
        }
    }

    /// <summary>
    /// A connection handed over by CONNECT (tunnel handler) or by a response's TakeOver: the raw
    /// duplex stream to the client. The server closes the connection when the handler returns.
    /// </summary>
    public class BackendTunnel
    {
        /// <summary>host:port from the CONNECT line, or the Host of the upgraded request.</summary>
        public string Authority { get; internal set; }
        /// <summary>The upgraded request (null for CONNECT).</summary>
        public BackendRequest Request { get; internal set; }
        public IDictionary<string, string> Headers { get; internal set; }
        public Stream Stream { get; internal set; }
        public BackendServer Server { get; internal set; }
    }
}
