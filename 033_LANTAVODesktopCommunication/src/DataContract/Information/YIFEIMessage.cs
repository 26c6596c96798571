/*
 * Marker subclass of MessageBase that adds no members.
 */
namespace LANTAVO.Desktop.Communication.DataContract.Information
{
    public class YIFEIMessage : MessageBase
    {
    }
}
