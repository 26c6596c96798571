/*
 * Document server settings returned with the user configuration: server URL, user name, password
 * and hash, bucket, and an Int32 token due time.
 */
using System;
using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.CloudDrive
{
	public class DocServer
	{
        public String DocumentServerUrl { get; set; }
        public String UserName { get; set; }
        public String Password { get; set; }
        public String PwdHash { get; set; }
        public String Bucket { get; set; }
        public Int32 TokenDueTime { get; set; }

    }
}
