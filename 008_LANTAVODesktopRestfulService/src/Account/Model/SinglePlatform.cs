/*
 * Top of the tree: a platform id and name, plus the list of SingleApp entries it contains, which
 * stays null until set.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class SinglePlatform
    {
        /// <summary>
        /// PlatformId and PlatFromName are free strings with no checks.
        /// </summary>
        private string platformId;
        public string PlatformId
        {
            get { return platformId; }
            set { platformId = value; }
        }

        private string platFromName;
        public string PlatFromName
        {
            get { return platFromName; }
            set { platFromName = value; }
        }

        private List<SingleApp> apps;
        public List<SingleApp> Apps
        {
            get { return apps; }
            set { apps = value; }
        }



    }
}
