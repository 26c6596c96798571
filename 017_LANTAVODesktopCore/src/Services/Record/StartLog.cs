/*
 * Startup record posted as JSON to startLogMessage; StartTime, EndTime and all other values,
 * including IP, are kept as strings.
 */
namespace LANTAVO.Desktop.Core.Services.Record
{ 
	public class StartLog
	{
 		public string StartId { get; set; }
 		public string DeviceId { get; set; }
 		public string StartTime { get; set; }
 		public string EndTime { get; set; }
 		public string IP { get; set; }
 		public string Application { get; set; }
 		public string AppVersion { get; set; }
 		public string System { get; set; }
 		public string NetworkingType { get; set; }

	}
}
