/*
 * Holds one AI evaluation type as an id and name pair, and turns it into display text through
 * ToString.
 */
namespace LANTAVO.Desktop.RestfulService.Issue
{
   public class AiEvaluateTypeData
    {
        public string AiEvaluateTypeId { get; set; }
        public string AiEvaluateTypeName { get; set; }
        /// <summary>
        /// Gives "id name", or the id alone when the name is blank, or an empty string when both
        /// are blank. For example, id "T1" with a blank name yields "T1".
        /// </summary>
        public override string ToString()
        {
            string name = AiEvaluateTypeName;
            string code = AiEvaluateTypeId;
            if (string.IsNullOrWhiteSpace(name))
            {
                if (!string.IsNullOrWhiteSpace(code))
                {
                    return code;
                }
                return string.Empty;
            }
            return code + " " + name;
        }
    }
}
