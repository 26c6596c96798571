// Stand-in for the agsXMPP library: reads an XMPP stream (header, then one top-level element at a time) from a socket stream.
using System.IO;
using System.Xml;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;

namespace agsXMPP.Xml
{
    internal class StreamParser
    {
        private const string ClientNamespace = "jabber:client";
        private readonly XmlReader _reader;

        /// <summary>A new parser per stream: the stream restarts after SASL success.</summary>
        internal StreamParser(Stream stream)
        {
            _reader = XmlReader.Create(stream, new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                CloseInput = false,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            });
        }

        /// <summary>Reads up to the server's &lt;stream:stream&gt; and returns it (attributes only).</summary>
        internal Element ReadHeader()
        {
            while (_reader.Read())
            {
                if (_reader.NodeType == XmlNodeType.Element)
                {
                    var header = new Element(_reader.LocalName, _reader.NamespaceURI);
                    ReadAttributes(header);
                    return header;
                }
            }
            throw new IOException("The server closed the connection before the stream began.");
        }

        /// <summary>The next top-level element, or null when the server ends the stream.</summary>
        internal Element ReadElement()
        {
            while (_reader.Read())
            {
                if (_reader.NodeType == XmlNodeType.Element)
                {
                    return ReadCurrent();
                }
                if (_reader.NodeType == XmlNodeType.EndElement)
                {
                    return null;
                }
            }
            return null;
        }

        private Element ReadCurrent()
        {
            string name = _reader.LocalName;
            string ns = _reader.NamespaceURI;
            Element e;
            if (ns == ClientNamespace && name == "message") e = new Message();
            else if (ns == ClientNamespace && name == "presence") e = new Presence();
            else if (ns == ClientNamespace && name == "iq") e = new IQ();
            else e = new Element(name, ns);
            e.Namespace = ns;
            ReadAttributes(e);
            if (_reader.IsEmptyElement)
            {
                return e;
            }
            while (_reader.Read())
            {
                switch (_reader.NodeType)
                {
                    case XmlNodeType.Element:
                        e.ChildNodes.Add(ReadCurrent());
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.SignificantWhitespace:
                        e.Value += _reader.Value;
                        break;
                    case XmlNodeType.EndElement:
                        return e;
                }
            }
            throw new IOException("The server closed the connection inside <" + name + ">.");
        }

        private void ReadAttributes(Element e)
        {
            if (_reader.MoveToFirstAttribute())
            {
                do
                {
                    if (_reader.Prefix != "xmlns" && _reader.Name != "xmlns")
                    {
                        e.SetAttribute(_reader.Name, _reader.Value);
                    }
                }
                while (_reader.MoveToNextAttribute());
                _reader.MoveToElement();
            }
        }
    }
}
