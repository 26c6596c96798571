/*
 * Links a customer service code and the creating user to one course id, with a flag for whether it
 * was free. CreateTime is read through TimeZoneTransferConverter.
 */
using Newtonsoft.Json;
using System;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class MyCourse
    {
        public int Id { get; set; }
        public string CustomerServiceCode { get; set; }
        public int CourseId { get; set; }
        public string CreateUserId { get; set; }
        public bool IsFree { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime CreateTime { get; set; }      

    }
}
