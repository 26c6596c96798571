/*
 * One expandable row in a patch list. It combines bound text from an ErpPatchDetailContext with
 * state kept directly on named XAML elements. The text properties forward to the context, and the
 * version, time and related-program properties also derive a Visibility so that blank values hide
 * their rows. Expansion, the fatal-bug flag and the checkbox are driven on the elements
 * themselves. Expansion is toggled either through IsExpand or through SetExpand, which the expand
 * icon's click calls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public partial class ErpPatchDetailItem : UserControl
    {
        /// <summary>
        /// Mirrors what the expand visuals show. IsExpand and SetExpand both write it before
        /// updating the elements.
        /// </summary>
        private bool isExpand = false;
        private bool _isFatalBug = false;
        /// <summary>
        /// ProgramCode and PatchId are only stored and returned; nothing in this control displays
        /// them.
        /// </summary>
        private string programCode;
        private long patchId;

        public ErpPatchDetailContext _erpPatchContext = new ErpPatchDetailContext();
        public ErpPatchDetailItem()
        {
            InitializeComponent();
            this.DataContext = _erpPatchContext;
            this.chkChecked.IsChecked = false;
            // Goes through the property rather than the field, so the icons and the detail panel
            // start in the collapsed layout.
            this.IsExpand = false;
        }

        public bool IsExpand
        {
            get
            {
                return this.isExpand;
            }
            set
            {
                this.isExpand = value;
                this.imgCollapse.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
                this.imgExpand.Visibility = this.isExpand ? Visibility.Collapsed : Visibility.Visible;
                this.lineB.Visibility = this.isExpand ? Visibility.Visible : Visibility.Visible;
                this.spDetail.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// After any set, exactly one of the two flag images is visible.
        /// </summary>
        public bool IsFatalBug
        {
            get
            {
                return this._isFatalBug;
            }
            set
            {
                this._isFatalBug = value;
                this.imgFatalFlag.Visibility = this._isFatalBug ? Visibility.Visible : Visibility.Collapsed;
                this.imgNormalFlag.Visibility = this._isFatalBug ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        
        public string ProgramCode
        {
            get
            {
                return this.programCode;
            }
            set
            {
                this.programCode = value;
            }
        }
        
        public long PatchId
        {
            get
            {
                return this.patchId;
            }
            set
            {
                this.patchId = value;
            }
        }
        /// <summary>
        /// Reads Nullable&lt;bool&gt;.Value, which throws if the checkbox is ever in the null
        /// (indeterminate) state. The constructor starts it at false.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this.chkChecked.IsChecked.Value;
            }
            set
            {
                this.chkChecked.IsChecked = value;
            }
        }
        
        public Visibility IsCheckedVisibility
        {
            get
            {
                return this.chkChecked.Visibility;
            }
            set
            {
                this.chkChecked.Visibility = value;
            }
        }
        
        public string ReleaseVersion
        {
            get
            {
                return this._erpPatchContext.ReleaseVersion;
            }
            set
            {
                this._erpPatchContext.ReleaseVersion = value;
                // Blank text hides the row: null, "" or "  " give Collapsed, while "1.0" gives
                // Visible.
                this._erpPatchContext.ReleaseVersionVisibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        
        /// <summary>
        /// Unlike version, time and related program, no visibility is set for the description.
        /// </summary>
        public string ReleaseDesc
        {
            get
            {
                return this._erpPatchContext.ReleaseDesc;
            }
            set
            {
                this._erpPatchContext.ReleaseDesc = value;
            }
        }

        
        public string ReleaseTime
        {
            get
            {
                return this._erpPatchContext.ReleaseTime;
            }
            set
            {
                this._erpPatchContext.ReleaseTime = value;
                this._erpPatchContext.ReleaseTimeVisibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        
        public string RelateProgram
        {
            get
            {
                return this._erpPatchContext.RelateProgram;
            }
            set
            {
                this._erpPatchContext.RelateProgram = value;
                this._erpPatchContext.RelateProgramVisibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }


        public Brush FlagColor
        {
            get
            {
                return this._erpPatchContext.FlagColor;
            }
            set
            {
                this._erpPatchContext.FlagColor = value;
                // Width is NaN unless it is set explicitly, and NaN > 0 is false, so the resize
                // only happens for a fixed width. For example, a Width of 400 makes the
                // description panel 350 wide.
                if (this.Width > 0)
                {
                    this.spReleaseDesc.Width = this.Width - 50;
                }
            }
        }        
        
        private void spContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {         
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {          
        }

        /// <summary>
        /// Flips the field directly and repeats the same element updates as the IsExpand setter, so
        /// both paths leave the view in matching states. Example: going from collapsed to expanded
        /// shows spDetail and the collapse icon and hides the expand icon.
        /// </summary>
        public void SetExpand()
        {
            isExpand = !isExpand;
            lineB.Visibility = isExpand ? Visibility.Visible : Visibility.Visible;
            imgCollapse.Visibility = isExpand ? Visibility.Visible : Visibility.Collapsed;
            imgExpand.Visibility = isExpand ? Visibility.Collapsed : Visibility.Visible;
            this.spDetail.Visibility = isExpand ? Visibility.Visible : Visibility.Collapsed;
        }

        private void imgExpand_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetExpand();
        }
    }
}
