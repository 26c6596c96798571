/*
 * Issue holds a message, a stack trace and a list of attachment strings. The list starts empty,
 * not null.
 */
using System.Collections.Generic;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Domain
{
    public class Issue
    {
        public Issue()
        {
            Attachments = new List<string>();            
        }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public List<string> Attachments { get; set; }
    }
}
