/*
 * Per-user configuration service for the download records, supplying the user id and the file
 * names that the UserConfigFileService base works with.
 */
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Document
{
    public class FileDownloadConfigService : UserConfigFileService<FileDownloadConfig>
    {
        private string _userId;

        public FileDownloadConfigService(string userId)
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
                return "FileDownload.xml";
            }
        }

        protected override string OldFileName
        {
            get
            {
                // A blank user id yields the plain name; otherwise the id is embedded, e.g. user
                // "42" gives "FileDownload.42.xml".
                if (string.IsNullOrWhiteSpace(this._userId))
                {
                    return "FileDownload.xml";
                }
                return ("FileDownload." + this._userId + ".xml");
            }
        }
    }
}
