/*
 * Carries the target module name for a navigation event and a NeedForceRefresh flag, which the
 * constructor sets to false.
 */
using System;

namespace LANTAVO.Desktop.Core.Events
{
    /// <summary>
    /// 模块导航切换参数
    /// </summary>
    public class ModuleNavigateEventArgs : EventArgs
    {
        public ModuleNavigateEventArgs()
        {
            NeedForceRefresh = false;
        }

        public string ModuleName { get; set; }
        public bool NeedForceRefresh { get; set; }
    }
}
