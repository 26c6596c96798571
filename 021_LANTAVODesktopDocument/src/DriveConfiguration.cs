/*
 * Connection settings for the document server: base URL, user identity, bucket and token lifetime
 * in seconds (TokenProvider multiplies it by 1000 for its timer), plus endpoint URLs rebuilt from
 * them on each read.
 */
namespace LANTAVO.Desktop.Document
{
    public class DriveConfiguration
    {
        public string DocumentServerUrl { get; set; }

        public UserIdentity Identity { get; set; }

        public string Bucket { get; set; }

        /// <summary>
        /// token过期时间
        /// </summary>
        public int TokenDueTime { get; set; }

        public string FilesResourceUrl
        {
            get
            {
                return DocumentServerUrl + "/api/dmc/v1/buckets";
            }
        }

        public string UploadResourceUrl
        {
            get
            {
                return DocumentServerUrl + string.Format("/api/dmc/v1/buckets");
            }
        }

        public string UploadStartUrl
        {
            get
            {
                // With DocumentServerUrl "X" and Bucket "b" this yields
                // "X/api/dmc/v1/buckets/b/files/segment"; a trailing slash on the server URL would
                // give a double slash.
                return DocumentServerUrl + string.Format("/api/dmc/v1/buckets/{0}/files/{1}", Bucket, "segment");
            }
        }

        public string IdentityResourceUrl
        {
            get
            {
                // TokenProvider posts the login body with user name and password hash to this URL.
                return DocumentServerUrl + "/api/dmc/v1/auth/login";
            }
        }
    }
}
