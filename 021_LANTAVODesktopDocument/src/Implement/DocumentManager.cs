/*
 * Manages one user's cloud documents: it creates, updates, deletes and lists file records through
 * the document cloud service, and hands out downloaders and uploaders whose lifecycle events it
 * handles. Each uploader and downloader it creates gets this class's handlers on its events. Those
 * handlers keep the server record and two local config stores in step: upload records by cloud
 * file id, and download records. Segment transfers that pause are saved to these stores so they
 * can be listed and resumed later. Each remote call goes through AsyncRequestExecuter with
 * ExecuteSynch, and its handler lambda writes into a local that the method then returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;
using System.ComponentModel;

namespace LANTAVO.Desktop.Document.Implement
{
    /// <summary>
    /// Holds the user id, access token and service region given at construction and passes them to
    /// every cloud call. The drive configuration is fetched from the server on first use.
    /// </summary>
    public class DocumentManager : IDocumentManager
    {
        private const string LOG_NAME = "DocumentManager";
        /// <summary>
        /// Builds the requests that AsyncRequestExecuter sends. It is created once in the
        /// constructor and used by every remote method.
        /// </summary>
        private IDocumentCloudService _documentCloudService;
        /// <summary>
        /// Backing field for the lazy DriveConfiguration property. It stays null until
        /// GetDriveConfiguration builds it from a non-404 response that carries a server config.
        /// </summary>
        private DriveConfiguration _driveConfiguration;
        private FileDownloadConfigService _fileDownloadConfigService;
        private FileUploadConfigService _fileUploadConfigService;
        private string _currentUserId;
        private string _accessToken;
        private string _serviceRegion;

        public DocumentManager(string currentUserId, string accessToken, string serviceRegion)
        {
            _currentUserId = currentUserId;
            _accessToken = accessToken;
            _serviceRegion = serviceRegion;
            _documentCloudService = new DocumentCloudService();
            // Both config services are keyed by the current user id, so resume records are kept
            // apart for each user.
            _fileDownloadConfigService = new FileDownloadConfigService(currentUserId);
            _fileUploadConfigService = new FileUploadConfigService(currentUserId);
        }

        /// <summary>
        /// Fetches the configuration on first read. If the fetch fails or the response has no
        /// server config, the field stays null, and the next read tries the request again.
        /// </summary>
        private DriveConfiguration DriveConfiguration
        {
            get
            {
                if (_driveConfiguration == null)
                {
                    GetDriveConfiguration();
                }
                return _driveConfiguration;
            }
        }

        /// <summary>
        /// 获取下载器
        /// </summary>
        /// <param name="fileMetadata"></param>
        /// <returns></returns>
        public IDocumentDownloader GetDocumentDownloader(FileDownloadRecord fileMetadata)
        {
            // Reading the property here may trigger the remote fetch. A null result means no drive
            // settings could be loaded, so no downloader can be built.
            if (this.DriveConfiguration == null)
            {
                throw new DriveException("DriveConfiguration");
            }
            if (fileMetadata == null)
            {
                // The argument name passed is the type name, FileDownloadRecord, not the parameter
                // name.
                throw new ArgumentNullException("FileDownloadRecord");
            }
            DocumentDownloader document = new DocumentDownloader(this.DriveConfiguration, fileMetadata);
            // The handlers are attached through the ISupportTransmissionChanged view of the
            // downloader. Any pause, cancel, complete or failure it raises therefore reaches the
            // config-store handlers below.
            ISupportTransmissionChanged<DownloadingEventArgs> transmission = document;
            transmission.Paused += new EventHandler<DownloadingEventArgs>(DocumentDownloader_Paused);
            transmission.Canceled += new EventHandler<DownloadingEventArgs>(DocumentDownloader_Canceled);
            transmission.Completed += new EventHandler<DownloadingEventArgs>(DocumentDownloader_Completed);
            transmission.Failed += new EventHandler<DownloadingEventArgs>(DocumentDownloader_Failed);
            return document;
        }

        /// <summary>
        /// Only segment downloads are stored for resume. A failed segment download has its saved
        /// record dropped, and other downloads have nothing to clean up.
        /// </summary>
        private void DocumentDownloader_Failed(object sender, DownloadingEventArgs e)
        {
            if (e.IsSegment)
            {
                DeleteDownloadConfig(e.FileDownloadRecord.CloudFileId);
            }
        }

        /// <summary>
        /// A completed download has its resume record removed whether or not it was segmented, and
        /// the event args are then written to the operation log as JSON.
        /// </summary>
        private void DocumentDownloader_Completed(object sender, DownloadingEventArgs e)
        {
            DeleteDownloadConfig(e.FileDownloadRecord.CloudFileId);
            RecordLogWriteHelper.AddOperationLog(JsonHelper.SerializeObject(e), "DownloadDocument", LOG_NAME, _currentUserId);
        }

        /// <summary>
        /// Clears the resume record of a cancelled segment download. The null check on the record
        /// comes before its CloudFileId is read.
        /// </summary>
        private void DocumentDownloader_Canceled(object sender, DownloadingEventArgs e)
        {
            if (e.IsSegment)
            {
                if (e.FileDownloadRecord == null)
                {
                    throw new ArgumentNullException("FileDownloadRecord");
                }
                DeleteDownloadConfig(e.FileDownloadRecord.CloudFileId);
            }
        }

        /// <summary>
        /// Saves a paused segment download to the download store, so GetAllUndownloadFile can list
        /// it later.
        /// </summary>
        private void DocumentDownloader_Paused(object sender, DownloadingEventArgs e)
        {
            if (e.IsSegment)
            {
                UpdateDownloadConfig(e.FileDownloadRecord);
            }
        }

        /// <summary>
        /// 根据id删除下载配置信息
        /// </summary>
        /// <param name="cloudFileId"></param>
        public void DeleteDownloadConfig(int cloudFileId)
        {
            FileDownloadConfig config = _fileDownloadConfigService.Read();
            // ToList copies the matches first, so removing them from DownloadRecords does not
            // change a sequence that is still being enumerated.
            IList<FileDownloadRecord> deleteList = config.DownloadRecords.Where(p => p.CloudFileId == cloudFileId).ToList();
            if (deleteList.Count() > 0)
            {
                foreach (var item in deleteList)
                {
                    config.DownloadRecords.Remove(item);
                }
            }
            _fileDownloadConfigService.Write(config);
        }

        /// <summary>
        /// Upsert by CloudFileId. A record that already exists only gets its TransmissionStatus
        /// replaced, and its other fields keep their stored values. A new id is appended whole.
        /// </summary>
        private void UpdateDownloadConfig(FileDownloadRecord fileDownloadRecord)
        {
            FileDownloadConfig config = _fileDownloadConfigService.Read();
            FileDownloadRecord updateFile = config.DownloadRecords.FirstOrDefault(p => p.CloudFileId == fileDownloadRecord.CloudFileId);
            if (updateFile != null)
            {
                updateFile.TransmissionStatus = fileDownloadRecord.TransmissionStatus;
            }
            else
            {
                config.DownloadRecords.Add(fileDownloadRecord);
            }
            _fileDownloadConfigService.Write(config);
        }

        #region

        /// <summary>
        /// 获取上传文件的上传器
        /// </summary>
        /// <param name="localFile"></param>
        /// <returns></returns>
        public bool TryGetDocumentUploader(LocalUploaderFile localFile, out IDocumentUploader documentUploader)
        {
            if (this.DriveConfiguration == null)
            {
                throw new DriveException("DriveConfiguration");
            }
            if (localFile == null)
            {
                throw new ArgumentNullException("localFile");
            }
            // The out parameter is set to null up front, so the false path still hands back a
            // defined value.
            documentUploader = null;
            if (!CheckIsExist(localFile))
            {
                documentUploader = new DocumentUploader(this.DriveConfiguration, localFile);
                // The Creating event is handled by DocumentUploader_Starting, which creates the
                // cloud record only if the file has no Id yet.
                documentUploader.Creating += new EventHandler<UploadEventArgs>(DocumentUploader_Starting);
                documentUploader.Paused += new EventHandler<UploadEventArgs>(DocumentUploader_Paused);
                documentUploader.Canceled += new EventHandler<UploadEventArgs>(DocumentUploader_Canceled);
                documentUploader.Completed += new EventHandler<UploadEventArgs>(DocumentUploader_Completed);
                documentUploader.Failed += new EventHandler<UploadEventArgs>(DocumentUploader_Failed);
                // Token failures get their own handler. It marks the record as Error on the server
                // instead of touching the local upload store.
                documentUploader.GetTokenFailed += new EventHandler<UploadEventArgs>(DocumentUploader_GetTokenFailed);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 新建一个文件上传，并且直接完成。(普通块上传方式）
        /// </summary>
        public void UploadFileFast(BackgroundWorker bgWork, LocalUploaderFile localFile)
        {
            if (bgWork != null)
            {
                bgWork.ReportProgress(50);
            }
            int cloudFileId = AddCloudFile(localFile.CloudFileMetadata);

            // The new server id is written back onto the caller's metadata, so the caller can use
            // it after the call returns.
            localFile.CloudFileMetadata.Id = cloudFileId;

            if (bgWork != null)
            {
                bgWork.ReportProgress(100);
            }
        }

        /// <summary>
        /// 获取文件的数量
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool TryGetFilesCount(string userId, out int fileCount)
        {
            // C# does not allow an out parameter to be used inside a lambda, so the handler writes
            // to these locals and fileCount is set from them afterwards.
            int count = 0;
            bool result = false;
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(_documentCloudService.GetFilesCount(userId, _accessToken))
                .UseResponseHander(response =>
                {
                    // Any code other than the string "404" counts as success here, and Data is
                    // converted to an int count.
                    if (response.Code != "404")
                    {
                        count = Convert.ToInt32(response.Data);
                        result = true;
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Document", "GetFilesCount error", new Exception(response.ErrMsg));
                    }
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                })
                .ExecuteSynch(true);
            fileCount = count;
            return result;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// 验证文件是否已经存在
        /// </summary>
        /// <param name="localFile"></param>
        /// <returns></returns>
        private bool CheckIsExist(LocalUploaderFile localFile)
        {
            bool result = false;
            new AsyncRequestExecuter<FileCheckResponse>()
                .ConfigureRequest(_documentCloudService.CheckFileIsExist(localFile.CloudFileMetadata, _accessToken))
                .UseResponseHander(response =>
                {
                    if (response.Code != "404")
                    {
                        // When the server says the file exists, the metadata is marked Complete
                        // and takes the server's FileId. This changes the caller's object
                        // directly.
                        result = Convert.ToBoolean(response.Data);
                        //文件上传完成
                        if (result)
                        {
                            localFile.CloudFileMetadata.Status = FileStatus.Complete;
                            localFile.CloudFileMetadata.FileId = response.FileMetadata.FileId;
                        }
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Document", "Add cloud file error", new Exception(response.ErrMsg));
                    }
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                })
                .ExecuteSynch(true);

            return result;
        }

        /// <summary>
        /// 开始前处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DocumentUploader_Starting(object sender, UploadEventArgs e)
        {
            CloudFileMetadata cloudFileMetadata = e.LocalUploaderFile.CloudFileMetadata;
            if (cloudFileMetadata.Id == 0)
            {
                int createCloudFileId = AddCloudFile(cloudFileMetadata);
                cloudFileMetadata.Id = createCloudFileId;
            }
        }

        /// <summary>
        /// 上传失败时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DocumentUploader_Failed(object sender, UploadEventArgs e)
        {
            if (e.IsSegment)
            {
                DeleteUploadConfig(e.LocalUploaderFile.CloudFileMetadata.Id);
            }
        }

        /// <summary>
        /// 上传文件处理完成时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DocumentUploader_Completed(object sender, UploadEventArgs e)
        {
            e.LocalUploaderFile.CloudFileMetadata.Status = FileStatus.Complete;
            UpdateCloudFile(e.LocalUploaderFile.CloudFileMetadata);
            DeleteUploadConfig(e.LocalUploaderFile.CloudFileMetadata.Id);
            RecordLogWriteHelper.AddOperationLog(JsonHelper.SerializeObject(e), "UploadDocument", LOG_NAME, _currentUserId);
        }

        /// <summary>
        /// Runs when the uploader could not get a storage token. The record is marked Error, and it
        /// is created if it has no Id yet or updated if it has one, so the server still shows the
        /// failed file.
        /// </summary>
        private void DocumentUploader_GetTokenFailed(object sender, UploadEventArgs e)
        {
            LocalUploaderFile localFile = e.LocalUploaderFile;
            if (localFile == null)
            {
                return;
            }
            CloudFileMetadata cloudFileMetadata = localFile.CloudFileMetadata;
            cloudFileMetadata.Status = FileStatus.Error;
            if (cloudFileMetadata.Id == 0)
            {
                int cloudFileId = AddCloudFile(cloudFileMetadata);
                cloudFileMetadata.Id = cloudFileId;
            }
            else
            {
                UpdateCloudFile(cloudFileMetadata);
            }
        }

        /// <summary>
        /// 取消文件上传时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DocumentUploader_Canceled(object sender, UploadEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.LocalUploaderFile.CloudFileMetadata.FileId))
            {
                DeleteStorageFile(e.LocalUploaderFile.CloudFileMetadata.FileId);
            }
            if (e.LocalUploaderFile.CloudFileMetadata.Id != 0)
            {
                DeleteFile(e.LocalUploaderFile.CloudFileMetadata.Id);
            }
        }

        /// <summary>
        /// 暂停文件上传时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DocumentUploader_Paused(object sender, UploadEventArgs e)
        {
            if (e.IsSegment)
            {
                FileUploadRecord fileUploadRecord = new FileUploadRecord
                {
                    CloudFileId = e.LocalUploaderFile.CloudFileMetadata.Id,
                    FileId = e.LocalUploaderFile.CloudFileMetadata.FileId,
                    FileName = e.LocalUploaderFile.CloudFileMetadata.Name,
                    LocalPath = e.LocalUploaderFile.LocalPath
                };
                UpdateUploadConfig(fileUploadRecord);
            }
        }

        /// <summary>
        /// 根据文件id删除上传配置文件
        /// </summary>
        /// <param name="cloudFileId"></param>
        public void DeleteUploadConfig(int cloudFileId)
        {
            FileUploadConfig config = _fileUploadConfigService.Read();
            var deleteList = config.UploadRecords.Where(p => p.CloudFileId == cloudFileId);
            if (deleteList.Count() > 0)
            {
                config.UploadRecords.Remove(deleteList.FirstOrDefault());
            }
            _fileUploadConfigService.Write(config);
        }

        /// <summary>
        /// Adds the record only when its CloudFileId is not stored yet. An existing record is left
        /// unchanged, although the store is written back either way.
        /// </summary>
        private void UpdateUploadConfig(FileUploadRecord fileUploadRecord)
        {
            FileUploadConfig config = _fileUploadConfigService.Read();
            FileUploadRecord updateFile = config.UploadRecords.FirstOrDefault(p => p.CloudFileId == fileUploadRecord.CloudFileId);
            if (updateFile == null)
            {
                config.UploadRecords.Add(fileUploadRecord);
            }
            _fileUploadConfigService.Write(config);
        }

        /// <summary>
        /// 新建文件
        /// </summary>
        /// <param name="fileMetadata"></param>
        /// <returns></returns>
        private int AddCloudFile(CloudFileMetadata fileMetadata)
        {
            int result = 0;
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(_documentCloudService.AddFile(fileMetadata, _accessToken))
                .UseResponseHander(response =>
                {
                    if (response.Code != "404")
                    {
                        result = Convert.ToInt32(response.Data);
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Document", "Add cloud file error", new Exception(response.ErrMsg));
                        throw new Exception(response.ErrMsg);
                    }
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                    throw response.ErrorException;
                })
                .ExecuteSynch(true);
            return result;
        }

        /// <summary>
        /// 更新文件
        /// </summary>
        /// <param name="fileMetadata"></param>
        /// <returns></returns>
        private bool UpdateCloudFile(CloudFileMetadata fileMetadata)
        {
            bool result = false;
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(_documentCloudService.UpdateFile(fileMetadata, _accessToken))
                .UseResponseHander(response =>
                {
                    if (response.Code != "404")
                    {
                        result = Convert.ToBoolean(response.Data);
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Document", "Update cloud file error", new Exception(response.ErrMsg));
                        throw new Exception(response.ErrMsg);
                    }
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                    throw response.ErrorException;
                })
                .ExecuteSynch(true);
            return result;
        }

        /// <summary>
        /// 获取bucket配置和用户密匙
        /// </summary>
        private void GetDriveConfiguration()
        {
            new AsyncRequestExecuter<UserConfigurationResponse>()
                    .ConfigureRequest(_documentCloudService.GetUserConf(_currentUserId, _accessToken, _serviceRegion))
                    .UseResponseHander(response =>
                    {
                        if (response.Code != "404")
                        {
                            DocServer conf = response.DocServer;
                            if (conf != null)
                            {
                                // Password and PwdHash arrive AES-encrypted and are decrypted in
                                // place on the response object before UserIdentity is built from
                                // them.
                                conf.Password = AESHelper.Decryption_AES(conf.Password);
                                conf.PwdHash = AESHelper.Decryption_AES(conf.PwdHash);
                                _driveConfiguration = new DriveConfiguration();
                                _driveConfiguration.Bucket = conf.Bucket;
                                _driveConfiguration.Identity = new UserIdentity(conf.UserName, conf.Password, conf.PwdHash);
                                _driveConfiguration.TokenDueTime = conf.TokenDueTime;
                                _driveConfiguration.DocumentServerUrl = conf.DocumentServerUrl;
                                // The logged object lists only Bucket, TokenDueTime and
                                // DocumentServerUrl, so the decrypted identity is not written to
                                // the log. If the resource lookup finds no string, the prefix is
                                // null and the concatenation still yields the JSON alone.
                                LogHelper.OperationLog("Document", Application.Current.TryFindResource("Configuration") as string
                                    + JsonHelper.SerializeObject(new
                                    {
                                        _driveConfiguration.Bucket,
                                        _driveConfiguration.TokenDueTime,
                                        _driveConfiguration.DocumentServerUrl
                                    }));
                            }
                            else
                            {
                                LogHelper.ExceptionLog("Document", "Get DocumentServer error", new Exception(JsonHelper.SerializeObject(response)));
                            }
                        }
                        else
                        {
                            LogHelper.ExceptionLog("Document", "Get DocumentServer error", new Exception(JsonHelper.SerializeObject(response)));
                            LogHelper.ExceptionLog("Document", "Get DocumentServer error", new Exception(response.ErrMsg));
                        }
                    })
                    .Error(response =>
                    {
                        LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                    })
                    .ExecuteSynch(true);
        }

        /// <summary>
        /// 删除文档
        /// </summary>
        /// <param name="cloudFileId"></param>
        /// <returns></returns>
        public bool DeleteFile(int cloudFileId)
        {
            bool result = false;
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(_documentCloudService.DeleteFile(cloudFileId, _currentUserId, _accessToken))
                .UseResponseHander(response =>
                {
                    if (response.Code != "404")
                    {
                        result = Convert.ToBoolean(response.Data);
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Document", "Delete cloud file error", new Exception(response.ErrMsg));
                    }
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                })
                .ExecuteSynch(true);
            // The local resume record is removed even when the server call failed or returned
            // false.
            DeleteUploadConfig(cloudFileId);
            return result;
        }

        /// <summary>
        /// 文档分页列表
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="size"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public List<CloudFileMetadata> ListDocument(string userId, int size, int pageIndex)
        {
            List<CloudFileMetadata> result = new List<CloudFileMetadata>();
            new AsyncRequestExecuter<CloudFilesResponse>()
                    .ConfigureRequest(_documentCloudService.GetFiles(userId, size, pageIndex, _accessToken))
                    .UseResponseHander(response =>
                    {
                        if (response.Code != "404")
                        {
                            result = response.CloudFiles;
                        }
                        else
                        {
                            LogHelper.ExceptionLog("Document", "Get cloud user file error", new Exception(response.ErrMsg));
                        }
                    })
                    .Error(response =>
                    {
                        LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                    })
                    .ExecuteSynch(true);
            return result;
        }

        /// <summary>
        /// 获取所有未上传完成的文件
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<LocalUploaderFile> GetAllUnuploadFile(string userId)
        {
            List<LocalUploaderFile> listUploadFile = new List<LocalUploaderFile>();
            new AsyncRequestExecuter<CloudFilesResponse>()
                    .ConfigureRequest(_documentCloudService.GetUnuploadFiles(userId, _accessToken))
                    .UseResponseHander(response =>
                    {
                        if (response.Code != "404")
                        {
                            List<CloudFileMetadata> cloudFiles = response.CloudFiles;
                            if (cloudFiles == null)
                            {
                                return;
                            }
                            FileUploadConfig uploadConfig = _fileUploadConfigService.Read();
                            // With no local records, no file can be resumed, so the list stays
                            // empty even if the server reports unfinished files.
                            if (uploadConfig.UploadRecords == null || uploadConfig.UploadRecords.Count == 0)
                            {
                                return;
                            }
                            foreach (var item in cloudFiles)
                            {
                                // Matching is by cloud id against the stored CloudFileId. For
                                // example, server files 3 and 5 with a single local record for 5
                                // yield one LocalUploaderFile, for file 5.
                                FileUploadRecord fileUploadRecord = uploadConfig.UploadRecords.FirstOrDefault(p => p.CloudFileId == item.Id);
                                if (fileUploadRecord != null)
                                {
                                    LocalUploaderFile localFile = new LocalUploaderFile(item, fileUploadRecord.LocalPath);
                                    listUploadFile.Add(localFile);
                                }
                            }
                        }
                        else
                        {
                            LogHelper.ExceptionLog("Document", "Get unuploaded file error", new Exception(response.ErrMsg));
                        }
                    })
                    .Error(response =>
                    {
                        LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                    })
                    .ExecuteSynch(true);
            return listUploadFile;
        }

        /// <summary>
        /// 根据接收人获取文件
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="toUserId"></param>
        /// <returns></returns>
        public List<LocalUploaderFile> GetUnuploadFileByToUserId(string userId, string toUserId)
        {
            List<LocalUploaderFile> listUploadFile = new List<LocalUploaderFile>();
            new AsyncRequestExecuter<CloudFilesResponse>()
                    .ConfigureRequest(_documentCloudService.GetUnuploadFilesByToUserId(userId, toUserId, _accessToken))
                    .UseResponseHander(response =>
                    {
                        if (response != null && response.Code != "404")
                        {
                            List<CloudFileMetadata> cloudFiles = response.CloudFiles;
                            FileUploadConfig uploadConfig = _fileUploadConfigService.Read();
                            if (cloudFiles == null || uploadConfig.UploadRecords == null || uploadConfig.UploadRecords.Count == 0)
                            {
                                return;
                            }
                            foreach (var item in cloudFiles)
                            {
                                FileUploadRecord fileUploadRecord = uploadConfig.UploadRecords.FirstOrDefault(p => p.CloudFileId == item.Id);
                                if (fileUploadRecord != null)
                                {
                                    LocalUploaderFile localFile = new LocalUploaderFile(item, fileUploadRecord.LocalPath);
                                    listUploadFile.Add(localFile);
                                }
                            }
                        }
                        else if (response != null)
                        {
                            LogHelper.ExceptionLog("Document", "Get unuploaded file error", new Exception(response.ErrMsg));
                        }
                    })
                    .Error(response =>
                    {
                        LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                    })
                    .ExecuteSynch(true);
            return listUploadFile;
        }

        /// <summary>
        /// 获取所有未下载的文件
        /// </summary>
        /// <returns></returns>
        public List<FileDownloadRecord> GetAllUndownloadFile(string userId)
        {
            FileDownloadConfig downloadConfig = _fileDownloadConfigService.Read();
            if (downloadConfig != null && downloadConfig.DownloadRecords != null && downloadConfig.DownloadRecords.Count > 0)
            {
                // ToList returns a separate list, so callers who add or remove items do not change
                // the DownloadRecords collection read from the store.
                return downloadConfig.DownloadRecords.ToList();
            }
            return new List<FileDownloadRecord>();
        }

        /// <summary>
        /// Overload that lists the user's files filtered by type instead of by page. Like the paged
        /// version, it returns response.CloudFiles unchanged on success and an empty list on error.
        /// </summary>
        public List<CloudFileMetadata> ListDocument(string userId, string fileType)
        {
            List<CloudFileMetadata> result = new List<CloudFileMetadata>();
            new AsyncRequestExecuter<CloudFilesResponse>()
                    .ConfigureRequest(_documentCloudService.GetFilesByType(userId, fileType, _accessToken))
                    .UseResponseHander(response =>
                    {
                        if (response.Code != "404")
                        {
                            result = response.CloudFiles;
                        }
                        else
                        {
                            LogHelper.ExceptionLog("Document", "Get cloud user file error", new Exception(response.ErrMsg));
                        }
                    })
                    .Error(response =>
                    {
                        LogHelper.ExceptionLog("Document", response.ErrorMessage, response.ErrorException);
                    })
                    .ExecuteSynch(true);
            return result;
        }
        #endregion

        #region DeleteStorageFile
        /// <summary>
        /// Issues an HTTP DELETE for the stored object at FilesResourceUrl/Bucket/files/fileId. It
        /// uses the _driveConfiguration field directly, so reading it here does not start the lazy
        /// fetch.
        /// </summary>
        private void DeleteStorageFile(string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
            {
                return;
            }
            try
            {
                // The token for the configured identity is sent in the header named by
                // HttpConstants.HttpHeaderUserTokenKey.
                string token = TokenProvider.GetInstance().GetDriveToken(_driveConfiguration);
                WebRequest request = WebRequest.Create(_driveConfiguration.FilesResourceUrl + "/" + _driveConfiguration.Bucket + "/files/" + fileId);
                request.Method = "DELETE";
                request.ContentType = "application/json";
                request.Headers.Add(HttpConstants.HttpHeaderUserTokenKey, token);
                // The response body is not read and is only disposed. A failed request comes out
                // as an exception from GetResponse and is handled below.
                using (WebResponse response = request.GetResponse())
                {
                }
            }
            catch (Exception ex)
            {
                // The exception is passed to DocumentUtils.CheckException with the drive user
                // name, then logged, and it is not rethrown, so a cancelled upload's cleanup
                // continues to DeleteFile.
                DocumentUtils.CheckException(ex, _driveConfiguration.Identity.UserName);
                LogHelper.ExceptionLog("Document", "删除存储的文件", ex);
            }
        }
        #endregion
    }
}
