// Stand-in for the client-agent library's SerializationUtils (no registry serves it): XmlSerializer to and from files and strings.
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    public static class SerializationUtils
    {
        public static T XmlDeserializeFromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static string XmlSerialize(object obj)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, settings))
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
