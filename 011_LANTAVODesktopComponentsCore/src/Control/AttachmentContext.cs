using System.ComponentModel;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// Holds the image path that AttachmentImage binds its Image source to.
    /// </summary>
    public class AttachmentContext : INotifyPropertyChanged
    {
        private string _imgSoure;

        public string ImgSource
        {
            get { return _imgSoure; }
            set 
            { 
                _imgSoure = value;
                if(PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ImgSource"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
    }
}
