/*
 * Holds course data read by Newtonsoft.Json, with every DateTime passing through
 * TimeZoneTransferConverter. A Course carries its chapters as CourseDetail entries, plus its
 * Goods. Each chapter reports its own status by comparing its time window with LocalNow from
 * EsCloudDateTimeService.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class Course
    {
        public int CourseId { get; set; }
        public string CourseName { get; set; }
        public String Lector { get; set; }
        public CourseStatus CourseStatus { get; set; }

        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime StartTime { get; set; }
        public List<CourseDetail> CourseDetailList { get; set; }
        public Goods Goods { get; set; }
    }

    public class CourseDetail
    {
        public int Id { get; set; }
        public String ChapterName { get; set; }
        public String Description { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime StartTime { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime EndTime { get; set; }
        public String LiveAddress { get; set; }
        public String CoursewareAddress { get; set; }
        public String VideoAddress { get; set; }
        public String VideoImageAddress { get; set; }

        /// <summary>
        /// Strict comparisons against StartTime and EndTime pick the status. For a 10:00–11:00
        /// chapter, 10:30 gives Processing, 09:00 gives Unstarted and 11:05 gives End. A time
        /// exactly equal to start or end passes none of the tests and falls through to Unstarted.
        /// </summary>
        public CourseStatus GetChapterStatus()
        {
            DateTime nowTime = EsCloudDateTimeService.Instence().LocalNow;
            DateTime start = this.StartTime;
            DateTime end = this.EndTime;
            if (((DateTime.Compare(nowTime, start) > 0) && (DateTime.Compare(nowTime, end) < 0)))
            {
                return CourseStatus.Processing;
            }
            else if (DateTime.Compare(nowTime, start) < 0)
            {
                return CourseStatus.Unstarted;
            }
            else if (DateTime.Compare(nowTime, end) > 0)
            {
                return CourseStatus.End;
            }
            return CourseStatus.Unstarted;
        }
    }
}
