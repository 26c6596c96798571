using Newtonsoft.Json;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.RestfulService.ErpPatch.Model
{
    /// <summary>
    /// ERP补丁队列对象
    /// </summary>
    public class ERPPatchQueue
    {
        /// <summary>
        /// Backing fields for the properties below. Newtonsoft sets values through the public
        /// properties, and each property only reads or writes its own field.
        /// </summary>
        private int queueId; //队列ID
        private string serviceCode; //客服编号
        private string productCode; //产品编号
        private string productVersion; //产品版本
        private string programCode; //ESC更新程序编号
        /// <summary>
        /// The string-typed RequestTime and PlanUpdateTime properties are routed through
        /// TimeZoneTransferConverter. Changing their type means checking that converter as well.
        /// </summary>
        private string requestTime; //请求时间
        private string planUpdateTime; //预计更新时间
        /// <summary>
        /// A bool field starts at false, so a queue entry whose payload omits this flag is read as
        /// not auto-installing. queueId likewise stays 0.
        /// </summary>
        private bool isAutoInstall; //是否自动更新
        private string updateStatus; //更新状态
        private string downloadFileName; //包下载文件名
        /// <summary>
        /// 队列ID
        /// </summary>
        public int QueueId { get => queueId; set => queueId = value; }
        /// <summary>
        /// 客服编号
        /// </summary>
        public string ServiceCode { get => serviceCode; set => serviceCode = value; }
        /// <summary>
        /// 产品编号
        /// </summary>
        public string ProductCode { get => productCode; set => productCode = value; }
        /// <summary>
        /// 产品版本
        /// </summary>
        public string ProductVersion { get => productVersion; set => productVersion = value; }
        /// <summary>
        /// ESC更新程序编号
        /// </summary>
        public string ProgramCode { get => programCode; set => programCode = value; }
        /// <summary>
        /// 请求时间
        /// </summary>
        [JsonConverter(typeof(LANTAVO.Desktop.Core.TimeZoneTransferConverter))]
        public string RequestTime { get => requestTime; set => requestTime = value; }
        /// <summary>
        /// 预计更新时间
        /// </summary>
        [JsonConverter(typeof(LANTAVO.Desktop.Core.TimeZoneTransferConverter))]
        public string PlanUpdateTime { get => planUpdateTime; set => planUpdateTime = value; }
        /// <summary>
        /// 是否开启自动更新
        /// </summary>
        public bool IsAutoInstall { get => isAutoInstall; set => isAutoInstall = value; }
        /// <summary>
        /// 更新状态
        /// </summary>
        public string UpdateStatus { get => updateStatus; set => updateStatus = value; }
        /// <summary>
        /// 包下载文件名
        /// </summary>
        public string DownloadFileName { get => downloadFileName; set => downloadFileName = value; }
    }
}
