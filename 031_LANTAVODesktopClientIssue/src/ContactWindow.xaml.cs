/*
 * Dialog that collects a contact's name, email, phone with extension, QQ and cellphone, validates
 * them, and on OK copies them into a ContactInfo. The text boxes are bound to a ContactContext
 * that is the window's DataContext, and the constructors fill it either with blanks or with passed
 * values, splitting the phone into number and extension. On load, the rows that do not fit the
 * user's region are removed: mainland users keep QQ, other users keep the extension and cellphone
 * rows. Each field is checked again on every text change to show or hide its inline error text and
 * icon, and its text is trimmed when it loses focus. OK runs all checks again, lists every failure
 * in one message box, and sets DialogResult only when all checks pass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// ContactWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ContactWindow : Window
    {
        /// <summary>
        /// Object that receives the entered values when OK succeeds. The first two constructors
        /// create a new instance; the third keeps the caller's object, so the caller sees the
        /// result through its own reference.
        /// </summary>
        private ContactInfo _contactInfo;

        public ContactWindow()
        {
            InitializeComponent();
            // Every bound value starts as an empty string rather than null, so the boxes open
            // blank.
            _contactInfo = new ContactInfo();
            _contactContext.Name = string.Empty;
            _contactContext.Email = string.Empty;
            _contactContext.Phone = string.Empty;
            _contactContext.PhoneExt = string.Empty;
            _contactContext.QQ = string.Empty;
            _contactContext.CellPhone = string.Empty;
            this.DataContext = _contactContext;
        }

        public ContactWindow(string name, string email, string phone, string qq, string cellPhoneTw)
        {
            InitializeComponent();
            _contactInfo = new ContactInfo();
            _contactContext.Name = name;
            _contactContext.Email = email;
            // SplitPhone divides the stored combined number into the two values shown in separate
            // boxes; btnOK_Click joins them again with MergePhone.
            PhoneAndPhoneExt phoneAndPhoneExt = PhoneSplitHelper.SplitPhone(phone);
            _contactContext.Phone = phoneAndPhoneExt.Phone;
            _contactContext.PhoneExt = phoneAndPhoneExt.PhoneExt;
            _contactContext.QQ = qq;
            _contactContext.CellPhone = cellPhoneTw;
            this.DataContext = _contactContext;
        }

        public ContactWindow(ContactInfo contactInfo)
        {
            InitializeComponent();
            // The fields start blank here and none of the given object's current values are shown;
            // the object is only written to when OK succeeds.
            _contactInfo = contactInfo;
            _contactContext.Name = string.Empty;
            _contactContext.Email = string.Empty;
            _contactContext.Phone = string.Empty;
            _contactContext.PhoneExt = string.Empty;
            _contactContext.QQ = string.Empty;
            _contactContext.CellPhone = string.Empty;
            this.DataContext = _contactContext;
        }

        #region 属性定义
        /// <summary>
        /// These properties read and write the bound context directly, so values set before the
        /// dialog is shown appear in the boxes.
        /// </summary>
        public string ContectName
        {
            get { return _contactContext.Name; }
            set 
            {
                _contactContext.Name = value;
            }
        }

        public string Email
        {
            get { return _contactContext.Email; }
            set 
            {
                _contactContext.Email = value;
            }
        }

        /// <summary>
        /// Before OK this is the number without extension; after a successful OK it returns the
        /// merged number-plus-extension string, because btnOK_Click writes that back into the
        /// context.
        /// </summary>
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
        #endregion
        /// <summary>
        /// Created by the field initializer, which runs before any constructor body, so the
        /// constructors can fill it before it becomes the DataContext.
        /// </summary>
        private ContactContext _contactContext = new ContactContext();

        /// <summary>
        /// Takes the rows that do not apply to the region out of the panel. For each removed row
        /// the matching validator (CheckPhoneExt, CheckCellphone, CheckQQ) returns true in that
        /// region, so a hidden box never blocks OK.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (UserSession.Current.IsCNArea)
            {
                this.stackPanelContent.Children.Remove(this.gridPhoneExt);
                this.stackPanelContent.Children.Remove(this.gridCellPhoneTw);
            }
            else
            {
                this.stackPanelContent.Children.Remove(this.gridQQ);
            }
        }

        #region 姓名
        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            // The validators run while the user types, so surrounding spaces are removed only
            // here. The length check trims on its own, so it ignores them either way.
            txtName.Text = txtName.Text.Trim();
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            // Runs on every keystroke only to refresh the inline error. The message is discarded
            // here and collected again in CheckContactInfo.
            this.CheckName(out errorMessage);
        }
        #endregion

        #region Email
        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            this.CheckMail(out errorMessage);
        }

        private void txtEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.Trim();
        }
        #endregion

        #region 电话
        private void txtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            this.CheckTelephone(out errorMessage);
        }

        private void txtPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPhone.Text = txtPhone.Text.Trim();
        }
        #endregion

        private void txtPhoneExt_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            this.CheckPhoneExt(out errorMessage);
        }

        private void txtPhoneExt_LostFocus(object sender, RoutedEventArgs e)
        {
            txtPhoneExt.Text = txtPhoneExt.Text.Trim();
        }

        #region 手机号码
        private void txtCellPhoneTw_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            this.CheckCellphone(out errorMessage);
        }

        private void txtCellPhoneTw_LostFocus(object sender, RoutedEventArgs e)
        {
            txtCellPhoneTw.Text = txtCellPhoneTw.Text.Trim();
        }
        #endregion

        #region QQ
        private void txtQQ_TextChanged(object sender, TextChangedEventArgs e)
        {
            string errorMessage;
            this.CheckQQ(out errorMessage);
        }

        private void txtQQ_LostFocus(object sender, RoutedEventArgs e)
        {
            txtQQ.Text = txtQQ.Text.Trim();
        }
        #endregion

        #region 按钮
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (CheckContactInfo())
            {
                //赋值
                _contactInfo.ContactName = _contactContext.Name;
                _contactInfo.Email = _contactContext.Email;
                // Joins number and extension into one string for ContactInfo.Telphone and also
                // stores it back in the context.
                _contactInfo.Telphone = _contactContext.Phone = PhoneSplitHelper.MergePhone(_contactContext.Phone, _contactContext.PhoneExt);
                _contactInfo.QQ = _contactContext.QQ;
                _contactInfo.Cellphone = _contactContext.CellPhone;
                // Setting DialogResult closes a window opened with ShowDialog and makes that call
                // return true.
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Runs every check even after one has failed, so all inline errors are refreshed and the
        /// message box lists every problem, one per line.
        /// </summary>
        private bool CheckContactInfo()
        {
            bool bContactInfo = true;
            string phoneError;

            StringBuilder sbPhone = new StringBuilder();
            if (!CheckName(out phoneError))
            {
                sbPhone.AppendLine(phoneError);
                bContactInfo = false;
            }

            if (!CheckMail(out phoneError))
            {
                sbPhone.AppendLine(phoneError);
                bContactInfo = false;
            }

            // 电话和手机号至少填一个
            if (!UserSession.Current.IsCNArea)
            {
                // Outside the mainland, phone and cellphone are each optional but cannot both be
                // blank. For example, both empty adds the at-least-one message, while a cellphone
                // of "abc" with no phone adds the cellphone needs-digit message.
                if (string.IsNullOrWhiteSpace(this.txtPhone.Text) && string.IsNullOrWhiteSpace(this.txtCellPhoneTw.Text))
                {
                    phoneError = this.TryFindResource("PhoneOrCellphoneAtLeastOneInput") as string;
                    sbPhone.AppendLine(phoneError);
                    bContactInfo = false;
                }
                // 手机号不为空时，检查手机号
                else if (!string.IsNullOrWhiteSpace(this.txtCellPhoneTw.Text) && !CheckCellphone(out phoneError))
                {
                    sbPhone.AppendLine(phoneError);
                    bContactInfo = false;
                }
            }
            // In the mainland the phone is required. Elsewhere CheckTelephone accepts a blank
            // phone and relies on the at-least-one rule above.
            if (!CheckTelephone(out phoneError))
            {
                sbPhone.AppendLine(phoneError);
                bContactInfo = false;
            }

            if (!CheckPhoneExt(out phoneError))
            {
                sbPhone.AppendLine(phoneError);
                bContactInfo = false;
            }

            if (!CheckQQ(out phoneError))
            {
                sbPhone.AppendLine(phoneError);
                bContactInfo = false;
            }

            if (!bContactInfo)
            {
                // The message box appears only when something failed, and the dialog stays open so
                // the user can correct the input.
                ScpMessageBox.Show(this, sbPhone.ToString(), MessageBoxImage.Asterisk);
            }

            return bContactInfo;
        }

        /// <summary>
        /// 大五码最大长度验证
        /// </summary>
        /// <param name="textbox"></param>
        /// <returns></returns>
        private bool CheckBig5MaxLength(TextBox textbox)
        {
            // Limits a field by its Big5 byte count instead of its character count, using the
            // box's own MaxLength. A traditional Chinese character takes 2 bytes and an ASCII
            // character 1, so with MaxLength 20, ten Chinese characters pass and eleven fail.
            // Blank text passes; callers handle emptiness themselves.
            bool bResult = true;
            Encoding endcoding = Encoding.GetEncoding("Big5");
            if (endcoding != null)
            {
                string validateStr = textbox.Text;

                if (string.IsNullOrWhiteSpace(validateStr))
                {
                    return bResult;
                }

                // Measures the trimmed text, so leading and trailing spaces do not count even
                // before LostFocus removes them.
                if (endcoding.GetBytes(validateStr.Trim()).Length > textbox.MaxLength)
                {
                    bResult = false;
                }
            }
            return bResult;
        }

        /// <summary>
        /// 电话里必须有数字
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        private bool CheckPhoneNeedDigit(string phone)
        {
           
            // Passes as soon as one character is a digit. char.IsDigit also accepts other Unicode
            // decimal digits, such as full-width ones. For example, "ext-" fails, "+886 2" passes,
            // and an empty string fails.
            bool bResult = false;
            string cellPhone = phone;
            for (int i = 0; i < cellPhone.Length; i++)
            { 
                if(char.IsDigit(cellPhone[i]))
                {
                    bResult = true;
                    break;
                }
            }
            return bResult;
         
        }

        /// <summary>
        /// 姓名验证
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckName(out string errorMessage)
        {
            // The validators follow one pattern: the first rule that fails sets a message taken
            // from the window's resources, and then the field's error text and icon are shown or
            // collapsed to match the result.
            bool bResult = true;
            errorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(this.txtName.Text))
            {
                errorMessage = this.TryFindResource("NameIsNull") as string;
                bResult = false;
            }
            else if (!this.CheckBig5MaxLength(this.txtName))
            {
                errorMessage = this.TryFindResource("NameTooLong") as string;
                bResult = false;
            }

            if (bResult)
            {
                this.txbNameError.Visibility = this.imgName.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.txbNameError.Text = errorMessage;
                this.txbNameError.Visibility = this.imgName.Visibility = System.Windows.Visibility.Visible;
            }
            return bResult;
        }

        /// <summary>
        /// 邮箱验证
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckMail(out string errorMessage)
        {
            bool bResult = true;
            errorMessage = string.Empty;
            // The text is read untrimmed. Only the length check trims, so RegexUtil.IsEmail sees
            // any surrounding spaces until LostFocus removes them.
            string mail = this.txtEmail.Text;
            if (string.IsNullOrWhiteSpace(mail))
            {
                errorMessage = this.TryFindResource("EmailIsNull") as string;
                bResult = false;
            }
            else if (!this.CheckBig5MaxLength(this.txtEmail))
            {
                errorMessage = this.TryFindResource("EmailTooLong") as string;
                bResult = false;
            }
            else if (!RegexUtil.IsEmail(mail))
            {
                errorMessage = this.TryFindResource("EmailError") as string;
                bResult = false;
            }

            if (bResult)
            {
                this.txbEmailError.Visibility = this.imgEmail.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.txbEmailError.Text = errorMessage;
                this.txbEmailError.Visibility = this.imgEmail.Visibility = System.Windows.Visibility.Visible;
            }
            return bResult;
        }

        /// <summary>
        /// 电话验证
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckTelephone(out string errorMessage)
        {
            // Rules are applied in the order blank, digit, length, and only the first failure is
            // reported; for example, "---" gets the needs-digit message even when it is also too
            // long.
            bool bResult = true;
            errorMessage = string.Empty;
            string phone = this.txtPhone.Text;
            // Outside the mainland a blank phone returns true at once, without touching the inline
            // error text or icon.
            if (!UserSession.Current.IsCNArea)
            {
                //国际化非必填：电话为空时不验证
                if (string.IsNullOrWhiteSpace(phone))
                {
                    return true;
                }
            }

            //为空验证
            if (string.IsNullOrWhiteSpace(phone))
            {
                errorMessage = this.TryFindResource("PhoneIsNull") as string; //'电话不能为空
                bResult = false;
            }
            //电话至少要有一个数字
            else if (!this.CheckPhoneNeedDigit(phone))
            {
                errorMessage = this.TryFindResource("PhoneNeedDigit") as string;
                bResult = false;
            }
            //超出大五码长度验证
            else if (!this.CheckBig5MaxLength(this.txtPhone))
            {
                errorMessage = this.TryFindResource("PhoneTooLong") as string;
                bResult = false;
            }

            if (bResult)
            {
                this.txbPhoneError.Visibility = this.imgPhone.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.txbPhoneError.Text = errorMessage;
                this.txbPhoneError.Visibility = this.imgPhone.Visibility = System.Windows.Visibility.Visible;
            }
            return bResult;
        }

        /// <summary>
        /// 电话分机号验证
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckPhoneExt(out string errorMessage)
        {
            bool bResult = true;
            errorMessage = string.Empty;
            // The extension row exists only outside the mainland, so a mainland user always
            // passes. The extension is optional; only its Big5 length is checked.
            if (UserSession.Current.IsCNArea)
            {
                return true;
            }          

            if (!CheckBig5MaxLength(this.txtPhoneExt))
            {
                errorMessage = this.TryFindResource("PhoneExtTooLong") as string;
                bResult = false;
            }

            if (bResult)
            {
                this.txbPhoneExtError.Visibility = this.imgPhoneExt.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.txbPhoneExtError.Text = errorMessage;
                this.txbPhoneExtError.Visibility = this.imgPhoneExt.Visibility = System.Windows.Visibility.Visible;
            }
            return bResult;
        }

        /// <summary>
        /// 台湾手机验证
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool CheckCellphone(out string errorMessage)
        {
            bool bResult = true;
            errorMessage = string.Empty;
            // Mainland users and a blank cellphone return true before any message or indicator
            // change. A non-blank value outside the mainland must contain a digit and fit within
            // MaxLength.
            string cellPhone = this.txtCellPhoneTw.Text;

            //大陆地区不验证；手机号为空时不验证
            if (UserSession.Current.IsCNArea || string.IsNullOrWhiteSpace(cellPhone))
            {
                return true;
            }

            //不为空验证
            if (string.IsNullOrWhiteSpace(cellPhone))
            {
                errorMessage = this.TryFindResource("CellPhoneIsNull") as string; //'手机不能为空
                bResult = false;
            }
            else if (!this.CheckPhoneNeedDigit(cellPhone))
            {
                errorMessage = this.TryFindResource("CellPhoneNeedDigit") as string; //'手机至少要有一个数字
                bResult = false;
            }
            else if (!this.CheckBig5MaxLength(this.txtCellPhoneTw))
            {
                errorMessage = this.TryFindResource("CellPhoneTooLong") as string;
                bResult = false;
            }

            if (bResult)
            {
                this.txbCellPhoneTwError.Visibility = this.imgCellPhoneTw.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.txbCellPhoneTwError.Text = errorMessage;
                this.txbCellPhoneTwError.Visibility = this.imgCellPhoneTw.Visibility = System.Windows.Visibility.Visible;
            }
            return bResult;
        }


        ///检查QQ
        private bool CheckQQ(out string errorMessage)
        {
            bool bResult = true;
            errorMessage = string.Empty;
            // QQ applies only in the mainland, so other regions pass at once. In the mainland QQ
            // is optional; when filled it must satisfy RegexUtil.IsQQ.
            if (!UserSession.Current.IsCNArea)
            {
                return true;
            }
            string ownQQ = this.txtQQ.Text;
            //非必填。若不为空才验证格式
            if (!string.IsNullOrWhiteSpace(ownQQ) && !RegexUtil.IsQQ(ownQQ))
            {
                errorMessage = this.TryFindResource("QQError") as string;
                bResult = false;
            }

            if (bResult)
            {
                this.txbQQError.Visibility = this.imgQQ.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.txbQQError.Text = errorMessage;
                this.txbQQError.Visibility = this.imgQQ.Visibility = System.Windows.Visibility.Visible;
            }
            return bResult;
        }
        #endregion

        /// <summary>
        /// 取消 关闭窗口 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, and the
            // ContactInfo is left unchanged.
            this.Close();
        }
    }
}
