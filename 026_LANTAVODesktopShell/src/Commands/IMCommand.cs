/*
 * Switches the shell to the IM module, then opens the IM client executable from the Shared folder.
 * When the application context reports a customer-state message, the launch is refused with a
 * warning. Otherwise an operation log entry is written, and the process starts with Args plus
 * fixed robot and session-key switches.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace LANTAVO.Desktop.Shell.Commands
{
    class IMCommand : CommandBase
    {
        private const string SHARED_FOLDER_NAME = "Shared";
        private const string IM_EXE = "LANTAVO.Desktop.Client.IM.exe";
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

        public IMCommand(string args) {
            CommandType = "IM";
            this.Args = args;
        }

        public override void InternalExecute(Window owner = null)
        {
            base.InternalExecute();

            // Navigation is requested before the customer-state check, so the shell switches to
            // the IM module even when the launch is then refused.
            ModuleNavigateRequired(this, new Core.Events.ModuleNavigateEventArgs() { ModuleName = "IM" });

            string msg = ApplicationContext.Current.CheckCustomerState();

            // CheckCustomerState returns a message only when the launch must be blocked; null,
            // empty or whitespace means continue.
            if (!string.IsNullOrWhiteSpace(msg))
            {
                ScpMessageBox.Show(msg, MessageBoxImage.Warning);
                return;
            }

            RecordLogWriteHelper.AddOperationLog("IM", OperateType.ClickIcon.ToString(), LOG_NAME);

            // Example: with Args empty, as CommandParser supplies it, the parameter string becomes
            // " -isShowRobot false -sessionKey scp_session", including the leading space.
            StringBuilder sb = new StringBuilder(this.Args);
            sb.Append(" -isShowRobot false -sessionKey ");
            sb.Append("scp_session");
            // 加载进程
            string sharePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string exePath = Path.Combine(sharePath, IM_EXE);
            string errorMessage;

            // The Shared folder is also the working directory of the started process; on failure
            // the service's error text is shown.
            if (!SubProcessSrv.OpenWithParams(exePath, sb.ToString(), sharePath, out errorMessage)) //打开IM窗体
            {
                // 错误信息提示
                ScpMessageBox.Show(errorMessage, MessageBoxImage.Stop);
            }
        }
    }
}
