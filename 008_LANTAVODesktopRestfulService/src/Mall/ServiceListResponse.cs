using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// MyServiceListForU的值
    /// </summary>
    public class ServiceListResponse : ResponseBase
    {
        /// <summary>
        /// 得到或设置MyServiceListForU的值 
        /// </summary>
        public List<MyService> MyServiceList { get; set; }
    }
}
