/*
 * Middle level of the platform, app, module and action tree: an app has ids, a name, its own
 * IsAllow flag and a list of SingleModule children.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class SingleApp
    {
        private string sid;
        public string Sid
        {
            get { return sid; }
            set { sid = value; }
        }

        private string appId;
        public string AppId
        {
            get { return appId; }
            set { appId = value; }
        }

        private string appName;
        public string AppName
        {
            get { return appName; }
            set { appName = value; }
        }

        private bool isAllow;
        public bool IsAllow
        {
            get { return isAllow; }
            set { isAllow = value; }
        }

        /// <summary>
        /// Modules is null until assigned. The app's IsAllow is stored apart from the flags on its
        /// modules, and nothing here keeps them in step.
        /// </summary>
        private List<SingleModule> modules;
        public List<SingleModule> Modules
        {
            get { return modules; }
            set { modules = value; }
        }
 
        
    }
}
