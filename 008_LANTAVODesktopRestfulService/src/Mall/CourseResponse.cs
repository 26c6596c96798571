/*
 * Response wrapper that adds a single Course to ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class CourseResponse : ResponseBase
    {

        public CourseResponse() : base() { }

        public Course Course { get; set; }
    }
}
