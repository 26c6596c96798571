/*
 * Holds five contact strings for data binding and tells listeners through INotifyPropertyChanged
 * whenever one is assigned. Each setter stores the value first and then raises PropertyChanged
 * with the property's own name, so a bound view reads the new value while handling the event. No
 * setter compares the old and new values, so assigning the same string again still raises the
 * event.
 */
using System.ComponentModel;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class AbstractContext : INotifyPropertyChanged
    {
        /// <summary>
        /// All backing fields start as empty strings, so bound text shows blank rather than null
        /// until a value is assigned.
        /// </summary>
        private string _Name = string.Empty;
        private string _phone = string.Empty;
        private string _email = string.Empty;
        private string _qq = string.Empty;
        private string _cellphoneTw = string.Empty;

        #region Properties
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Phone"));
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Email"));
                }
            }
        }

        public string QQ
        {
            get { return _qq; }
            set
            {
                _qq = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("QQ"));
                }
            }
        }

        public string CellPhoneTw
        {
            get { return _cellphoneTw; }
            set
            {
                _cellphoneTw = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CellPhoneTw"));
                }
            }
        }

        #endregion Properties

        #region Events
        /// <summary>
        /// Null until a listener subscribes; each setter checks for null before raising it, so with
        /// no listeners a set only stores the value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events

    }
}
