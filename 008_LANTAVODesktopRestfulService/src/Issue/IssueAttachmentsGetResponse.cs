/*
 * Describes a response that extends ResponseBase with a list of attachment files, each identified
 * by a file id and a file name.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class IssueAttachmentFile
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
    }

    public class IssueAttachmentsGetResponse : ResponseBase
    {
        public List<IssueAttachmentFile> IssueAttachmentFiles { get; set; } 
    }
}
