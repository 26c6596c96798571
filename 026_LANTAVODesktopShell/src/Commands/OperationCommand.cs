/*
 * A command that switches the shell to the Operation module and launches the operation executable
 * from the "Shared" folder under the application base directory. With empty arguments it launches
 * with " -m Version " and skips every check. With arguments it first checks the customer state. If
 * the cached customer info is out of date, it refetches that info, waiting up to five seconds, and
 * stops with a renewal message unless the refreshed info is current; it then persists the session
 * and logs the navigation before launching with the given arguments.
 */
using System;
using System.IO;

using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;

namespace LANTAVO.Desktop.Shell.Commands
{
    /// <summary>
    /// Operation命令
    /// </summary>
    class OperationCommand : CommandBase
    {
        #region 常量

        /// <summary>
        /// 操作运维共享文件夹
        /// </summary>
        private const string SHARED_FOLDER_NAME = @"Shared";

        /// <summary>
        /// 操作运维executable名称
        /// </summary>
        private const string OPERATION_EXE = @"LANTAVO.Desktop.Client.Operation.exe";

        /// <summary>
        /// 日志名称
        /// </summary>
        private const string LOG_NAME = "Shell";
        #endregion

        #region 成员变量
        /// <summary>
        /// 子进程服务。
        /// </summary>
        private ISubProcessService _subProcessSrv = null;
        #endregion

        #region 属性
        /// <summary>
        /// Fetches the SubProcessService singleton on first access and caches it in the field.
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
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="args"></param>
        public OperationCommand(string args)
        {
            // The command type and raw argument string are kept on the base class for later
            // execution.
            this.CommandType = ApplicationCommandType.Operation;
            this.Args = args;
        }
        #endregion

        #region 重写
        /// <summary>
        /// 执行命令
        /// </summary>
        public override void InternalExecute(System.Windows.Window owner = null)
        {
            // The owner parameter is not passed on, and this method does not use it anywhere.
            base.InternalExecute(null);

            #region 触发导航模块切换事件        
            // Raised only when a handler is subscribed, which avoids a null delegate call.
            if (this.ModuleNavigateRequired != null)
            {
                ModuleNavigateRequired(this, new ModuleNavigateEventArgs() { ModuleName = ModuleNames.Operation });
            }
            #endregion

            // 获取当前应用程序的所在目录
            string directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string outMsg;

            string realArgs = Args;
            // Null or whitespace arguments select the version launch; the customer checks and the
            // operation log apply only to the else branch.
            if (string.IsNullOrWhiteSpace(Args))
            {
                realArgs = " -m Version ";
            }
            else
            {
                #region 检查客户状态
                // A non-empty result is a reason to block, and it is shown as a warning instead of
                // launching.
                string checkResult = ApplicationContext.Current.CheckCustomerState(false);
                if (!string.IsNullOrWhiteSpace(checkResult))
                {
                    ScpMessageBox.Show(checkResult, System.Windows.MessageBoxImage.Warning);
                    return;
                }

                if (ApplicationContext.Current.CustomerBasicInfo.IsOutOfDate)
                {
                    try
                    {
                        //对最新的客户信息进行验证
                        CustomerService service = new CustomerService();
                        var response = service.GetCustomerInfoByCustomerCode(ApplicationContext.Current.CustomerCode, ApplicationContext.Current.UserId, ApplicationContext.Current.AccessToken);
                        // The call returns a task, and this blocks the calling thread for up to
                        // 5000 ms waiting for it.
                        response.Wait(5000); //5秒超时

                        // The cached info is replaced only by a response with no exception and
                        // non-null data; every other outcome shows the renewal message.
                        if (response.Exception == null && response.Result != null && response.Result.Data != null)
                        {
                            ApplicationContext.Current.CustomerBasicInfo = response.Result.Data.CustomerBasicInfo;
                            if (ApplicationContext.Current.CustomerBasicInfo.IsOutOfDate)
                            {
                                ScpMessageBox.Show(Application.Current.TryFindResource(@"RenewMsg") as string, System.Windows.MessageBoxImage.Warning);
                                return;
                            }
                        }
                        else
                        {
                            ScpMessageBox.Show(Application.Current.TryFindResource(@"RenewMsg") as string, System.Windows.MessageBoxImage.Warning);
                            return;
                        }

                        // The session is persisted only after the refreshed info is confirmed as
                        // not out of date.
                        ApplicationContextExtension.PersistUserSession(ApplicationContext.Current);
                    }
                    catch (Exception)
                    {
                        // Any exception during the refresh, including a faulted task rethrown by
                        // Wait as an AggregateException, ends with the same renewal message.
                        ScpMessageBox.Show(Application.Current.TryFindResource(@"RenewMsg") as string, System.Windows.MessageBoxImage.Warning);
                        return;
                    }
                }
                #endregion

                #region 记录操作日志                
                // The navigation is logged only for launches that carry arguments.
                RecordLogWriteHelper.AddOperationLog(ModuleNames.Operation, OperateType.导航.ToString(), LOG_NAME);
                #endregion
            }

            // The Shared folder is also the working directory; on failure the service's message is
            // shown as an error.
            if (!this.SubProcessSrv.OpenWithParams(Path.Combine(directoryPath, OPERATION_EXE), realArgs, directoryPath, out outMsg))
            {
                ScpMessageBox.Show(outMsg, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
