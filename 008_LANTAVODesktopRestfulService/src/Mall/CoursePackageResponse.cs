/*
 * Response wrapper that adds a single CoursePackage, exposed as coursePackage, to ResponseBase.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class CoursePackageResponse : ResponseBase
    {

        public CoursePackageResponse() : base() { }

        public CoursePackage coursePackage { get; set; }
    }
}
