/*
 * Treats two courses as equal when their CourseId values match, so Distinct can drop repeated
 * courses from a list by id.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    public class CourseComparer : IEqualityComparer<RestfulService.Mall.Course>
    {

        public bool Equals(RestfulService.Mall.Course t1, RestfulService.Mall.Course t2)
        {
            return t1.CourseId == t2.CourseId;
        }

        public int GetHashCode(RestfulService.Mall.Course t)
        {
            return t.CourseId.GetHashCode();
        }
    }
}
