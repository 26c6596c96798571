/*
 * Login record posted as JSON to loginLogMessage; times such as LoginTime and ExitTime are plain
 * strings, not parsed dates.
 */
namespace LANTAVO.Desktop.Core.Services.Record
{ 
	public class LoginLog
	{
 		public string LoginId { get; set; }
 		public string StartId { get; set; }
 		public string UserId { get; set; }
 		public string LoginCustomer { get; set; }
 		public string Application { get; set; }
 		public string AppVersion { get; set; }
 		public string LoginTime { get; set; }
 		public string LoginType { get; set; }
 		public string ExitTime { get; set; }

	}
}
