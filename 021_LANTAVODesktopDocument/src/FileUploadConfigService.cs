/*
 * Per-user configuration service for the upload records, giving the UserConfigFileService base the
 * user id and the file names it works with.
 */
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Document
{
    public class FileUploadConfigService : UserConfigFileService<FileUploadConfig>
    {
        private string _userId;

        public FileUploadConfigService(string userId)
        {
            this._userId = userId;
        }

        protected override string UserId
        {
            get
            {
                return this._userId;
            }
        }

        public override string FileName
        {
            get
            {
                return "FileUpload.xml";
            }
        }

        protected override string OldFileName
        {
            get
            {
                // A blank user id yields the plain name; otherwise the id is embedded, e.g. user
                // "42" gives "FileUpload.42.xml".
                if (string.IsNullOrWhiteSpace(this._userId))
                {
                    return "FileUpload.xml";
                }
                return ("FileUpload." + this._userId + ".xml");
            }
        }
    }
}
