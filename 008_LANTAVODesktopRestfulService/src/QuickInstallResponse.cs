/*
 * QuickInstallMachineInfo is fixed at construction because its setters are private.
 * QuickInstallResponse adds a ProductInfo list and a promote timestamp to the ResponseBase fields.
 */
using System;
using System.Collections.Generic;
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.RestfulService
{
    public class QuickInstallMachineInfo
    {
        public QuickInstallMachineInfo(string machingRoleType, string programVersion)
        {
            MachineRoleType = machingRoleType;
            ProgramVersion = programVersion;
        }
        public string MachineRoleType { get; private set; }
        public string ProgramVersion { get; private set; }
    }

    public class QuickInstallResponse : ResponseBase
    {
        public List<ProductInfo> ProductInfoList { get; set; }
        public DateTime PromoteTimestamp { get; set; }
    }
}
