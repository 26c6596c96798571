/*
 * Response model for the activity list call, carrying a user id and a list of ActivateDetailInfo
 * entries. Both are auto-properties with no default, so the list is null unless set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.Promotion
{
    /// <summary>
    /// 运营活动列表信息结果值
    /// </summary>
    public class ActivateListResponse : ResponseBase
    {
        /// <summary>
        /// 用户Id
        /// </summary>
        public string UserId
        {
            get;
            set;
        }

        /// <summary>
        /// 运营活动列表明细
        /// </summary>
        public List<ActivateDetailInfo> ActivateDetails
        {
            get;
            set;
        }
    }
}
