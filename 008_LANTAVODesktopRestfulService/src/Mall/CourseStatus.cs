/*
 * Course states start at 1, so default(CourseStatus), which is 0, matches no member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 课程状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CourseStatus
    {
        Unstarted = 1,
        Processing = 2,
        End = 3
    }
}
