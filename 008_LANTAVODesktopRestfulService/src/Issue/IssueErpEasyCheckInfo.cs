/*
 * Holds one ERP self-check record for an issue, with every text field starting as an empty string
 * rather than null.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class IssueErpEasyCheckInfo
    {
        public IssueErpEasyCheckInfo()
        {
            // Runs the reset in the constructor, so a new instance has no null text fields until a
            // caller assigns one.
            DefaultErpEasyCheckInfo();
        }

        /// <summary>
        /// 信息类型（exe.dll.news）
        /// </summary>
        public string infoType { get; set; }

        /// <summary>
        /// 产品简码
        /// </summary>
        public string productCode { get; set; }

        /// <summary>
        /// 文本说明
        /// </summary>
        public string checkDescription { get; set; }

        /// <summary>
        /// 附件名称
        /// </summary>
        public string uploadfile { get; set; }

        /// <summary>
        /// 附件url
        /// </summary>
        public string uploadfileUrl { get; set; }

        /// <summary>
        /// 回传时间
        /// </summary>
        public string returnTime { get; set; }

        /// <summary>
        /// Sets all six fields back to empty strings; callers can also use it to clear an instance
        /// for reuse.
        /// </summary>
        public void DefaultErpEasyCheckInfo()
        {
            infoType = "";
            productCode = "";
            checkDescription = "";
            uploadfile = "";
            uploadfileUrl = "";
            returnTime = "";
        }
    }
}
