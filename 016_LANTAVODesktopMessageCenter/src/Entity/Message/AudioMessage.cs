/*
 * Carries a voice-chat message: a MessageBase bound to a session id, plus the audio id, room id
 * and AudioMessageType that AudioMessageHandle switches on.
 */
using LANTAVO.Desktop.MessageCenter.Entity.Message;

namespace LANTAVO.Desktop.MessageCenter.Entity.Message
{
    /// <summary>
    /// 语音消息内容
    /// </summary>
    public class AudioMessage : MessageBase
    {

        /// <summary>
        /// 构造方法，需指定一个会话编号
        /// </summary>
        /// <param name="sessionId">会话编号</param>
        public AudioMessage(string sessionId) : base(sessionId) { }

        public string AudioId { get; set; }

        public string RoomId { get; set; }
        public AudioMessageType AudioMessageType { get; set; }
    }
}
