/*
 * Response wrapper that adds a list of Course objects to ResponseBase.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class CourseListResponse : ResponseBase
    {

        public CourseListResponse() : base() { }

        public List<Course> CourseList { get; set; }
    }
}
