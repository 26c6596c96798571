/*
 * Holds one module under a SingleApp, with ids, a name, an IsAllow flag and the list of
 * SingleAction items below it.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class SingleModule
    {
        private string sid;
        public string Sid
        {
            get { return sid; }
            set { sid = value; }
        }

        private string moduleId;
        public string ModuleId
        {
            get { return moduleId; }
            set { moduleId = value; }
        }

        private string moduleName;
        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        private bool isAllow;
        public bool IsAllow
        {
            get { return isAllow; }
            set { isAllow = value; }
        }

        /// <summary>
        /// Actions starts null, so an unset list and an empty list are different states for any
        /// caller walking the tree.
        /// </summary>
        private List<SingleAction> actions;
        public List<SingleAction> Actions
        {
            get { return actions; }
            set { actions = value; }
        }

    }
}
