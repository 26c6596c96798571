/*
 * Shows the custom ScpMessageBoxWindow through static overloads shaped like MessageBox.Show. Each
 * overload builds a new window, copies its arguments into the window's MB_ properties, centres it
 * on the screen or on a given owner, and lets its height follow the content. Except for the
 * modeless option, the window is then shown modally, and its bool? dialog result is turned into a
 * MessageBoxResult according to the button type. If anything on that path throws, the exception is
 * logged through LogHelper and the standard WPF MessageBox is shown instead, with buttons picked
 * from the button type, and its answer is returned.
 */
using LANTAVO.Common;
using System;
using System.Windows;
namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// Holds no state: every call creates and configures its own window, so nothing set by one call
    /// carries over to the next.
    /// </summary>
    public static class ScpMessageBox
    {
        /// <summary>
        /// 自定义消息框
        /// </summary>
        public static MessageBoxResult Show(string message, MessageBoxImage img = MessageBoxImage.Asterisk)
        {
            // The window only has an OK button here, so the only possible answer is
            // acknowledgement and OK is returned whatever ShowDialog reports, in the fallback as
            // well.
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();
                scpMessageBoxWindow.MB_TYPE = ScpMessageButtonType.Ok;
                scpMessageBoxWindow.MB_MESSAGE = message;
                // With no owner, the box is centred on the screen.
                scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                scpMessageBoxWindow.MB_Image = img;
                // SizeToContent.Height makes only the height follow the message length, while the
                // width stays as the window defines it; every overload sets this the same way.
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                // ShowDialog blocks the caller until the window is closed.
                scpMessageBoxWindow.ShowDialog();
                return MessageBoxResult.OK;
            }
            catch (Exception ex)
            {
                // This catches any failure in building or showing the custom window, logs it, and
                // still shows the message with the standard box so the text reaches the user.
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show1-1 scp message box error.", ex);
                MessageBox.Show(message);
                return MessageBoxResult.OK;
            }
        }
        public static MessageBoxResult Show(Window owner, string message, MessageBoxImage img = MessageBoxImage.Asterisk)
        {
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();
                scpMessageBoxWindow.MB_TYPE = ScpMessageButtonType.Ok;
                scpMessageBoxWindow.MB_MESSAGE = message;
                // Owner is assigned even when null. Only a non-null owner switches centring to
                // CenterOwner; with null the window keeps its own startup location.
                scpMessageBoxWindow.Owner = owner;
                if (owner != null)
                {
                    scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                scpMessageBoxWindow.MB_Image = img;
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                scpMessageBoxWindow.ShowDialog();
                return MessageBoxResult.OK;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show1-2 scp message box error.", ex);
                // The fallback uses the same owner, so the standard box also sits over that
                // window.
                MessageBox.Show(owner, message);
                return MessageBoxResult.OK;
            }
        }

        /// <summary>
        /// 自定义消息框
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="caption">消息标题</param>
        /// <param name="scpMessageButtonType">按钮类型</param>
        public static MessageBoxResult Show(string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.Asterisk, UIElement userControl = null, bool IsShowDialog = true)
        {
            // Unlike the simpler overloads, this one lets the caller choose the buttons, add a
            // UIElement to the window and choose between modal and modeless display.
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();

                scpMessageBoxWindow.MB_TYPE = scpMessageButtonType;
                scpMessageBoxWindow.MB_Title = caption;
                scpMessageBoxWindow.MB_MESSAGE = message;
                scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                scpMessageBoxWindow.MB_Image = img;
                scpMessageBoxWindow.MB_UserControl = userControl;
                // The window is also given the modal flag, so it knows how it is being shown.
                scpMessageBoxWindow.IsShowDialog = IsShowDialog;
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                bool? dialogresult;
                // The modal path waits for the answer and maps it. The modeless path returns at
                // once.
                if (IsShowDialog)
                {
                    // ContinueExit and OkCancel map true to OK and false to Cancel. YesNo and
                    // AgreeRefuse map true to Yes and false to No. For example, a YesNo box closed
                    // with DialogResult false returns No.
                    switch (scpMessageButtonType)
                    {
                        case ScpMessageButtonType.ContinueExit:
                            dialogresult = scpMessageBoxWindow.ShowDialog();
                            return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        case ScpMessageButtonType.OkCancel:
                            dialogresult = scpMessageBoxWindow.ShowDialog();
                            return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        case ScpMessageButtonType.YesNo:
                            dialogresult = scpMessageBoxWindow.ShowDialog();
                            return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                        case ScpMessageButtonType.AgreeRefuse:
                            dialogresult = scpMessageBoxWindow.ShowDialog();
                            return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                        // Any other button type still waits for the window to close but ignores
                        // its result and returns OK.
                        default:
                            scpMessageBoxWindow.ShowDialog();
                            return MessageBoxResult.OK;
                    }
                }
                else
                {
                    // Show returns before the user answers, so no choice is known yet and None is
                    // returned to signal that no answer was collected.
                    scpMessageBoxWindow.Show();
                    return MessageBoxResult.None;
                }

            }
            catch( Exception ex)
            {
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show1-3 scp message box error.", ex);
                // The fallback gives ContinueExit and OkCancel OK/Cancel buttons and YesNo gets
                // Yes/No. Every other type, AgreeRefuse included, gets a single OK button. The
                // standard box always runs modally here, even when IsShowDialog was false, and the
                // user control is not shown.
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.OkCancel:
                        return MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.YesNo:
                        return MessageBox.Show(message, caption, MessageBoxButton.YesNo);
                    default:
                        return MessageBox.Show(message, caption, MessageBoxButton.OK);
                }
            }
        }


        /// <summary>
        /// 自定义消息框--显示置顶
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="caption">消息标题</param>
        /// <param name="scpMessageButtonType">按钮类型</param>
        public static MessageBoxResult Show4(string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.Asterisk, UIElement userControl = null, bool IsShowDialog = true, bool IsTopmost = false)
        {
            // Same flow as the Show overload with caption and button type. The only addition is
            // IsTopmost, which is copied into the window's Topmost before it is shown.
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();

                scpMessageBoxWindow.MB_TYPE = scpMessageButtonType;
                scpMessageBoxWindow.MB_Title = caption;
                scpMessageBoxWindow.MB_MESSAGE = message;
                scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                scpMessageBoxWindow.MB_Image = img;
                scpMessageBoxWindow.MB_UserControl = userControl;
                // Topmost keeps the box above windows that are not topmost, in both the modal and
                // the modeless case.
                scpMessageBoxWindow.Topmost = IsTopmost;
                scpMessageBoxWindow.IsShowDialog = IsShowDialog;
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                bool? dialogresult;
                if (IsShowDialog)
                {
                    switch (scpMessageButtonType)
                    {
                        case ScpMessageButtonType.ContinueExit:
                            dialogresult = scpMessageBoxWindow.ShowDialog();
                            return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        case ScpMessageButtonType.OkCancel:
                            dialogresult = scpMessageBoxWindow.ShowDialog();
                            return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        case ScpMessageButtonType.YesNo:
                            dialogresult = scpMessageBoxWindow.ShowDialog();
                            return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                        case ScpMessageButtonType.AgreeRefuse:
                            dialogresult = scpMessageBoxWindow.ShowDialog();
                            return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                        default:
                            scpMessageBoxWindow.ShowDialog();
                            return MessageBoxResult.OK;
                    }
                }
                else
                {
                    scpMessageBoxWindow.Show();
                    return MessageBoxResult.None;
                }

            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show1-3 scp message box error.", ex);
                // The standard fallback box gets neither the topmost setting nor the user control;
                // buttons are mapped as in the overload without IsTopmost.
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.OkCancel:
                        return MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.YesNo:
                        return MessageBox.Show(message, caption, MessageBoxButton.YesNo);
                    default:
                        return MessageBox.Show(message, caption, MessageBoxButton.OK);
                }
            }
        }



        /// <summary>
        /// 自定义消息框
        /// </summary>
        public static MessageBoxResult Show(Window owner, string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.Asterisk)
        {
            // Owner-centred variant with chosen buttons. It is always modal and has no
            // user-control option.
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();

                scpMessageBoxWindow.MB_TYPE = scpMessageButtonType;
                scpMessageBoxWindow.MB_Title = caption;
                scpMessageBoxWindow.MB_MESSAGE = message;
                scpMessageBoxWindow.Owner = owner;
                if (owner != null)
                {
                    scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                scpMessageBoxWindow.MB_Image = img;
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                // The window is shown once, before the switch, so every button type shares the
                // same ShowDialog call and only the mapping of its result differs.
                bool? dialogresult = scpMessageBoxWindow.ShowDialog();
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.OkCancel:
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    // AgreeRefuse falls through to YesNo, so true gives Yes and false gives No.
                    case ScpMessageButtonType.AgreeRefuse:
                    case ScpMessageButtonType.YesNo:
                        return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                    default:
                        // Other button types return OK without looking at the dialog result.
                        return MessageBoxResult.OK;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show1-4 scp message box error.", ex);
                // The fallback passes the owner on. As in the other overloads, AgreeRefuse ends in
                // the default case and gets only an OK button.
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.OkCancel:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.YesNo:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo);
                    default:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// 自定义消息框
        /// </summary>
        public static MessageBoxResult Show2(Window owner, string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.Asterisk, UIElement userControl = null)
        {
            // Like the owner overload above, but it also places the optional userControl inside
            // the window; with null, nothing extra is set.
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();

                scpMessageBoxWindow.MB_TYPE = scpMessageButtonType;
                scpMessageBoxWindow.MB_Title = caption;
                scpMessageBoxWindow.MB_MESSAGE = message;
                scpMessageBoxWindow.Owner = owner;
                if (owner != null)
                {
                    scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                scpMessageBoxWindow.MB_Image = img;
                // Passing null here leaves the window with only its message.
                scpMessageBoxWindow.MB_UserControl = userControl;
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                bool? dialogresult = scpMessageBoxWindow.ShowDialog();
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.OkCancel:
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.AgreeRefuse:
                    case ScpMessageButtonType.YesNo:
                        return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                    default:
                        return MessageBoxResult.OK;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show2-1 scp message box error.", ex);
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.OkCancel:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.YesNo:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo);
                    default:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// 自定义消息框
        /// </summary>
        public static MessageBoxResult Show2(string message, string caption, ScpMessageButtonType scpMessageButtonType, double width = 0, double right = 0, MessageBoxImage img = MessageBoxImage.Asterisk, UIElement userControl = null)
        {
            // Screen-centred variant with its own look and optional width and button-margin
            // overrides. It is always modal.
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();

                scpMessageBoxWindow.MB_TYPE = scpMessageButtonType;
                scpMessageBoxWindow.MB_Title = caption;
                // The subtitle is set to an empty string.
                scpMessageBoxWindow.SubTitle = "";
                scpMessageBoxWindow.MB_MESSAGE = message;
                scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                scpMessageBoxWindow.MB_Image = img;
                scpMessageBoxWindow.MB_UserControl = userControl;
                // CaptionHeight, btn02's light grey background and the hidden Line01 give this
                // variant its look. These lines reach straight into members of the window, so
                // renaming or removing those members breaks this method.
                scpMessageBoxWindow.CaptionHeight = 37;
                // ColorConverter.ConvertFromString returns object, so the result is cast to Color
                // before building the brush.
                scpMessageBoxWindow.btn02.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString("#ededed")));
                scpMessageBoxWindow.Line01.Visibility = Visibility.Hidden;
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                // Zero means keep the window's own width. For example, width 480 sets Width to
                // 480, while SizeToContent.Height still fits only the height to the content.
                if (width != 0)
                {
                    scpMessageBoxWindow.Width = width;
                }
                // A non-zero right replaces MB_BtnMargin; zero keeps the window's own value.
                if (right != 0)
                {
                    scpMessageBoxWindow.MB_BtnMargin = right;
                }
                bool? dialogresult;
                // Each case calls ShowDialog itself. AgreeRefuse shares the YesNo mapping, and
                // unlisted types return OK.
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        dialogresult = scpMessageBoxWindow.ShowDialog();
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.OkCancel:
                        dialogresult = scpMessageBoxWindow.ShowDialog();
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.AgreeRefuse:
                    case ScpMessageButtonType.YesNo:
                        dialogresult = scpMessageBoxWindow.ShowDialog();
                        return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                    default:
                        scpMessageBoxWindow.ShowDialog();
                        return MessageBoxResult.OK;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show2-2 scp message box error.", ex);
                // The fallback has no owner and drops the styling, width and margin settings.
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.OkCancel:
                        return MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.YesNo:
                        return MessageBox.Show(message, caption, MessageBoxButton.YesNo);
                    default:
                        return MessageBox.Show(message, caption, MessageBoxButton.OK);
                }
            }
        }


        /// <summary>
        /// 自定义消息框
        /// </summary>
        /// <param name="isShowCountdown">是否显示倒计时</param>
        public static MessageBoxResult Show(Window owner, string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.Asterisk, bool isShowCountdown = false)
        {
            // Owner-centred variant that can turn on a countdown on the window.
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();
                // The timer is set up only when isShowCountdown is true, on the fresh window and
                // before its other properties are assigned.
                if (isShowCountdown)
                {
                    scpMessageBoxWindow.SetContorlTimer(20, 1);
                }
                scpMessageBoxWindow.MB_TYPE = scpMessageButtonType;
                scpMessageBoxWindow.MB_Title = caption;
                scpMessageBoxWindow.MB_MESSAGE = message;
                scpMessageBoxWindow.Owner = owner;
                if (owner != null)
                {
                    scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                scpMessageBoxWindow.MB_Image = img;
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                bool? dialogresult = scpMessageBoxWindow.ShowDialog();
                // Result mapping is the same as in the other owner overloads.
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.OkCancel:
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.AgreeRefuse:
                    case ScpMessageButtonType.YesNo:
                        return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                    default:
                        return MessageBoxResult.OK;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show1-5 scp message box error.", ex);
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.OkCancel:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.YesNo:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo);
                    default:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// 自定义消息框
        /// </summary>
        /// <param name="continueFlag">继续按钮内容是否为继续</param>
        public static MessageBoxResult Show3(Window owner, string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.Asterisk, string continueFlag = "1")
        {
            // Owner-centred variant that also passes continueFlag to the window.
            try
            {
                ScpMessageBoxWindow scpMessageBoxWindow = new ScpMessageBoxWindow();
                // continueFlag is handed over unchanged, ahead of MB_TYPE. This method itself
                // neither reads nor checks it.
                scpMessageBoxWindow.MB_ContinueFlag = continueFlag;
                scpMessageBoxWindow.MB_TYPE = scpMessageButtonType;
                scpMessageBoxWindow.MB_Title = caption;
                scpMessageBoxWindow.MB_MESSAGE = message;
                scpMessageBoxWindow.Owner = owner;
                if (owner != null)
                {
                    scpMessageBoxWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                scpMessageBoxWindow.MB_Image = img;
                scpMessageBoxWindow.SizeToContent = SizeToContent.Height;
                // The modal result is mapped below in the same way as in the other owner
                // overloads.
                bool? dialogresult = scpMessageBoxWindow.ShowDialog();
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.OkCancel:
                        return dialogresult.Value ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                    case ScpMessageButtonType.AgreeRefuse:
                    case ScpMessageButtonType.YesNo:
                        return dialogresult.Value ? MessageBoxResult.Yes : MessageBoxResult.No;
                    default:
                        return MessageBoxResult.OK;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ScpMessageBoxWindow", "show3 scp message box error.", ex);
                // The fallback ignores continueFlag and shows standard buttons.
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.OkCancel:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                    case ScpMessageButtonType.YesNo:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo);
                    default:
                        return MessageBox.Show(owner, message, caption, MessageBoxButton.OK);
                }
            }
        }

    }
}
