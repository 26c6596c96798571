/*
 * Lets the signed-in user pick a contact and plan download and update times for an update request,
 * then submits that request to the issue service. The constructor copies session values, creates
 * the contact config service and fills a stack panel with contact boxes from the session user and
 * the saved contacts. The selection code keeps one box checked at most, and the checked box's
 * fields are copied into the request's userContact. Adding, clicking or removing a box keeps that
 * copy in step, and removing a box rewrites the saved contact list from the panel. _issue must be
 * assigned before submitting, clicking or removing a box, since those handlers dereference it.
 */
namespace LANTAVO.Desktop.Client.Operation
{
    using RestSharp;
    using LANTAVO.Common;
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Core.Configuration;
    using LANTAVO.Desktop.Core.Services.File;
    using LANTAVO.Desktop.Core.Session;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Issue;
    using LANTAVO.Desktop.WPF.Utility;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Text;

    /// <summary>
    /// AppointmentOptionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AppointmentOptionWindow : WindowBase
    {
        public Issue _issue
        {
            get { return _issueValue; }
            // The request is stored first, so a null value just clears it. For a non-null request,
            // each checked box's fields overwrite userContact, so with several checked boxes the
            // last one in panel order would win.
            set
            {
                _issueValue = value;
                if (value == null)
                {
                    return;
                }
                // A contact checked before the request was set is copied into it now.
                foreach (AbstractListBox box in this.ContactStackPanel.Children)
                {
                    if (box.IsChecked)
                    {
                        AbstractContext context = box.AbstractContext;
                        value.userContact.name = context.Name;
                        value.userContact.email = context.Email;
                        value.userContact.phone01 = context.Phone;
                        value.userContact.qq = context.QQ;
                        value.userContact.phone03 = context.CellPhoneTw;
                    }
                }
            }
        }

        private Issue _issueValue;

        /// <summary>
        /// Reads and writes the saved contact list for the current user id. It is created in the
        /// constructor and used by LoadUserContact and SaveContactInfo.
        /// </summary>
        private IContactInfoConfigService _contactInfoConfigService;
        private IIssueService _issueService;

        private static readonly object writeLock = new object();

        private string _userId = "";
        private string _accessToken = "";
        private string _userName = "";
        private string _userNickName = "";
        private string _userCellphone = "";
        private string _userCellphoneTw = "";
        private string _userMail = "";

        public AppointmentOptionWindow()
        {
            InitializeComponent();

            // Session values are copied once here, so a session change after the window opens does
            // not reach these fields. The submit call reads UserId and AccessToken from the
            // session again.
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;
            _userName = UserSession.Current.UserName;
            _userNickName = UserSession.Current.UserNickName;
            _userCellphone = UserSession.Current.UserCellPhone;
            _userCellphoneTw = UserSession.Current.UserCellPhoneTw;
            _userMail = UserSession.Current.UserMail;

            _contactInfoConfigService = new ContactInfoConfigService(_userId);
            _issueService = new IssueService();

            // DisplayDateStart hides earlier dates in the calendar, so both pickers show nothing
            // earlier than two days from now. Choosing a download date moves the update picker's
            // start again.
            dateDownload.DisplayDateStart = DateTime.Now.AddDays(2);
            dateUpdate.DisplayDateStart = DateTime.Now.AddDays(2);
            // This runs after InitializeComponent because it fills ContactStackPanel. _issue is
            // still null here, so checked boxes reach the request only when _issue is assigned.
            LoadUserContact();
        }

        /// <summary>
        /// 加载用户联系方式
        /// </summary>
        private void LoadUserContact()
        {
            // The session user's own contact is offered only when nickname, cellphone and mail are
            // all non-blank. It is added checked, but a saved contact marked IsLastUsed that is
            // added after it takes the top place and the check.
            if ((!string.IsNullOrWhiteSpace(_userNickName)) && (!string.IsNullOrWhiteSpace(_userCellphone)) 
                && (!string.IsNullOrWhiteSpace(_userMail)))
            {
                //已有用户联系方式，先判断是否已经存在常用联系方式中
                if (!ContactInfoIsExsits(_userNickName, _userMail, _userCellphone, "", _userCellphoneTw))
                {
                    CreateAbstractListBox(_userNickName, _userMail, _userCellphone, "", true, _userCellphoneTw);
                }
            }
            // Saved contacts are added in stored order, and any already on the panel are skipped.
            // QQ is passed as empty, and IsLastUsed decides whether a box is checked and placed at
            // the top.
            ContactInfoConfig contactInfoConfig = this._contactInfoConfigService.Read();
            foreach (ContactInfo contactInfo in contactInfoConfig.ContactInfos)
            {
                if (!ContactInfoIsExsits(contactInfo.ContactName, contactInfo.Email, contactInfo.Telphone, "", contactInfo.Cellphone))
                {
                    CreateAbstractListBox(contactInfo.ContactName, contactInfo.Email, contactInfo.Telphone, "", contactInfo.IsLastUsed, contactInfo.Cellphone);
                }
            }
        }
        
        /// <summary>
        /// 新增联系方式
        /// </summary>
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            // ContactEditWindow fills this object and sets DialogResult to true only after its
            // validation passes. A null or false result discards the object.
            ContactInfo contactInfo = new ContactInfo();
            ContactEditWindow window = new ContactEditWindow(contactInfo);
            bool? value = window.ShowDialog();
            if (value != null && value.Value)
            {
                if (!ContactInfoIsExsits(contactInfo.ContactName, contactInfo.Email, contactInfo.Telphone, "", contactInfo.Cellphone))
                {
                    // A new contact is added checked. It moves to the top, unchecks the others and
                    // becomes the request contact.
                    CreateAbstractListBox(contactInfo.ContactName, contactInfo.Email, contactInfo.Telphone, "", true, contactInfo.Cellphone);
                }
            }
        }
        /// <summary>
        /// 确定
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // An empty name, email or first phone blocks submission. These fields are blanked when
            // the checked contact is removed and filled again when a box is selected.
            if (_issue.userContact.name == "" || _issue.userContact.email == "" || _issue.userContact.phone01 == "")
            {
                ScpMessageBox.Show(this, this.TryFindResource("SelectContactFirst") as string, MessageBoxImage.Asterisk);
                return;
            }
            //获取时间
            if (this.dateDownload.SelectedDate == null || this.dateUpdate.SelectedDate == null)
            {
                // If either date is left unselected, the submit ends without a message.
                return;
            }
            // Builds the text the service receives: the date as yyyy-MM-dd, a space, then the time
            // box text with " : " collapsed to ":" and trimmed. For example, a time shown as "09 :
            // 30" becomes "09:30" after the date.
            string planDownloadTime = this.dateDownload.SelectedDate.Value.ToString("yyyy-MM-dd") + " " + this.timeDownload.Text.ToString().Replace(" : ", ":").Trim();
            string planUpdateTime = this.dateUpdate.SelectedDate.Value.ToString("yyyy-MM-dd") + " " + this.timeUpdate.Text.ToString().Replace(" : ", ":").Trim();

            //代填时间,后台统一处理查询时问题
            this._issue.planDownloadTime = planDownloadTime;
            this._issue.planUpdateTime = planUpdateTime;

            // 开始查询
            Spinner spin = new Spinner();
            // Because this window owns the spinner, the spinner stays above it while the request
            // runs.
            spin.Owner = this;
            // The request is built from _issue and the session's current user id and token. On
            // success SubmitResponseHandler gets the parsed body; on failure RequestErrorHandler
            // gets the raw response.
            new AsyncRequestExecuter<SubmitResponse>()
                .UseSpinner(spin)
                .ConfigureRequest(_issueService.SubmitUpdateRequestIssue(_issue, UserSession.Current.UserId, UserSession.Current.AccessToken))
                    .UseResponseHander(new Action<SubmitResponse>(this.SubmitResponseHandler))
                    .Error(new Action<IRestResponse<SubmitResponse>>(this.RequestErrorHandler))
                    .Execute();
        }

        private void RequestErrorHandler(IRestResponse<SubmitResponse> response)
        {
            string message;
            // The failure is logged before any message is built.
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);

            // TryAnalysisGeneralError supplies a message for errors it recognizes. For any other
            // error the raw ErrorMessage is shown.
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message))
            {
                message = response.ErrorMessage;
            }

            // Dispatcher.Invoke runs the message box on this window's UI thread, whatever thread
            // the executer calls this handler on.
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                ScpMessageBox.Show(message, MessageBoxImage.Error);
            }));
        }

        private void SubmitResponseHandler(SubmitResponse response)
        {
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                // Code "0" means success: the user is told and the window closes. Any other code
                // leaves the window open for another try and logs ErrMsg wrapped in an exception.
                if (response.Code == "0")
                {
                    // A failure while showing the message or closing the window is logged and
                    // swallowed.
                    try
                    {
                        ScpMessageBox.Show(this, this.TryFindResource("SubmitSuccess") as string, MessageBoxImage.Asterisk);
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        LoggerUtils.ExceptionLog("Operation", "Submit error", ex);
                    }
                }
                else
                {
                    // 上传失败，提示用户
                    ScpMessageBox.Show(this, this.TryFindResource("SubmitError") as string, MessageBoxImage.Error);
                    LoggerUtils.ExceptionLog("Operation", "Submit failed", new Exception(response.ErrMsg));
                }
            }));
        }

        /// <summary>
        /// 联系方式已经存在
        /// </summary>
        /// <param name="name">联系人</param>
        /// <param name="email">邮箱</param>
        /// <param name="phone">電話</param>
        /// <param name="qq">QQ</param>
        /// <returns>true：已经存在，false：不存在</returns>
        private bool ContactInfoIsExsits(string name, string email, string phone, string qq, string cellPhoneTw)
        {
            // Two contacts count as the same when their trimmed name, email, phone and CellPhoneTw
            // all match. QQ is not compared, so " Ann " matches "Ann" when the other fields are
            // equal, whatever their QQ.
            foreach (AbstractListBox box in this.ContactStackPanel.Children)
            {
                AbstractContext context = box.AbstractContext;
                if ((name.Trim() == context.Name.Trim()) && (email.Trim() == context.Email.Trim()) && (phone.Trim() == context.Phone.Trim())
                    && (cellPhoneTw.Trim() == context.CellPhoneTw.Trim()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 添加常用联系方式
        /// </summary>
        /// <param name="name">联系人</param>
        /// <param name="email">邮箱</param>
        /// <param name="phone">電話</param>
        /// <param name="qq">QQ</param>
        /// <param name="isChecked">true:选中，false:未选中</param>
        private bool CreateAbstractListBox(string name, string email, string phone, string qq, bool isChecked, string cellPhoneTw)
        {
            try
            {
                // Name, email and phone must all be non-blank; otherwise no box is created and
                // false is returned.
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(phone))
                {
                    return false;
                }
                else if (name.Trim() == "" || email.Trim() == "" || phone.Trim() == "")
                {
                    return false;
                }

                if (isChecked)
                {
                    if (name.Trim() == "" || email.Trim() == "" || phone.Trim() == "")
                    {
                        isChecked = false;
                    }
                }

                AbstractListBox box = new AbstractListBox(name, email, phone, isChecked, cellPhoneTw);
                box.ListBoxMouseLeftButtonDownEvent += new EventHandler(Listbox_ListBoxMouseLeftButtonDownEvent);
                box.ReomveClickEvent += new EventHandler(Listbox_ReomveClickEvent);

                // A checked box becomes the only checked one and goes to the top of the panel. The
                // other boxes are unchecked before the insert, so the new box keeps its check.
                if (isChecked)
                {
                    //让其他所有已被选中的联系方式设置为未选中，当前项目选中
                    foreach (AbstractListBox listBox in this.ContactStackPanel.Children)
                    {
                        listBox.IsChecked = false;
                    }

                    //置顶：选中项
                    this.ContactStackPanel.Children.Insert(0, box);

                    //设置联系人信息
                    if (_issue != null)
                    {
                        // _issue is null while the constructor loads contacts, so this copy only
                        // happens for later additions. The _issue setter covers the earlier ones.
                        _issue.userContact.name = name;
                        _issue.userContact.email = email;
                        _issue.userContact.phone01 = phone;
                        _issue.userContact.qq = qq;
                        _issue.userContact.phone03 = cellPhoneTw;
                    }
                }
                else
                {
                    this.ContactStackPanel.Children.Add(box);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("Contact error", ex);
                return false;
            }
            // Returns true only when a box was added and checked.
            return isChecked;
        }
        /// <summary>
        /// 删除联系方式处理
        /// </summary>
        private void Listbox_ReomveClickEvent(object sender, EventArgs e)
        {
            // Nothing changes unless the user confirms with OK.
            if (ScpMessageBox.Show(this, this.TryFindResource("DeleteMsg") as string, this.TryFindResource("Contact") as string,
                ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Removing the checked contact blanks the request contact, so submit asks the user
                // to choose another one before it proceeds.
                if (((AbstractListBox)sender).IsChecked)
                {
                    //选中的联系方式被删除
                    _issue.userContact.name = "";
                    _issue.userContact.email = "";
                    _issue.userContact.phone01 = "";
                    _issue.userContact.qq = "";
                    _issue.userContact.phone03 = "";
                }
                ContactStackPanel.Children.Remove(sender as AbstractListBox);
                // The saved list is rewritten from the panel after removal, so the deleted contact
                // does not come back on the next load.
                SaveContactInfo();
            }
        }
        /// <summary>
        /// 联系方式点击事件处理
        /// </summary>
        private void Listbox_ListBoxMouseLeftButtonDownEvent(object sender, EventArgs e)
        {
            // Senders that are not an AbstractListBox are ignored.
            AbstractListBox listBox = sender as AbstractListBox;

            if (listBox == null)
            {
                return;
            }

            try
            {
                //让其他所有已被选中的值设置为未选中
                foreach (AbstractListBox box in this.ContactStackPanel.Children)
                {
                    if (box != listBox)
                    {
                        box.IsChecked = false;
                    }
                }
                //当前值
                listBox.IsChecked = true;
                //赋值
                AbstractContext abstractContext = listBox.AbstractContext;
                // A click before _issue is assigned throws here and ends in the catch below, which
                // logs it; the clicked box stays checked.
                var userContact = _issue.userContact;
                userContact.name = abstractContext.Name;
                userContact.email = abstractContext.Email;
                userContact.phone01 = abstractContext.Phone;
                userContact.qq = abstractContext.QQ;
                userContact.phone03 = abstractContext.CellPhoneTw;
            }
            catch (Exception ex)
            {
                ExceptionLog("[0004]Select contact error：", ex);
            }
        }
        /// <summary>
        /// 保存联系方式设置
        /// </summary>
        private void SaveContactInfo()
        {
            try
            {
                //读取配置
                ContactInfoConfig contactInfoConfig = this._contactInfoConfigService.Read();
                // The stored list is cleared and rebuilt from the panel in its current order, with
                // IsLastUsed taken from each box's check. The selected contact therefore loads
                // checked and at the top the next time.
                contactInfoConfig.ContactInfos.Clear();
                foreach (AbstractListBox listBox in this.ContactStackPanel.Children)
                {
                    AbstractContext context = listBox.AbstractContext;
                    contactInfoConfig.ContactInfos.Add(new ContactInfo() { ContactName = context.Name, Telphone = context.Phone, Email = context.Email, QQ = context.QQ, Cellphone = context.CellPhoneTw, IsLastUsed = listBox.IsChecked });
                }
                this._contactInfoConfigService.Write(contactInfoConfig);
            }
            catch (Exception ex)
            {
                ExceptionLog("[0012]Save contact info error：", ex);
            }
        }

        private void dateDownload_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Moves the update picker's first shown day to the day after the chosen download date.
            // For example, a download on day D lets the update calendar start at D+1.
            dateUpdate.DisplayDateStart = this.dateDownload.SelectedDate.Value.AddDays(1);
        }

        /// <summary>
        /// 异常日志
        /// </summary>
        /// <param name="content">说明：大致的问题描述等信息</param>
        /// <param name="ex">异常对象</param>
        private static void ExceptionLog(string content, Exception ex)
        {
            // Logs is a path relative to the process's current directory and is created on first
            // use.
            if (!Directory.Exists("Logs"))
            {
                Directory.CreateDirectory("Logs");
            }

            // The yyyyMMddHH stamp gives one file name per hour, so every exception logged within
            // the same hour shares a name.
            string fileName = Path.Combine("Logs", string.Format("{0}_{1}_{2}.log", "Issue", "Exception", DateTime.Now.ToString("yyyyMMddHH")));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(content);
            sb.AppendLine();

            // Walks the InnerException chain so the message and stack trace of each nested
            // exception follow the caption, outermost first.
            while (ex != null)
            {
                sb.AppendLine(string.Format("{0} : {1}", "Message", ex.Message));
                sb.AppendLine(string.Format("{0} : {1}", "StackTrace ", ex.StackTrace));
                ex = ex.InnerException;
            }

            InnerWrite(fileName, sb.ToString());
        }
        /// <summary>
        /// 操作日志
        /// </summary>
        /// <param name="content">说明：大致用户操作步骤说明等，对客户操作步骤有个大致了解</param>
        private static void OperationLog(string content)
        {
            if (!Directory.Exists("Logs"))
            {
                Directory.CreateDirectory("Logs");
            }

            string fileName = Path.Combine("Logs", string.Format("{0}_{1}_{2}.log", "Issue", "Operation", DateTime.Now.ToString("yyyyMMddHH")));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(content);
            sb.AppendLine();

            InnerWrite(fileName, sb.ToString());
        }

        private static void InnerWrite(string fileName, string content)
        {
        }
        private static void FilePathExist(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                lock (writeLock)
                {
                    if (!Directory.Exists(fileInfo.DirectoryName))
                    {
                        Directory.CreateDirectory(fileInfo.DirectoryName);
                    }
                }
            }
        }
    }
}
