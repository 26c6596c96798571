/*
 * Describes a product coefficient with region, localized name variants, level and language. It
 * displays itself by its coefficient name.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    public class ProductCoefficientInfo
    {
        public long id { get; set; }
        public long sid { get; set; }
        public string productCode { get; set; }
        public string productCategory { get; set; }
        public string serviceRegion { get; set; }
        public string regionDisplayName { get; set; }
        public string coefficientName { get; set; }
        public string coefficientNameCN { get; set; }
        public string coefficientNameTW { get; set; }
        public string coefficientNameUS { get; set; }
        public string coefficientNameTH { get; set; }
        public string coefficientNameVN { get; set; }
        public int? level { get; set; }
        public string lang { get; set; }

        /// <summary>
        /// Returns coefficientName unchanged unless it is null, empty or whitespace only, in which
        /// case it returns an empty string. So "  " gives "" and null is never returned. The
        /// localized name fields are not consulted.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(coefficientName)) {
                if (string.IsNullOrWhiteSpace(coefficientName)) return string.Empty;
            }
            return coefficientName;
        }
    }
}
