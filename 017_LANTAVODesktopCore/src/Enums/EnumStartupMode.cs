namespace LANTAVO.Desktop.Core.Enums
{
    /// <summary>
    /// Normal is 0, so an unset startup mode reads as Normal.
    /// </summary>
    public enum EnumStartupMode
    {
        Normal,
        Remote
    }
}
