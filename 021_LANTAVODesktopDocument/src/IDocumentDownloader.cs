/*
 * Contract for a download job that runs synchronously or in the background, can pause, resume or
 * cancel, and reports its state.
 */
namespace LANTAVO.Desktop.Document
{
    public interface IDocumentDownloader : ISupportTransmissionChanged<DownloadingEventArgs>
    {
        ProcessState ProcessState { get; }

        void Download();

        void AsynDownload();

        void AsynMultiPartDownload();

        void PauseDownload();

        void ContinueDownload();

        void CancelDownload(bool needSendMsg = true);
    }
}
