// Stand-in for the auto-update library's manifests (no registry serves it): FileManifest.xml and VersionManifest.xml as XmlSerializer reads them.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Zentelix.Mars.AutoUpdate
{
    public class FileEntry
    {
        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public string MD5 { get; set; }
    }

    public class FileManifest
    {
        [XmlArrayItem("File")]
        public List<FileEntry> Files { get; set; } = new List<FileEntry>();
    }

    public class VersionManifest
    {
        public string LastVersion { get; set; }
    }

    public static class AutoUpdateUtils
    {
        public static T Deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
