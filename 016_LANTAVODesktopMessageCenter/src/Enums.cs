/*
 * Holds the shared enums for chat requests, service states, message display, sources, read status
 * and remote-control commands. Json.NET is imported only so that MessageStatus can be serialized
 * by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Values are set explicitly, so reordering members keeps each one's number.
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// 消息发送
        /// </summary>
        Message = 0,
        /// <summary>
        /// 消息回执
        /// </summary>
        Receipt = 1,
        /// <summary>
        /// 消息提示输入
        /// </summary>
        Status = 2,
        /// <summary>
        /// 普通消息，需要消息回执
        /// </summary>
        None = 3

    }

    /// <summary>
    /// The numbers run from 0 to 12 without gaps and are fixed, so a new state should take the next
    /// free number.
    /// </summary>
    public enum TextServiceStatus
    {
        Robot = 0,
        WaitApply = 1,
        Apply = 2,
        Waiting = 3,
        Takeover = 4,
        End = 5,
        Info = 6,
        Transfer = 7,
        CancelTransfer = 8,
        ApproveTransfer = 9,

        ExistIssue = 10,

        Error = 11,

        ApplyByStaff = 12
    }

    public enum IqMessageStyle
    {
        Send = 0,
        Display = 1,
        All = 2
    }

    public enum SourceType
    {
        /// <summary>
        /// 发给SCP的文件信息
        /// </summary>
        LANTAVO = 0,

        /// <summary>
        /// 系统显示类小心
        /// </summary>
        System = 1,

        /// <summary>
        /// 发送给H5的文字消息
        /// </summary>
        SIM = 2
    }

    /// <summary>
    /// StringEnumConverter makes Json.NET write and read a MessageStatus as its member name rather
    /// than as a number, so renaming a member changes the JSON text.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MessageStatus
    {
        Unread = 0,
        Readed = 1,
        Withdraw = 2,
        Unarrive = 3,
        Arrived = 4,
        FilterRead = 5
    }
    /// <summary>
    /// No values are given, so each number follows declaration order from 0 to 6, and inserting a
    /// member shifts every later number.
    /// </summary>
    public enum RemoteCommand
    {
        NeedSupport = 0,
        ControlRequest = 1,
        TakeoverRequest = 2,
        RequestRefused = 3,
        RequestAccepted = 4,
        RequestDisconnect = 5,
        NoBody = 6
    }
}
