/*
 * Holds the log name under which registry role detection writes its operation entries.
 */
namespace LANTAVO.Desktop.Integration
{
    public class ConstUtils
    {
        public const string DETECT_ESCLIENT_INSTALL_LOG_NAME = "DetectEsClientInstall";
    }
}
