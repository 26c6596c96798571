/*
 * System-sourced message carrying the id of a DMP plan; the constructor always sets SourceType to
 * System.
 */
namespace LANTAVO.Desktop.MessageCenter
{
    public class DmpPlanMessage : MessageBase
    {
        public DmpPlanMessage(string sessionId)
            : base(sessionId)
        { 
             this.SourceType=SourceType.System;
        }

        public long planId
        {
            get;
            set;
        }
        
    }
}
