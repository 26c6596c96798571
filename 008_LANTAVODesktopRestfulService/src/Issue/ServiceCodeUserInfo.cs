/*
 * Holds one customer user's id, name and email, and builds a "name-email" submitter label from
 * them.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
	/// <summary>
	/// 编辑或查看问题单中取客户UserId相关的信息（包括提单人、客户服务联系人、问题提交者、自主查验经办人、手机APP提交者编号）
	/// </summary>
	public class ServiceCodeUserInfo
	{
		public string userId { get; set; }
		public string name { get; set; }
		public string email { get; set; }
		public string IssuesubmitterDisplayDesc 
		{
			get
			{
				// The label is computed on each read. For example, name "N1" and email "m1" give
				// "N1-m1", and a null email gives "N1-".
				return this.name+"-"+this.email;
			}

			set
			{
				value = this.name + "-" + this.email;
			}
		}
	}
}
