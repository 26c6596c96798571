#region using
using System;
using LANTAVO.Desktop.Components.IM.Chat;
using System.Windows.Controls;
#endregion

namespace LANTAVO.Desktop.Components.IM
{
    #region 一对一、多人聊天时的CES、消息撤销和聊天记录相关功能
    /// <summary>
    ///各模块通用type值:有关通用type值具体参看wiki文档
    /// </summary>
    public enum MessageDisplayType
    {
        /// <summary>
        /// 纯文本消息
        /// </summary>
        PlainText = 0,

        /// <summary>
        /// 系统事件通知
        /// </summary>
        System = 1,

        /// <summary>
        /// 图片消息
        /// </summary>
        Image = 2,

        /// <summary>
        /// 机器人类型纯文本信息
        /// </summary>
        RobotText = 3
    }

    /// <summary>
    /// 支持消息撤销、消息发送和AI帮你搜
    /// </summary>
    public interface ISupportDisplay
    {
        /// <summary>
        /// 消息撤销
        /// </summary>
        event EventHandler<WithdrawedEventArgs> Withdrawed;

        /// <summary>
        /// 消息已发送
        /// </summary>
        event EventHandler<MessageSendedEventArgs> MessageSended;

        /// <summary>
        /// AI帮你搜
        /// </summary>
        event EventHandler<AiSearchEventArgs> AiSearch;
    }
    #endregion

    /// <summary>
    /// 用于记录发送消息时间的接口
    /// </summary>
    internal interface ISupportSendTime
    {
        /// <summary>
        /// 记录发送消息时间
        /// </summary>
        DateTime CurrentSendTime
        {
            // Get-only, so callers can read the send time but not set it. Implementers decide when
            // it changes.
            get;
        }
    }



    /// <summary>
    /// 可以标星的接口
    /// </summary>
    internal interface ISupportStarRecord
    {
        /// <summary>
        /// 标星发生改变
        /// </summary>
        event EventHandler<MessageStarRecordEventArgs> StarCheckEvent;

        /// <summary>
        /// 标星取消
        /// </summary>
        event EventHandler<MessageStarRecordEventArgs> StarUnCheckEvent;
    }

    /// <summary>
    /// 可被点击进行刷新操作的接口:现目前用作员工刷新服务管理界面
    /// </summary>
    public interface ISupportRefreshContent
    {
        /// <summary>
        /// 刷新content及其子元素
        /// </summary>
        /// <param name="param">传入参数</param>
        void Refresh(object param);

        /// <summary>
        /// 刷新content及其子元素
        /// </summary>
        /// <param name="param">传入参数</param>
        /// <param name="param2">传入参数2</param>
        void Refresh(object param, object param2);
    }

    #region 各类tabitem上可操作的相关接口
    /// <summary>
    /// 可作为TabItem内容的接口
    /// </summary>
    public interface ISupportTabContent
    {
        /// <summary>
        /// 是否最新的会话(文本服务),具体指ConversationControl
        /// </summary>
        bool IsTextService { get; set; }

        /// <summary>
        /// 关闭该tab表头上的控件时触发的相关操作（只有>=两个控件需要关闭时触发）
        /// 会在CloseControl()方法之前触发
        /// 一般操作为关闭服务，发送相应的通知消息等.
        /// </summary>
        event EventHandler<ClosingEventArgs> ControlClosing;

        /// <summary>
        /// 在结束对话(关闭Tabitem之前触发),
        /// 内为提示信息操作:返回true关闭窗口,否则不关闭窗口。
        /// 点击表头关闭,如果有多个用户需要弹出提示，如果只有一个用户直接关闭.
        /// </summary>
        bool CloseControl();

        /// <summary>
        /// 关闭该tab表头上的控件时触发的相关操作（只有两个控件需要关闭时触发）
        /// 方法会在CloseControl()方法之前触发
        /// 一般操作为关闭服务，发送相应的通知消息等.
        /// </summary>
        void CloseWithoutTip(bool needSendMsg = true);

        /// <summary>
        /// 更新控件的多语言显示
        /// </summary>
        void ReloadMultiLanguage();
    }
    #endregion

    /// <summary>
    /// 文本服务合约变更类型
    /// </summary>
    public enum TextServiceContractChangeType
    {
        /// <summary>
        /// Explicit values keep each member's number fixed if members are reordered or inserted.
        /// None is 0, so an unassigned field of this type reads as None.
        /// </summary>
        None = 0,
        NonTextChange = 1,
        TeamOwnerChange = 2,
        /// <summary>
        /// The name is used as it stands. Renaming a member changes what ToString and Enum.Parse
        /// see, while its number stays the same.
        /// </summary>
        OwnerStaffChagne = 3,
        Error = 4,
        OwnerStaffSettingWrong = 5
    }

    /// <summary>
    /// 远程协助使用方
    /// </summary>
    public enum VNCUseMode
    {
        /// <summary>
        /// Customer is 0, so an unassigned VNCUseMode reads as Customer rather than Staff.
        /// </summary>
        Customer = 0,
        Staff = 1
    }
}
