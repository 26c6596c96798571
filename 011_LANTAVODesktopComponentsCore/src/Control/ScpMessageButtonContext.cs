/*
 * Holds two button caption strings as bindable properties. Each setter stores the value and raises
 * PropertyChanged with the property's name, so bound buttons pick up the new text.
 */
using System.ComponentModel;
namespace LANTAVO.Desktop.Components.Core.Control
{
    public class ScpMessageButtonContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string _Btn_01;
        public string Btn_01
        {
            get
            { return _Btn_01; }
            set
            {
                // The event is raised on every assignment, even when the value is unchanged.
                _Btn_01 = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Btn_01"));
                }
            }
        }
        private string _Btn_02;
        public string Btn_02
        {
            get
            { return _Btn_02; }
            set
            {
                _Btn_02 = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Btn_02"));
                }
            }
        }
    }
}
