using System;

namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 知识相关操作日志
    /// </summary>
    public class KbOperateLog
    {
        #region  搜索产品相关
        /// <summary>
        /// One model serves several kb events. Fields that do not apply to an event stay null.
        /// </summary>
        public string productCode { get; set; }
        #endregion

        #region  点击知识相关
        /// <summary>
        /// 检索点击  BEST
        /// </summary>
        public string source { get; set; }
        /// <summary>
        /// 知识点击：类别
        /// </summary>
        public string classification { get; set; }
        /// <summary>
        /// 知识点击：知识id
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 知识点击：知识页面评价内容
        /// </summary>
        public string comment_content { get; set; }
        /// <summary>
        /// Only the userId set by the caller identifies the user.
        /// </summary>
        public string userId { get; set; }
        #endregion

        #region  知识BEST基本信息相关
        /// <summary>
        /// 知识BEST基本信息：是否有帮助 1：有帮助；0：没有帮助
        /// </summary>
        public string helpful { get; set; }
        #endregion

        #region  AppStore关键字记录
        /// <summary>
        /// 关键字主键Id
        /// </summary>
        public string kbId { get; set; }
        #endregion

        #region  语音日志相关 
        /// <summary>
        /// 服务器
        /// </summary>
        public string area { get; set; }

        /// <summary>
        /// 值：zh-CN/en-US
        /// </summary>
        public string language { get; set; }
        #endregion

        /// <summary>
        /// Int64, like the sid fields in the other models.
        /// </summary>
        public Int64 sid { get; set; }
    }
}
