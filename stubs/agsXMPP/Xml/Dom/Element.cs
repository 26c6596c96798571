// Stand-in for the agsXMPP library: an XML element (tag, namespace, attributes, text, child elements) written out as XMPP text.
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace agsXMPP.Xml.Dom
{
    public class Element
    {
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        internal Element(string tagName, string ns)
        {
            TagName = tagName;
            Namespace = ns;
        }

        internal string TagName { get; private set; }

        /// <summary>Null when the element takes its parent's namespace.</summary>
        internal string Namespace { get; set; }

        internal string Value { get; set; }

        internal List<Element> ChildNodes { get; } = new List<Element>();

        internal string GetAttribute(string name)
        {
            foreach (var a in _attributes)
            {
                if (a.Key == name) return a.Value;
            }
            return null;
        }

        internal void SetAttribute(string name, string value)
        {
            _attributes.RemoveAll(a => a.Key == name);
            if (value != null)
            {
                _attributes.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        internal Element SelectSingleElement(string tagName)
        {
            return ChildNodes.Find(e => e.TagName == tagName);
        }

        internal void SetTag(string tagName, string value)
        {
            Element e = SelectSingleElement(tagName);
            if (e == null)
            {
                AddTag(tagName, value);
            }
            else
            {
                e.Value = value;
            }
        }

        /// <summary>Adds a child element with the given text.</summary>
        public void AddTag(string tagName, string value)
        {
            ChildNodes.Add(new Element(tagName, null) { Value = value });
        }

        /// <summary>The text of the first child element of that name, or null.</summary>
        public string GetTag(string tagName)
        {
            Element e = SelectSingleElement(tagName);
            return e == null ? null : e.Value ?? string.Empty;
        }

        public bool HasTag(string tagName)
        {
            return SelectSingleElement(tagName) != null;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb, "jabber:client");
            return sb.ToString();
        }

        internal void Write(StringBuilder sb, string parentNamespace)
        {
            sb.Append('<').Append(TagName);
            string ns = Namespace ?? parentNamespace;
            if (ns != parentNamespace)
            {
                sb.Append(" xmlns='").Append(SecurityElement.Escape(ns)).Append('\'');
            }
            foreach (var a in _attributes)
            {
                sb.Append(' ').Append(a.Key).Append("='").Append(SecurityElement.Escape(a.Value)).Append('\'');
            }
            if (string.IsNullOrEmpty(Value) && ChildNodes.Count == 0)
            {
                sb.Append("/>");
                return;
            }
            sb.Append('>');
            if (!string.IsNullOrEmpty(Value))
            {
                sb.Append(SecurityElement.Escape(Value));
            }
            foreach (var child in ChildNodes)
            {
                child.Write(sb, ns);
            }
            sb.Append("</").Append(TagName).Append('>');
        }
    }
}
