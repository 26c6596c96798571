/*
 * Reply to the existence check, adding a CloudFileMetadata field to SimpleResponse.
 */
namespace LANTAVO.Desktop.RestfulService.CloudDrive
{
    public class FileCheckResponse:SimpleResponse
    {
        public CloudFileMetadata FileMetadata { get; set; }
    }
}
