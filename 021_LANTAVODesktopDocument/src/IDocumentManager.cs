/*
 * Contract for the entry point of document transfers. It hands out uploaders for local files and
 * downloaders for download records, lists a user's cloud documents by page or by file type, and
 * returns unfinished uploads and downloads. It also deletes cloud files and stored transfer
 * configurations. TryGetDocumentUploader and TryGetFilesCount report success through their bool
 * result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.Document.Model;

namespace LANTAVO.Desktop.Document
{
    public interface IDocumentManager
    {
        bool TryGetDocumentUploader(LocalUploaderFile localFile, out IDocumentUploader documentUploader);

        void UploadFileFast(BackgroundWorker bgWork, LocalUploaderFile localFile);

        IDocumentDownloader GetDocumentDownloader(FileDownloadRecord fileMetadata);

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="cloudFileId">The Id of Cloud file.</param>
        /// <returns></returns>
        bool DeleteFile(int cloudFileId);

        List<CloudFileMetadata> ListDocument(string userId, int size, int pageIndex);
        List<CloudFileMetadata> ListDocument(string userId, string fileType);

        List<LocalUploaderFile> GetAllUnuploadFile(string userId);

        List<LocalUploaderFile> GetUnuploadFileByToUserId(string userId, string toUserId);

        List<FileDownloadRecord> GetAllUndownloadFile(string userId);

        void DeleteDownloadConfig(int cloudFileId);

        void DeleteUploadConfig(int cloudFileId);

        bool TryGetFilesCount(string userId, out int fileCount);
    }
}
