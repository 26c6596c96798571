/*
 * Response wrapper that adds a single remark string to the shared ResponseBase fields.
 */
namespace LANTAVO.Desktop.RestfulService.Operation.Model {
    public class OperationGetRemark : ResponseBase {
        public string Remark { get; set; }
    }
}
