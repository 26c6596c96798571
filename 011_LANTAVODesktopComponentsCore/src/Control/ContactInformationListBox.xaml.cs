/*
 * Shows one contact entry (name, email, phone, cell phone) as a selectable row and reports clicks
 * to its owner through two events. The richer constructor fills a lazily created AbstractContext
 * and makes it the DataContext for the markup. It also writes the split phone parts straight into
 * named text blocks. Whether the row is checked is held in the IsChecked dependency property,
 * which also decides whether the remove event may fire.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// ContactInformationListBox.xaml 的交互逻辑
    /// </summary>
    public partial class ContactInformationListBox : UserControl
    {
        AbstractContext _abstractContext;
        /// <summary>
        /// Created on first read, so this property never returns null; the main constructor fills
        /// it and assigns it as DataContext.
        /// </summary>
        public AbstractContext AbstractContext
        {
            get
            {
                if (_abstractContext == null)
                    _abstractContext = new AbstractContext();
                return _abstractContext;
            }
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ContactInformationListBox), new PropertyMetadata(false));
        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        public bool IsDefault { get; set; }

        public event System.EventHandler ListBoxMouseLeftButtonDownEvent;
        public event System.EventHandler ReomveClickEvent;

        /// <summary>
        /// The main constructor chains through here, so InitializeComponent runs before any named
        /// element is touched. This parameter defaults to true, while the registered default of
        /// IsChecked is false.
        /// </summary>
        public ContactInformationListBox(bool isChecked = true)
        {
            InitializeComponent();
            IsChecked = isChecked;
        }

        public ContactInformationListBox(string name, string email, string phone, bool isChecked, string cellPhone, bool isCNArea,bool isDefault = false)
            : this(isChecked)
        {
            var context = AbstractContext;

            context.Name = name;
            context.Email = email;
            context.Phone = phone;
            context.CellPhoneTw = cellPhone;

            this.DataContext = context;

            // The phone string is split into a number part and an extension part, and each goes to
            // its own text block. A blank part gets a null tooltip so that no empty tooltip pops
            // up.
            var phoneAndphoneExtObj = PhoneSplitHelper.SplitPhone(phone);
            var oPhone = phoneAndphoneExtObj.Phone;
            var oPhoneExt = phoneAndphoneExtObj.PhoneExt;

            textPhone.Text = oPhone;
            textPhone.ToolTip = string.IsNullOrWhiteSpace(oPhone) ? null : oPhone;
            textExPhone.Text = oPhoneExt;
            textExPhone.ToolTip = string.IsNullOrWhiteSpace(oPhoneExt) ? null : oPhoneExt;
            textCellPhoneTw.Text = cellPhone;
            textCellPhoneTw.ToolTip = string.IsNullOrWhiteSpace(cellPhone) ? null : cellPhone;
            IsDefault = isDefault;
            // The extension and cell phone panels are shown only when isCNArea is false.
            if (isCNArea)
            {
                stExtPhone.Visibility = System.Windows.Visibility.Collapsed;
                stCellPhone.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                stExtPhone.Visibility = System.Windows.Visibility.Visible;
                stCellPhone.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// A call with no arguments binds here rather than to the overload with the optional
        /// parameter, so IsChecked keeps its registered default of false.
        /// </summary>
        public ContactInformationListBox()
        {
            InitializeComponent();
        }

        private void imgChecked_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ListBoxMouseLeftButtonDownEvent != null)
                ListBoxMouseLeftButtonDownEvent(this, e);
        }

        /// <summary>
        /// Row clicks and check image clicks raise the same event, with the control itself as
        /// sender rather than the clicked element.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ListBoxMouseLeftButtonDownEvent != null)
                ListBoxMouseLeftButtonDownEvent(this, e);
        }

        /// <summary>
        /// Removal is reported only while the row is unchecked; a delete click on a checked row
        /// does nothing.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsChecked && ReomveClickEvent != null)
                ReomveClickEvent(this, e);
        }
    }
}
