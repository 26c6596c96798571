/*
 * Moves the shell to the RemoteAssist module only when three checks pass: the customer state is
 * clear, Args carries a datasource value, and that value fits the current service region. Each
 * failed check shows a warning box on the application's UI thread and returns.
 */
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using System.Windows;

namespace LANTAVO.Desktop.Shell.Commands
{
    class RemoteAssistCommand : CommandBase
    {

        public RemoteAssistCommand(string args)
        {
            CommandType = "RemoteAssist";
            this.Args = args;
        }

        public override void InternalExecute(Window owner = null)
        {
            base.InternalExecute();
            var cargs = Args.Split(new char[] { ' ' });
            // Split always yields at least one entry, so the parse runs even for an empty Args,
            // and a missing datasource key ends up as an empty string.
            var commandLine = cargs.Length > 0 ? CommandLine.Parse(cargs) : null;
            string dataSource = commandLine != null && commandLine.ArgPairs.ContainsKey("datasource") ? commandLine.ArgPairs["datasource"] : string.Empty;
            var context = ApplicationContext.Current; 
            var CheckCustomerStateResult = context.CheckCustomerState();

            if (!string.IsNullOrWhiteSpace(CheckCustomerStateResult))
            {
                // The message boxes are marshalled through Application.Current.Dispatcher so they
                // are shown on the UI thread, whichever thread runs this method.
                Application.Current.Dispatcher.Invoke(() => {
                    ScpMessageBox.Show(CheckCustomerStateResult, MessageBoxImage.Exclamation);
                });
                return;
            } 

            if (string.IsNullOrEmpty(dataSource))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ScpMessageBox.Show(Application.Current.TryFindResource("ParamERROR") as string, MessageBoxImage.Exclamation);
                });
                return;
            }
            var isArgsRegionMatched = false;
            // CN requires datasource to be exactly CN; TW, MY, TH and VN all require TW. Example:
            // region MY with datasource TW matches, while MY with MY does not. Any other region
            // leaves the flag false and is rejected.
            switch (context.ServiceRegion)
            {
                case "CN":
                    isArgsRegionMatched = dataSource.Equals(context.ServiceRegion);
                    break;
                case "TW":
                case "MY":
                case "TH":
                case "VN":
                    isArgsRegionMatched = dataSource.Equals("TW");
                    break;

            }
            if (!isArgsRegionMatched)//排除大陆之外的诊断地区
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ScpMessageBox.Show(Application.Current.TryFindResource("AreaERROR") as string, MessageBoxImage.Exclamation);
                });
                return;
            }
            ModuleNavigateRequired(this, new Core.Events.ModuleNavigateEventArgs() { ModuleName = "RemoteAssist" });
        }
    }
}
