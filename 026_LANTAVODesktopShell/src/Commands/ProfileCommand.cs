/*
 * Asks the shell, through ModuleNavigateRequired, to switch to the module named by CommandType,
 * which is Profile.
 */
using System.Windows;

namespace LANTAVO.Desktop.Shell.Commands
{
    class ProfileCommand : LANTAVO.Desktop.Core.Command.Command
    {
        public ProfileCommand(string args)
        {
            CommandType = "Profile";
            this.Args = args;
        }

        public override void Execute(Window owner = null)
        {
            ModuleNavigateRequired(this, new Core.Events.ModuleNavigateEventArgs() { ModuleName = this.CommandType });
        }
    }
}
