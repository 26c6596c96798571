namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// The wait time is kept as a string, in the form the helper parses as minutes:seconds.
    /// </summary>
    public class TeamChatNotifyInfo
    {
        /// <summary>
        /// 等待时长
        /// </summary>
        public string waitTime { get; set; }

        /// <summary>
        /// 用户唯一标识
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// 关闭会话时的applyId
        /// </summary>
        public string ApplyId { get; set; }
    }
}
