/*
 * Declares the data types for a streamed chat reply: progress arguments that carry reply text and
 * a first-chunk flag, a stream event made of string fields, and an error record with a message and
 * an integer code. The partial control declaration adds no members here.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IM 文本服务控件
    /// </summary>
    public partial class TextServiceChatControl : UserControl
    {
    }

    /// <summary>
    /// 进度变更参数
    /// </summary>
    public class MyProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 进度信息
        /// </summary>
        public string Answer { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public string MessageBase { get; set; }
        /// <summary>
        /// The false initializer only matters for object initializers, because the constructor
        /// always overwrites it with isFirst.
        /// </summary>
        public bool IsFirst { get; set; } = false;
        public MyProgressChangedEventArgs(string answer, bool isFirst)
        {
            this.Answer = answer;
            this.IsFirst = isFirst;
        }
    }

    /// <summary>
    /// 流事件对象
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Every field, including Status, is kept as raw text with no parsing or validation.
        /// </summary>
        public string Action { get; set; }

        public string BlockId { get; set; }

        public string Message { get; set; }

        public string MessageSource { get; set; }

        public string NodeId { get; set; }

        public string SessionId { get; set; }

        public string Status { get; set; }
    }

    /// <summary>
    /// 错误返回对象
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode { get; set; }
    }
}
