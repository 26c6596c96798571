/*
 * Collects details about the Windows operating system on this machine into a record of strings and
 * integers. Reading CurrentOperatingSystemInfo runs CreateOperatingSystemInfo, which first queries
 * WMI Win32_OperatingSystem for the version, service pack and driver values. Any of these left
 * empty are then filled from the Windows NT CurrentVersion registry key. Edition, installation
 * type, product name, build number and major version come from that registry key alone. Each read
 * is wrapped in its own try block, so a source that fails leaves its field at null or 0 instead of
 * throwing to the caller.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.IO;

namespace LANTAVO.Desktop.RestfulService.Record
{
    public class OperatingSystemInfo
    {
        public string Version { get; set; }

        public string ServicePack { get; set; }

        public string InstallationType { get; set; }

        public string Edition { get; set; }

        public string ProductName { get; set; }

        public string WindowsDriver { get; set; }

        /// <summary>
        /// Stays 0 when the registry value is missing or not numeric, because the "NotDetected"
        /// default fails int.TryParse.
        /// </summary>
        public int BuildNumber { get; set; }

        /// <summary>
        /// Stays 0 on systems without CurrentMajorVersionNumber, for the same TryParse reason as
        /// BuildNumber.
        /// </summary>
        public int MajorVersionNumber { get; set; }

        /// <summary>
        /// 创建Current OperatingSystemInfo对象
        /// </summary>
        public OperatingSystemInfo CurrentOperatingSystemInfo
        {
            // Each read runs a new WMI query and new registry reads, and nothing is cached. The
            // property values of the instance it is read from are ignored, so callers create a
            // throwaway instance just to reach this getter.
            get { return CreateOperatingSystemInfo(); }
        }

        /// <summary>
        /// 根据WMI创建OperatingSystemInfo Object
        /// </summary>
        /// <returns></returns>
        private static OperatingSystemInfo CreateOperatingSystemInfo()
        {
            OperatingSystemInfo operatingSystemInformation = new OperatingSystemInfo();

            //根據WMI自動此計算機的相關信息
            ManagementObjectSearcher moSearch = new ManagementObjectSearcher(@"SELECT * FROM Win32_OperatingSystem ");

            // When WMI returns several objects, later ones overwrite values set by earlier ones.
            foreach (ManagementObject managementObject in moSearch.Get())
            {
                foreach (PropertyData propertyData in managementObject.Properties)
                {
                    // The try sits inside the property loop. A null Value on Version or
                    // WindowsDriver makes ToString throw, which skips only that property and
                    // leaves the field null for the registry fallback below.
                    try
                    {
                        if (propertyData.Name.Equals("Version"))
                        {
                            operatingSystemInformation.Version = propertyData.Value.ToString();

                        }
                        if (propertyData.Name.Equals("CSDVersion"))
                        {
                            // A null CSDVersion becomes "". That still counts as empty, so the
                            // registry lookup for ServicePack below runs anyway.
                            operatingSystemInformation.ServicePack = propertyData.Value == null ? "" : propertyData.Value.ToString();
                        }

                        if (propertyData.Name.Equals("WindowsDriver"))
                        {
                            operatingSystemInformation.WindowsDriver = propertyData.Value.ToString();

                        }
                    }
                    catch (Exception)
                    {
                        // 忽略
                    }
                }
            }

            //---如果无法通过WMI计算机获取操作系统的主版本和次版本，则転到登记表中寻找
            if (string.IsNullOrEmpty(operatingSystemInformation.Version))
            {
                // Registry.GetValue returns the "NotDetected" default when the value name is
                // absent, and null when the key itself is absent. In that second case ToString
                // throws, and the empty catch leaves Version null.
                try
                {
                    operatingSystemInformation.Version = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "Version", "NotDetected").ToString();
                }
                catch (Exception) { }
            }

            //---如果无法通过WMI计算机获取操作系统的补丁情况，则転到登记表中寻找
            if (string.IsNullOrEmpty(operatingSystemInformation.ServicePack))
            {
                // Same fallback pattern as Version, so ServicePack ends up as the registry text,
                // "NotDetected", or stays empty or null.
                try
                {
                    operatingSystemInformation.ServicePack = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion", "NotDetected").ToString();
                }
                catch (Exception) { }
            }

            //---获取操作系统启动盘
            if (string.IsNullOrEmpty(operatingSystemInformation.WindowsDriver))
            {
                try
                {
                    DirectoryInfo info = new DirectoryInfo(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "Version", "C:\\").ToString());

                    operatingSystemInformation.WindowsDriver = info.Root.FullName;
                }
                catch (Exception) { }
            }

            //---从登录表中获取以下注册信息
            //---获取操作系统版本
            try
            {
                // Unlike the three fields above, these registry reads run every time and have no
                // WMI source.
                operatingSystemInformation.Edition = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", "NotDetected").ToString();
            }
            catch (Exception) { }

            //---获取操作系统安装方式（一般完整安装和server core方式）
            try
            {
                operatingSystemInformation.InstallationType = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallationType", "NotDetected").ToString();
            }
            catch (Exception) { }

            //---获取操作系统产品名称
            try
            {
                operatingSystemInformation.ProductName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "NotDetected").ToString();
            }
            catch (Exception) { }

            //---获取操作系统编译版本
            try
            {
                int buildNumber;
                // A registry value such as "19045" parses to 19045. A missing value yields
                // "NotDetected", TryParse returns false, and BuildNumber keeps its default 0.
                if (int.TryParse(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", "NotDetected").ToString(), out buildNumber))
                {
                    operatingSystemInformation.BuildNumber = buildNumber;
                }


            }
            catch (Exception) { }

            //---获取操作系统主版本
            try
            {
                int majorVersionNumber;
                if (int.TryParse(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", "NotDetected").ToString(), out majorVersionNumber))
                {
                    operatingSystemInformation.MajorVersionNumber = majorVersionNumber;
                }

            }
            catch (Exception) { }

            //返回：该对象包含计算机操作系统的信息
            return operatingSystemInformation;

        }
    }
}
