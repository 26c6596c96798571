/*
 * Has the same fields as ResponseBaseV2 but none of its helpers. Every member is virtual, so
 * derived types can override any of them.
 */
using System;

namespace LANTAVO.Desktop.RestfulService
{
    public class ResBase
    {
        public virtual string Code { get; set; }
        public virtual string ErrMsg { get; set; }        
        public virtual object Data { get; set; }
        public virtual string Timestamp { get; set; }
        public virtual string Status { get; set; }
        public virtual string Error { get; set; }
        public virtual string Exception { get; set; }
        public virtual string Message { get; set; }
    }
}
