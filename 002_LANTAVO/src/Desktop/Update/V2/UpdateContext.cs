/*
 * Holds the progress state the window shows: title, message, and the percent as both a number and
 * display text. Each setter stores the value and then raises PropertyChanged with that property's
 * name. It raises the event even when the value is unchanged, on whichever thread made the
 * assignment. The null check skips raising when nothing is subscribed.
 */
using System.Windows.Controls;
using System.ComponentModel;

namespace LANTAVO.Desktop.Update.V2
{
    public class UpdateContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Display form, which the window sets as e.g. "45%".
        /// </summary>
        private string _percent;
        /// <summary>
        /// 进度百分比
        /// </summary>
        public string Percent
        {
            get
            {
                return _percent;
            }
            set
            {
                _percent = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Percent"));
                }
            }
        }

        /// <summary>
        /// Numeric form of the same percent, kept apart from the text.
        /// </summary>
        private int _percentValue;
        /// <summary>
        /// 进度百分比
        /// </summary>
        public int PercentValue
        {
            get
            {
                return _percentValue;
            }
            set
            {
                _percentValue = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("PercentValue"));
                }
            }
        }

        private string _title;
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Title"));
                }
            }
        }

        private string _message;
        /// <summary>
        /// 消息
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Message"));
                }
            }
        }
        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
