/*
 * Contract for an upload job. It adds token-failure and creation events, run and control methods,
 * and a query for a file's server-side status to the shared transmission events.
 */
namespace LANTAVO.Desktop.Document
{
    using System;

    public interface IDocumentUploader : ISupportTransmissionChanged<UploadEventArgs>
    {
        ProcessState ProcessState { get; }

        void Upload();

        void AsynUpload();

        void AsynMultiPartUpload();

        void PauseUpload();

        void ContinueUpload();

        void CancelUpload(bool needSendMsg = true);

        event EventHandler<UploadEventArgs> GetTokenFailed;
        event EventHandler<UploadEventArgs> Creating;

        TransmissionStatus GetUploadStatus(string fileId);
    }
}
