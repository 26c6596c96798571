/*
 * Response for the region list call, wrapping ServiceRegionInfo entries.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ServiceRegion
{
    /// <summary>
    /// 服务区域结果
    /// </summary>
    public class ServiceRegionResponse : ResponseBase
    {
        #region 构造函数
        /// <summary>
        /// 初始化构造函数
        /// </summary>
        public ServiceRegionResponse()
        {
            // Starts as an empty list instead of null, the same as ServiceLanguageResponse.
            ServiceRegionInfoList = new List<ServiceRegionInfo>();
        }
        #endregion

        /// <summary>
        /// 获取或设置服务区域列表
        /// </summary>
        public List<ServiceRegionInfo> ServiceRegionInfoList { get; set; }
    }
}
