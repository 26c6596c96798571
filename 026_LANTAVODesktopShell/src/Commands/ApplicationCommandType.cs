namespace LANTAVO.Desktop.Shell.Commands
{
    /// <summary>
    /// The Command.CommandType names of the commands that take theirs from here (the others set
    /// theirs as text: "Login", "IM", "Issue", ...).
    /// </summary>
    public static class ApplicationCommandType
    {
        public const string Relogin = "Relogin";
        public const string Search = "Search";
        public const string Operation = "Operation";
    }
}
