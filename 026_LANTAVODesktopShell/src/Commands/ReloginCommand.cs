/*
 * A command that runs the relogin work on a background task while a Spinner, owned by the supplied
 * window, tracks it through a callback task. Execute hands off to a nested ReloginTask, which
 * starts the command's ErpCommandExecute with its own TaskCompleted as the completion callback. A
 * continuation that runs only when that task faults reports a failed completion and then shows and
 * logs each inner exception.
 */
using System;
using System.Windows;

using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.WPF.Utility;
using System.Threading.Tasks;

using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Model;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Common;
using System.Diagnostics;
using LANTAVO.Desktop.RestfulService;
using RestSharp;

namespace LANTAVO.Desktop.Shell.Commands
{
    /// <summary>
    /// 重新登录命令
    /// </summary>
    class ReloginCommand : CommandBase 
    {
        /// <summary>
        /// 重新登录。
        /// </summary>
        private ReloginTask _reloginTask;

        #region 构造函数

        public ReloginCommand()
        {
            // The task keeps a reference back to this command so it can call ErpCommandExecute on
            // it.
            _reloginTask = new ReloginTask(this);
            this.CommandType = ApplicationCommandType.Relogin;
        }

        #endregion

        #region 实现方法

        public override void Execute(Window owner = null)
        {
            // The owner window is forwarded so the spinner can be owned by it.
            _reloginTask.Run(owner);
        }

        #endregion


        private class ReloginTask : CallBackTask 
        {
            /// <summary>
            /// 本类包含的命令。
            /// </summary>
            private ReloginCommand _command;

            public ReloginTask(ReloginCommand command) 
            {
                _command = command;
            }

            public void Run(Window owner)
            {
                Spinner spinner = new Spinner() { Owner = owner };                
                // The spinner is linked to this callback task before the work starts, so
                // completions raised from either path below can reach it.
                spinner.SetTaskCallBack(this);

                Task.Factory.StartNew( (obj) =>
                {
                    // On the normal path, completion is reported by ErpCommandExecute through the
                    // TaskCompleted callback it receives, not by this lambda.
                    _command.ErpCommandExecute(_command, base.TaskCompleted, owner);
                }, _command).ContinueWith( (task) =>
                {
                    // Because of OnlyOnFaulted, this runs only when the work threw, and the
                    // completion is reported with Success set to false.
                    this.TaskCompleted(this, new TaskCallBackEventArgs { Success = false });
                    // A faulted task wraps what was thrown in an AggregateException, so each inner
                    // exception is reported separately.
                    foreach (Exception ex in task.Exception.InnerExceptions)
                    {
                        ShowErrror(ex);
                    }

                    task.Dispose();
                    task = null;
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            private void ShowErrror(Exception item)
            {
                // The "ERRORFormat" resource is filled with the exception type, its source and the
                // message followed by the stack trace, with line breaks between them.
                System.Windows.MessageBox.Show(string.Format(Application.Current.TryFindResource(@"ERRORFormat") as string
                                                                , item.GetType()
                                                                , Environment.NewLine
                                                                , item.Source
                                                                , Environment.NewLine
                                                                , item.Message + item.StackTrace));
                // Each failure is also written to the "Authentication" log with the "ERROR"
                // resource text.
                LoggerUtils.Error(@"Authentication", Application.Current.TryFindResource(@"ERROR") as string, item);
            }
        }
    }
}
