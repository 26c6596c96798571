/*
 * Response wrapper that adds one CustomerInvoice to ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class CustomerResponse : ResponseBase
    {
        public CustomerResponse() : base() { }
        public CustomerInvoice CustomerInvoice { get; set; }
    }
}
