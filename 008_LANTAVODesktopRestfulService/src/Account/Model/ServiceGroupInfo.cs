/*
 * Describes one service group as a mutable object. Codes, names and settings are strings, Priority
 * and MaxConnection are ints, and the group's staff are a list of StaffUserInfo. Each property
 * just reads and writes its backing field with no checks.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Account.Model
{
    public class ServiceGroupInfo
    {
        private string serviceGroupCode;
        public string ServiceGroupCode
        {
            get { return serviceGroupCode; }
            set { serviceGroupCode = value; }
        }

        private string serviceGroupName;
        public string ServiceGroupName
        {
            get { return serviceGroupName; }
            set { serviceGroupName = value; }
        }

        private string productCode;
        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        private string serviceGroupCategory;
        public string ServiceGroupCategory
        {
            get { return serviceGroupCategory; }
            set { serviceGroupCategory = value; }
        }

        private string issueBelonging;
        public string IssueBelonging
        {
            get { return issueBelonging; }
            set { issueBelonging = value; }
        }

        /// <summary>
        /// Priority is a plain int that defaults to 0 when unset; this class neither orders groups
        /// by it nor limits its range.
        /// </summary>
        private int priority;
        public int Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        /// <summary>
        /// MailCC is a single string; nothing here splits or validates it.
        /// </summary>
        private string mailCC;
        public string MailCC
        {
            get { return mailCC; }
            set { mailCC = value; }
        }

        private string assignmentRule;
        public string AssignmentRule
        {
            get { return assignmentRule; }
            set { assignmentRule = value; }
        }

        private string groupStatus;
        public string GroupStatus
        {
            get { return groupStatus; }
            set { groupStatus = value; }
        }

        /// <summary>
        /// MaxConnection also defaults to 0 and is not checked against the number of entries in
        /// GroupStaffUserInfos.
        /// </summary>
        private int maxConnection;
        public int MaxConnection
        {
            get { return maxConnection; }
            set { maxConnection = value; }
        }

        /// <summary>
        /// Modifiable is a string, not a bool, so this class does not fix its allowed values.
        /// </summary>
        private string modifiable;
        public string Modifiable
        {
            get { return modifiable; }
            set { modifiable = value; }
        }

        /// <summary>
        /// The staff list stays null until assigned, so code that reads it should allow for null as
        /// well as for an empty list.
        /// </summary>
        private List<StaffUserInfo> groupStaffUserInfos;
        public List<StaffUserInfo> GroupStaffUserInfos
        {
            get { return groupStaffUserInfos; }
            set { groupStaffUserInfos = value; }
        }

    }
}
