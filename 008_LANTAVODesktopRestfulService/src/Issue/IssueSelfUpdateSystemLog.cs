using Newtonsoft.Json;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// One event from the self-update run; typeId and typeCode name the same event in two forms.
    /// </summary>
    public class IssueSelfUpdateSystemLog
    {
        public long id { get; set; } 
        /// <summary>
        /// 问题单编号
        /// </summary>
        public long issueId { get; set; }
        /// <summary>
        /// 客户事件ID
        /// </summary>
        public string crmId { get; set; }

        /// <summary>
        /// 0 EXE安装完成 1 EXE开始安装 2 EXE退出 3 DLL比对结束 4 DLL比对开始
        /// </summary>
        public int typeId { get; set; }

        /// <summary>
        /// InstalledFinish：EXE安装完成
        ///InstalledOn：EXE开始安装 
        ///Exit：EXE退出 
        ///CompareFinish：DLL比对结束 
        ///CompareOn：DLL比对开始
        /// </summary>
        public string typeCode { get; set; }

        public string typeName { get; set; }

        /// <summary>
        /// IeUploadSystemFile=》issueSelfUpdateSystemFile.id
        /// </summary>
        public long? isusfId { get; set; }
        /// <summary>
        /// dll名称
        /// </summary>
        public string deviceName { get; set; }
        /// <summary>
        /// Converted to the local time zone when it is deserialized.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        /// <summary>
        /// 时间发生时间
        /// </summary>
        public string operationTime { get; set; }

        /// <summary>
        /// 操作者
        /// </summary>
        public string operationUser { get; set; }
        /// <summary>
        /// 操作者筆碼
        /// </summary>
        public string operationUserId { get; set; }
        /// <summary>
        /// 操作结果
        /// </summary>
        public string operationResultDes { get; set; }

        /// <summary>
        /// 操作结果枚举
        /// </summary>
        public string operationStatus { get; set; }
        /// <summary>
        /// 操作结果的显示值
        /// </summary>
        public string operationStatusDisplay { get; set; }
    }
}
