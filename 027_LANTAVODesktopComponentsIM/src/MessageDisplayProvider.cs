/*
 * Chooses the WPF control that shows one message. GetControl serves the live chat window and picks
 * left or right controls by message direction. GetRecordControl serves history views and uses one
 * control per type. Both return null for display types they don't handle, so callers must allow
 * for that.
 */
using LANTAVO.Desktop.MessageCenter;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    public class MessageDisplayProvider
    {
        /// <summary>
        /// 聊天窗口获得控件
        /// </summary>
        public static UserControl GetControl(DisplayMessageModel model,bool isRecord,UserChatRecord userChat,bool isShowAiSearch=false)
        {
            // Plain text and image messages are split by direction. A sent message
            // (DisplayType.Sended) gets the right-hand control, and any other direction gets the
            // left-hand one.
            switch (model.MessageDisplayType)
            {
                case MessageDisplayType.PlainText:
                    if (model.DisplayType == DisplayType.Sended)
                    {
                        // Only the text controls get the isShowAiSearch flag.
                        return new TextMessageControlR(model, userChat,isShowAiSearch);
                    }
                    else
                    {
                        return new TextMessageControlL(model, userChat,isShowAiSearch);
                    }
                case MessageDisplayType.System:
                    return new SystemMessageControl(model);
                case MessageDisplayType.Image:
                    if (model.DisplayType == DisplayType.Sended)
                    {
                        // isRecord reaches only the sent-image control. The received-image control
                        // never sees it.
                        return new ImageMessageControlR(model, isRecord, userChat);
                    }
                    else
                    {
                        return new ImageMessageControlL(model, userChat);
                    }
                // Robot replies use one control whatever their direction.
                case MessageDisplayType.RobotText:
                    return new RobotTextMessageControl(model,userChat);
                default:
                    return null;
            }
        }


        /// <summary>
        /// 历史聊天记录获得控件
        /// </summary>
        public static UserControl GetRecordControl(DisplayMessageModel model)
        {
            // History views make no left or right split. Plain and robot text share
            // TextMessageControl, and no user chat record is passed.
            switch (model.MessageDisplayType)
            {
                case MessageDisplayType.PlainText:
                    return new TextMessageControl(model);
                case MessageDisplayType.RobotText:
                    return new TextMessageControl(model);
                case MessageDisplayType.System:
                    return new SystemMessageControl(model);
                case MessageDisplayType.Image:
                    return new ImageMessageControl(model);
                default:
                    return null;
            }
        }
    }
}
