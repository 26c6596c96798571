/*
 * Network settings filled by ConfigManager: package size, retry interval and count, and HTTP
 * timeout.
 */
namespace LANTAVO.Desktop.Document
{
    public class NetworkOptions
    {
        public int PackageSize { get; set; }

        public int RetryInterval { get; set; }

        public int RetryTimes { get; set; }

        private int http_Timeout;

        public int Http_Timeout
        {
            get
            {
                // The getter scales the stored value: setting 10 reads back as 10000, so assigning
                // the getter's result back through the setter would multiply it again.
                return this.http_Timeout * 1000;
            }
            set
            {
                this.http_Timeout = value;
            }
        }
    }
}
