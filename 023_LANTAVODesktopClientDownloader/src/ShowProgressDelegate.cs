/*
 * Delegate with the same signature as ShowProgress, used to send progress updates through the
 * dispatcher to the UI thread.
 */
namespace LANTAVO.Desktop.Client.Downloader
{
    internal delegate void ShowProgressDelegate(int totalStep, int currentStep);
}
