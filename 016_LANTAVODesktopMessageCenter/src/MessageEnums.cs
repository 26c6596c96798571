/*
 * Declares the shared message enums: the display direction, the steps of a document request and
 * transfer, and ESMessageType, the message category that handlers put on display and broadcast
 * event args.
 */
namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 消息显示类型
    /// </summary>
    public enum DisplayType
    {
        Received,
        Sended
    }

    /// <summary>
    /// 文档消息类型
    /// </summary>
    public enum DocMessageType
    {
        Request,
        RequestAccepted,
        RequestRefused,
        SendSuccess,
        SendCancel,
        ReceiveReply,
        Upload
    }

    /// <summary>
    /// 消息类型
    /// </summary>
    public enum ESMessageType
    {
        Chat,
        Remote,
        Document,
        Image,
        TextService,
        Announcement,
        Audio,
        IssuePush,
        agreed_date,
        DmpPlan
    }
}
