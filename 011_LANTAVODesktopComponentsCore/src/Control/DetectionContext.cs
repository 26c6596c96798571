/*
 * A binding source for the detection header. Each setter stores its value and raises
 * PropertyChanged with the property's name, and it does so even when the value is unchanged, so
 * every assignment refreshes its bound targets. The constructor sets the message brush and the two
 * button backgrounds, the same brushes the Check methods of DetectionBaseControl assign again
 * later.
 */
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class DetectionContext : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised once per assignment to any property below, with that property's name as the
        /// argument.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public DetectionContext() {
            ProgressMsgForeground = System.Windows.Media.Brushes.White;
            // The same two brushes CheckStated, CheckCancel and CheckCompeleted assign, so a fresh
            // context already looks like the state those methods restore.
            HeaderButton_01_Background = (Brush)new BrushConverter().ConvertFromString("#FF1FB8B3");
            HeaderButton_02_Background = (Brush)new BrushConverter().ConvertFromString("#FF3086DD");
        }
        private string _headerTitle;
        public string HeaderTitle {
            get {
                return _headerTitle;
            }
            set {
                _headerTitle = value;
                if (PropertyChanged != null) {
                    // The string has to match the property name exactly, or bindings on
                    // HeaderTitle never refresh.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HeaderTitle"));
                }
            }
        }
        private string _headerImageSource;
        public string HeaderImageSource {
            get {
                return _headerImageSource;
            }
            set {
                // A path or URI string; binding it to an image has to convert it, since no
                // conversion happens here.
                _headerImageSource = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HeaderImageSource"));
                }
            }
        }
        private string _headerButton_01Content;
        public string HeaderButton_01Content {
            get {
                return _headerButton_01Content;
            }
            set {
                _headerButton_01Content = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HeaderButton_01Content"));
                }
            }
        }
        private string _headerButton_02Content;
        public string HeaderButton_02Content {
            get {
                return _headerButton_02Content;
            }
            set {
                // DetectionBaseControl swaps this text between keys such as StopCheck, ReCheck and
                // CheckAll as the detection state changes.
                this._headerButton_02Content = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HeaderButton_02Content"));
                }
            }
        }
        private Brush _headerButton_01_Background;
        public Brush HeaderButton_01_Background {
            get {
                return _headerButton_01_Background;
            }
            set {
                _headerButton_01_Background = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HeaderButton_01_Background"));
                }
            }
        }
        private Brush _headerButton_02_Background;
        public Brush HeaderButton_02_Background {
            get {
                return _headerButton_02_Background;
            }
            set {
                _headerButton_02_Background = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HeaderButton_02_Background"));
                }
            }
        }
        private string _progressMsg;
        public string ProgressMsg {
            get {
                return _progressMsg;
            }
            set {
                // DetectionBaseControl resets this to an empty string when button 2 goes back to
                // the selection page.
                _progressMsg = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ProgressMsg"));
                }
            }
        }
        private Brush _progressMsgForeground;
        public Brush ProgressMsgForeground {
            get {
                return _progressMsgForeground;
            }
            set {
                _progressMsgForeground = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ProgressMsgForeground"));
                }
            }
        }
        private int _progressPercent;
        public int ProgressPercent {
            get { return _progressPercent; }
            set {
                // Not clamped, so values outside 0 to 100 reach the binding unchanged; the reset
                // path sets 0.
                _progressPercent = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ProgressPercent"));
                }
            }
        }
    }
}
