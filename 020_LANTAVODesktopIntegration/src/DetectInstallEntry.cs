/*
 * Maps each supported InstallProgramType to one shared detector, built once in the static
 * constructor, and forwards detection requests to it. InstallInfo carries the roles, matched
 * products and promote timestamp of a Matched result.
 */
namespace LANTAVO.Desktop.Integration
{
    using LANTAVO.Common;
    using LANTAVO.Desktop.Domain.Model;
    using System;
    using System.Collections.Generic;

    /// <summary>进行安装探测入口
    /// </summary>
    public static class DetectInstallEntry
    {
        private static readonly Dictionary<InstallProgramType, DetectInstallBase> _dic;


        static DetectInstallEntry()
        {
            _dic = new Dictionary<InstallProgramType, DetectInstallBase>();
            // EsClient is the only registered type, so any other value, including Unknown, returns
            // InstallDetectStatus.Unknown.
            _dic.Add(InstallProgramType.EsClient, new DetectEsClientInstall());
        }

        public static InstallDetectStatus TryGetQuickInstallInfo(InstallProgramType installProgramType, out InstallInfo installInfo)
        {
            installInfo = null;
            LogHelper.OperationLog("DetectEsClientInstall", installProgramType.ToString("G") + " detect quick install.");
            DetectInstallBase handler;
            if (!_dic.TryGetValue(installProgramType, out handler))
            {
                LogHelper.OperationLog("DetectEsClientInstall", installProgramType + " installProgramType not support!");
                return InstallDetectStatus.Unknown;
            }
            // Because the handler instance is shared, its lazily built detector list and service
            // object are reused across calls.
            return handler.TryGetInstallInfo(out installInfo);
        }
    }

    public class InstallInfo
    {
        /// <summary>
        /// Stores the given lists by reference, so later changes to them show through the
        /// properties.
        /// </summary>
        public InstallInfo(List<MachineRoleInfoBase> machineRoleInfoList, List<ProductInfo> productInfoList, DateTime promoteTimestamp)
        {
            MachineRoleInfoList = machineRoleInfoList;
            ProductInfoList = productInfoList;
            PromoteTimestamp = promoteTimestamp;
        }
        public List<MachineRoleInfoBase> MachineRoleInfoList { get; private set; }
        public List<ProductInfo> ProductInfoList { get; private set; }
        public DateTime PromoteTimestamp { get; private set; }
    }
}
