namespace LANTAVO.Desktop.RestfulService.Announcement
{
    /// <summary>
    /// 讯息操作回调--记录使用者阅读记录
    /// </summary>
    public class AnnReadLogResponse
    {
        
        /// <summary>
        /// Fields not set by SetAnnouncementRead, such as CustomerCode, CustomerName and Id, keep
        /// their defaults: null strings and 0.
        /// </summary>
        public AnnReadLogResponse()
        {
            
        }

        /// <summary>
        /// 公告或广告ID
        /// </summary>                
        public string AnnId { get; set; }
        
        /// <summary>
        /// 访问企业名
        /// </summary>                
        public string CustomerCode { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>                
        public string CustomerName { get; set; }
        
        /// <summary>
        /// 客户服务代码
        /// </summary>                
        public string CustomerServiceCode { get; set; }
        
        /// <summary>
        /// 该条记录的唯一标识        
        /// </summary>                
        public int Id { get; set; }
        
        /// <summary>
        /// 访问人 账号
        /// </summary>                
        public string UserId { get; set; }

        /// <summary>
        /// 访问人姓名
        /// </summary>                
        public string UserName { get; set; }
        
        /// <summary>
        /// 访问终端ID
        /// </summary>                
        public string DeviceId { get; set; }
        
        /// <summary>
        /// 服务区域
        /// </summary> 
        public string ServiceRegion { get; set; }
    }
}
