/*
 * Backs the display of one patch entry: release version, description, time, related program and a
 * flag brush, each raising PropertyChanged so XAML bound to it refreshes. Three of the text fields
 * have a Visibility companion that starts Collapsed, and ErpPatchDetailItem sets those companions
 * according to whether the text is blank. The context itself does not tie text and visibility
 * together, so setting ReleaseVersion here leaves ReleaseVersionVisibility unchanged.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class ErpPatchDetailContext : INotifyPropertyChanged
    {
        private string _releaseVersion;
        private Visibility _releaseVersionVisibility;
        private string _releaseDesc;
        private string _releaseTime;
        private Visibility _releaseTimeVisibility;
        private string _relateProgram;
        private Visibility _relateProgramVisibility;
        private Brush _flagColor;
        /// <summary>
        /// Null until something subscribes; each setter checks for null before raising it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Strings start empty rather than null, and their visibilities start Collapsed, so an
        /// untouched entry shows none of those rows.
        /// </summary>
        public ErpPatchDetailContext()
        {
            _relateProgram = "";
            _relateProgramVisibility = Visibility.Collapsed;
            _releaseDesc = "";
            _releaseVersion = "";
            _releaseVersionVisibility = Visibility.Collapsed;
            _releaseTime = "";
            _releaseTimeVisibility = Visibility.Collapsed;
            // BrushConverter parses the ARGB hex text into a brush. The cast is needed because
            // ConvertFromString returns object.
            _flagColor = (Brush)new BrushConverter().ConvertFromString("#FF3E4360");
        }
        
        /// <summary>
        /// Each setter raises PropertyChanged on every assignment, even when the value is
        /// unchanged, with the property name spelled out as the binding path.
        /// </summary>
        public string ReleaseVersion
        {
            get
            {
                return _releaseVersion;
            }
            set
            {
                _releaseVersion = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ReleaseVersion"));
                }
            }
        }
        
        public Visibility ReleaseVersionVisibility
        {
            get
            {
                return _releaseVersionVisibility;
            }
            set
            {
                _releaseVersionVisibility = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ReleaseVersionVisibility"));
                }
            }
        }
        
        public string ReleaseDesc
        {
            get
            {
                return _releaseDesc;
            }
            set
            {
                _releaseDesc = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ReleaseDesc"));
                }
            }
        }
        
        public string ReleaseTime
        {
            get
            {
                return _releaseTime;
            }
            set
            {
                _releaseTime = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ReleaseTime"));
                }
            }
        }
        
        public Visibility ReleaseTimeVisibility
        {
            get
            {
                return _releaseTimeVisibility;
            }
            set
            {
                _releaseTimeVisibility = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ReleaseTimeVisibility"));
                }
            }
        }
        
        public string RelateProgram
        {
            get
            {
                return _relateProgram;
            }
            set
            {
                _relateProgram = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("RelateProgram"));
                }
            }
        }
        /// <summary>
        /// Defaults to Collapsed. Only ErpPatchDetailItem's RelateProgram setter switches it, based
        /// on whether the text is blank.
        /// </summary>
        public Visibility RelateProgramVisibility
        {
            get
            {
                return _relateProgramVisibility;
            }
            set
            {
                _relateProgramVisibility = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("RelateProgramVisibility"));
                }
            }
        }
        
        /// <summary>
        /// When set through ErpPatchDetailItem, this also triggers a resize of the description
        /// panel.
        /// </summary>
        public Brush FlagColor
        {
            get
            {
                return _flagColor;
            }
            set
            {
                _flagColor = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("FlagColor"));
                }
            }
        }
    }



}
