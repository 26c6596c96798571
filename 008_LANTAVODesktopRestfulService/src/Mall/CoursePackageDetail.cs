/*
 * One entry of a course package, pairing an entry id with its Course.
 */
namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class CoursePackageDetail
    {

        public int Id { get; set; }

        public Course Course { get; set; }
    }
}
