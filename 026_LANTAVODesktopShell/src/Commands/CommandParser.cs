/*
 * Turns a command string into a command object, or returns null when the string is not accepted.
 * The string is split on spaces and passed to CommandLine.Parse, and the resulting key pairs
 * decide the result. Key s must be ERP or WEB. An l key, or a missing m key, yields a relogin.
 * Otherwise the m value picks the module command.
 */
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Core.Command;
using LANTAVO.Desktop.Shell;

namespace LANTAVO.Desktop.Shell.Commands
{
    class CommandParser : CommandParserBase
    {
        public override Command Parse(string commandString)
        {
            // The string is split on single spaces only, so two adjacent spaces produce an empty
            // entry that CommandLine.Parse also receives.
            string[] sArgs = commandString.Split(new char[] { ' ' });

            if (sArgs.Length == 0)
            {
                return null;
            }

            CommandArgs commandLine = CommandLine.Parse(sArgs);

            // && binds tighter than ||, so the string is rejected when key s is absent or when its
            // value is neither ERP nor WEB; the comparison is case-sensitive, so erp is rejected.
            if (!commandLine.ArgPairs.ContainsKey("s") || commandLine.ArgPairs["s"] != "ERP" && commandLine.ArgPairs["s"] != "WEB" )
            {
                return null;
            }

            string module = null;
            // Key l is checked before m, so a string carrying both still yields a relogin and the
            // module is ignored.
            if (commandLine.ArgPairs.ContainsKey("l"))
            {
                return new ReloginCommand();
            }

            if (commandLine.ArgPairs.ContainsKey("m"))
            {
                module = commandLine.ArgPairs["m"];
                // Module names are matched with exact, case-sensitive Equals; an unrecognised name
                // falls through to the null at the end of this block.
                if (module.Equals("Issue"))
                {
                    // Only Issue receives the positional parameters joined back with spaces; the
                    // other modules get either the whole raw string or an empty string.
                    string args = string.Join(" ", commandLine.Params);
                    return new IssueCommand(args);
                }
                else if (module.Equals("CustomerService"))
                {
                    return new CustomerServiceCommand("");
                }
                else if (module.Equals("Profile"))
                {
                    return new ProfileCommand("");
                }
                else if (module.Equals("Search"))
                {
                    return new SearchCommand(commandString);
                }
                else if (module.Equals("Version"))
                {
                    // Version passes the full raw string, while VersionCheck below builds the same
                    // command type with an empty string.
                    return new OperationCommand(commandString);
                }
                else if (module.Equals("VersionCheck"))
                {
                    return new OperationCommand("");
                }
                else if (module.Equals("RemoteAssist"))
                {
                    return new RemoteAssistCommand(commandString);
                }
                else if (module.Equals("Remote"))
                {
                    return new RemoteCommand("");
                }
                else if (module.Equals("MisRemote"))
                {
                    return new MisRemoteCommand(commandString);
                }
                else if (module.Equals("IM"))
                {
                    return new IMCommand("");
                }
                return null;
            }
            else
            {
                // When s is accepted but there is no m key, the parser falls back to a relogin
                // rather than returning null.
                return new ReloginCommand();
            }
        }
    }
}
