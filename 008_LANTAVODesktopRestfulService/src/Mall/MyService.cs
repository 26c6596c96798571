/*
 * A customer's service record: the GService it refers to, the user, creation time, record sheet,
 * statement and status. It also holds a list of MyServiceDetail entries, each a timed entry naming
 * the handling staff and giving a description. Both DateTime fields use TimeZoneTransferConverter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class MyService
    {
        public int Id { get; set; }

        public string CustomerServiceCode { get; set; }
        
        public int ServiceId { get; set; }

        public GService GService { get; set; }

        public string UserId { get; set; }

        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime  CreateTime{ get; set; }

        public string  RecordSheet{ get; set; }

        public string Statement { get; set; }

        public ServiceStatus ServiceStatus { get; set; }   
        
        public List<MyServiceDetail> Detail { get; set; }
    }

    public class MyServiceDetail
    {
        public int Id { get; set; }
        public int MyServiceId { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime ServiceTime { get; set; }
        public string ProcessingStaff { get; set; }
        public string ServiceDescription { get; set; }
    }
}
