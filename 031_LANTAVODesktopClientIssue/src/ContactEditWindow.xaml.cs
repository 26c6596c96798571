/*
 * A WPF dialog that edits one contact's name, email, telephone with extension, cellphone and QQ.
 * It checks each field as the user types and checks all of them again when OK is clicked. The
 * values live in a ContactContext that is set as the window's DataContext, and the window's public
 * properties pass straight through to it. The rules depend on UserSession.Current.IsCNArea. In CN
 * the telephone is required and the extension and cellphone rows are removed; elsewhere the QQ row
 * is removed and a telephone or a cellphone must be given. Only btnOK_Click copies the values into
 * the ContactInfo and sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core.Configuration;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using System.ComponentModel;


namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// ContactEditWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ContactEditWindow : WindowBase
    {
        /// <summary>
        /// Receives the edited values only when btnOK_Click passes all checks; nothing else in this
        /// class writes to it.
        /// </summary>
        private ContactInfo _contactInfo;
        /// <summary>
        /// Created with the window so that the pass-through properties and the constructors can use
        /// it before DataContext is assigned.
        /// </summary>
        private ContactContext _contactContext = new ContactContext();
        
        /// <summary>
        /// Each of these properties reads and writes the matching ContactContext property, so a set
        /// raises PropertyChanged on the context. PhoneExt has no pass-through here and is reached
        /// only through the context.
        /// </summary>
        public string ContectName
        {
            get
            {
                return _contactContext.Name;
            }
            set
            {
                _contactContext.Name = value;
            }
        }

        public string Email
        {
            get
            {
                return _contactContext.Email;
            }
            set
            {
                _contactContext.Email = value;
            }
        }

        public string Phone
        {
            get { return _contactContext.Phone; }
            set
            {
                _contactContext.Phone = value;
            }
        }

        public string QQ
        {
            get { return _contactContext.QQ; }
            set
            {
                _contactContext.QQ = value;
            }
        }
        public string CellPhone 
        {
            get { return _contactContext.CellPhone; }
            set
            {
                _contactContext.CellPhone = value;
            }
        }

        /// <summary>
        /// 构造ContactEditWindow类的新实例并创建仅包含默认属性的新数据上下文。
        /// </summary>
        public ContactEditWindow()
        {
            InitializeComponent();
            _contactInfo = new ContactInfo();
            // Every field starts as an empty string rather than null, so later reads of the
            // context, including the phone merge in btnOK_Click, never see null.
            _contactContext.Name = string.Empty;
            _contactContext.Email = string.Empty;
            _contactContext.Phone = string.Empty;
            _contactContext.PhoneExt = string.Empty;
            _contactContext.QQ = string.Empty;
            _contactContext.CellPhone = string.Empty;
            // DataContext is assigned after the values are filled in, so the view receives them
            // all at once.
            this.DataContext = _contactContext;
        }

        /// <summary>
        /// Uses the caller's ContactInfo as the save target, but the form still starts empty: the
        /// object's current values are not loaded. On OK all five of its fields are overwritten.
        /// </summary>
        public ContactEditWindow(ContactInfo contactInfo)
        {
            InitializeComponent();
            _contactInfo = contactInfo;
            _contactContext.Name = string.Empty;
            _contactContext.Email = string.Empty;
            _contactContext.Phone = string.Empty;
            _contactContext.PhoneExt = string.Empty;
            _contactContext.QQ = string.Empty;
            _contactContext.CellPhone = string.Empty;
            this.DataContext = _contactContext;
        }

        /// <summary>
        /// Prefills the form. The single phone string is split into number and extension by
        /// PhoneSplitHelper.SplitPhone, and btnOK_Click joins them back with MergePhone. The
        /// cellPhoneTw argument goes to CellPhone.
        /// </summary>
        public ContactEditWindow(string name, string email, string phone, string qq, string cellPhoneTw)
        {
            InitializeComponent();
            _contactInfo = new ContactInfo();

            _contactContext.Name = name;
            _contactContext.Email = email;

            PhoneAndPhoneExt phoneAndPhoneExt = PhoneSplitHelper.SplitPhone(phone);
            _contactContext.Phone = phoneAndPhoneExt.Phone;
            _contactContext.PhoneExt = phoneAndPhoneExt.PhoneExt;
            _contactContext.QQ = qq;
            _contactContext.CellPhone = cellPhoneTw;
            this.DataContext = _contactContext;
        }





        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the grids from the panel takes them out of the layout, not just out of
            // sight. The checks still read IsCNArea on their own, so the removed fields are also
            // skipped during validation.
            if (UserSession.Current.IsCNArea)
            {
                //对于CN区域，不需要展示Phone extention和Cellphone TW
                stackPanelContent.Children.Remove(gridPhoneExt);
                stackPanelContent.Children.Remove(gridCellPhoneTw);
            }
            else
            {
                //对于非CN区域，不需要展示QQ
                stackPanelContent.Children.Remove(gridQQ);
            }
        }



        /// <summary>
        /// 保存前检查联系人信息，如果信息有错，显示错误标记，并提示错误信息
        /// </summary>
        /// <returns></returns>
        private bool CheckContactInfo()
        {
            // Every check runs even after one fails. This updates each field's error marker and
            // gathers all messages into one box. For example, an empty name and a bad email give
            // two lines.
            bool passCheck = true;
            string errorMessage;

            StringBuilder sb = new StringBuilder();

            if (!CheckName(out errorMessage))
            {
                sb.AppendLine(errorMessage);
                passCheck = false;
            }

            if (!CheckMail(out errorMessage))
            {
                sb.AppendLine(errorMessage);
                passCheck = false;
            }

            // Outside CN, CheckTelephone and CheckCellphone each accept an empty value. This rule
            // is the only place that requires at least one of the two. In CN, CheckTelephone
            // requires the telephone itself.
            if (!UserSession.Current.IsCNArea
                && String.IsNullOrWhiteSpace(txtPhone.Text)
                && String.IsNullOrWhiteSpace(txtCellPhoneTw.Text))
                //phoneNumber && cellphoneList都为空，不通过验证
            {
                errorMessage = this.TryFindResource("PhoneOrCellphoneAtLeastOneInput") as string;
                sb.AppendLine(errorMessage);
                passCheck = false;
            }
            //phone为空，cellphone不为空，如果cellphone输入错误，显示错误

            if (!UserSession.Current.IsCNArea && !String.IsNullOrWhiteSpace(txtCellPhoneTw.Text)) //非CN，而且Cellphone不为空，Cellphone检查。防止出现两个错误消息。
            {
                // CheckCellphone returns true in CN or when the cellphone is empty. So this adds a
                // message only for a non-empty cellphone that has no digit or is too long in Big5
                // bytes.
                if (!CheckCellphone(out errorMessage))
                {
                    sb.AppendLine(errorMessage);
                    passCheck = false;
                }
            }

            // In CN an empty telephone fails here with PhoneIsNull. Outside CN an empty telephone
            // passes, and the rule above decides instead.
            if (!CheckTelephone(out errorMessage))
            {
                sb.AppendLine(errorMessage);
                passCheck = false;
            }

            if (!CheckPhoneExt(out errorMessage))
            {
                sb.AppendLine(errorMessage);
                passCheck = false;
            }

            if (!CheckQQ(out errorMessage))
            {
                sb.AppendLine(errorMessage);
                passCheck = false;
            }

            // Messages come from TryFindResource. If a key is missing, the lookup gives null and
            // AppendLine adds only a blank line for that failure.
            if (!passCheck)
            {                
                // One message box lists all failures, one per line. The dialog stays open.
                ScpMessageBox.Show(this,sb.ToString(),System.Windows.MessageBoxImage.Asterisk);                
            }

            return passCheck;
        }



        /// <summary>
        /// 检查控件的字符串按big5编码后是否超过最大长度
        /// </summary>
        /// <param name="textbox"></param>
        /// <returns></returns>
        private bool CheckBig5MaxLength(TextBox textbox)
        {
            // Empty or whitespace-only text always passes. Otherwise the trimmed text's Big5 byte
            // count is compared with the box's MaxLength, not its character count. With MaxLength
            // 10, five Chinese characters take two bytes each: 10 bytes, which passes. Six take 12
            // bytes and fail.
            bool passCheck = true;

            Encoding big5Encoding = Encoding.GetEncoding("Big5");
            if (big5Encoding != null)
            {
                string text = textbox.Text;
                if (string.IsNullOrWhiteSpace(text))
                {
                    return passCheck;
                }

                if (big5Encoding.GetBytes(text.Trim()).Length > textbox.MaxLength)
                {
                    passCheck = false;
                }
            }

            return passCheck;
        }

        /// <summary>
        /// 检查phone字符串是否包含数字
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        private bool CheckPhoneNeedDigit(string phone)
        {
            //验证输入的座机字符串是否有效，需要验证数字否存在
            bool hasDigit = false;
            // The loop stops at the first digit: "a1" passes and "ext." fails. char.IsDigit also
            // accepts other Unicode decimal digits, such as full-width ones. Callers pass only
            // non-empty strings, after their own IsNullOrWhiteSpace test.
            string cmpString = phone;
            for (int i = 0; i < cmpString.Length; i++)
            {
                if (char.IsDigit(cmpString[i]))
                {
                    hasDigit = true;
                    break;
                }
            }
            return hasDigit;
        }

        /// <summary>
        /// 保存窗口中的数据到联系人信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // If any check fails, nothing is copied and the dialog stays open with the markers
            // shown.
            if (CheckContactInfo())
            {
                _contactInfo.ContactName = _contactContext.Name;
                _contactInfo.Email = _contactContext.Email;
                // The merged telephone is written both to the ContactInfo and back into the
                // context's Phone, while PhoneExt keeps its own value. In CN the extension row is
                // removed, but a PhoneExt set by the prefilling constructor is still merged here.
                this._contactInfo.Telphone = _contactContext.Phone = PhoneSplitHelper.MergePhone(_contactContext.Phone,
                    _contactContext.PhoneExt);
                _contactInfo.QQ = _contactContext.QQ;
                _contactInfo.Cellphone = _contactContext.CellPhone;
                // Setting DialogResult closes a window shown with ShowDialog, and ShowDialog then
                // returns true.
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Each TextChanged handler runs its field's check only to refresh that field's marker. The
        /// returned message is dropped here.
        /// </summary>
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            CheckName(out errorMessage);
        }

        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            CheckMail(out errorMessage);
        }



        private void txtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            CheckTelephone(out errorMessage);
        }



        /// <summary>
        /// In CN, CheckCellphone returns at once and leaves its marker as it was.
        /// </summary>
        private void txtCellPhoneTw_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            CheckCellphone(out errorMessage);
        }

        private void txtPhoneExt_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            CheckPhoneExt(out errorMessage);
        }



        private void txtQQ_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            CheckQQ(out errorMessage);
        }


        #region 一对文本控件，验证的一系列方法

        /// <summary>
        /// Assigning the trimmed text raises TextChanged when trimming changes the text, so the
        /// field's check runs again on the trimmed value.
        /// </summary>
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            txtName.Text = txtName.Text.Trim();
        }

        private void txtEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
        }

        private void txtPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPhone.Text = txtPhone.Text.Trim();
        }



        private void txtCellPhoneTw_LostFocus(object sender, RoutedEventArgs e)
        {
            txtCellPhoneTw.Text = txtCellPhoneTw.Text.Trim();
        }

        private void txtPhoneExt_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPhoneExt.Text = txtPhoneExt.Text.Trim();
        }

        private void txtQQ_LostFocus(object sender, RoutedEventArgs e)
        {
            txtQQ.Text = txtQQ.Text.Trim();
        }



        private bool CheckName(out string errorMessage)
        {
            bool passCheck = true;
            errorMessage = string.Empty;
            // The rules are tried in order and the first failure wins, so each field shows one
            // message. An empty name is reported before any length problem.
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                errorMessage = this.TryFindResource("NameIsNull") as string;
                passCheck = false;
            }
            else if (!CheckBig5MaxLength(txtName))
            {
                errorMessage = this.TryFindResource("NameTooLong") as string;
                passCheck = false;
            }

            if (!passCheck)
            {
                txbNameError.Text = errorMessage;
                // Hidden, unlike Collapsed, keeps the marker's layout space, so the form does not
                // shift when errors appear or clear.
                imgName.Visibility = txbNameError.Visibility = Visibility.Visible;
            }
            else
            {
                imgName.Visibility = txbNameError.Visibility = Visibility.Hidden;
            }

            return passCheck;

        }

        private bool CheckMail(out string errorMessage)
        {
            bool passCheck = true;
            errorMessage = string.Empty;
            string strMail = txtEmail.Text;
            if (string.IsNullOrWhiteSpace(strMail))
            {
                errorMessage = this.TryFindResource("EmailIsNull") as string;
                passCheck = false;
            }
            else if (!CheckBig5MaxLength(txtEmail))
            {
                errorMessage = this.TryFindResource("EmailTooLong") as string;
                passCheck = false;
            }
            else if (!RegexUtil.IsEmail(strMail))
            {
                errorMessage = this.TryFindResource("EmailError") as string;
                passCheck = false;
            }

            if (!passCheck)
            {
                txbEmailError.Text = errorMessage;
                imgEmail.Visibility = txbEmailError.Visibility = Visibility.Visible;
            }
            else
            {
                imgEmail.Visibility = txbEmailError.Visibility = Visibility.Hidden;
            }

            return passCheck;
        }

        private bool CheckTelephone(out string errorMessage)
        {
            bool passCheck = true;
            errorMessage = string.Empty;

            string strPhone = txtPhone.Text;

            //非CN区域，Phone可以为空
            if (!UserSession.Current.IsCNArea && String.IsNullOrWhiteSpace(strPhone))
            {
                // An empty telephone outside CN returns before any marker is updated.
                return true;
            }

            //座机字符串为空不通过
            if (string.IsNullOrWhiteSpace(strPhone))
            {
                errorMessage = this.TryFindResource("PhoneIsNull") as string;
                passCheck = false;
            }
            else if (!CheckPhoneNeedDigit(strPhone))
            {
                errorMessage = this.TryFindResource("PhoneNeedDigit") as string;
                passCheck = false;
            }
            else if (!CheckBig5MaxLength(txtPhone))
            {
                errorMessage = this.TryFindResource("PhoneTooLong") as string;
                passCheck = false;
            }

            if (!passCheck)
            {
                txbPhoneError.Text = errorMessage;
                imgPhone.Visibility = txbPhoneError.Visibility = Visibility.Visible;
            }
            else
            {
                imgPhone.Visibility = txbPhoneError.Visibility = Visibility.Hidden;
            }

            return passCheck;
        }

        private bool CheckCellphone(out string errorMessage)
        {
            bool passCheck = true;
            errorMessage = string.Empty;

            string strCell = txtCellPhoneTw.Text;

            //Cn 区域，不验证
            if (UserSession.Current.IsCNArea)
            {
                return true;
            }

            //Cell phone为空，可以为空
            if (String.IsNullOrWhiteSpace(strCell))
            {
                return true;
            }

            //手机字符串为空验证不通过
            if (string.IsNullOrWhiteSpace(strCell))
            {
                errorMessage = this.TryFindResource("CellPhoneIsNull") as string;
                passCheck = false;
            }
            else if (!CheckPhoneNeedDigit(strCell))
            {
                errorMessage = this.TryFindResource("CellPhoneNeedDigit") as string;
                passCheck = false;
            }
            else if (!CheckBig5MaxLength(txtCellPhoneTw))
            {
                errorMessage = this.TryFindResource("CellPhoneTooLong") as string;
                passCheck = false;
            }

            if (!passCheck)
            {
                txbCellPhoneTwError.Text = errorMessage;
                imgCellPhoneTw.Visibility = txbCellPhoneTwError.Visibility = Visibility.Visible;
            }
            else
            {
                imgCellPhoneTw.Visibility = txbCellPhoneTwError.Visibility = Visibility.Hidden;
            }

            return passCheck;
        }

        private bool CheckPhoneExt(out string errorMessage)
        {
            bool passCheck = true;
            errorMessage = string.Empty;

            //Cn 区域，直接显示正确
            if (UserSession.Current.IsCNArea)
            {
                return true;
            }

            //phone extension不需要验证电话号码格式，不需要验证是否为空。
            //只关注长度
            if (!CheckBig5MaxLength(txtPhoneExt))
            {
                errorMessage = this.TryFindResource("PhoneExtTooLong") as string;
                passCheck = false;
            }

            if (!passCheck)
            {
                txbPhoneExtError.Text = errorMessage;
                imgPhoneExt.Visibility = txbPhoneExtError.Visibility = Visibility.Visible;
            }
            else
            {
                imgPhoneExt.Visibility = txbPhoneExtError.Visibility = Visibility.Hidden;
            }

            return passCheck;
        }

        private bool CheckQQ(out string errorMessage)
        {
            bool passCheck = true;
            errorMessage = string.Empty;

            //!cn 区域，不进行QQ验证
            if (!UserSession.Current.IsCNArea)
            {
                return true;
            }

            string strQQ = txtQQ.Text;
            //非空，才对QQ进行验证
            if (!String.IsNullOrWhiteSpace(strQQ))
            {
                if (!RegexUtil.IsQQ(strQQ))
                {
                    errorMessage = this.TryFindResource("QQError") as string;
                    passCheck = false;
                }
            }
            //QQ为空不进行验证

            if (!passCheck)
            {
                txbQQError.Text = errorMessage;
                imgQQ.Visibility = txbQQError.Visibility = Visibility.Visible;
            }
            else
            {
                imgQQ.Visibility = txbQQError.Visibility = Visibility.Hidden;
            }

            return passCheck;
        }

        #endregion
    }

    #region 创建上下文类
    /// <summary>
    /// Holds the values the dialog edits. Every setter raises PropertyChanged with its property
    /// name, even when the new value equals the old one. The name strings must match the property
    /// names exactly, or listeners watching that property are not told of the change.
    /// </summary>
    public class ContactContext : INotifyPropertyChanged
    {

        private string _Name;

        private string _phone;

        private string _phoneExt;

        private string _email;

        private string _cellphone;

        private string _qq;

        public event PropertyChangedEventHandler PropertyChanged;


        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Phone"));
                }
            }
        }


        /// <summary>
        /// Set only by the constructors and read in btnOK_Click. No property on the window wraps
        /// it.
        /// </summary>
        public string PhoneExt
        {
            get
            {
                return _phoneExt;
            }
            set
            {
                _phoneExt = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("PhoneExt"));
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Email"));
                }
            }
        }



        public string CellPhone
        {
            get
            {
                return _cellphone;
            }
            set
            {
                _cellphone = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CellPhone"));
                }
            }
        }


        public string QQ
        {
            get { return _qq; }
            set
            {
                _qq = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("QQ"));
                }
            }
        }
    }
    #endregion
}
