using System.Collections.Generic;
using System.Linq;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// The AI search sources of the product setting (issueOptSearchOrder, "1,2"), by number.
    /// </summary>
    internal static class AiSearchWayUtil
    {
        public static readonly Dictionary<string, string> CreateIssueAISearchWay = new Dictionary<string, string>
        {
            { "1", "ChatFile" },
            { "2", "Indepth AI" }
        };

        /// <summary>
        /// The sources of a comma-separated order that the scene knows, in order, each once; for
        /// example "2, 1,9,2" gives "2", "1" for "CreateIssue".
        /// </summary>
        public static List<string> FindEffectiveAISearchWay(string searchOrder, string scene)
        {
            var ways = scene == "CreateIssue" ? CreateIssueAISearchWay : new Dictionary<string, string>();
            return (searchOrder ?? "").Split(',').Select(x => x.Trim()).Where(ways.ContainsKey).Distinct().ToList();
        }
    }
}
