/*
 * An invoice record holding the VAT flag, amount and tax, company tax and bank details, a status,
 * and CreateTime through TimeZoneTransferConverter. OrderService.ApplyInvoice posts it as the JSON
 * body, and Order carries one as InvoiceInfo.
 */
using Newtonsoft.Json;
using System;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class Invoice
    {
        public int InvoiceId { get; set; }
        public string InvoiceCode { get; set; }
        public bool IsVat { get; set; }
        public Decimal Amount { get; set; }
        public decimal Tax { get; set; }
        public string TaxNo { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public string BankName { get; set; }
        public string BankNo { get; set; }
        public string BankAccount { get; set; }
        public InvoiceStatus  InvoiceStatus { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime CreateTime { get; set; }
    }
}
