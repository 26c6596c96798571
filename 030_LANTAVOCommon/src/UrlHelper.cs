/*
 * Appends a fixed query-string fragment to a URL, plus campaign parameters when an ad id is given.
 */
using System;
using System.Text;

namespace LANTAVO.Common
{
    public static class UrlHelper
    {
        public static string UrlAddAdSuffix(string url, string AdId = null)
        {
            try
            {
                // Uses '&' to join an existing query and '?' to start one. With AdId "7", the id
                // fills both {0} slots of AdActivity, giving ad_7 twice.
                var pondString = url.Contains("?") ? "&" : "?";
                StringBuilder addShuffix = new StringBuilder(url);
                addShuffix.Append(pondString);
                addShuffix.Append(AdSuffix);

                if (string.IsNullOrEmpty(AdId))
                    return addShuffix.ToString();

                addShuffix.Append(string.Format(AdActivity,AdId));

                return addShuffix.ToString();
            }
            catch (Exception)
            {
                // A null url makes Contains throw, so the catch returns null unchanged.
                return url;
            }
        }

        static string AdSuffix= "utm_source=es_ZentelixCloudMain&hmsr=es_ZentelixCloudMain&utm_medium=scp&hmpl=scp";
        static string AdActivity = "&utm_campaign=ad_{0}&hmcu=ad_{0}";
    }
}
