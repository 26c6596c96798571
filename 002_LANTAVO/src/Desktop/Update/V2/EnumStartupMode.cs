/*
 * Declares three public startup modes: Default, Install and Unknown.
 */
namespace LANTAVO.Desktop.Update.V2
{
    public enum EnumStartupMode
    {
        Default,
        Install,
        Unknown,
    }
}
