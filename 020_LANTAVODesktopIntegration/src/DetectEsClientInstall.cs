/*
 * Detects the installation state for EsClient. The install counts as present when the Windows
 * service named by SERVICE_NAME exists; otherwise the machine's roles are found by running a
 * database detector and an AP detector in turn. DetectInstallBase.TryGetInstallInfo calls
 * HasInstalled and TryGetMachineRole here and performs the shared steps, such as the quick-install
 * API call. The detector list is built once on first use and reused by later calls on the same
 * instance.
 */
namespace LANTAVO.Desktop.Integration
{
    using Zentelix.EsClient.Appilication;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceProcess;

    internal sealed class DetectEsClientInstall : DetectInstallBase
    {
        private const string LOG_NAME = "DetectEsClientInstall";

        private const string ZENTELIX = "Zentelix";
        private const string ESCLIENT = "EsClient";
        private const string CONFIG = "config";
        private const string CONFIG_NAME = "InstallConfig.xml";


        private const string SERVICE_NAME = "Zentelix.EsCloud.EsClient";


        private string _installConfigFullName;

        private List<ISupportDetectRole> _detectRoleList;

        protected override string LogFileName
        {
            get
            {
                return LOG_NAME;
            }
        }

        protected override bool HasInstalled
        {
            get
            {
                ServiceController serviceController;
                // Only the service's presence is checked, not whether it is running.
                if (!TryGetServiceInfoByServiceName(SERVICE_NAME, out serviceController))
                {
                    return false;
                }
                return true;
            }
        }

        private string InstallConfigFullName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_installConfigFullName))
                {
                    // Built lazily as Documents\Zentelix\EsClient\config\InstallConfig.xml under
                    // the current user's profile.
                    _installConfigFullName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ZENTELIX, ESCLIENT, CONFIG, CONFIG_NAME);
                }
                return _installConfigFullName;
            }
        }

        private List<ISupportDetectRole> DetectRoleList
        {
            get
            {
                if (_detectRoleList == null)
                {
                    // Created on first access. The instance is shared through the static
                    // dictionary in DetectInstallEntry, so later calls reuse the same detectors.
                    _detectRoleList = InitDetectRoleList();
                }
                return _detectRoleList;
            }
        }

        /// <summary>初始化用于探测角色的功能点
        /// </summary>
        /// <returns></returns>
        private List<ISupportDetectRole> InitDetectRoleList()
        {
            // Order matters: a database role, when found, is placed before an AP role in the
            // result list.
            return new List<ISupportDetectRole>(2) { new GeneralDBDetector(), new GeneralAPDetector() };
        }


        /// <summary>尝试获取机器角色及其关联信息
        /// </summary>
        /// <param name="machineRoleInfoList"></param>
        /// <returns></returns>
        protected override bool TryGetMachineRole(out List<MachineRoleInfoBase> machineRoleInfoList)
        {
            var roleList = DetectRoleList;
            int detectCount = roleList.Count;
            if (detectCount == 0) // 不可能发生的错误
            {
                machineRoleInfoList = null;
                return false;
            }
            machineRoleInfoList = new List<MachineRoleInfoBase>();
            MachineRoleInfoBase machineRole;
            foreach(var item in roleList)
            {
                if (item.TryDetectRole(out machineRole))
                {
                    machineRoleInfoList.Add(machineRole);
                }
            }
            // True when at least one detector found a role. A machine can report both roles, and a
            // detector that returns false is skipped rather than ending the loop.
            return machineRoleInfoList.Count > 0;
        }


    }
}
