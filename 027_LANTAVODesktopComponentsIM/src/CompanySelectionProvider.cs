/*
 * Supplies company suggestions to the autocomplete text box. The list-based constructor turns each
 * customer into a CompanySelectInfo, storing the first letters of the name for matching.
 * GetSuggestions then filters that list each time the user types.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.AutoCompleteTextBox.Editors;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System.Collections.Generic;
using System.Linq;

namespace LANTAVO.Desktop.Components.IM
{
    public class CompanySelectionProvider : ISuggestionProvider
    {
        private List<CompanySelectInfo> customers;
        public List<CompanySelectInfo> Infos
        {
            get
            {
                return customers;
            }
        }
        public CompanySelectionProvider()
        {
            customers = new List<CompanySelectInfo>();
        }
        public CompanySelectionProvider(List<Customer> customerDatas)
        {
            customers = new List<CompanySelectInfo>();
            // Order is kept, so suggestions appear in the same order as the customer list.
            foreach (var customerData in customerDatas)
            {
                var info = new CompanySelectInfo();
                info.Pinyin = PinyinUtils.GetFirstLetters(customerData.CustomerName);
                info.ServiceCode = customerData.CustomerServiceCode;
                info.DisplayName = customerData.CustomerName;
                info.ProductCode = customerData.ProductCode;
                Infos.Add(info);
            }
        }
        public System.Collections.IEnumerable GetSuggestions(string filter)
        {
            // With no input there are no suggestions at all, rather than the full list.
            if (string.IsNullOrEmpty(filter))
            {
                return null;
            }
            // Contains is ordinal and case-sensitive, so only the filter's case changes. For
            // example, "ab" is tested as "AB" against the initials and the display name, but as
            // "ab" against the service code. The query is lazy, so it runs each time the result is
            // enumerated.
            return Infos.Where(c => c.Pinyin.Contains(filter.ToUpper())||c.DisplayName.Contains(filter.ToUpper())||c.ServiceCode.Contains(filter));
        }
    }
}
