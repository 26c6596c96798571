/*
 * Operation record posted as JSON to operationLogMessage; its OperateType property is a string,
 * not the OperateType enum, and every other field is a string too.
 */
namespace LANTAVO.Desktop.Core.Services.Record
{ 
	public class OperateLog
	{
 		public string OperateId { get; set; }
 		public string LoginId { get; set; }
 		public string UserId { get; set; }
 		public string OperateType { get; set; }
 		public string OperateContent { get; set; }
 		public string OperateTime { get; set; }
 		public string CurrentPage { get; set; }
 		public string NextPage { get; set; }
 		public string OperateResult { get; set; }

	}
}
