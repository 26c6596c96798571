/*
 * Names the per-user SubmitIssue.xml file for the user config base and reports the user id given
 * at construction as UserId.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class SubmitIssueService : UserConfigFileService<SubmitIssueConfig>, ISubmitIssueService
    {
        private string _userId;
        public SubmitIssueService(string userId)
        {
            _userId = userId;
        }

        protected override string UserId => _userId;

        public override string FileName
        {
            get { return @"SubmitIssue.xml"; }
        }

        protected override string OldFileName
        {
            get
            {
                // A blank id gives SubmitIssue.xml; id u1 gives SubmitIssue.u1.xml.
                if (string.IsNullOrWhiteSpace(_userId))
                    return "SubmitIssue.xml";
                else
                    return "SubmitIssue." + _userId + ".xml";
            }
        }
    }
}
