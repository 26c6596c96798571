using System;
using System.Collections.Generic;
using LANTAVO.Desktop.Communication.DataContract;
using LANTAVO.Desktop.Communication.MessageProcessor;

using LANTAVO.Desktop.Core.Communication;

namespace LANTAVO.Desktop.Communication
{
    public interface ICommunicationCenter
    {
        void Init();

        /// <summary>
        /// 监听消息
        /// </summary>
        void Listen(String userId, IMessageProcesser processsor);

        void Listen(IMessageProcesser processsor);

        void StopListen();

        void Close();

        void Subscribe(string topic, IMessageProcesser processsor);

        void Send(String message, Dictionary<String, String> headers, String destination);

        void SendToUser(String message, Dictionary<String, String> headers, String userId);

        void SendToUser(String destination,String message, Dictionary<String, String> headers, String userId);
    }
}
