/*
 * Code-behind for an expandable patch entry with a checkbox, a detail panel and Ignore and Submit
 * buttons. Display text goes into the ErpPatchContext that serves as the DataContext, and the text
 * setters here also decide each field's visibility. ProgramCode and PatchId are plain values kept
 * for callers. Expanding and collapsing switch the same six elements between visible and
 * collapsed, and the two button clicks are passed on as events with this control as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// ErpPatchListItem.xaml 的互动逻辑
    /// </summary>
    public partial class ErpPatchListItem : UserControl
    {
        private bool isExpand;
        public ErpPatchContext _erpPatchContext = new ErpPatchContext();
        private string programCode;
        private long patchId;

        /// <summary>
        /// Ends in the collapsed, unchecked state: assigning IsExpand false runs its setter, which
        /// hides the detail panel, the lower line and both buttons.
        /// </summary>
        public ErpPatchListItem()
        {
            this.InitializeComponent();
            this.DataContext = _erpPatchContext;

            this.chkChecked.IsChecked = false;
            this.IsExpand = false;
        }

        /// <summary>
        /// Setting a value always reapplies the visibilities, even when it is unchanged; SetExpand
        /// reaches the same states by flipping the field.
        /// </summary>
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

                this.lineB.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;

                this.spDetail.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;

                this.btnIgnore.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
                this.btnSubmit.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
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

        public bool IsChecked
        {
            // The cast from bool? requires the checkbox to hold true or false; a null state throws
            // InvalidOperationException.
            get { return (bool)this.chkChecked.IsChecked; }
            set { this.chkChecked.IsChecked = value; }
        }

        public Visibility IsCheckedVisibility
        {
            get { return chkChecked.Visibility; }
            set { chkChecked.Visibility = value; }
        }

        public string ReleaseProgram
        {
            get
            {
                return this._erpPatchContext.ReleaseProgram;
            }
            set
            {
                this._erpPatchContext.ReleaseProgram = value;
                // Null, empty or whitespace-only text collapses the field, so " " hides it while
                // "A" shows it. ReleaseTime and RelateProgram follow the same rule, while
                // ReleaseDesc has no visibility of its own.
                this._erpPatchContext.ReleaseProgramVisibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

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
            get { return _erpPatchContext.FlagColor; }
            set
            {
                _erpPatchContext.FlagColor = value;

                // Width is NaN unless set explicitly, and NaN > 0 is false, so the description is
                // resized only for a fixed width; for example, Width 400 makes it 350 wide.
                if (this.Width > 0)
                {
                    spReleaseDesc.Width = this.Width - 50;
                }
            }
        }

        #region Event

        public event EventHandler btnSubmit_Clicked;

        public event EventHandler btnIgnore_Clicked;
        #endregion

        private void spContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void SetExpand()
        {
            // Flips the field directly instead of going through IsExpand, then applies the same
            // six visibility changes; the result matches setting IsExpand to the new value.
            this.isExpand = !this.isExpand;
            this.lineB.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
            this.imgCollapse.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
            this.imgExpand.Visibility = this.isExpand ? Visibility.Collapsed : Visibility.Visible;

            this.spDetail.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
            this.btnIgnore.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
            this.btnSubmit.Visibility = this.isExpand ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnIgnore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Forwards the original mouse arguments; with no subscriber the click is ignored.
            if (this.btnIgnore_Clicked != null)
            {
                this.btnIgnore_Clicked(this, e);
            }
        }

        private void btnSubmit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.btnSubmit_Clicked != null)
            {
                this.btnSubmit_Clicked(this, e);
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void imgExpand_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the expand image toggles between the expanded and collapsed states.
            this.SetExpand();
        }
    }
}
