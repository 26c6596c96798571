/*
 * Wraps the cloud file service. Each method builds a URL under CloudFileServiceApi and passes the
 * access token as the token query parameter. It then returns the unawaited RestSharp task from a
 * fresh RestAsyncExecuter. Adding and updating post the CloudFileMetadata as JSON, deletion sends
 * DELETE, and the existence check, listings, count and configuration read are GETs. No state is
 * kept between calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.CloudDrive
{
    public class DocumentCloudService : IDocumentCloudService
    {
        public Task<IRestResponse<SimpleResponse>> AddFile(CloudFileMetadata fileMetadata, string accessToken)
        {
            // AddFile and UpdateFile send the same JSON body shape and differ only in the endpoint
            // path.
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/file/addFile?token=" + accessToken);
            return executer.ExecutePostJsonTask<CloudFileMetadata>(fileMetadata);
        }

        public Task<IRestResponse<SimpleResponse>> DeleteFile(int cloudFileId, string userId, string accessToken)
        {
            // Values are concatenated as given. For example, id 42, user "u1" and token "t" give
            // "/file/deleteFile?cloudFileId=42&userId=u1&token=t".
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/file/deleteFile?cloudFileId=" + cloudFileId + "&userId=" + userId + "&token=" + accessToken);
            return executer.ExecuteDeleteTask();
        }

        public Task<IRestResponse<FileCheckResponse>> CheckFileIsExist(CloudFileMetadata fileMetadata, string accessToken)
        {
            // Only the metadata's Md5 is sent; no other field of fileMetadata reaches the server.
            // A null Md5 concatenates as an empty fileMd5 value.
            RestAsyncExecuter<FileCheckResponse> executer = new RestAsyncExecuter<FileCheckResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/file/checkFileIsExist?token=" + accessToken + "&fileMd5=" + fileMetadata.Md5);
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<CloudFilesResponse>> GetFiles(string userId, int size, int pageIndex, string accessToken)
        {
            // string.Format fills the four placeholders in order. For example, user "u1", size 20,
            // page 1 and token "t" give "?userId=u1&size=20&pageIndex=1&token=t".
            RestAsyncExecuter<CloudFilesResponse> executer = new RestAsyncExecuter<CloudFilesResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + string.Format("/file/getFiles?userId={0}&size={1}&pageIndex={2}&token={3}", userId, size, pageIndex, accessToken));
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<CloudFilesResponse>> GetUnuploadFiles(string userId, string accessToken)
        {
            RestAsyncExecuter<CloudFilesResponse> executer = new RestAsyncExecuter<CloudFilesResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/file/getUnuploadFiles?userId=" + userId + "&token=" + accessToken);
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<CloudFilesResponse>> GetUnuploadFilesByToUserId(string userId, string toUserId, string accessToken)
        {
            // This adds toUserId to the GetUnuploadFiles parameters and targets the
            // getUnuploadFilesByToUser path.
            RestAsyncExecuter<CloudFilesResponse> executer = new RestAsyncExecuter<CloudFilesResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/file/getUnuploadFilesByToUser?userId=" + userId + "&toUserId=" + toUserId + "&token=" + accessToken);
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<UserConfigurationResponse>> GetUserConf(string userId, string accessToken, string serviceRegion)
        {
            // encrypt=true is always appended, and serviceRegion is passed through as given. The
            // reply type carries the DocServer settings.
            RestAsyncExecuter<UserConfigurationResponse> executer = new RestAsyncExecuter<UserConfigurationResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/server/getServerConf?userId=" + userId + "&token=" + accessToken + "&serviceRegion=" + serviceRegion + "&encrypt=true");
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<CloudFilesResponse>> GetFilesByType(string userId, string fileType, string accessToken)
        {
            // fileType is a string here and is appended as given, while CloudFileMetadata.FileType
            // is a FileType value.
            RestAsyncExecuter<CloudFilesResponse> executer = new RestAsyncExecuter<CloudFilesResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/file/getFilesByType?userId=" + userId +
                "&fileType=" + fileType + "&token=" + accessToken);
            return executer.ExecuteGetTask();
        }

        public Task<IRestResponse<SimpleResponse>> UpdateFile(CloudFileMetadata fileMetadata, string accessToken)
        {
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/file/updateFile?token=" + accessToken);
            return executer.ExecutePostJsonTask<CloudFileMetadata>(fileMetadata);
        }

        public Task<IRestResponse<SimpleResponse>> GetFilesCount(string userId, string accessToken)
        {
            // Uses the same userId and token pair as GetUnuploadFiles but targets getFilesCount
            // and expects a SimpleResponse, with no file list.
            RestAsyncExecuter<SimpleResponse> executer = new RestAsyncExecuter<SimpleResponse>(LANTAVO.Common.ApplicationParameter.CloudFileServiceApi + "/file/getFilesCount?userId=" + userId + "&token=" + accessToken);
            return executer.ExecuteGetTask();
        }
    }
}
