/*
 * Response for the product language call, wrapping a list of ServiceLanguageInfo.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.ServiceLanguage
{
    /// <summary>
    /// 服务区域-语言结果
    /// </summary>
    public class ServiceLanguageResponse : ResponseBase
    {
        #region 构造函数
        /// <summary>
        /// 初始化构造函数
        /// </summary>
        public ServiceLanguageResponse()
        {
            // Allocated in the constructor, so the list is empty rather than null until filled.
            ServiceLanguageInfoList = new List<ServiceLanguageInfo>();
        }
        #endregion

        /// <summary>
        /// 产品语言信息集合
        /// </summary>
        public List<ServiceLanguageInfo> ServiceLanguageInfoList { get; set; }
    }
}
