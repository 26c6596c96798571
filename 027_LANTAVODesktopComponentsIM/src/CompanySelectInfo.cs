/*
 * Describes a company for the autocomplete list: its service code, the first letters of its name,
 * its display name and its product code.
 */
using LANTAVO.Desktop.RestfulService.Account;

namespace LANTAVO.Desktop.Components.IM
{
    public class CompanySelectInfo
    {
        public string ServiceCode { get; set; }
        public string Pinyin { get; set; }
        public string DisplayName { get; set; }

        public string ProductCode { get; set; }
        /// <summary>
        /// Returning DisplayName makes list and text controls show the company name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
