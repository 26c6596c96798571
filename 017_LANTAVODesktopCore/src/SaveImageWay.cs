/*
 * Where a captured image goes: the clipboard, a file, or both.
 */
namespace LANTAVO.Desktop.Core
{
    public enum SaveImageWay
    {
        Clipboard,
        File,
        ClipboardAndFile
    }
}
