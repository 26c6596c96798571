/*
 * Chooses the updater's startup mode from parsed command-line pairs: no pairs gives Default, more
 * than six gives Unknown, and otherwise the first pair's key decides. Only "install" leads to
 * Install; every other key leads to Default and keeps all pairs as the additional arguments.
 */
using System.Collections.Generic;
using System.Linq;
using LANTAVO.Desktop.Update.V2.Command;

namespace LANTAVO.Desktop.Update.V2
{
    internal class StartupMode
    {
        public EnumStartupMode Mode { get; set; }
        public Dictionary<string, string> AddtionalArgs { get; set; }

        public static StartupMode GetStartMode(CommandArgs cmdArgs)
        {
            StartupMode startupMode = new StartupMode();
            startupMode.Mode = EnumStartupMode.Unknown;
            // With no pairs, AddtionalArgs stays null.
            if (cmdArgs.ArgPairs == null || cmdArgs.ArgPairs.Count == 0)
            {
                startupMode.Mode = EnumStartupMode.Default;
            }
            else if (cmdArgs.ArgPairs.Count > 6)
            {
                // With seven or more pairs, AddtionalArgs is also left null.
                startupMode.Mode = EnumStartupMode.Unknown; // 当传入的参数个数大于6时，无法识别当前的参数格式；
            }
            else
            {
                // Every branch below overwrites this value, so it never survives on its own.
                startupMode.Mode = EnumStartupMode.Install;
                // Only the first pair's key matters; e.g. three pairs starting with "install" give
                // Install with all three passed on.
                var current = cmdArgs.ArgPairs.First(); //取第一组参数对来判定运行的模式：

                if (current.Key == "default")// 如果用户设置了default，则表示启动默认的主窗体，这里更新程序无需启动主窗体；
                {
                    startupMode.Mode = EnumStartupMode.Default;
                    startupMode.AddtionalArgs = cmdArgs.ArgPairs; //附加参数
                }
                else if (current.Key == "ignoreSelf") // 当前程序是从其它什么程序，如SCP.Desktop.Shell中启动，需要忽略自身的更新校验；
                {
                    startupMode.Mode = EnumStartupMode.Default;
                    startupMode.AddtionalArgs = cmdArgs.ArgPairs; //附加参数
                }
                else if (current.Key == "install")
                {
                    startupMode.Mode = EnumStartupMode.Install;
                    startupMode.AddtionalArgs = cmdArgs.ArgPairs; //附加参数
                }
                else
                {
                    startupMode.Mode = EnumStartupMode.Default;
                    startupMode.AddtionalArgs = cmdArgs.ArgPairs; //附加参数
                }
            }

            return startupMode;
        }
    }
}
