/*
 * Transfer progress as completed and total byte counts, both starting at 0.
 */
namespace LANTAVO.Desktop.Document
{
    public class TransmissionStatus
    {
        /// <summary>
        /// 已完成字节数
        /// </summary>
        public long CompletedBytes { get; set; }

        public long TotalBytes { get; set; }
    }
}
