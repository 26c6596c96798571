/*
 * Describes one coupon: number, owner, rule name and type, the product line and code it applies
 * to, two descriptive texts, and three dates. All three date properties pass through
 * TimeZoneTransferConverter during JSON conversion.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;
using System;

namespace LANTAVO.Desktop.RestfulService.Promotion
{
    /// <summary>
    /// 单張優惠紅包信息
    /// </summary>
    public class CouponInfo
    {
        /// <summary>
        /// 优惠券编号
        /// </summary>
        public string CouponNo
        {
            get;
            set;
        }

        /// <summary>
        /// 用户Id
        /// </summary>
        public string UserId
        {
            get;
            set;
        }

        /// <summary>
        /// 用户姓名or工号
        /// </summary>
        public string UserFullName
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠券类型名称
        /// </summary>
        public string CouponRuleName
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠券类型
        /// </summary>
        public string CouponType
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠券适用产品线
        /// </summary>
        public string ProductLine
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠券适用产品编码
        /// </summary>
        public string ProductCode
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠券使用敘述
        /// </summary>
        public string Subject
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠券限制敘述
        /// </summary>
        public string Substandard
        {
            get;
            set;
        }

        /// <summary>
        /// 优惠券取得日期
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime? UseDate
        {
            // The only nullable date here, so a coupon without an acquisition date can hold null
            // instead of a default DateTime.
            get;
            set;
        }

        /// <summary>
        /// 优惠券使用截至日期
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime UseEndDate
        {
            // Non-nullable, like UseStartDate. When unset it holds DateTime's default value rather
            // than null, so a missing end date cannot be told apart from that default.
            get;
            set;
        }

        /// <summary>
        /// 优惠券使用起始日期
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime UseStartDate
        {
            get;
            set;
        }
    }
}
