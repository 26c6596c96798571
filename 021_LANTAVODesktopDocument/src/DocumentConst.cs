/*
 * Holds the log category name and the file name of the client configuration that ConfigManager
 * reads.
 */
namespace LANTAVO.Desktop.Document
{
    public class DocumentConst
    {
        public const string LOG_NAME = "Document";
        public const string ConfigName = "LANTAVO.Desktop.Client.CloudDrive.exe.config";
    }
}
