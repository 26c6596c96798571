/*
 * Warning totals for one device, with counts for the fatal, error, warning and info levels plus
 * the device id and name. Each property is a plain get and set over its private field with no
 * validation, so counts default to 0 and strings to null.
 */
namespace LANTAVO.Desktop.RestfulService.Esclientservice.Model
{
    public class WarningSummaryTotal
    {
        private int fatalCount;
        public int FatalCount
        {
            get { return fatalCount; }
            set { fatalCount = value; }
        }
        
        private int errorCount;

        public int ErrorCount
        {
            get { return errorCount; }
            set { errorCount = value; }
        }

        private int warningCount;

        public int WarningCount
        {
            get { return warningCount; }
            set { warningCount = value; }
        }
        
        private int infoCount;

        public int InfoCount
        {
            get { return infoCount; }
            set { infoCount = value; }
        }
        private string deviceId;

        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }
        private string deviceName;

        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }
    }
}
