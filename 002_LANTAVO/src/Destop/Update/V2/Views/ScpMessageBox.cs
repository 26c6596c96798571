/*
 * Static Show overloads that display the custom ScpMessageBoxWindow as a modal dialog and turn its
 * result into a MessageBoxResult. If anything in the custom path throws, they fall back to the
 * system MessageBox. Each overload sets MB_TYPE before MB_MESSAGE, because the message setter
 * decides where to put the text based on the button type already set. The countdown overload also
 * sets MB_Countdown before MB_TYPE so the Yes caption gets its count. A true dialog result maps to
 * OK or Yes and false to Cancel or No, while the Ok-only forms always return OK.
 * ScpMessageButtonContext holds the two button captions and raises a change notification on each
 * assignment.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Update.V2.Command;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using LANTAVO.Desktop.Update.V2;

namespace LANTAVO.Destop.Update.V2.Views
{
    public static class ScpMessageBox
    {
        /// <summary>
        /// Shows a one-button box centered on screen. With the Ok type, the message goes to txtNum,
        /// or for -1 the ScpMessageBoxMsg resource text is shown instead.
        /// </summary>
        public static MessageBoxResult Show(string message, MessageBoxImage img = MessageBoxImage.None)
        {
            MessageBoxResult rst;
            try
            {
                ScpMessageBoxWindow ScpMsgBox = new ScpMessageBoxWindow();
                ScpMsgBox.MB_TYPE = ScpMessageButtonType.Ok;
                ScpMsgBox.MB_MESSAGE = message;
                ScpMsgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                ScpMsgBox.MB_Image = img;
                ScpMsgBox.ShowDialog();
                // The only visible button here is btn02, and it sets DialogResult to false, so the
                // result is fixed to OK instead of being read from ShowDialog.
                rst = MessageBoxResult.OK;

            }
            catch
            {
                // Any exception while building or showing the custom window falls back to the
                // standard box with the same text.
                MessageBox.Show(message);
                rst = MessageBoxResult.OK;
            }
            return rst;
        }
        /// <summary>
        /// Same as the first overload but owned by owner; centering on the owner applies only when
        /// an owner is given, otherwise the window keeps its default start location.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string message, MessageBoxImage img = MessageBoxImage.None)
        {
            MessageBoxResult rst;
            try
            {
                ScpMessageBoxWindow ScpMsgBox = new ScpMessageBoxWindow();
                ScpMsgBox.MB_TYPE = ScpMessageButtonType.Ok;
                ScpMsgBox.MB_MESSAGE = message;
                ScpMsgBox.Owner = owner;
                if (owner != null)
                {
                    ScpMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                ScpMsgBox.MB_Image = img;
                ScpMsgBox.ShowDialog();
                rst = MessageBoxResult.OK;

            }
            catch
            {
                // The fallback keeps the same owner so the standard box stays attached to it.
                MessageBox.Show(owner,message);
                rst = MessageBoxResult.OK;
            }
            return rst;
        }
        /// <summary>
        /// Two-button form with a caption. ContinueExit, OkCancel and YesNo read the dialog result,
        /// and any other type shows a one-button box and returns OK.
        /// </summary>
        public static MessageBoxResult Show(string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.None)
        {
            MessageBoxResult rst;
            try
            {
                ScpMessageBoxWindow ScpMsgBox = new ScpMessageBoxWindow();
                ScpMsgBox.MB_TYPE = scpMessageButtonType;
                ScpMsgBox.MB_Title = caption;
                ScpMsgBox.MB_MESSAGE = message;
                ScpMsgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                ScpMsgBox.MB_Image = img;
               
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        {
                            // ContinueExit shares OkCancel's mapping: btn01 sets DialogResult
                            // true, giving OK, and btn02 gives Cancel.
                            rst = (bool)ScpMsgBox.ShowDialog() ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        }
                        break;
                    case ScpMessageButtonType.OkCancel:
                        {
                            rst = (bool)ScpMsgBox.ShowDialog() ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        }
                        break;
                    case ScpMessageButtonType.YesNo:
                        {
                            rst = (bool)ScpMsgBox.ShowDialog() ? MessageBoxResult.Yes : MessageBoxResult.No;
                        }
                        break;
                    default:
                        {
                            ScpMsgBox.ShowDialog();
                            rst = MessageBoxResult.OK;
                        }
                        break;
                }

            }
            catch
            {
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        {
                            // The standard box has no Continue/Exit buttons, so ContinueExit is
                            // offered as OK/Cancel.
                            rst = MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                        }
                        break;
                    case ScpMessageButtonType.OkCancel:
                        {
                            rst = MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                        }
                        break;
                    case ScpMessageButtonType.YesNo:
                        {
                            rst = MessageBox.Show(message, caption, MessageBoxButton.YesNo);
                        }
                        break;
                    default:
                        {
                            rst = MessageBox.Show(message, caption, MessageBoxButton.OK);
                        }
                        break;
                }
            }
            return rst;
        }

        /// <summary>
        /// Countdown variant. Setting MB_Countdown before MB_TYPE makes a YesNo box start with a
        /// counted caption such as Yes(10). The timer starts when the window loads and, once it
        /// runs out, presses btn01, which yields Yes for YesNo.
        /// </summary>
        public static MessageBoxResult Show(bool countdown, string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.None)
        {
            MessageBoxResult rst;
            try
            {
                ScpMessageBoxWindow ScpMsgBox = new ScpMessageBoxWindow();
                ScpMsgBox.MB_Countdown = countdown;
                ScpMsgBox.MB_TYPE = scpMessageButtonType;
                ScpMsgBox.MB_Title = caption;
                ScpMsgBox.MB_MESSAGE = message;
                ScpMsgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                ScpMsgBox.MB_Image = img;
                
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        {
                            rst = (bool)ScpMsgBox.ShowDialog() ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        }
                        break;
                    case ScpMessageButtonType.OkCancel:
                        {
                            rst = (bool)ScpMsgBox.ShowDialog() ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        }
                        break;
                    case ScpMessageButtonType.YesNo:
                        {
                            rst = (bool)ScpMsgBox.ShowDialog() ? MessageBoxResult.Yes : MessageBoxResult.No;
                        }
                        break;
                    default:
                        {
                            ScpMsgBox.ShowDialog();
                            rst = MessageBoxResult.OK;
                        }
                        break;
                }

            }
            catch
            {
                // The standard box has no countdown, so in this fallback the user must answer.
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        {
                            rst = MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                        }
                        break;
                    case ScpMessageButtonType.OkCancel:
                        {
                            rst = MessageBox.Show(message, caption, MessageBoxButton.OKCancel);
                        }
                        break;
                    case ScpMessageButtonType.YesNo:
                        {
                            rst = MessageBox.Show(message, caption, MessageBoxButton.YesNo);
                        }
                        break;
                    default:
                        {
                            rst = MessageBox.Show(message, caption, MessageBoxButton.OK);
                        }
                        break;
                }
            }
            return rst;
        }

        /// <summary>
        /// Owner-based two-button form; unlike the others, it calls ShowDialog once before the
        /// switch and lets the window size its height to the content.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string message, string caption, ScpMessageButtonType scpMessageButtonType, MessageBoxImage img = MessageBoxImage.None)
        {
            MessageBoxResult rst;
            try
            {
                ScpMessageBoxWindow ScpMsgBox = new ScpMessageBoxWindow();
                ScpMsgBox.MB_TYPE = scpMessageButtonType;
                ScpMsgBox.MB_Title = caption;
                ScpMsgBox.MB_MESSAGE = message;
                ScpMsgBox.Owner = owner;
                if (owner != null)
                {
                    ScpMsgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                ScpMsgBox.MB_Image = img;
                ScpMsgBox.SizeToContent = SizeToContent.Height;
                // The single dialog result is reused by every case; the default case ignores it
                // and returns OK.
                bool? dialogResult = ScpMsgBox.ShowDialog();
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        {
                            rst = (bool)dialogResult ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        }
                        break;
                    case ScpMessageButtonType.OkCancel:
                        {
                            rst = (bool)dialogResult ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                        }
                        break;
                    case ScpMessageButtonType.YesNo:
                        {
                            rst = (bool)dialogResult ? MessageBoxResult.Yes : MessageBoxResult.No;
                        }
                        break;
                    default:
                        {
                            rst = MessageBoxResult.OK;
                        }
                        break;
                }

            }
            catch
            {
                switch (scpMessageButtonType)
                {
                    case ScpMessageButtonType.ContinueExit:
                        {
                            // Each fallback keeps the owner and maps ContinueExit to OK/Cancel as
                            // the other overloads do.
                            rst = MessageBox.Show(owner,message, caption, MessageBoxButton.OKCancel);
                        }
                        break;
                    case ScpMessageButtonType.OkCancel:
                        {
                            rst = MessageBox.Show(owner, message, caption, MessageBoxButton.OKCancel);
                        }
                        break;
                    case ScpMessageButtonType.YesNo:
                        {
                            rst = MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo);
                        }
                        break;
                    default:
                        {
                            rst = MessageBox.Show(owner, message, caption, MessageBoxButton.OK);
                        }
                        break;
                }
            }
            return rst;

        }



    }
    /// <summary>
    /// Holds the two button captions; each setter raises PropertyChanged with the property's name,
    /// so a caption changed after display, for example by the countdown timer, is announced.
    /// </summary>
    public class ScpMessageButtonContext : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private string _Btn_01;
        public string Btn_01 { get {return _Btn_01; } set { _Btn_01 = value; if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Btn_01")); } }
        private string _Btn_02;
        public string Btn_02 { get { return _Btn_02; } set { _Btn_02 = value; if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Btn_02")); } }
    }


}
