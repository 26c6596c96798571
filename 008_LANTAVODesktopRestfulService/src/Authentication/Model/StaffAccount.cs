/*
 * Plain Json.NET data model for a staff account, with each value in a private field behind a
 * virtual get/set property. Two time fields pass through TimeZoneTransferConverter, the role name
 * is mapped from the JSON name Role, and the model also holds a list of UserRole entries and the
 * Eid and Sid numbers.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Authentication.Model
{
    public class StaffAccount
    {
        private string userId;

        public virtual string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        private string itCode;

        public virtual string ItCode
        {
            get { return itCode; }
            set { itCode = value; }
        }

        private string status;

        public virtual string Status
        {
            get { return status; }
            set { status = value; }
        }

        private string approverId;

        public virtual string ApproverId
        {
            get { return approverId; }
            set { approverId = value; }
        }

        private string regestTime;
        /// <summary>
        /// During Json.NET reading and writing, this value goes through TimeZoneTransferConverter
        /// instead of being copied as a raw string; ApproverTime is handled the same way.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public virtual string RegestTime
        {
            get { return regestTime; }
            set { regestTime = value; }
        }

        private string approverTime;
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public virtual string ApproverTime
        {
            get { return approverTime; }
            set { approverTime = value; }
        }

        private string approverName;

        public virtual string ApproverName
        {
            get { return approverName; }
            set { approverName = value; }
        }

        private string role;

        /// <summary>
        /// The JSON property name Role is bound to this property named Rle, so payloads must use
        /// Role while C# code must use Rle.
        /// </summary>
        [JsonProperty("Role")]
        public virtual string Rle
        {
            get { return role; }
            set { role = value; }
        }

        private string workno;

        public virtual string Workno
        {
            get { return workno; }
            set { workno = value; }
        }

        /// <summary>
        /// Holds UserRole entries, each pairing a UserId with a Role; the field stays null unless
        /// it is assigned or filled from JSON.
        /// </summary>
        private List<UserRole> allRoles;

        public virtual List<UserRole> AllRoles
        {
            get { return allRoles; }
            set { allRoles = value; }
        }

        private string userName;

        public virtual string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        private string nickName;

        public virtual string NickName
        {
            get { return nickName; }
            set { nickName = value; }
        }

        private string cellphone;

        public virtual string Cellphone
        {
            get { return cellphone; }
            set { cellphone = value; }
        }

        private string mail;

        public virtual string Mail
        {
            get { return mail; }
            set { mail = value; }
        }

        private string headImage;

        public virtual string HeadImage
        {
            get { return headImage; }
            set { headImage = value; }
        }

        /// <summary>
        /// EService用户编号
        /// </summary>
        public long Eid { get; set; }

        /// <summary>
        /// 证券端用户编号
        /// </summary>
        public long Sid { get; set; }
    }
}
