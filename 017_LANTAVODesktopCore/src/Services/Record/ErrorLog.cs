/*
 * Error record that RecordService serializes with JsonHelper and posts to errorLogMessage; every
 * field, the time included, is a string.
 */
namespace LANTAVO.Desktop.Core.Services.Record
{ 
	public class ErrorLog
	{
 		public string UserId { get; set; }
 		public string ErrorTime { get; set; }
 		public string ErrorType { get; set; }
 		public string ErrorContent { get; set; }
 		public string Application { get; set; }
 		public string AppVersion { get; set; }
 		public string System { get; set; }

	}
}
