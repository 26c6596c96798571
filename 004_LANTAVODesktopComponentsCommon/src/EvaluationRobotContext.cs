/*
 * Holds one yes/no helpfulness choice for binding. HasHelpful and Nohelp read and write one field
 * as opposites, so setting either one flips the other, and each setter raises a change
 * notification only under its own name.
 */
using System.ComponentModel;

namespace LANTAVO.Desktop.Components.Common
{
    public class EvaluationRobotContext : INotifyPropertyChanged
    {
        private bool _hasHelpful;
        public bool HasHelpful
        {
            get
            {
                return  _hasHelpful ;
            }
            set
            {
                _hasHelpful = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("HasHelpful"));
            }
        }
        public bool Nohelp
        {
            get
            {
                return !_hasHelpful;
            }
            set
            {
                _hasHelpful = !value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Nohelp"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
