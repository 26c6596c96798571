/*
 * Launches the issue client executable from the Shared folder after moving the shell to the Issue
 * module. With no Args, it starts the program without parameters and skips both the customer-state
 * check and the operation log. With Args, it checks the customer state, logs the click and appends
 * the current user's id, access token, phone and mail as switches. The process is then started
 * with those parameters.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Command;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace LANTAVO.Desktop.Shell.Commands
{
    class IssueCommand : CommandBase
    {
        private const string SHARED_FOLDER_NAME = "Shared";
        private const string ISSUE_EXE = "LANTAVO.Desktop.Client.Issue.exe";
        private const string LOG_NAME = "Shell";

        private ISubProcessService _subProcessSrv;
        /// <summary>
        /// Resolved from SubProcessService.Instance on first use and cached in the field
        /// afterwards.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }

                return _subProcessSrv;
            }
        }

        public IssueCommand(string args)
        {
            CommandType = "Issue";
            this.Args = args;
        }

        public override void InternalExecute(Window owner = null)
        {
            base.InternalExecute();

            ModuleNavigateRequired(this, new Core.Events.ModuleNavigateEventArgs() { ModuleName = CommandType });

            string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string issuePath = Path.Combine(folderPath, ISSUE_EXE);
            string errorMessage;

            // CommandParser passes its positional parameters joined with spaces; when there are
            // none, Args is empty and this bare launch is taken.
            if (string.IsNullOrEmpty(this.Args))
            {
                if (!SubProcessSrv.Open(issuePath, folderPath, out errorMessage)) //打开issue进程
                {
                    // 错误信息提示
                    ScpMessageBox.Show(errorMessage, MessageBoxImage.Stop);
                }
            }
            else
            {
                string msg = ApplicationContext.Current.CheckCustomerState();

                if (!string.IsNullOrWhiteSpace(msg))
                {
                    // A non-blank customer-state message stops the launch before any log entry or
                    // parameter building.
                    ScpMessageBox.Show(msg, MessageBoxImage.Exclamation);
                    return;
                }

                RecordLogWriteHelper.AddOperationLog("Issue", OperateType.ClickIcon.ToString(), LOG_NAME);
                // Each switch below is appended only when its value is non-blank, and values are
                // appended as they are. Example: Args "abc", UserId "42", a blank token and no
                // basic info give "abc -u 42".
                StringBuilder sb = new StringBuilder(this.Args);

                var appContext = LANTAVO.Desktop.Core.ApplicationContext.Current;

                var uId = appContext.UserId;
                if (!string.IsNullOrWhiteSpace(uId))
                {
                    sb.Append(" -u ");
                    sb.Append(uId);
                }
                var accessToken = appContext.AccessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    sb.Append(" -at ");
                    sb.Append(accessToken);
                }

                var userBasicInfo = appContext.UserBasicInfo;

                // Phone and mail come only from UserBasicInfo; when it is null, neither switch is
                // added.
                if (userBasicInfo != null)
                {
                    _ = userBasicInfo.UserName;
                    _ = userBasicInfo.NickName;
                    var phone = userBasicInfo.Cellphone;

                    if (!string.IsNullOrWhiteSpace(phone))
                    {
                        sb.Append(" -phone ");
                        sb.Append(phone);
                    }

                    var mail = userBasicInfo.Mail;

                    if (!string.IsNullOrWhiteSpace(mail))
                    {
                        sb.Append(" -email ");
                        sb.Append(mail);
                    }
                }

                // The same Shared folder serves as the working directory; on failure the service's
                // error text is shown in a stop box.
                if (!SubProcessSrv.OpenWithParams(issuePath, sb.ToString(), folderPath, out errorMessage)) //打开issue进程
                {
                    // 错误信息提示
                    ScpMessageBox.Show(errorMessage, MessageBoxImage.Stop);
                }
            }

        }

    }
}
