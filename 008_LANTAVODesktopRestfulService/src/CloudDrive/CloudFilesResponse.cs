/*
 * Response listing cloud file records. CloudFiles starts null until it is set or deserialized.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.CloudDrive
{
    public class CloudFilesResponse : ResponseBase
    {
        public List<CloudFileMetadata> CloudFiles { get; set; }
    }
}
