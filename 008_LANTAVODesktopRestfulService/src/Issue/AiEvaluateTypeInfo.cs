/*
 * Carries one AI evaluation type record with an id, a name, a type value and a boolean status.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
    public class AiEvaluateTypeInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string aiEvaluateType { get; set; }
        public bool status { get; set; }
    }
}
