/*
 * Handles one incoming text-service message given as JSON. It deserializes a TextServiceMessage,
 * raises BeforeHandle so subscribers can cancel it, and otherwise raises OnMessage as a received
 * TextService message. A cancelled message is only written to the operation log, and nothing is
 * sent back.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter.Entity.Message;
using System;
using System.Linq;
using System.Text;
namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 文本消息业务处理类
    /// </summary>
    internal class TextServiceMessageHandle : IMessageHandle
    {

        #region 业务处理事件

        /// <summary>
        /// 对请求的回应事件
        /// </summary>
        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        #endregion

        /// <summary>
        /// 处理消息广播消息需要处理的事件
        /// </summary>
        public event EventHandler<IqMessageEventArgs> OnIqMessage;

        #region 消息通知事件

        /// <summary>
        /// 消息通知事件
        /// </summary>
        public event EventHandler<MessageDisplayedEventArgs> OnMessage;

        #endregion
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;//文本客服消息接收前处理事件处理程序
        /// <summary>
        /// 特殊类型处理处理事件
        /// </summary>
        public event EventHandler<SpecialEventArgs> SpecialHandle;
        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="messageData"></param>
        public void Handle(string messageData)
        {
            var msgData = JsonHelper.DeserializeJsonToObject<TextServiceMessage>(messageData);
            // BeforeHandle subscribers share these args and may set IsCancel and CancelReason.
            BeforeHandleEventArgs eventArgs = new BeforeHandleEventArgs(msgData);//处理后事件参数

            //触发消息处理前事件
            if (BeforeHandle != null)
            {
                BeforeHandle(this, eventArgs);
            }

            //优先级 最小通知型 > 如下处理 > 最大：过滤型
            if (eventArgs.IsCancel == true) //固华通知型和过滤型
            {
                // The log entry holds the message id, then the cancel reason on its own line;
                // unlike the audio handler it does not record the sender.
                StringBuilder eventArgsLog = new StringBuilder("Filter TextService message id:");
                eventArgsLog.Append(msgData.MessageId);
                eventArgsLog.AppendLine(" handle cancel.");
                eventArgsLog.Append(eventArgs.CancelReason);
                LogHelper.OperationLog("FilteredMessage", eventArgsLog.ToString());
                return;
            }

            // With no OnMessage subscriber, a message that passed the filter is dropped without
            // any log entry.
            if (OnMessage != null)
            {
                OnMessage(this, new MessageDisplayedEventArgs { DisplayType = DisplayType.Received, ESMessageType = ESMessageType.TextService, Message = msgData });
            }

        }
    }
}
