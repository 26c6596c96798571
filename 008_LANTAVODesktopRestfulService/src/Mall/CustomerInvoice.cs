/*
 * A customer's stored invoicing details: tax number, company and bank data, plus recipient, phone
 * and delivery address. CreateTime is a string here, so unlike the other records it does not go
 * through TimeZoneTransferConverter.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class CustomerInvoice
    {
        public int Id { get; set; }
        public string CustomerServiceCode { get; set; }
        public string TaxNo { get; set; }
        public string  CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public string BankName { get; set; }
        public string BankNo { get; set; }
        public string BankAccount { get; set; }
        public string Telphone { get; set; }
        public string Recipient { get; set; }
        public string DeliveryAddress { get; set; }
        public string CreateTime { get; set; }
    }
}
