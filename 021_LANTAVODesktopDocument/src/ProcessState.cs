/*
 * States that an uploader or downloader reports through ProcessState, starting at NotStarted.
 */
namespace LANTAVO.Desktop.Document
{
    public enum ProcessState
    {
        NotStarted = 0,

        Processing,

        Paused,

        Canceled,

        Completed,

        Error
    }
}
