/*
 * Bindable holder for one image path; setting ImgSource raises PropertyChanged, so a control bound
 * to it refreshes its picture.
 */
using System.ComponentModel;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class AttachmentContext : INotifyPropertyChanged
    {
        private string _imgSource;

        public string ImgSource
        {
            get { return _imgSource; }
            set 
            { 
                _imgSource = value;
                if(PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ImgSource"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
    }
}
