using System.Linq;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Issue;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 027's issue windows: the status list the staff's issue list filters by, and the status text
    /// the issue panels show (no WPF object is made).
    /// </summary>
    public class ComponentsIMIssueTests
    {
        [Fact]
        public void IssueStatusList_SendsServerCodesAndShowsTheUsersLanguage()
        {
            UserSession saved = ChatConst.CurrentUser;
            try
            {
                ChatConst.CurrentUser = new UserSession { Language = "en-US" };
                var items = IssueUtils.GetItems<IssueStatus>();

                // IssueListControl preselects "N" and sends the chosen Value to the issue service.
                Assert.Equal(new[] { "I", "C", "T", "N", "Y", "D", "P", "V" }, items.Select(i => i.Value).ToArray());
                Assert.Equal("Processing", items.Single(i => i.Value == "N").Name);

                ChatConst.CurrentUser.Language = "zh-TW";
                Assert.Equal("已結案", IssueUtils.GetIssueStatus(IssueStatus.Y));

                // An unknown language falls back to the first (zh-CN) text.
                ChatConst.CurrentUser.Language = "fr-FR";
                Assert.Equal("处理中", IssueUtils.GetIssueStatus(IssueStatus.N));
            }
            finally
            {
                ChatConst.CurrentUser = saved;
            }
        }
    }
}
