/*
 * A named, timed course package whose CoursePackageDetail entries each wrap one Course, sold as
 * its own Goods. StartTime is read through TimeZoneTransferConverter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class CoursePackage
    {
        public int Id { get; set; }
        public String PackageName { get; set; }
        [JsonConverter(typeof(LANTAVO.Desktop.Core.TimeZoneTransferConverter))]
        public DateTime StartTime { get; set; }
        public List<CoursePackageDetail> CoursePackageDetailList { get; set; }
        public Goods Goods { get; set; }
    }
}
