using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using RestSharp;

using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.CloudDrive
{
    /// <summary>
    /// With StringEnumConverter these values travel as member names. Renaming a member changes the
    /// JSON and breaks matching against the server.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileSource { Chat, Personal };
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileType { File, Image, All };
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileStatus { Unfinished, Finished, GetTokenFailed, Saved, Complete, Error };
    /// <summary>
    /// Cloud drive contract. Every call except GetUserConf carries the access token last.
    /// </summary>
    public interface IDocumentCloudService
    {
        /// <summary>
        /// UserId.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse<UserConfigurationResponse>> GetUserConf(string userId, string accessToken, string serviceRegion);

        /// <summary>
        /// add new document.
        /// </summary>
        /// <param name="fileMetadata">the file data you want to add</param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> AddFile(CloudFileMetadata fileMetadata,string accessToken);

        /// <summary>
        /// update the document which has exsit.
        /// </summary>
        /// <param name="fileMetadata"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> UpdateFile(CloudFileMetadata fileMetadata,string accessToken);

        /// <summary>
        /// check if the file in the folder is exist
        /// </summary>
        /// <param name="fileMetadata">add file data</param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<FileCheckResponse>> CheckFileIsExist(CloudFileMetadata fileMetadata,string accessToken);

        /// <summary>
        /// delete file
        /// </summary>
        /// <param name="cloudFileId"> Document Cloud File ID</param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> DeleteFile(int cloudFileId,string userId,string accessToken);

        /// <summary>
        /// query files from the folder
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="size">page size</param>
        /// <param name="pageIndex">page index</param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<CloudFilesResponse>> GetFiles(string userId, int size, int pageIndex,string accessToken);

        /// <summary>
        /// Get the number of downloads for multiple files
        /// </summary>
        /// <param name="userId">UserId. (Required)</param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<SimpleResponse>> GetFilesCount(string userId, string accessToken);

        /// <summary>
        /// Get Unupload Files.
        /// </summary>
        /// <param name="userId">UserId. (Required)</param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<CloudFilesResponse>> GetUnuploadFiles(string userId, string accessToken);


        /// <summary>
        /// Get Unupload Files By ToUserId.
        /// </summary>
        /// <param name="userId">UserId. (Required)</param>
        /// <param name="toUserId">toUserId. (Required)</param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<CloudFilesResponse>> GetUnuploadFilesByToUserId(string userId, string toUserId, string accessToken);

        /// <summary>
        /// GetFilesByType.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="fileType">The file type (0-file 1-image 2-all)</param>
        /// <param name="accessToken">The access token</param>
        /// <returns></returns>
        Task<IRestResponse<CloudFilesResponse>> GetFilesByType(string userId, string fileType, string accessToken);

    }
}
