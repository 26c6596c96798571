/*
 * Extends the search-result user record with company, issue and product details, an online flag
 * and a localized status text read from application resources, which starts as the "Offline"
 * string.
 */
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.RestfulService.Account;
using System.Windows;

namespace LANTAVO.Desktop.Components.IM
{
    public class UserView : UserSearchInfo
    {
        public UserView()
        {
            // TryFindResource gives null when the key is missing, and the as cast also gives null
            // for a non-string resource.
            this.statusDescription = Application.Current.TryFindResource("Offline") as string;
        }

        public string CompanyName { get; set; }
        public bool Status { get; set; }

        private string statusDescription;
        public string StatusDescription
        {
            get { return this.statusDescription; }
            set { this.statusDescription = value; }
        }

        public string IssueId { get; set; }

        public bool IsChatingExclusiveStaff { get; set; }

        /// <summary>
        /// 当前工单的productId
        /// </summary>
         public string IssueProductCode { get; set; }

         /// <summary>
         /// 当前工单的产品类型
         /// </summary>
         public string IssueProductCategory { get; set; }
         /// <summary>
         /// Maps a status flag to the localized Online or Offline resource string; setting Status
         /// does not update StatusDescription on its own.
         /// </summary>
         public static string GetDescription(bool status)
         {
             string memo = "";
             if (status) {
                 memo = Application.Current.TryFindResource("Online") as string;
             } else {
                 memo = Application.Current.TryFindResource("Offline") as string;
             }
             return memo;
         }

      
    }
}
