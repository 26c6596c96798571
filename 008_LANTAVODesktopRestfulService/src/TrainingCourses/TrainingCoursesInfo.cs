/*
 * Holds one training course record as seven string fields, including user count and course date,
 * which are stored as received with no parsing or validation.
 */
namespace LANTAVO.Desktop.RestfulService.TrainingCourses
{
    public class TrainingCoursesInfo
    {
        private string courseId;
        private string courseName;
        private string productCode;
        private string serviceCode;
        private string link;
        /// <summary>
        /// A string rather than a number, so any numeric use needs a parse that can fail.
        /// </summary>
        private string userCount;
        /// <summary>
        /// The date stays a string; this class applies no date format.
        /// </summary>
        private string courseDate;

        public string CourseId
        {
            get { return courseId; }
            set { courseId = value; }
        }

        public string CourseName
        {
            get { return courseName; }
            set { courseName = value; }
        }

        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        public string ServiceCode
        {
            get { return serviceCode; }
            set { serviceCode = value; }
        }

        public string Link
        {
            get { return link; }
            set { link = value; }
        }

        public string UserCount
        {
            get { return userCount; }
            set { userCount = value; }
        }

        public string CourseDate
        {
            get { return courseDate; }
            set { courseDate = value; }
        }
    }
}
