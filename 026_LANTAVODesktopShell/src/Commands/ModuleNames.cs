namespace LANTAVO.Desktop.Shell.Commands
{
    /// <summary>
    /// Module names as MainWindow navigates by them (NavigatePage) and as the operation log records them.
    /// </summary>
    public static class ModuleNames
    {
        public const string Training = "Training";
        public const string Search = "Search";
        public const string Operation = "Operation";
    }
}
