/*
 * Configuration reply from GetUserConf, adding the DocServer settings to SimpleResponse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LANTAVO.Desktop.RestfulService.CloudDrive
{
    public class UserConfigurationResponse : SimpleResponse
    {
        public DocServer DocServer { get; set; }
    }
}
