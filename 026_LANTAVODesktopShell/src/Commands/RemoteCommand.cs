/*
 * Switches the shell to the RemoteAssist module after the base execution, without the
 * customer-state, datasource or region checks that RemoteAssistCommand performs.
 */
using System.Windows;

namespace LANTAVO.Desktop.Shell.Commands
{
    class RemoteCommand : CommandBase
    {
        public RemoteCommand(string args)
        {
            CommandType = "Remote";
            this.Args = args;
        }

        public override void InternalExecute(Window owner = null)
        {
            base.InternalExecute();
            ModuleNavigateRequired(this, new Core.Events.ModuleNavigateEventArgs() { ModuleName = "RemoteAssist" });
        }
    }
}
