/*
 * Holds the six contact fields that the edit dialog works on and raises PropertyChanged from each
 * setter. WPF bindings on a window that uses it as DataContext then refresh whenever code assigns
 * a field.
 */
using System.ComponentModel;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The name string passed in each setter must match its property name exactly, or bindings on
    /// that property will not update.
    /// </summary>
    public class ContactContext : INotifyPropertyChanged
    {
        private string _Name;
        private string _phone;
        private string _phoneExt;
        private string _email;
        private string _cellphone;
        private string _qq;

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // The event fires on every assignment, even when the new value equals the old one.
                // It is skipped only when no handler is attached.
                if(PropertyChanged !=null)
                {
                    PropertyChanged(this,new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                if(PropertyChanged !=null)
                {
                    PropertyChanged(this,new PropertyChangedEventArgs("Phone"));
                }
            }
        }

        public string PhoneExt
        {
            get { return _phoneExt; }
            set
            {
                _phoneExt = value;
                if(PropertyChanged !=null)
                {
                    PropertyChanged(this,new PropertyChangedEventArgs("PhoneExt"));
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                if(PropertyChanged !=null)
                {
                    PropertyChanged(this,new PropertyChangedEventArgs("Email"));
                }
            }
        }

        public string CellPhone
        {
            get { return _cellphone; }
            set
            {
                _cellphone = value;
                if(PropertyChanged !=null)
                {
                    PropertyChanged(this,new PropertyChangedEventArgs("CellPhone"));
                }
            }
        }

        public string QQ
        {
            get { return _qq; }
            set
            {
                _qq = value;
                if(PropertyChanged !=null)
                {
                    PropertyChanged(this,new PropertyChangedEventArgs("QQ"));
                }
            }
        }

        /// <summary>
        /// Raised with this instance as sender; handlers run synchronously inside the setter that
        /// triggered them.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
