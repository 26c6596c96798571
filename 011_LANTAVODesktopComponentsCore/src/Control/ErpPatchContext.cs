/*
 * Bindable view model for one patch list entry, holding three texts, a description, three matching
 * visibility values and a flag brush. Each setter stores its value and raises PropertyChanged with
 * the property's name, without checking whether the value changed. ErpPatchListItem owns an
 * instance as its DataContext and sets each visibility from whether the matching text is blank;
 * the context applies no such rule itself.
 */
using System.ComponentModel;
using System.Windows;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class ErpPatchContext : INotifyPropertyChanged
    {
        #region Members
        private string _releaseProgram;
        /// <summary>
        /// Collapsed, unlike Hidden, also removes the element from layout, so a hidden field leaves
        /// no empty gap.
        /// </summary>
        private Visibility _releaseProgramVisibility;
        private string _releaseDesc;
        private string _releaseTime;
        private Visibility _releaseTimeVisibility;
        private string _relateProgram;
        private Visibility _relateProgramVisibility;
        private System.Windows.Media.Brush _flagColor;
        #endregion Members

        #region Constructors

        /// <summary>
        /// Starts with empty texts and every visibility collapsed, so a new entry shows none of the
        /// optional fields until text is assigned through ErpPatchListItem.
        /// </summary>
        public ErpPatchContext()
        {
            this._relateProgram = "";
            this._relateProgramVisibility = Visibility.Collapsed;
            this._releaseDesc = "";
            this._releaseProgram = "";
            this._releaseProgramVisibility = Visibility.Collapsed;
            this._releaseTime = "";
            this._releaseTimeVisibility = Visibility.Collapsed;
            // BrushConverter parses the ARGB hex string into a brush; the as cast gives null if
            // the result is not a Brush.
            this._flagColor = (new System.Windows.Media.BrushConverter()).ConvertFromString("#FF3E4360") as System.Windows.Media.Brush;
        }
        #endregion Constructors

        #region Properties

        public string ReleaseProgram
        {
            get { return _releaseProgram; }
            set 
            { 
                _releaseProgram = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ReleaseProgram"));
                }
            }
        }

        public Visibility ReleaseProgramVisibility
        {
            get { return _releaseProgramVisibility; }
            set 
            { 
                _releaseProgramVisibility = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ReleaseProgramVisibility"));
                }
            }
        }

        public string ReleaseDesc
        {
            get { return _releaseDesc; }
            set 
            { 
                _releaseDesc = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ReleaseDesc"));
                }
            }
        }

        public string ReleaseTime
        {
            get { return _releaseTime; }
            set 
            { 
                _releaseTime = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ReleaseTime"));
                }
            }
        }

        public Visibility ReleaseTimeVisibility
        {
            get { return _releaseTimeVisibility; }
            set 
            { 
                _releaseTimeVisibility = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ReleaseTimeVisibility"));
                }
            }
        }

        public string RelateProgram
        {
            get { return _relateProgram; }
            set 
            { 
                _relateProgram = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RelateProgram"));
                }
            }
        }

        public Visibility RelateProgramVisibility
        {
            get { return _relateProgramVisibility; }
            set 
            { 
                _relateProgramVisibility = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RelateProgramVisibility"));
                }
            }
        }

        /// <summary>
        /// Any Brush is accepted, including null; the setter does not validate or freeze it.
        /// </summary>
        public System.Windows.Media.Brush FlagColor
        {
            get { return _flagColor; }
            set
            {
                _flagColor = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FlagColor"));
                }
            }
        }
        #endregion Properties

        #region Events
        /// <summary>
        /// Null until a binding or handler subscribes; each setter skips raising it in that case.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events


    }
}
