/*
 * User model for the IAM login payload: the IamAuthoredUser fields plus organisation, enterprise,
 * supplier and default ids, a status and a service code. AioUserLoginHelper reads its Token and
 * Sid.
 */
namespace LANTAVO.Desktop.RestfulService.AioUser.Model
{
    /// <summary>
    /// 级联用户信息
    /// </summary>
    public class AuthoredUser : IamAuthoredUser
    {
        // 组织sid
        public long OrgSid { get; set; }

        // 企业内码
        public long Eid { get; set; }

        public long SupplierSid { get; set; }

        public string SupplierName { get; set; }

        public long DefaultEid { get; set; }

        public long DefaultEidSid { get; set; }

        public long DefaultSid { get; set; }

        public long DefaultSidEid { get; set; }

        public int Status { get; set; }

        public string ServiceCode { get; set; }
    }
}
