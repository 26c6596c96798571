namespace LANTAVO.Desktop.Core.Enums
{
    /// <summary>
    /// Local is 0, so an unset startup mode reads as Local.
    /// </summary>
    public enum EnumStartupMode
    {
        Local,
        Remote
    }
}
