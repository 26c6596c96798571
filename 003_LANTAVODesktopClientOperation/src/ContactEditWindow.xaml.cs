/*
 * Dialog for entering a contact's name, email, phone and QQ, with a ContactContext set as the
 * DataContext for the XAML. Typing runs the format checks at once: non-empty invalid text shows an
 * error icon and label and refocuses the box, and valid or empty text hides them. OK runs every
 * check together. Only if all pass does it copy the values into the ContactInfo given to the
 * constructor, if there is one, and set DialogResult to true, which ends ShowDialog with true.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Client.Operation
{
    /// <summary>
    /// ContactEditWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ContactEditWindow : WindowBase
    {
        /// <summary>
        /// Created with the window so the constructors can fill it before it becomes the
        /// DataContext.
        /// </summary>
        private ContactContext _contactContext = new ContactContext();
        /// <summary>
        /// 联系人
        /// </summary>
        public string ContectName
        {
            // These properties pass straight through to the context, so setting one raises its
            // PropertyChanged. Callers of the four-argument constructor read the results back
            // through them.
            get { return _contactContext.Name; }
            set { _contactContext.Name = value; }
        }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email
        {
            get { return _contactContext.Email; }
            set { _contactContext.Email = value; }
        }
        /// <summary>
        /// 電話
        /// </summary>
        public string Phone
        {
            get { return _contactContext.Phone; }
            set { _contactContext.Phone = value; }
        }
        /// <summary>
        /// QQ
        /// </summary>
        public string QQ
        {
            get { return _contactContext.QQ; }
            set { _contactContext.QQ = value; }
        }
        /// <summary>
        /// Filled by OK. It is null when the window is built with the parameterless or
        /// four-argument constructor, and then OK only sets DialogResult.
        /// </summary>
        private ContactInfo _contactInfo;
        /// <summary>
        /// 新增联系方式初始化
        /// </summary>
        public ContactEditWindow()
        {
            InitializeComponent();
            // Empty strings are used rather than null because CheckContactInfo tests emptiness
            // with == "", and a null field would not count as empty.
            _contactContext.Name = "";
            _contactContext.Email = "";
            _contactContext.Phone = "";
            _contactContext.QQ = "";
            this.DataContext = _contactContext;
        }
        /// <summary>
        /// 新增联系方式初始化
        /// </summary>
        public ContactEditWindow(ContactInfo contactInfo)
        {
            InitializeComponent();
            _contactInfo = contactInfo;
            _contactContext.Name = "";
            _contactContext.Email = "";
            _contactContext.Phone = "";
            _contactContext.QQ = "";
            this.DataContext = _contactContext;
        }
        /// <summary>
        /// 自定义联系方式初始化：
        /// 使用时，通过验证才可用
        /// </summary>
        /// <param name="name">联系人姓名</param>
        /// <param name="email">邮箱</param>
        /// <param name="phone">電話</param>
        /// <param name="qq">QQ</param>
        public ContactEditWindow(string name, string email, string phone, string qq)
        {
            InitializeComponent();
            // Prefills the fields from the arguments. No ContactInfo is kept, so results are read
            // back through the properties.
            _contactContext.Name = name;
            _contactContext.Email = email;
            _contactContext.Phone = phone;
            _contactContext.QQ = qq;
            this.DataContext = _contactContext;
        }

        /// <summary>
        /// 联系人验证
        /// </summary>
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// 邮箱验证
        /// </summary>
        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            // CheckMail itself shows the error icon and label for invalid text; this handler only
            // hides them once the text is valid or empty.
            if (CheckMail())
            {
                imgEmail.Visibility = Visibility.Hidden;
                lblEmailError.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 電話验证
        /// </summary>
        private void txtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CheckTelephone())
            {
                imgPhone.Visibility = Visibility.Hidden;
                lblPhoneError.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// QQ验证
        /// </summary>
        private void txtQQ_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CheckQQ())
            {
                imgQQ.Visibility = Visibility.Hidden;
                lblQQError.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// 联系方式验证，点击确定时
        /// </summary>
        /// <returns></returns>
        private bool CheckContactInfo()
        {
            #region 验证
            bool result = true;
            // Every check runs even after one fails, so each empty field gets its own message box.
            // The format checks add no message, only the icon, the label and focus.
            if (_contactContext.Name == "")
            {
                ScpMessageBox.Show(this, this.TryFindResource("NameNotNull") as string, MessageBoxImage.Asterisk);
                result = false;
            }
            if (_contactContext.Email == "")
            {
                ScpMessageBox.Show(this, this.TryFindResource("MailNotNull") as string, MessageBoxImage.Asterisk);
                result = false;
            }
            else
            {
                //判断mail合法性
                if (!CheckMail())
                {
                    result = false;
                }
            }

            if (_contactContext.Phone == "")
            {
                ScpMessageBox.Show(this, this.TryFindResource("PhoneNotNull") as string, MessageBoxImage.Asterisk);
                result = false;
            }
            else
            {
                //判断Telephone合法性
                if (!CheckTelephone())
                {
                    result = false;
                }
            }
            // QQ may be empty; only non-empty text must pass RegexUtil.IsQQ.
            if (!CheckQQ())
            {
                result = false;
            }
            #endregion

            return result;
        }

        /// <summary>
        /// 确定按钮点击时
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (CheckContactInfo())
            {
                // Only name, email, phone and QQ are copied; other ContactInfo fields keep what
                // the caller set.
                if (this._contactInfo != null)
                {
                    this._contactInfo.ContactName = _contactContext.Name;
                    this._contactInfo.Email = _contactContext.Email;
                    this._contactInfo.Telphone = _contactContext.Phone;
                    this._contactInfo.QQ = _contactContext.QQ;
                }
                // Setting DialogResult on a window shown with ShowDialog closes it and makes
                // ShowDialog return true.
                this.DialogResult = true;
            }

        }

        /// <summary>
        /// 联系人文本框 焦点离开时
        /// </summary>
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 邮箱文本框 焦点离开时
        /// </summary>
        private void txtEmail_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 電話 文本框 焦点离开时
        /// </summary>
        private void txtPhone_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// QQ 文本框 焦点离开时
        /// </summary>
        private void txtQQ_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 判断Telephone合法性
        /// </summary>
        /// <returns>tru：合法，false:不合法</returns>
        private bool CheckTelephone()
        {
            bool result = true;
            // Blank or whitespace text counts as valid here, so emptiness is left to
            // CheckContactInfo. RegexUtil.IsPhone checks the untrimmed text.
            if (txtPhone.Text.Trim() != "" && !RegexUtil.IsPhone(txtPhone.Text))
            {
                result = false;
                imgPhone.Visibility = Visibility.Visible;
                lblPhoneError.Visibility = Visibility.Visible;
                //验证BUG，在此设置焦点解决
                txtPhone.Focus();
            }
            return result;
        }
        /// <summary>
        /// 判断邮箱合法性
        /// </summary>
        /// <returns>tru：合法，false:不合法</returns>
        private bool CheckMail()
        {
            bool result = true;
            // Same rule with RegexUtil.IsEmail: empty text passes, and non-empty invalid text
            // shows the indicators and takes focus.
            if (txtEmail.Text.Trim() != "" && !RegexUtil.IsEmail(txtEmail.Text))
            {
                result = false;
                imgEmail.Visibility = Visibility.Visible;
                lblEmailError.Visibility = Visibility.Visible;
                //验证BUG，在此设置焦点解决
                txtEmail.Focus();
            }
            return result;
        }
        /// <summary>
        /// 判断QQ合法性
        /// </summary>
        /// <returns>tru：合法，false:不合法</returns>
        private bool CheckQQ()
        {
            bool result = true;
            // Same pattern with RegexUtil.IsQQ. Because this is the last check CheckContactInfo
            // runs, an invalid QQ ends up holding focus over an invalid email or phone.
            if (txtQQ.Text.Trim() != "" && !RegexUtil.IsQQ(txtQQ.Text))
            {
                result = false;
                imgQQ.Visibility = Visibility.Visible;
                lblQQError.Visibility = Visibility.Visible;
                //验证BUG，在此设置焦点解决
                txtQQ.Focus();
            }
            return result;
        }
    }
}
