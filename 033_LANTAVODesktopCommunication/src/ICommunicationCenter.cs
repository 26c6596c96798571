/*
 * Messaging hub contract: initialize, listen for a given user or in general, subscribe processors
 * to topics, close, and send string messages with header dictionaries to a destination or a user.
 */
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
        void Listen(String userId, IMessageProcesser processor);

        void Listen(IMessageProcesser processor);

        void StopListen();

        void Close();

        void Subscribe(string topic, IMessageProcesser processor);

        void Send(String message, Dictionary<String, String> headers, String destination);

        /// <summary>
        /// RemoteMessageProcesser sends every JSON reply through this overload. It passes the
        /// peer's source id as userId and the dictionary built by CreateHeaders.
        /// </summary>
        void SendToUser(String message, Dictionary<String, String> headers, String userId);

        void SendToUser(String destination,String message, Dictionary<String, String> headers, String userId);
    }
}
