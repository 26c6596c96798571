/*
 * Holds the expander's header settings in plain fields and notifies WPF bindings of changes
 * through INotifyPropertyChanged. The constructor fills every field with a default, so a freshly
 * created control renders a 40-unit header, a black title at size 15 and 20 by 20 images before
 * any caller sets anything. Each notifying setter stores the value and then raises PropertyChanged
 * with the property's name as a literal string; that string must match the binding path in the
 * XAML or the view won't refresh. The event is raised on every assignment, even when the value is
 * unchanged. HeaderImageType is the one property whose setter raises no event.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public class CExpanderContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the properties below. They are written only by the constructor and by
        /// the matching setters.
        /// </summary>
        private double _headerHeight;
        private Brush _headerBackground;
        private string _headerTitle;
        private double _headerTitleFontSize;
        private Brush _headerTitleForeground;
        /// <summary>
        /// Unlike the other fields, this one is never reported through PropertyChanged, and
        /// CExpander's own HeaderImageType setter does not write to it.
        /// </summary>
        private CExpanderHeaderImageType _headerImageType;
        private Visibility _headerImageEllipseVisibility;
        private Brush _headerImageEllipseStroke;
        private double _headerImageEllipseWidth;
        private double _headerImageEllipseHeight;
        private string _headerImageSource;
        private string _headerImageNumber;
        private double _headerImageNumberFontSize;
        private Brush _headerImageNumberForeground;
        private double _headerImageWidth;
        private double _headerImageHeight;
        private string _headerexpandIconSource;
        private string _headercollapseIconSource;
        private double _headerexpandIconWidth;
        private double _headerexpandIconHeight;
        /// <summary>
        /// Null until a binding or other code subscribes, which is why every setter checks for null
        /// before raising it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Sets the initial look of the header. Sizes are in WPF device-independent units, and the
        /// brushes are the shared instances from the Brushes class.
        /// </summary>
        public CExpanderContext()
        {
            _headerHeight = 40;
            _headerBackground = Brushes.Transparent;
            // Default title text, shown until a caller sets HeaderTitle.
            _headerTitle = "1212";
            _headerTitleFontSize = 15;
            _headerTitleForeground = Brushes.Black;
            _headerImageType = CExpanderHeaderImageType.Image;
            // The ellipse around the header image starts hidden.
            _headerImageEllipseVisibility = Visibility.Collapsed;
            _headerImageEllipseStroke = Brushes.Black;
            _headerImageEllipseWidth = 20;
            _headerImageEllipseHeight = 20;
            // string.Format joins a namespace-style prefix and a file name with a dot. For
            // example, prefix "A.B" and "checked.png" give "A.B.checked.png". The two icon paths
            // below are built the same way.
            _headerImageSource = string.Format("{0}.{1}", "SCP.Desktop.Components.Core.Resources", "checked.png");
            // Text for the Number layout. It is a string, so non-numeric text is accepted.
            _headerImageNumber = "1";
            _headerImageNumberFontSize = 18;
            _headerImageNumberForeground = Brushes.Black;
            _headerImageWidth = 20;
            _headerImageHeight = 20;
            _headerexpandIconSource = string.Format("{0}.{1}", "SCP.Desktop.Components.Core.Resources", "expand.png");
            _headercollapseIconSource = string.Format("{0}.{1}", "SCP.Desktop.Components.Core.Resources", "collapse.png");
            _headerexpandIconWidth = 20;
            _headerexpandIconHeight = 20;
        }

        /// <summary>
        /// Every notifying property here follows the same pattern: assign the field first, then
        /// raise the event, so a handler that reads the property back already sees the new value.
        /// </summary>
        public string HeaderTitle
        {
            get
            {
                return _headerTitle;
            }
            set
            {
                _headerTitle = value;
                // The null check avoids a NullReferenceException when nothing has subscribed yet.
                if (this.PropertyChanged != null)
                {
                    // The name string has to match the property name exactly. A typo would still
                    // compile, but the bound element would not update.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderTitle"));
                }
            }
        }
        
        /// <summary>
        /// No range check is done; whatever double is assigned is handed to the binding as is.
        /// </summary>
        public double HeaderHeight
        {
            get
            {
                return _headerHeight;
            }
            set
            {
                _headerHeight = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderHeight"));
                }
            }
        }       
        
        /// <summary>
        /// Brush values are stored by reference. Null is accepted and passed on to the binding.
        /// </summary>
        public Brush HeaderBackground
        {
            get
            {
                return _headerBackground;
            }
            set
            {
                _headerBackground = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderBackground"));
                }
            }
        }       
        
        public double HeaderTitleFontSize
        {
            get
            {
                return _headerTitleFontSize;
            }
            set
            {
                _headerTitleFontSize = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderTitleFontSize"));
                }
            }
        }       
        
        public Brush HeaderTitleForeground
        {
            get
            {
                return _headerTitleForeground;
            }
            set
            {
                _headerTitleForeground = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderTitleForeground"));
                }
            }
        }      
        
        /// <summary>
        /// Stores the value without raising PropertyChanged, so changing it after the bindings are
        /// set up sends no notification to the view.
        /// </summary>
        public CExpanderHeaderImageType HeaderImageType
        {
            get
            {
                return _headerImageType;
            }
            set
            {
                _headerImageType = value;                
            }
        }
        
        /// <summary>
        /// Holds a WPF Visibility value directly, so the XAML can bind to it without a converter.
        /// </summary>
        public Visibility HeaderImageEllipseVisibility
        {
            get
            {
                return _headerImageEllipseVisibility;
            }
            set
            {
                _headerImageEllipseVisibility = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageEllipseVisibility"));
                }
            }
        }       
        
        public Brush HeaderImageEllipseStroke
        {
            get
            {
                return _headerImageEllipseStroke;
            }
            set
            {
                _headerImageEllipseStroke = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageEllipseStroke"));
                }
            }
        }        
        
        public double HeaderImageEllipseWidth
        {
            get
            {
                return _headerImageEllipseWidth;
            }
            set
            {
                _headerImageEllipseWidth = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageEllipseWidth"));
                }
            }
        }       
        
        public double HeaderImageEllipseHeight
        {
            get
            {
                return _headerImageEllipseHeight;
            }
            set
            {
                _headerImageEllipseHeight = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageEllipseHeight"));
                }
            }
        }       
        
        /// <summary>
        /// Kept as a string. Turning it into an image is left to the binding in the XAML.
        /// </summary>
        public string HeaderImageSource
        {
            get
            {
                return _headerImageSource;
            }
            set
            {
                _headerImageSource = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageSource"));
                }
            }
        }        
        
        public string HeaderImageNumber
        {
            get
            {
                return _headerImageNumber;
            }
            set
            {
                _headerImageNumber = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageNumber"));
                }
            }
        }       
        
        public double HeaderImageWidth
        {
            get
            {
                return _headerImageWidth;
            }
            set
            {
                _headerImageWidth = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageWidth"));
                }
            }
        }       
        
        public double HeaderImageHeight
        {
            get
            {
                return _headerImageHeight;
            }
            set
            {
                _headerImageHeight = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageHeight"));
                }
            }
        }       
        
        public double HeaderImageNumberFontSize
        {
            get
            {
                return _headerImageNumberFontSize;
            }
            set
            {
                _headerImageNumberFontSize = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageNumberFontSize"));
                }
            }
        }      
        
        public Brush HeaderImageNumberForeground
        {
            get
            {
                return _headerImageNumberForeground;
            }
            set
            {
                _headerImageNumberForeground = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderImageNumberForeground"));
                }
            }
        }
        
        /// <summary>
        /// The lower-case "expand" is part of both the property name and the event string, and the
        /// two must stay identical for the binding to refresh.
        /// </summary>
        public string HeaderexpandIconSource
        {
            get
            {
                return _headerexpandIconSource;
            }
            set
            {
                _headerexpandIconSource = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderexpandIconSource"));
                }
            }
        }
        
        public string HeadercollapseIconSource
        {
            get
            {
                return _headercollapseIconSource;
            }
            set
            {
                _headercollapseIconSource = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeadercollapseIconSource"));
                }
            }
        }        
        
        /// <summary>
        /// Only the expand icon has size properties; this context has no separate width or height
        /// for the collapse icon.
        /// </summary>
        public double HeaderexpandIconWidth
        {
            get
            {
                return _headerexpandIconWidth;
            }
            set
            {
                _headerexpandIconWidth = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderexpandIconWidth"));
                }
            }
        }
        
        public double HeaderexpandIconHeight
        {
            get
            {
                return _headerexpandIconHeight;
            }
            set
            {
                _headerexpandIconHeight = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("HeaderexpandIconHeight"));
                }
            }
        }
    }
}
