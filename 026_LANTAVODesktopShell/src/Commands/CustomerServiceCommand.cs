/*
 * Starts the customer service client executable from the Shared folder under the application's
 * base directory, using that folder as the working directory. When the launch fails, the error
 * text from the sub-process service is shown in a stop message box.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Command;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.IO;
using System.Windows;

namespace LANTAVO.Desktop.Shell.Commands
{
    class CustomerServiceCommand : LANTAVO.Desktop.Core.Command.Command
    {
        private const string SHARED_FOLDER_NAME = "Shared";
        private const string CUSTOMERSERVICE_EXE = "SCP.Desktop.Client.CustomerService.exe";

        private ISubProcessService _subProcessSrv;
        /// <summary>
        /// Resolved from SubProcessService.Instance on first use and cached in the field for later
        /// calls.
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

        public CustomerServiceCommand(string args)
        {
            CommandType = "CustomerService";
            this.Args = args;
        }

        public override void Execute(Window owner = null)
        {
            // The program is launched only when Args is null or empty; any non-empty argument
            // string makes Execute return without doing anything. CommandParser always builds this
            // command with an empty string.
            if (!string.IsNullOrEmpty(this.Args))
            {
                return;
            }

            string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string CustomerServicePath = Path.Combine(folderPath, CUSTOMERSERVICE_EXE);
            string errorMessage;

            if (!SubProcessSrv.Open(CustomerServicePath, folderPath, out errorMessage)) //打开CustomerService进程
            {
                // 错误信息提示
                ScpMessageBox.Show(errorMessage, MessageBoxImage.Stop);
            }
        }

    }
}
