/*
 * Edits a contact's name, email, phone, extension, QQ and cellphone in a dialog and, when opened
 * for an issue, saves them to the issue service. Each constructor seeds one ContactContext that
 * serves as DataContext, and the public properties read and write that same object. On load, rows
 * not used in the user's region are removed. Every text change and every OK click re-runs the
 * per-field checks, which show or collapse inline error text and icons. OK either closes at once
 * or, with an issue, sends an asynchronous update and closes only when the service reports
 * success.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// ContactEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ContactEditWindow : WindowBase
    {
        /// <summary>
        /// Source name passed to LogHelper for each failure logged by the save call.
        /// </summary>
        private const string LOG_NAME = "ContactEditWindow";

        /// <summary>
        /// Target written with the edited values on OK; when a caller passes its own ContactInfo,
        /// that same instance receives the values.
        /// </summary>
        private ContactInfo _contactInfo;

        /// <summary>
        /// Set only by the IssueInfo constructor; while it is null, OK skips the server update.
        /// </summary>
        private IssueInfo _issueInfo;

        #region 构造方法
        /// <summary>
        /// Created with the window, before any constructor body runs, so every constructor fills
        /// this one instance before assigning it as DataContext.
        /// </summary>
        ContactContext _contactContext = new ContactContext();
        /// <summary>
        /// All fields start as empty strings and the ContactInfo is new, so the edits end up only
        /// in this window's properties and that new object.
        /// </summary>
        public ContactEditWindow()
        {
            InitializeComponent();
            _contactInfo = new ContactInfo();
            _contactContext.Name = string.Empty;
            _contactContext.Email = string.Empty;
            _contactContext.Phone = string.Empty;
            _contactContext.PhoneExt = string.Empty;
            _contactContext.QQ = string.Empty;
            _contactContext.CellPhone = string.Empty;
            this.DataContext = _contactContext;
        }

        /// <summary>
        /// The given ContactInfo is only the target written on OK; its current values are not
        /// copied, so the dialog opens with empty fields.
        /// </summary>
        public ContactEditWindow( ContactInfo contactInfo )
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
        /// Seeds the fields from separate values while keeping a new ContactInfo, so no issue is
        /// updated on OK.
        /// </summary>
        public ContactEditWindow( string name, string email, string phone, string qq, string cellPhoneTw )
        {
            InitializeComponent();
            _contactInfo = new ContactInfo();
            _contactContext.Name = name;
            _contactContext.Email = email;

            // The stored phone is split into number and extension for the two fields; on OK they
            // are joined again with PhoneSplitHelper.MergePhone.
            var splitPhonePhoneExt = PhoneSplitHelper.SplitPhone( phone );
            _contactContext.Phone = splitPhonePhoneExt.Phone;
            _contactContext.PhoneExt = splitPhonePhoneExt.PhoneExt;

            _contactContext.QQ = qq;
            _contactContext.CellPhone = cellPhoneTw;

            this.DataContext = _contactContext;
        }

        public ContactEditWindow( IssueInfo issueInfo )
        {
            InitializeComponent();
            // Keeping the issue switches OK from closing locally to sending UpdateUserContact for
            // this issue.
            _issueInfo = issueInfo;
            _contactInfo = new ContactInfo();
            // Every field is seeded from the issue's own contact values, including QQ and
            // cellphone even when the region later hides their rows.
            _contactContext.Name = _issueInfo.Contactname;
            _contactContext.Email = _issueInfo.Mail;

            var splitPhonePhoneExt = PhoneSplitHelper.SplitPhone( _issueInfo.Telephone );
            _contactContext.Phone = splitPhonePhoneExt.Phone;
            _contactContext.PhoneExt = splitPhonePhoneExt.PhoneExt;

            _contactContext.QQ = _issueInfo.Qq;
            _contactContext.CellPhone = _issueInfo.Cellphone;

            this.DataContext = _contactContext;
        }
        #endregion

        #region 公开属性
        #region 联系人

        /// <summary>
        /// Each of these properties reads or writes the shared context directly, so values read
        /// after OK reflect what the user entered; Phone holds the merged number once OK completes.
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
            get
            {
                return _contactContext.Phone;
            }
            set
            {
                _contactContext.Phone = value;
            }
        }

        public string PhoneExt
        {
            get
            {
                return _contactContext.PhoneExt;
            }
            set
            {
                _contactContext.PhoneExt = value;
            }
        }

        public string QQ
        {
            get
            {
                return _contactContext.QQ;
            }
            set
            {
                _contactContext.QQ = value;
            }
        }

        public string CellPhone
        {
            get
            {
                return _contactContext.CellPhone;
            }
            set
            {
                _contactContext.CellPhone = value;
            }
        }
        #endregion
        #endregion

        #region 事件

        private void WindowBase_Loaded( object sender, RoutedEventArgs e )
        {
            // Removes the region's unused rows from the panel: mainland users lose extension and
            // cellphone, others lose QQ. The text boxes still exist, and each matching check
            // returns true for that region, so hidden fields never block saving.
            if ( ChatConst.CurrentUser.IsCNArea )
            {
                stackPanelContent.Children.Remove( gridPhoneExt );
                stackPanelContent.Children.Remove( gridCellPhoneTw );
            }
            else
            {
                stackPanelContent.Children.Remove( gridQQ );
            }

        }
        #region 输入框

        /// <summary>
        /// Each text change re-validates only its own field and refreshes that field's inline
        /// error; the message out value is discarded here.
        /// </summary>
        private void txtName_TextChanged( object sender, TextChangedEventArgs e )
        {
            string message;
            CheckName( out message );
        }

        private void txtEmail_TextChanged( object sender, TextChangedEventArgs e )
        {
            string message;
            CheckMail( out message );
        }

        private void txtPhone_TextChanged( object sender, TextChangedEventArgs e )
        {
            string message;
            CheckTelephone( out message );
        }

        private void txtPhoneExt_TextChanged( object sender, TextChangedEventArgs e )
        {
            string message;
            CheckPhoneExt( out message );
        }

        private void txtCellPhoneTw_TextChanged( object sender, TextChangedEventArgs e )
        {
            string message;
            CheckCellphone( out message );
        }

        private void txtQQ_TextChanged( object sender, TextChangedEventArgs e )
        {
            string message;
            CheckQQ( out message );
        }

        /// <summary>
        /// Runs every check in a fixed order and collects each failure message on its own line into
        /// one message box. It returns false if any check failed, and every check also updates its
        /// inline error as a side effect. Example outside the mainland, with the name, phone and
        /// cellphone all blank: the name message and the at-least-one message are collected.
        /// CheckTelephone then passes because a blank phone is allowed there, so the box shows two
        /// lines.
        /// </summary>
        private bool CheckContactInfo()
        {
            bool result = true;
            string errorMessage;
            StringBuilder errorMessageTotal = new StringBuilder();
            if ( !CheckName( out errorMessage ) )
            {
                errorMessageTotal.AppendLine( errorMessage );
                result = false;
            }

            if ( !CheckMail( out errorMessage ) )
            {
                errorMessageTotal.AppendLine( errorMessage );
                result = false;
            }

            //非大陆地区
            if ( !ChatConst.CurrentUser.IsCNArea )
            {
                //至少有phone或cellphone不为空
                if ( string.IsNullOrWhiteSpace( txtPhone.Text ) && string.IsNullOrWhiteSpace( txtCellPhoneTw.Text ) )
                {
                    // TryFindResource yields null for a missing key, and AppendLine then adds only
                    // an empty line.
                    errorMessage = TryFindResource( "PhoneOrCellphoneAtLeastOneInput" ) as string;
                    errorMessageTotal.AppendLine( errorMessage );
                    result = false;
                }
                else
                {
                    // With at least one number given, the cellphone is checked only when it is
                    // filled; the phone is checked below in every region.
                    if ( !string.IsNullOrWhiteSpace( txtCellPhoneTw.Text ) && !CheckCellphone( out errorMessage ) )
                    {
                        errorMessageTotal.AppendLine( errorMessage );
                        result = false;
                    }
                }
            }
            // In the mainland this makes the phone required; outside it, a blank phone passes and
            // only a filled one is checked.
            if ( !CheckTelephone( out errorMessage ) )
            {
                errorMessageTotal.AppendLine( errorMessage );
                result = false;
            }

            if ( !CheckPhoneExt( out errorMessage ) )
            {
                errorMessageTotal.AppendLine( errorMessage );
                result = false;
            }

            if ( !CheckQQ( out errorMessage ) )
            {
                errorMessageTotal.AppendLine( errorMessage );
                result = false;
            }

            if ( !result )
            {
                // The box is owned by this window and is shown only when at least one check
                // failed.
                ScpMessageBox.Show( this,
                    errorMessageTotal.ToString(),
                    System.Windows.MessageBoxImage.Asterisk );
            }

            return result;
        }

        //检查big5编码的最大长度
        private bool CheckBig5MaxLength( TextBox textbox )
        {
            bool result = true;
            // Length is measured in Big5 bytes, not characters: ASCII takes one byte and a Chinese
            // character two. With MaxLength 10, ten digits pass but six Chinese characters (12
            // bytes) fail. Each checked box therefore needs a positive MaxLength, since with 0 any
            // non-blank text counts as too long.
            var big5Encoding = Encoding.GetEncoding( "Big5" );
            if ( big5Encoding != null )
            {
                var text = textbox.Text;
                if ( string.IsNullOrWhiteSpace( text ) )
                {
                    //为空肯定不超长
                    return result;
                }

                // The trimmed text is measured, so leading and trailing spaces never count toward
                // the limit.
                if ( big5Encoding.GetBytes( text.Trim() ).Length > textbox.MaxLength )
                {
                    result = false;
                }
            }
            return result;
        }

        //检查是否包含数字
        private bool CheckPhoneNeedDigit( string phone )
        {
            // Returns true at the first character that Char.IsDigit accepts, so "(02)" passes
            // while "ext" or an empty string fails; full-width and other Unicode decimal digits
            // also count.
            bool result = false;
            foreach ( Char item in phone )
            {
                if ( Char.IsDigit( item ) )
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        #endregion

        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            // Nothing is written to _contactInfo or sent unless every field passes.
            if ( CheckContactInfo() )//验证通过
            {
                //更新issue上的联系人
                _contactInfo.ContactName = _contactContext.Name;
                _contactInfo.Email = _contactContext.Email;
                // Phone and extension are merged for sending. The context's Phone is overwritten
                // with the merged value only after a successful update, or at once when there is
                // no issue to update, so the public Phone property and txtPhone through its
                // binding then show the merged value.
                var mergedPhone = PhoneSplitHelper.MergePhone( _contactContext.Phone, _contactContext.PhoneExt);
                _contactInfo.Telphone = mergedPhone;
                _contactInfo.QQ = _contactContext.QQ;
                _contactInfo.Cellphone = _contactContext.CellPhone;

                // Only the IssueInfo constructor sets _issueInfo. Without it there is no issue to
                // update: the edited values stay in _contactInfo and the context, and OK closes.
                if ( _issueInfo == null )
                {
                    _contactContext.Phone = mergedPhone;
                    this.DialogResult = true;
                    return;
                }

                // Saving reads _issueInfo for the contact id and issue id. phone03 carries the
                // cellphone only outside the mainland, where its field is shown. qq is sent in
                // every region; outside the mainland it keeps whatever value the dialog was given.
                var userContact = new UserContact()
                {
                    id = _issueInfo.UserContactId,
                    name = _contactContext.Name,
                    email = _contactContext.Email,
                    phone01 = mergedPhone,
                    qq = _contactContext.QQ,
                    phone03 = !ChatConst.CurrentUser.IsCNArea ? _contactInfo.Cellphone : string.Empty
                };

                // A new service and spinner are created per click; the spinner, owned by this
                // window, is handed to the executer.
                IIssueService issueService = new IssueService();

                Spinner spinner = new Spinner();
                spinner.Owner = this;
                // The request is built here with the issue id and access token but is only sent
                // when Execute runs at the end of the chain.
                var request = issueService.UpdateUserContact( _issueInfo.IssueId, userContact, ChatConst.CurrentUser.AccessToken );
                new AsyncRequestExecuter<SimpleResponse>()
                .UseSpinner( spinner )
                .ConfigureRequest( request )
                .UseResponseHander( ( res =>
                {
                    // Handlers switch to the window's dispatcher before showing message boxes or
                    // setting DialogResult, which belong to the UI thread.
                    this.Dispatcher.Invoke( new Action( () =>
                    {
                        if ( res != null )
                        {
                            // Success needs both strings to match exactly. Any other code or data
                            // shows the failure message, logs ErrMsg and leaves the dialog open so
                            // the user can retry.
                            if (res.Code == "0" && res.Data == "true")
                            {
                                ScpMessageBox.Show( TryFindResource( "UpdateContactUserSuccess" ) as string, MessageBoxImage.Asterisk );
                                _contactContext.Phone = mergedPhone;
                                // Setting DialogResult closes the window; this requires the window
                                // to have been opened with ShowDialog.
                                this.DialogResult = true;
                            }
                            else
                            {
                                ScpMessageBox.Show( TryFindResource( "UpdateContactUserFailed" ) as string, MessageBoxImage.Asterisk );
                                LogHelper.ExceptionLog( LOG_NAME, "Update Service error", res.ErrMsg );
                            }
                        }
                        else
                        {
                            ScpMessageBox.Show( TryFindResource( "UpdateContactUserFailed" ) as string, MessageBoxImage.Asterisk );
                            LogHelper.ExceptionLog( LOG_NAME, "Update Service error", "res is null" );
                        }
                    } ) );
                } ) )
                .Error( ( response ) =>
                {
                    // The exception is logged only when present; the response content is logged in
                    // every case.
                    if ( response.ErrorException != null )
                    {
                        LogHelper.ExceptionLog( LOG_NAME, "update ContactUser error", response.ErrorException );
                    }
                    LogHelper.ExceptionLog( LOG_NAME, "update ContactUser error", response.Content );

                    this.Dispatcher.Invoke( new Action( () =>
                    {
                        string errMessage;
                        // A general error message parsed from the response is preferred; otherwise
                        // the ConnectError resource is shown.
                        if ( !ResponseErrorHelper.TryAnalysisGeneralError( response, out errMessage ) )
                        {
                            errMessage = TryFindResource( "ConnectError" ) as string;
                        }

                        ScpMessageBox.Show( errMessage, MessageBoxImage.Error );
                    } ) );
                } )
                .Execute();
            }
        }
        #endregion

        #region 输入框失去焦点移除多余的空格
        /// <summary>
        /// Trimming when focus leaves changes Text, which raises TextChanged and re-validates the
        /// trimmed value.
        /// </summary>
        private void txtName_LostFocus( object sender, RoutedEventArgs e )
        {
            txtName.Text = txtName.Text.Trim();
        }

        private void txtEmail_LostFocus( object sender, RoutedEventArgs e )
        {
            txtEmail.Text = txtEmail.Text.Trim();
        }

        private void txtPhone_LostFocus( object sender, RoutedEventArgs e )
        {
            txtPhone.Text = txtPhone.Text.Trim();
        }

        private void txtPhoneExt_LostFocus( object sender, RoutedEventArgs e )
        {
            txtPhoneExt.Text = txtPhoneExt.Text.Trim();
        }

        private void txtQQ_LostFocus( object sender, RoutedEventArgs e )
        {
            txtQQ.Text = txtQQ.Text.Trim();
        }

        private void txtCellPhoneTw_LostFocus( object sender, RoutedEventArgs e )
        {
            txtCellPhoneTw.Text = txtCellPhoneTw.Text.Trim();
        }
        #endregion

        #region 验证
        /// <summary>
        /// 检验姓名
        /// </summary>
        private bool CheckName(out string errorMessage)
        {
            // A blank name fails first; the Big5 length check runs only on non-blank input. On
            // failure the error text and icon are shown together, and on success both are
            // collapsed.
            var result = true;
            errorMessage = string.Empty;

            if ( string.IsNullOrWhiteSpace( txtName.Text ) )
            {
                errorMessage = TryFindResource( "NameIsNull" ) as string;
                result = false;
            }
            else if ( !CheckBig5MaxLength( txtName ) )
            {
                errorMessage = TryFindResource( "NameTooLong" ) as string;
                result = false;
            }

            if ( !result )
            {
                txbNameError.Text = errorMessage;
                txbNameError.Visibility = imgName.Visibility = Visibility.Visible;
            }
            else
            {
                txbNameError.Visibility = imgName.Visibility = Visibility.Collapsed;
            }

            return result;
        }

        /// <summary>
        /// 检验邮件
        /// </summary>
        private bool CheckMail(out string errorMessage)
        {
            var result = true;
            errorMessage = string.Empty;
            // Checks stop at the first failure: blank, then Big5 length, then RegexUtil.IsEmail
            // format. An overlong invalid address therefore reports only the length error.
            var mail = txtEmail.Text;
            if ( string.IsNullOrWhiteSpace( mail ) )
            {
                errorMessage = TryFindResource( "EmailIsNull" ) as string;
                result = false;
            }
            else if ( !CheckBig5MaxLength( txtEmail ) )
            {
                errorMessage = TryFindResource( "EmailTooLong" ) as string;
                result = false;
            }
            else if ( !RegexUtil.IsEmail( mail ) )
            {
                errorMessage = TryFindResource( "EmailError" ) as string;
                result = false;
            }

            if ( !result )
            {
                txbEmailError.Text = errorMessage;
                txbEmailError.Visibility = imgEmail.Visibility = Visibility.Visible;
            }
            else
            {
                txbEmailError.Visibility = imgEmail.Visibility = Visibility.Collapsed;
            }

            return result;
            
        }

        /// <summary>
        /// 检验联系电话
        /// </summary>
        private bool CheckTelephone(out string errorMessage)
        {
            bool result = true;
            errorMessage = string.Empty;
            // Outside the mainland a blank phone passes at once, while the mainland requires one.
            // A filled phone must contain a digit and then fit the Big5 byte limit, in that order.
            var phone = txtPhone.Text;

            //海外联系电话是非必填，当联系电话为空时后续步骤就不用检验了
            if ( !ChatConst.CurrentUser.IsCNArea && 
                string.IsNullOrWhiteSpace(phone) )
            {
                return true;
            }
            //联系电话
            if ( string.IsNullOrWhiteSpace( phone ) )
            {
                errorMessage = TryFindResource( "PhoneIsNull" ) as string;
                result = false;
            }
            else if ( !CheckPhoneNeedDigit( phone ) )
            {
                errorMessage = TryFindResource( "PhoneNeedDigit" ) as string;
                result = false;
            }
            else if ( !CheckBig5MaxLength( txtPhone ) )
            {
                errorMessage = TryFindResource( "PhoneTooLong" ) as string;
                result = false;
            }

            if ( !result )
            {
                txbPhoneError.Text = errorMessage;
                txbPhoneError.Visibility = imgPhone.Visibility = Visibility.Visible;
            }
            else
            {
                txbPhoneError.Visibility = imgPhone.Visibility = Visibility.Collapsed;
            }

            return result;
        }

        /// <summary>
        /// 检验分机
        /// </summary>
        private bool CheckPhoneExt(out string errorMessage)
        {
            bool result = true;
            errorMessage = string.Empty;
            
            // Mainland users have no extension row, so the check passes there without touching the
            // inline display.
            if ( ChatConst.CurrentUser.IsCNArea )
            {
                return true;
            }

            // Only length is checked; a blank extension passes because CheckBig5MaxLength accepts
            // blank text.
            if ( !CheckBig5MaxLength( txtPhoneExt ) )
            {
                errorMessage = TryFindResource( "PhoneExtTooLong" ) as string;
                result = false;
            }

            if ( !result )
            {
                txbPhoneExtError.Text = errorMessage;
                txbPhoneExtError.Visibility = imgPhoneExt.Visibility = Visibility.Visible;
            }
            else
            {
                txbPhoneExtError.Visibility = imgPhoneExt.Visibility = Visibility.Collapsed;
            }

            return result;
        }

        /// <summary>
        /// 检验行动电话
        /// </summary>
        private bool CheckCellphone(out string errorMessage)
        {
            bool result = true;
            errorMessage = string.Empty;
            // The cellphone is checked only outside the mainland and only when filled. It then
            // needs a digit and must fit the Big5 byte limit.
            var cellphone = txtCellPhoneTw.Text;

            //海外行动电话非必填，如果行动电话为空则不进行以下步骤
            if ( ChatConst.CurrentUser.IsCNArea || string.IsNullOrWhiteSpace( cellphone ) )
            {
                return true;
            }

            if ( string.IsNullOrWhiteSpace( cellphone ) )
            {
                errorMessage = TryFindResource( "CellPhoneIsNull" ) as string;
                result = false;
            }
            else if ( !CheckPhoneNeedDigit( cellphone ) )
            {
                errorMessage = TryFindResource( "CellPhoneNeedDigit" ) as string;
                result = false;
            }
            else if ( !CheckBig5MaxLength( txtCellPhoneTw ) )
            {
                errorMessage = TryFindResource( "CellPhoneTooLong" ) as string;
                result = false;
            }

            if ( !result )
            {
                txbCellPhoneTwError.Text = errorMessage;
                txbCellPhoneTwError.Visibility = imgCellPhoneTw.Visibility = Visibility.Visible;
            }
            else
            {
                txbCellPhoneTwError.Visibility = imgCellPhoneTw.Visibility = Visibility.Collapsed;
            }

            return result;
        }

        /// <summary>
        /// 检验QQ
        /// </summary>
        private bool CheckQQ(out string errorMessage)
        {
            // QQ is validated only in the mainland, where its row is shown. There it is optional,
            // and a filled value must pass RegexUtil.IsQQ.
            bool result = true;
            errorMessage = string.Empty;

            //非大陆地区QQ不需要验证
            if ( !ChatConst.CurrentUser.IsCNArea )
            {
                return true;
            }

            var qq = txtQQ.Text;
            if ( !string.IsNullOrWhiteSpace( qq ) && 
                !RegexUtil.IsQQ( qq ) )
            {
                errorMessage = TryFindResource( "QQError" ) as string;
                result = false;
            }

            if ( !result )
            {
                txbQQError.Text = errorMessage;
                txbQQError.Visibility = imgQQ.Visibility = Visibility.Visible;
            }
            else
            {
                txbQQError.Visibility = imgQQ.Visibility = Visibility.Collapsed;
            }

            return result;
        }

        #endregion


    }
}
