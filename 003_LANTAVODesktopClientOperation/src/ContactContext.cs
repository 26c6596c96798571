/*
 * Holds the name, phone, email and QQ being edited in the contact dialog, and raises
 * PropertyChanged after each set so that bound WPF controls refresh.
 */
namespace LANTAVO.Desktop.Client.Operation
{
    using System.ComponentModel;

    /// <summary>
    /// 新增联系方式/编辑上下文
    /// </summary>
    public class ContactContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The backing fields start null; ContactEditWindow sets them to empty strings or to given
        /// values before making the context its DataContext.
        /// </summary>
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                // Each setter stores the value first and then raises PropertyChanged with the
                // property's name, even when the value has not changed. The string must match the
                // property name exactly, or bound controls will not refresh.
                this._Name = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        private string _phone;
        public string Phone
        {
            get { return _phone; }
            set
            {
                this._phone = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Phone"));
                }
            }
        }

        private string _email;
        public string Email
        {
            get { return _email; }
            set
            {
                this._email = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Email"));
                }
            }
        }

        private string _qq;
        public string QQ
        {
            get { return _qq; }
            set
            {
                this._qq = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("QQ"));
                }
            }
        }
    }
}
