/*
 * Turns customer records into autocomplete entries and filters them as the user types. The
 * constructor copies each customer's name and service code and adds the first letters of the
 * name's pinyin. GetSuggestions then matches the typed text against those three strings, so a user
 * can find a company by pinyin initials, name or code.
 */
using LANTAVO.Desktop.Components.AutoCompleteTextBox.Editors;
using LANTAVO.Desktop.RestfulService;
using System;
using System.Collections.Generic;
using System.Linq;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Module.RemoteAssist
{
    public class CompanySelectInfo
    {
        public string ServiceCode { get; set; }

        public string Pinyin { get; set; }
        
        public string DisplayName { get; set; }

        public override string ToString()
        {
            // The autocomplete box shows the customer name for each chosen entry.
            return DisplayName;
        }

    }

    public class CompanySelectionProvider : ISuggestionProvider
    {
        private List<CompanySelectInfo> customers;
        public List<CompanySelectInfo> Infos
        {
            get { return customers; }
        } 
        public CompanySelectionProvider()
        {           
        }

        public CompanySelectionProvider(List<RestfulService.Account.Customer> customerDatas)
        {
            customers = new List<CompanySelectInfo>();
            foreach (var item in customerDatas)
            {
                CompanySelectInfo info = new CompanySelectInfo();
                // Pinyin initials come back in upper case, which is why the filter is uppercased
                // before matching.
                info.Pinyin = PinyinUtils.GetFirstLetters(item.CustomerName);
                info.ServiceCode = item.CustomerServiceCode;
                info.DisplayName = item.CustomerName;
                Infos.Add(info);
            }
        }
         
        public System.Collections.IEnumerable GetSuggestions(string filter)
        {
            if (String.IsNullOrEmpty(filter))
            {
                // An empty filter yields null, not an empty list, so no suggestions appear.
                return null;
            }
            // Matching is case-sensitive substring search: filter "zg" becomes "ZG" and matches
            // initials "ZGYH", while the service code is compared with the filter exactly as
            // typed.
            return this.Infos.Where(e => e.Pinyin.Contains(filter.ToUpper()) || e.DisplayName.Contains(filter.ToUpper()) || e.ServiceCode.Contains(filter));
        }
    }
}
