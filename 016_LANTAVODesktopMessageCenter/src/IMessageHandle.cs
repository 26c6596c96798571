using LANTAVO.Desktop.MessageCenter.Entity.Message;
using System;



namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 消息处理器接口
    /// </summary>
    public interface IMessageHandle
    {
        /// <summary>
        /// 处理消息前处理事件-过滤/通知结合事件处理
        /// </summary>
        event EventHandler<BeforeHandleEventArgs> BeforeHandle;

        /// <summary>
        /// 对请求的回应事件
        /// </summary>
        event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        /// <summary>
        /// 处理消息广播消息需要处理的事件
        /// </summary>
        event EventHandler<IqMessageEventArgs> OnIqMessage;

        /// <summary>
        /// 处理消息通知事件
        /// </summary>
        event EventHandler<MessageDisplayedEventArgs> OnMessage;

        /// <summary>
        /// 特殊类型处理处理事件
        /// </summary>
        event EventHandler<SpecialEventArgs> SpecialHandle;

        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="messageData"></param>
        void Handle(string messageData);
    }
}
