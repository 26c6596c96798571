namespace LANTAVO.Desktop.Communication.MessageProcessor
{
    using LANTAVO.Common;
    using LANTAVO.Desktop.Communication.DataContract.Information;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Desktop.Core.Communication.Websocket;
    using LANTAVO.Desktop.Core.Events;


    /// <summary>
    /// Holds no state and handles no frames; it implements no processor interface.
    /// </summary>
    public class InformationMessageProcessor
    {
        public InformationMessageProcessor()
        {
        }
    }
}
