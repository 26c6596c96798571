/*
 * Holds the IP, device name, mail and service code serialized into the remote viewer verification
 * log.
 */
namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// 远程桌面记录请求验证日志
    /// </summary>
    public class RemoteViewerVerifyLog
    {
        public string Ip { get; set; }
        public string DeviceName { get; set; }
        public string VerifyMail { get; set; }
        public string CurrentServiceCode { get; set; }
    }


}
