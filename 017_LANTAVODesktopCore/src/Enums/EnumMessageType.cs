/*
 * Three message severities, numbered from Info (0) to Error (2).
 */
namespace LANTAVO.Desktop.Core.Enums
{
    public enum EnumMessageType
    {
        Info,
        Warning,
        Error
    }
}
