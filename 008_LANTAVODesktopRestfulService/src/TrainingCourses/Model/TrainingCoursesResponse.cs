/*
 * Wraps a list of TrainingCoursesInfo items in one property; the list stays null until it is set.
 */
using RestSharp;
using RestSharp.Deserializers;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.TrainingCourses.Model        
{
    public class TrainingCoursesResponse
    {
        private List<TrainingCoursesInfo> trainingCoursesInfo;

        public List<TrainingCoursesInfo> TrainingCoursesInfo
        {
            get { return trainingCoursesInfo; }
            set { trainingCoursesInfo = value; }
        }
    }
}
