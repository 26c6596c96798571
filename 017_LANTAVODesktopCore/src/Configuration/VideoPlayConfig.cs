/*
 * Stores one playback position for each knowledge-base id, serialized to XML under the
 * ExcuteRecords root. CreateDefault returns a single entry with id 0 and position 0.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    [XmlRoot(ElementName = "ExcuteRecords")]
    public class VideoPlayConfig : ConfigFile<VideoPlayConfig>
    {
        [XmlArray("VideoPlayInfos")]
        [XmlArrayItem("VideoPlayInfo")]
        public Collection<VideoPlayInfo> VideoPlayInfos { get; set; }  

        public override VideoPlayConfig CreateDefault()
        {
            var videoPlayInfo = new VideoPlayInfo()
            {
                KnowledgeBaseId = 0,
                LastPosition = 0
            };
            return new VideoPlayConfig()
            {
                VideoPlayInfos = new Collection<VideoPlayInfo>() { videoPlayInfo }
            };
        }
    }

    /// <summary>
    /// One entry per video. LastPosition holds whatever value callers saved for that knowledge-base
    /// id.
    /// </summary>
    public class VideoPlayInfo
    {
        public long KnowledgeBaseId { get;set; }

        public long LastPosition { get; set; }
    }
}
