/*
 * Opens the remote connection master window for a device described by named arguments. It proceeds
 * only for a logged-in user in the CN area. It then moves the shell to the Operation module,
 * parses Args into key pairs, reads the device and user fields from them and works out the
 * isNobody flag. Finally it shows the window through the owner's dispatcher. After navigation,
 * each failed check is written to the operation log under this command's name before returning.
 */
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Module.Operation.Aiops;
using System;
using System.Collections.Concurrent;
using System.Windows;

namespace LANTAVO.Desktop.Shell.Commands
{
    /// <summary>
    /// 巡查远程
    /// </summary>
    class MisRemoteCommand : CommandBase
    {
        private const string LOG_NAME = "MisRemoteCommand";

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

        private ConcurrentDictionary<string, Window> _shownWindowDic = new ConcurrentDictionary<string, Window>();

        public MisRemoteCommand(string args)
        {
            CommandType = "MisRemote";
            this.Args = args;
        }

        public override void InternalExecute(Window owner = null)
        {
            base.InternalExecute();

            // The login and area checks return silently, before navigation and without any log
            // entry.
            var userSession = UserSession.Current;
            if (!userSession.IsLogin)//只有登陆后才可使用此功能
            {
                return;
            }

            if (!userSession.IsCNArea)//大陆之外不给打开
            {
                return;
            }

            // Navigation happens before the argument and owner checks, so the Operation module is
            // shown even when the window never opens.
            ModuleNavigateRequired(this, new Core.Events.ModuleNavigateEventArgs() { ModuleName = "Operation" });
            CommandArgs commandLine;

            if (!TryParseArgsToCommandArgs(out commandLine))
            {
                LogHelper.OperationLog(LOG_NAME, "args:" + Args + " string not parse to commandArgs");
                return;
            }

            // An owner is required because it is passed to the window helper and its dispatcher is
            // used to make the call.
            if (owner == null)
            {
                LogHelper.OperationLog(LOG_NAME, "owner is null");
                return;
            }

            var argPairs = commandLine.ArgPairs;

            if (argPairs == null)
            {
                LogHelper.OperationLog(LOG_NAME, "argPairs is null");
                return;
            }

            // Every field defaults to an empty string when its key is missing; values found are
            // passed on as parsed.
            string deviceId = string.Empty;
            if (argPairs.TryGetValue("deviceId", out string id))
            {
                deviceId = id;
            }

            string deviceName = string.Empty;
            if (argPairs.TryGetValue("deviceName", out string name))
            {
                deviceName = name;
            }

            string ipAddress = string.Empty;
            if (argPairs.TryGetValue("ipAddress", out string ip))
            {
                ipAddress = ip;
            }

            string userName = string.Empty;
            if (argPairs.TryGetValue("userName", out string un))
            {
                userName = un;
            }

            string userAccount = string.Empty;
            if (argPairs.TryGetValue("userAccount", out string uAcc))
            {
                userAccount = uAcc;
            }

            string userId = string.Empty;
            if (argPairs.TryGetValue("userId", out string uId))
            {
                userId = uId;
            }

            string machineName = string.Empty;
            if (argPairs.TryGetValue("machineName", out string mn))
            {
                machineName = mn;
            }

            // isNobody rules: an absent key gives false; a present but blank value gives true; a
            // value bool.TryParse accepts, such as True or false, is used as is; otherwise Y, 1 or
            // true in any case give true, and anything else gives false. Example: "1" fails
            // TryParse, matches "1" and yields true, while "no" yields false.
            bool isNobody = false;
            if (argPairs.TryGetValue("isNobody", out string nob))//isNobody为空的话默认为自助版
            {
                if (string.IsNullOrWhiteSpace(nob))
                {
                    isNobody = true;
                }
                else
                {
                    if (!bool.TryParse(nob, out bool convert))//转换失败
                    {
                        if ("Y".Equals(nob, StringComparison.InvariantCultureIgnoreCase) ||
                            "1".Equals(nob, StringComparison.InvariantCultureIgnoreCase) ||
                            "true".Equals(nob, StringComparison.InvariantCultureIgnoreCase)
                        )
                        {
                            isNobody = true;
                        }
                    }
                    else
                    {
                        isNobody = convert;
                    }
                }
            }

            // Dispatcher.Invoke runs the call synchronously on the owner's UI thread, so this
            // method waits until the helper returns.
            owner.Dispatcher.Invoke(() =>
            {
                RemoteConnectWindowHelper.ShowRemoteConntectMasterWindow(owner, deviceId, deviceName, ipAddress, userName, userAccount, userId, machineName, isNobody);
            });
        }
    }
}
