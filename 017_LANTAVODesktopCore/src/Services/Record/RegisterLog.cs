/*
 * Registration record posted as JSON to registerLogMessage; RegisterResult, like every other
 * field, is a string.
 */
namespace LANTAVO.Desktop.Core.Services.Record
{ 
	public class RegisterLog
	{
 		public string RegisterId { get; set; }
 		public string UserId { get; set; }
 		public string RegisterCustomer { get; set; }
 		public string RegisterSource { get; set; }
 		public string RegisterTime { get; set; }
 		public string RegisterResult { get; set; }

	}
}
