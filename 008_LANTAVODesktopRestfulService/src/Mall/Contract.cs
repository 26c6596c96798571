/*
 * Holds a contract record's id, code, file path and a received flag as plain settable properties.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class Contract
    {
        public int Id { get; set; }
        public string ContractCode { get; set; }
        public string FilePath { get; set; }
        public bool IsReceive { get; set; }
    }
}
