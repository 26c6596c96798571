using System.Collections.ObjectModel;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// Keeps a list of ReadId strings in SCP.desktop.shell.notify.xml. NotifyConfig wraps a
    /// NotifyDatas list of NotifyData items, and NotifyConfigService only supplies the file name to
    /// the base. The root element and each list item are both named NotifyData.
    /// </summary>
    [XmlRoot("NotifyData")]
    public class NotifyConfig : ConfigFile<NotifyConfig>
    {
        [XmlArray("NotifyDatas")]
        [XmlArrayItem("NotifyData")]
        public Collection<NotifyData> NotifyDatas { get; set; }

        /// <summary>
        /// The default holds one NotifyData with an empty ReadId rather than an empty list.
        /// </summary>
        public override NotifyConfig CreateDefault()
        {
            var info = new NotifyData()
            {
                ReadId="",
            };

            return new NotifyConfig()
            {
                NotifyDatas = new Collection<NotifyData>() { info },
            };
        }
    }

    /// <summary>
    /// 配置文件
    /// </summary>
    public class NotifyData
    {
        public string ReadId { get; set; }
    }

    public class NotifyConfigService : BaseConfigFileService<NotifyConfig>, INotifyConfigService
    {
        public override string FileName
        {
            get { return @"SCP.desktop.shell.notify.xml"; }
        }
    }
}
