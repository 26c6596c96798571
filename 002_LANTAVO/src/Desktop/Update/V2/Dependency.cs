using System;
using System.Xml;
using System.Xml.Serialization;
using System.Dynamic;
using System.Xml.Schema;
using System.Security.Policy;
using System.Diagnostics;

namespace LANTAVO.Desktop.Update.V2
{
    /// <summary>
    /// 依赖关系
    /// </summary>
    [Serializable]
    [XmlRoot("Dependency")]
    public class Dependency
    {
        /// <summary>
        /// 操作系统最低版本
        /// </summary>
        /// <value>
        /// 操作系统最低版本
        /// </value>
        public string MinOSVersion { get; set; }

        /// <summary>
        /// 最低内存要求
        /// </summary>
        /// <value>
        /// 最低内存要求
        /// </value>
        public string MinMemorySize { get; set; }

        /// <summary>
        /// 最低硬盘要求
        /// </summary>
        /// <value>
        /// 最低硬盘要求
        /// </value>
        public string MinDiskSize { get; set; }

        /// <summary>
        /// 依赖项配置清单
        /// </summary>
        /// <value>
        /// 依赖项配置清单
        /// </value>
        [XmlArray("DependencyModules")]
        [XmlArrayItem(ElementName = "DependencyModule")]
        public DependencyModule[] DependencyModules { get; set; }

    }

    /// <summary>
    /// 依赖项
    /// </summary>
    [Serializable]
    public class DependencyModule
    {
        /// <summary>
        /// 名称
        /// </summary>
        /// <value>
        /// 名称
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// 题注
        /// </summary>
        /// <value>
        /// 题注
        /// </value>
        public string Caption { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        /// <value>
        /// 描述
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// 最低版本
        /// </summary>
        /// <value>
        /// 最低版本
        /// </value>
        public string MinVersion { get; set; }
    }

    /// <summary>
    /// 进程列表
    /// </summary>
    [Serializable]
    [XmlRoot("ProcessList")]
    public class ProcessList
    {
        /// <summary>
        /// Serialized shape: &lt;ProcessList&gt;&lt;Processes&gt;&lt;Process Name="..." Title="..."
        /// /&gt;&lt;/Processes&gt;&lt;/ProcessList&gt;. Process here is the class below, not
        /// System.Diagnostics.Process, because a type in the enclosing namespace takes precedence
        /// over a using directive.
        /// </summary>
        [XmlArray("Processes")]
        [XmlArrayItem(ElementName = "Process")]
        public Process[] Processes { get; set; }
    }

    /// <summary>
    /// 进程
    /// </summary>
    [Serializable]
    public class Process
    {
        /// <summary>
        /// Name and Title are read from attributes, not from child elements.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Title")]
        public string Title { get; set; }
    }

    /// <summary>
    /// 第三方插件
    /// </summary>
    class Plugin
    {
        #region 记录第三方插件的注册表
        /// <summary>
        /// E10插件
        /// </summary>
        public static string E10_PLUGIN_NAME = "E10";

        /// <summary>
        /// Yifei插件
        /// </summary>
        public static string YIFEI_PLUGIN_NAME = "Yifei";
        /// <summary>
        /// E10插件注册表
        /// </summary>
        public static string E10_PLUGIN_REGISTRY = "E10";

        /// <summary>
        /// Yifei插件注册表
        /// </summary>
        public static string YIFEI_PLUGIN_REGISTRY = "Yifei";
        #endregion

        #region 提供第三方插件信息
        /// <summary>
        /// 查找第三方插件是否已安装
        /// </summary>
        /// <param name="pluginName">已定义的第三方插件名字</param>
        /// <param name="pluginFolder">已定义的第三方插件的运行位置</param>
        /// <returns></returns>
        public static bool IsPluginInstalled(string pluginName, out string pluginFolder)
        {
            // Reports true only when HKLM\SOFTWARE\Wow6432Node\<pluginName> has a subkey named
            // InstallPath. The key's values are not examined.
            bool installed = false;
            pluginFolder = null;
            // Every key is opened read-only, which needs no permission to change HKLM.
            Microsoft.Win32.RegistryKey registry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", false).OpenSubKey("Wow6432Node", false);
            Microsoft.Win32.RegistryKey registryKey = null;
            // pluginName is used unchanged as the subkey name. A missing key means not installed.
            registryKey = registry == null ? null : registry.OpenSubKey(pluginName, false);
            //针对注册表不存在的情况
            if (registryKey == null)
            {
                return installed;
            }
            // Looks for a subkey, not a value, and compares with ==, so the case must match
            // exactly.
            foreach (string subKeyName in registryKey.GetSubKeyNames())
            {
                if (subKeyName == "InstallPath")
                {
                    installed = true;
                    return installed;
                }
            }
            return installed;
        }
        #endregion

    }
}
