/*
 * Holds one STOMP result: a status code, optional body text and an optional header map.
 * Constructors chain, each adding one field. A header dictionary passed in is stored by reference,
 * not copied.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.Core.Communication.Websocket
{
    public class StompFrame
    {
        private EnumStatusCode code;
        private string content;
        private Dictionary<string, string> headers;
        public StompFrame()
        {
        }

        public StompFrame(EnumStatusCode code)
            :this()
        {
            this.code = code;
        }

        public StompFrame(EnumStatusCode code, string content)
            :this(code)
        {
            this.content = content;
        }
        public StompFrame(EnumStatusCode code, string content, Dictionary<string, string> headers)
            : this(code, content)
        {
            this.headers = headers;
        }

        /// <summary>
        /// Creates the map on first use; Dictionary.Add throws if the key is already present.
        /// </summary>
        public void AddHeader(string key, string value)
        {
            if (headers == null)
            {
                headers = new Dictionary<string, string>();
            }
            headers.Add(key, value);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key and fails when no map exists yet, so
        /// check ContainsHeader first.
        /// </summary>
        public string GetHeader(string key)
        {
            return headers[key];
        }

        /// <summary>
        /// Returns false rather than throwing when no header map exists yet.
        /// </summary>
        public bool ContainsHeader(string key)
        {
            return headers != null && headers.ContainsKey(key);
        }

        public EnumStatusCode Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        public Dictionary<string, string> Headers
        {
            get { return headers; }
            set { headers = value; }
        }
    }
}
