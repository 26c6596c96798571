/*
 * Response describing a user's service staff situation: group service flags, an e-learning name,
 * two staff user records and short-term service details. ShortTermServiceInfo and StaffUserInfo
 * are plain holders used by it. The short-term start and end times pass through
 * TimeZoneTransferConverter with no format argument. Because they are non-nullable DateTime, they
 * stay DateTime.MinValue when absent.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;
using System;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public class ServiceStaffGetResponse : ResponseBase
    {
        /// <summary>
        /// 有服务群
        /// </summary>
        public bool HasOwnerService { get; set; }

        /// <summary>
        /// 有文本群服务
        /// </summary>
        public bool HasTextService { get; set; }

        /// <summary>
        /// 文本群是否有机器人服务
        /// </summary>
        public bool HasRobotTextService { get; set; }

        /// <summary>
        /// E-Learning 名称
        /// </summary>
        public string ELearningName { get; set; }

        /// <summary>
        /// OriginalStaffUserInfo and StaffUserInfo share one type, and nothing here keeps them in
        /// step.
        /// </summary>
        public StaffUserInfo OriginalStaffUserInfo { get; set; }

        public StaffUserInfo StaffUserInfo { get; set; }

        /// <summary>
        /// 短期人员信息
        /// </summary>
        public ShortTermServiceInfo ShortTermServiceInfo { get; set; }
    }

    /// <summary>
    /// 短期人员信息
    /// </summary>
    public class ShortTermServiceInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ShortTermServiceInfo() { }

        /// <summary>
        /// When reading, Json.NET matches member names case-insensitively by default, so this
        /// lowercase name still binds. When writing, the name is emitted exactly as declared.
        /// </summary>
        public bool hasShortTermService { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 截至时间
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime EndTime { get; set; }
    }

    public class StaffUserInfo
    {
        public string UserId { get; set; }
        public string FullName { get; set; }

        public string WorkNo { get; set; }
        public string ItCode { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string Department { get; set; }
    }
}
