/*
 * A collapsible header-and-list control that stores its appearance settings in a CExpanderContext
 * instance, which is also its DataContext, so the XAML bindings read those values and refresh when
 * the context raises PropertyChanged. Header settings flow one way: a caller sets a property on
 * the control, the control writes it into the context, and the context notifies the bound
 * elements. The open or closed state is not kept in the context. It lives in the Visibility of the
 * named content grid and the two header icons, which the click handler and the Expandent setter
 * change directly. HeaderImageType also acts on named elements instead of the context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public partial class CExpander : UserControl
    {
        /// <summary>
        /// Public, so callers can reach the context directly. Replacing it after construction would
        /// leave DataContext pointing at the old instance, because the constructor assigns
        /// DataContext only once.
        /// </summary>
        public CExpanderContext _cExpanderContext = new CExpanderContext();
        public CExpander()
        {
            InitializeComponent();
            // Every binding in the control's XAML resolves against this one context object, so
            // each forwarding property below reaches the view through it.
            this.DataContext = _cExpanderContext;            
        }

       
        /// <summary>
        /// Reads and writes go straight to the context and there is no local backing field, so the
        /// control and the context cannot disagree on the value.
        /// </summary>
        public string HeaderTitle
        {
            get
            {
                return _cExpanderContext.HeaderTitle;
            }
            set
            {
                _cExpanderContext.HeaderTitle = value;                
            }
        }
        
        /// <summary>
        /// Like the other header properties, the value is stored only in the context, whose setter
        /// raises PropertyChanged so the bound header updates. The context starts it at 40.
        /// </summary>
        public double HeaderHeight
        {
            get
            {
                return _cExpanderContext.HeaderHeight;
            }
            set
            {
                _cExpanderContext.HeaderHeight = value;
            }
        }
        
        public Brush HeaderBackground
        {
            get
            {
                return _cExpanderContext.HeaderBackground;
            }
            set
            {
                _cExpanderContext.HeaderBackground = value;
            }
        }
        
        public double HeaderTitleFontSize
        {
            get
            {
                return _cExpanderContext.HeaderTitleFontSize;
            }
            set
            {
                _cExpanderContext.HeaderTitleFontSize = value;
            }
        }
        
        public Brush HeaderTitleForeground
        {
            get
            {
                return _cExpanderContext.HeaderTitleForeground;
            }
            set
            {
                _cExpanderContext.HeaderTitleForeground = value;
            }
        }
        
        /// <summary>
        /// Write-only. It switches which of the two header visuals is shown and stores nothing, so
        /// the context's HeaderImageType keeps its own value. Any value other than Number takes the
        /// image layout, the same as Image.
        /// </summary>
        public CExpanderHeaderImageType HeaderImageType
        {
            set
            {
                switch (value)
                {
                    case CExpanderHeaderImageType.Image:
                        {
                            this.imgHeader.Visibility = Visibility.Visible;
                            this.imgHeaderNum.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case CExpanderHeaderImageType.Number:
                        {
                            this.imgHeader.Visibility = Visibility.Collapsed;
                            this.imgHeaderNum.Visibility = Visibility.Visible;
                            break;
                        }
                    default:
                        {
                            this.imgHeader.Visibility = Visibility.Visible;
                            this.imgHeaderNum.Visibility = Visibility.Collapsed;
                            break;
                        }
                }                
            }
        }

        
        /// <summary>
        /// The context's constructor defaults this to Collapsed, so the ellipse around the header
        /// image stays hidden until a caller sets Visible.
        /// </summary>
        public Visibility HeaderImageEllipseVisibility
        {
            get
            {
                return _cExpanderContext.HeaderImageEllipseVisibility;
            }
            set
            {
                _cExpanderContext.HeaderImageEllipseVisibility = value;
            }
        }
        
        public Brush HeaderImageEllipseStroke
        {
            get
            {
                return _cExpanderContext.HeaderImageEllipseStroke;
            }
            set
            {
                _cExpanderContext.HeaderImageEllipseStroke = value;
            }
        }
       
        public double HeaderImageEllipseWidth
        {
            get
            {
                return _cExpanderContext.HeaderImageEllipseWidth;
            }
            set
            {
                _cExpanderContext.HeaderImageEllipseWidth = value;
            }
        }
        
        public double HeaderImageEllipseHeight
        {
            get
            {
                return _cExpanderContext.HeaderImageEllipseHeight;
            }
            set
            {
                _cExpanderContext.HeaderImageEllipseHeight = value;
            }
        }
        
        /// <summary>
        /// A string, not an ImageSource, so turning it into an image is left to the XAML binding.
        /// The context's default is a dotted resource-style name ending in checked.png.
        /// </summary>
        public string HeaderImageSource
        {
            get
            {
                return _cExpanderContext.HeaderImageSource;
            }
            set
            {
                _cExpanderContext.HeaderImageSource = value;
            }
        }
        
        /// <summary>
        /// Meant for the Number layout. It is stored as text, so any string is accepted.
        /// </summary>
        public string HeaderImageNumber
        {
            get
            {
                return _cExpanderContext.HeaderImageNumber;
            }
            set
            {
                _cExpanderContext.HeaderImageNumber = value;
            }
        }
        
        public double HeaderImageWidth
        {
            get
            {
                return _cExpanderContext.HeaderImageWidth;
            }
            set
            {
                _cExpanderContext.HeaderImageWidth = value;
            }
        }
        
        public double HeaderImageHeight
        {
            get
            {
                return _cExpanderContext.HeaderImageHeight;
            }
            set
            {
                _cExpanderContext.HeaderImageHeight = value;
            }
        }
        
        public double HeaderImageNumberFontSize
        {
            get
            {
                return _cExpanderContext.HeaderImageNumberFontSize;
            }
            set
            {
                _cExpanderContext.HeaderImageNumberFontSize = value;
            }
        }
        
        public Brush HeaderImageNumberForeground
        {
            get
            {
                return _cExpanderContext.HeaderImageNumberForeground;
            }
            set
            {
                _cExpanderContext.HeaderImageNumberForeground = value;
            }
        }
        
        /// <summary>
        /// The context holds separate sources for the expand and collapse icons, but only one width
        /// and height pair, which is named after the expand icon.
        /// </summary>
        public string HeaderexpandIconSource
        {
            get
            {
                return _cExpanderContext.HeaderexpandIconSource;
            }
            set
            {
                _cExpanderContext.HeaderexpandIconSource = value;
            }
        }
        
        public string HeadercollapseIconSource
        {
            get
            {
                return _cExpanderContext.HeadercollapseIconSource;
            }
            set
            {
                _cExpanderContext.HeadercollapseIconSource = value;
            }
        }
        
        public double HeaderexpandIconWidth
        {
            get
            {
                return _cExpanderContext.HeaderexpandIconWidth;
            }
            set
            {
                _cExpanderContext.HeaderexpandIconWidth = value;
            }
        }

       
        public double HeaderexpandIconHeight
        {
            get
            {
                return _cExpanderContext.HeaderexpandIconHeight;
            }
            set
            {
                _cExpanderContext.HeaderexpandIconHeight = value;
            }
        }
        
        /// <summary>
        /// Exposes the ListBox named listContent from the XAML, so callers can fill the expander's
        /// body with items.
        /// </summary>
        public ListBox CExpanderContent
        {
            get
            {
                return this.listContent;
            }
            set
            {
                this.listContent = value;
            }
        }

      
        /// <summary>
        /// The getter derives the state from the content grid's visibility rather than from a
        /// field, so it reflects clicks made through the header handler. Setting true opens the
        /// grid and shows the collapse icon in place of the expand icon.
        /// </summary>
        public bool Expandent
        {
            get
            {
                return gridContent.Visibility == Visibility.Visible;
            }
            set
            {
                if (value == true)
                {
                    this.gridContent.Visibility = Visibility.Visible;
                    this.imgExpand.Visibility = Visibility.Collapsed;
                    this.imgCollapse.Visibility = Visibility.Visible;
                }
            }
        }      

        /// <summary>
        /// Toggles the body open or closed on each left click on the header grid. The first line
        /// flips the content grid, and the next two read that new visibility, so they must stay
        /// after it; this leaves exactly one of the two icons visible. Example: starting from
        /// Collapsed, the grid becomes Visible, imgExpand becomes Collapsed and imgCollapse becomes
        /// Visible.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            gridContent.Visibility = gridContent.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            imgExpand.Visibility = gridContent.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            imgCollapse.Visibility = gridContent.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
        }      
    }
}
