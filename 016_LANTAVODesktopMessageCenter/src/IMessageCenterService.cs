using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter.Entity.Message;
using System;
namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Enum values follow declaration order; NONE is 0 and is the default.
    /// </summary>
    public enum ChatSourceType
    {
        /// <summary>
        /// 未知来源
        /// </summary>
        NONE,
        /// <summary>
        /// 机器人文本
        /// </summary>
        ROBOT_TEXT,
        /// <summary>
        /// 多对多文本
        /// </summary>
        GROUP_TEXT,
        /// <summary>
        /// 一对一文本
        /// </summary>
        EXCLUSIVE_TEXT,
        /// <summary>
        /// 微信文本
        /// </summary>
        WEIXIN,
        /// <summary>
        /// Web文本
        /// </summary>
        WEB_TEXT,
        /// <summary>
        /// Mis远程
        /// </summary>
        MIS_REMOTE
    }
    /// <summary>
    /// 消息中心服务接口
    /// </summary>
    public interface IMessageCenterService
    {
        /// <summary>
        /// 远程协助请求收到请求通知
        /// </summary>
        event EventHandler<ConfirmRequestEventArgs> RemoteConfirmRequest;

        /// <summary>
        /// 消息中心服务处理接收到的消息前事件，仅在提供的事件订阅者中有作用
        /// </summary>
        event EventHandler<BeforeHandleEventArgs> BeforeHandle;

        /// <summary>
        /// 文本服务消息通知
        /// </summary>
        event EventHandler<MessageDisplayedEventArgs> TextServiceMessageDisplayed;
        
        /// <summary>
        /// 消息通知
        /// </summary>
        event EventHandler<MessageDisplayedEventArgs> MessageDisplayed;

        /// <summary>
        /// 消息接受通知
        /// </summary>
        event EventHandler<MessageDisplayedEventArgs> ReceiptMessageDisplayed;

        /// <summary>
        /// 收到的状态回复消息
        /// </summary>
        event EventHandler<StatusMessageEventArgs> StatusMessageReceived;
        /// <summary>
        /// 消息中心新版本系统公告
        /// </summary>
        event EventHandler<MessageDisplayedEventArgs> AnnouncementMessageDisplayed;

        /// <summary>
        /// Raised with IsAudio set; subscribers must fill in Confirmed and, for an accepted call,
        /// Dispatcher.
        /// </summary>
        event EventHandler<ConfirmRequestEventArgs> AudioConfirmRequest;

        /// <summary>
        /// 议题推送消息通知
        /// </summary>
        event EventHandler<MessageDisplayedEventArgs> IssuePushMessageDisplayed;

        /// <summary>
        /// DMP通知消息通知
        /// </summary>
        event EventHandler<MessageDisplayedEventArgs> DmpPlanMessageDisplayed;

        /// <summary>
        /// 特殊类型处理处理事件
        /// </summary>
        event EventHandler<SpecialEventArgs> SpecialHandle;

        /// <summary>
        /// 网络状态<联网>
        /// </summary>
        event EventHandler StatusOnLine;

        /// <summary>
        /// 网络状态<断网>
        /// </summary>
        event EventHandler StatusOffLine;

        /// <summary>
        /// 网络状态<自动重连>
        /// </summary>
        event EventHandler StatusAutoReconnect;

        /// <summary>
        /// Raised when the session is refused because of concurrent logins.
        /// </summary>
        event EventHandler ConnectionLimit; //并发登录限制

        //服务重起标志
        bool IsReConnect { get; set; }


        /// <summary>
        /// 最后连接时间
        /// </summary>
        DateTime ConnectionTime { get; set; }

        /// <summary>
        /// 重启
        /// </summary>
        void Restart();

        /// <summary>
        /// 是否上线
        /// </summary>
        bool IsOnline { get; }

        
        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="session"></param>
        /// <param name="resourceKey"></param>
        /// <param name="priority">优先级</param>
        bool Connect(UserSession session, string resourceKey, int priority, ChatLogInfo logInfo = null);

        /// <summary>
        /// 异步连接
        /// </summary>
        /// <param name="session"></param>
        /// <param name="resourceKey"></param>
        /// <param name="priority">优先级</param>
        /// <param name="logInfo">记录服务信息</param>
        void AsyncConnect(UserSession session, string resourceKey, int priority, ChatLogInfo logInfo = null);

        /// <summary>
        /// 断开连接
        /// </summary>
        void DisConnect();


        /// <summary>
        /// 是否存在远程窗口
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool IsExistRemoteWindow(string id=null);

        /// <summary>
        /// 断开远程连接
        /// </summary>
        /// <param name="id"></param>
        void RemoteDisConnect(string id=null);

        /// <summary>
        /// 检查并创建用户，当用户不存在时
        /// </summary>
        /// <param name="entity"></param>
        void CheckAndCreateUser(UserEntity entity);

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type">是否需要发送消息对应的类型</param>
        /// <param name="needReconnection">是否需要连接， 远程指令时不需要重新监测连接状态</param>
        /// <param name="isBroadcast">是否为广播消息</param>
        bool SendMessage(MessageBase msg, ESMessageType type, RequestType requestType, bool needReconnection = true, bool isBroadcast = false);

        /// <summary>
        /// 发送状态回复消息(已读、获取)
        /// </summary>
        /// <param name="messageData"></param>
        bool SendStatusReceipt(StatusMessage messageData);

        /// <summary>
        /// 处理消息记录
        /// </summary>
        /// <param name="content"></param>
        void HandleMessageRecord(string content, ESMessageType eSMessageType);
    }
}
