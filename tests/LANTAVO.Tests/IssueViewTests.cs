/*
 * Checks the issue windows' private logic by creating window objects without running their
 * constructors, setting their private fields by name and calling their private methods by
 * reflection. The constructor resets the server, adds a user with service code SC018, gets a token
 * and writes a session to the shared-memory mapping opened when the fields were set up. Dispose
 * closes that mapping and deletes the export file. Issues go straight into the store's "issues"
 * table through AddIssue; lists and counts go through IssueService, and Run awaits each task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using BackendStandIn;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LANTAVO.Common;
using LANTAVO.Desktop.Client.IssueView;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.ExportExcel;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xunit;
using IssueEntity = LANTAVO.Desktop.RestfulService.Issue.Issue;
using HistoryIssue = LANTAVO.Desktop.Client.IssueView.Model.Issue;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 018's windows are WPF. Their own methods run on windows whose constructors never run (no WPF
    /// member is touched): the main window's CalculateSumPage, GetIssueProgress and
    /// CustomerServiceInfo, the detail window's GetIssueProgress, checkIssueProgressIsOpenToSubmit
    /// and GetProcessRecordForCustomer, and the leave-message list's GetIssueProgress. The list, its
    /// counts and the export's list are the calls the main window makes, with its arguments and the
    /// session user ("scp_session"), against the stand-in; the export's sheet is written by 022 as
    /// PrintExcel2 fills it and read back.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class IssueViewTests : IDisposable
    {
        /// <summary>
        /// Both field and method lookups use these flags, so only private or other non-public
        /// instance members are found; a name not found this way gives null and a
        /// NullReferenceException.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly BackendFixture _backend;
        /// <summary>
        /// Field initializers run before the constructor body, so this mapping exists when the
        /// constructor writes the session into it; it stays open until Dispose.
        /// </summary>
        private readonly MemoryMappedFile _session = MappedFileServer.CreateMappedFile(UserSession.SessionKey);
        private readonly IssueService _service = new IssueService();
        /// <summary>
        /// A Guid in the name gives each test instance its own export file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "IssueViewTests" + Guid.NewGuid().ToString("N") + ".xlsx");
        private readonly UserRecord _user;
        private readonly string _token;

        public IssueViewTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            _user = backend.Store.AddUser("issue.viewer", "pw", "SC018");
            _token = backend.Store.IssueToken(_user);
            // The session carries the same user, token and service code as the direct service
            // calls, plus region CN.
            BackendFixture.WriteSession(new UserSession { UserId = _user.UserId, UserName = _user.UserName, AccessToken = _token, ServiceCode = "SC018", ServiceRegion = "CN" });
        }

        public void Dispose()
        {
            _session.Dispose();
            File.Delete(_file);
        }

        [Fact]
        public void IssueList_IsPagedByTheWindowsPageSize_AndNarrowedByTheSearchBox()
        {
            // Five issues C001 to C005, all status N; only C004's description contains "printer".
            for (int i = 1; i <= 5; i++) AddIssue("C00" + i, i == 4 ? "Label printer offline" : "Posting fails " + i, "N", DateTime.Now);
            // Only _size is set; CalculateSumPage reads it, and the window's other fields stay at
            // their defaults.
            var window = Window<MainWindow>(new Dictionary<string, object> { ["_size"] = 2 });

            // SetIssueStatusCount, then CalculateSumPage for the pager.
            var count = Run(_service.GetIssueCount(_user.UserId, _token, "", "P", "", "SC018", "", false)).IssueCount;
            Assert.Equal(5, count.IssuesCount);
            // Five issues at page size 2 give 3 pages: 2, 2 and 1.
            Assert.Equal(3, (int)Call(window, "CalculateSumPage", count.IssuesCount));

            // SetIssueGridData: the "all" node, a page of _size, no search items.
            Func<int, SearchByItem[], List<IssueEntity>> page = (p, search) => Run(_service.GetIssuesbydescription(_user.UserId, "", p, 2, _token, "", "P",
                search, new OrderByItem[0], "", "", "SC018", "", "", false, false)).Issues;
            var pages = Enumerable.Range(1, 3).Select(p => page(p, new SearchByItem[0])).ToList();
            Assert.Equal(new[] { 2, 2, 1 }, pages.Select(p => p.Count));
            // Across the three pages the issues run from the last added to the first.
            Assert.Equal(new[] { "C005", "C004", "C003", "C002", "C001" }, pages.SelectMany(p => p).Select(i => i.crmId));

            // txtSearch_KeyDown: a LIKE item on the column the box's Tag names; the counts follow the search.
            var searched = new[] { new SearchByItem { ColumnsName = "issueDescription", SearchType = "LIKE", Description = "printer" } };
            Assert.Equal("C004", Assert.Single(page(1, searched)).crmId);
            // The count for the same search must agree with the one-item page.
            Assert.Equal(1, Run(_service.GetIssueCountbySearch(_user.UserId, _token, "", "P", searched, "", "SC018", "", "", false)).IssueCount.IssuesCount);
        }

        [Fact]
        public void Detail_IsReadWithTheProgressTheCustomerMaySee_AndItsProcessHistory()
        {
            var stored = AddIssue("C100", "Posting fails", "N", DateTime.Now, "Log received", "Patch sent");
            ((JArray)stored["issueProgresses"]).Add(new JObject { ["processType"] = "TurnToProduct", ["processTime"] = "2025-01-02 10:00:00", ["description"] = "internal hand-over" });
            var window = Window<IssueDetailWindow>(new Dictionary<string, object>
            {
                ["_issueService"] = _service, ["_userId"] = _user.UserId, ["_accessToken"] = _token, ["_issueId"] = stored["issueId"].ToString(), ["_language"] = "zh-CN"
            });

            var issue = (IssueEntity)Call(window, "GetIssueProgress", stored["issueId"].ToString());
            Assert.Equal("C100", issue.crmId);
            Assert.Equal("Posting fails", issue.issueDescription);
            // LoadIssueProgress leaves out the internal hand-over.
            var shown = issue.issueProgresses.Where(p => (bool)Call(window, "checkIssueProgressIsOpenToSubmit", p.processType));
            Assert.Equal(new[] { "Log received", "Patch sent" }, shown.Select(p => p.description));

            var history = (ProcessRecordForCustomerBaseResponse)Call(window, "GetProcessRecordForCustomer");
            Assert.Equal(200, history.status);
            // The process history for the customer keeps all three records, including the internal
            // one, in stored order.
            Assert.Equal(new[] { "Log received", "Patch sent", "internal hand-over" }, history.response.Select(r => r.message));
        }

        [Fact]
        public void ExcelExport_OfTheLastSixMonths_IsReadBackFromTheSheet()
        {
            AddIssue("C201", "Posting fails", "Y", DateTime.Now.AddDays(-3), "Log received", "Closed with a patch");
            AddIssue("C202", "Label printer offline", "N", DateTime.Now.AddDays(-1), "Driver reinstalled");
            // C150, submitted two years ago, falls outside the six-month window and must not be
            // listed.
            AddIssue("C150", "Old question", "Y", DateTime.Now.AddYears(-2), "Answered");
            _backend.Store.AddProduct("SC018", "P018", "ERP Suite");
            // The product and customer rows CustomerServiceInfo reads for SC018 and P018.
            _backend.Store.Table("customers").Add(new JObject { ["serviceCode"] = "SC018", ["customerName"] = "Lantavo Trading" });
            var window = Window<MainWindow>(new Dictionary<string, object> { ["_issueService"] = _service, ["_userId"] = _user.UserId, ["_accessToken"] = _token });

            // PrintExcel2 without search conditions: submitTime between six months ago and today, page 1 of _IssueCount.
            string end = DateTime.Now.ToString("yyyy/MM/dd"), start = DateTime.Now.AddMonths(-6).ToString("yyyy/MM/dd");
            // Two submitTime conditions, at most today and at least six months back, bound the
            // list on both sides.
            var window6 = new[] { new SearchByItem { ColumnsName = "submitTime", SearchType = "<=", Description = end }, new SearchByItem { ColumnsName = "submitTime", SearchType = ">=", Description = start } };
            var listed = Run(_service.GetIssuesbydescription(_user.UserId, "", 1, 3, _token, "", "P", window6, new OrderByItem[0], "", "", "SC018", "", "", false, false)).Issues;
            // Newest first: C202, submitted yesterday, comes before C201, submitted three days
            // ago.
            Assert.Equal(new[] { "C202", "C201" }, listed.Select(i => i.crmId));

            // Each listed issue read again with its customer; one row per progress record.
            var table = new DataTable("Sheet1");
            foreach (var column in new[] { "CRMId2", "SubmitDate2", "ProductName2", "IssueDesc2", "ProcessDate2", "ProcessDescription2" }) table.Columns.Add(column);
            CustomerServiceInfo customer = null;
            // C202 has one progress record and C201 two, so the table gets three data rows.
            foreach (var row in listed)
            {
                var issue = (IssueEntity)Call(window, "GetIssueProgress", row.issueId.ToString());
                customer = (CustomerServiceInfo)Call(window, "CustomerServiceInfo", issue.serviceCode, issue.productCode);
                foreach (var progress in issue.issueProgresses)
                    table.Rows.Add(issue.crmId, issue.submitTime.Substring(0, 10), customer.ProductName, issue.issueDescription, progress.processTime.Substring(0, 10), progress.description);
            }
            var excel = new ExcelOperation();
            // The subtitle uses the customer from the last loop pass; both listed issues share
            // SC018 and P018, so any pass gives the same customer.
            excel.ExcelData(new ExcelTitle { SubTitle = new List<List<string>> { new List<string> { "ServiceCode2", customer.CustomerServiceCode, customer.CustomerName } } }, table, _file);
            Assert.True(excel.PrintExcel(new BackgroundWorker { WorkerReportsProgress = true }));

            using (var document = SpreadsheetDocument.Open(_file, false))
            {
                // Each sheet row becomes a list of cell texts, null for a cell without a value.
                var rows = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>()
                    .Select(r => r.Elements<Cell>().Select(c => c.CellValue == null ? null : c.CellValue.Text).ToList()).ToList();
                // Row 0 is the subtitle, row 1 the column headers, rows 2 to 4 the data.
                Assert.Equal(new[] { "ServiceCode2", "SC018", "Lantavo Trading" }, rows[0]);
                Assert.Equal("CRMId2", rows[1][0]);
                Assert.Equal(new[] { "C202", "C201", "C201" }, rows.Skip(2).Select(r => r[0]));
                // Row 2 is C202: product name, description and its one progress text.
                Assert.Equal(new[] { "ERP Suite", "Label printer offline", "Driver reinstalled" }, new[] { rows[2][2], rows[2][3], rows[2][5] });
                // Row 4 is C201's second progress record.
                Assert.Equal("Closed with a patch", rows[4][5]);
            }
        }

        [Fact]
        public void HistoryWindow_CountsEachNode_AsItListsIt_OverTheCloudApi()
        {
            // Seven issues: three T, and one each of Y, N, D and I.
            var statuses = new[] { "Y", "N", "T", "D", "T", "I", "T" };
            for (int i = 0; i < statuses.Length; i++) AddIssue("H" + (i + 1), "Posting fails " + (i + 1), statuses[i], DateTime.Now);
            var window = Window<MainWindowHistory>(new Dictionary<string, object> { ["_size"] = 2 });

            // SetIssueStatusCount: the tree items' counts (All, Closed, Processing, Returned, Waiting),
            // then CalculateSumPage for the selected node.
            var count = Run((Task<IRestResponse<IssueCount>>)Call(window, "GetIssueCount", _user.UserId, _token, "SC018"));
            // All counts seven; the waiting count of 3 matches the three T issues, and each of the
            // other three counts is 1.
            Assert.Equal(new[] { 7, 1, 1, 1, 3 }, new[] { count.IssuesCount, count.ClosedIssuesCount, count.ProcessingIssuesCount, count.ReturnedIssuesCount, count.WaitingIssuesCount });

            // SetIssueGridData: a node's page of _size, newest first; the pager's last page holds the node's last issues.
            var getIssues = typeof(MainWindowHistory).GetMethod("GetIssues", Flags, null, new[] { typeof(string), typeof(string), typeof(int), typeof(int), typeof(string), typeof(string) }, null);
            // An empty status asks for the "all" node.
            Func<string, int, List<HistoryIssue>> page = (status, p) => Run((Task<IRestResponse<List<HistoryIssue>>>)getIssues.Invoke(window, new object[] { _user.UserId, status, p, 2, _token, "SC018" }));
            // Seven issues at size 2 give CalculateSumPage 4; page 4 holds only H1, the first
            // added.
            Assert.Equal("H1", Assert.Single(page("", (int)Call(window, "CalculateSumPage", count.IssuesCount))).crmId);
            // Three waiting issues give 2 pages: page 1 holds H7 and H5, page 2 holds H3.
            var waiting = page("T", 1).Concat(page("T", (int)Call(window, "CalculateSumPage", count.WaitingIssuesCount))).ToList();
            Assert.Equal(new[] { "H7", "H5", "H3" }, waiting.Select(i => i.crmId));
            // The history model names its fields description and status, and gives the status
            // letter back unchanged.
            Assert.Equal(new[] { "Posting fails 7", "T" }, new[] { waiting[0].description, waiting[0].status });
        }

        [Fact]
        public void HistoryDetail_OfAnIssueTheServerDoesNotKnow_IsAnEmptyIssue_NotNull()
        {
            // The stand-in answers null for an unknown id; the history detail window's constructor
            // reads the returned issue's fields straight away.
            var window = Window<IssueDetailWindowHistory>(new Dictionary<string, object> { ["_userId"] = _user.UserId, ["_accessToken"] = _token });
            var issue = (HistoryIssue)Call(window, "GetIssueProgress", "999999");
            // The window gives back an issue object with empty fields rather than null for an
            // unknown id.
            Assert.NotNull(issue);
            Assert.Null(issue.crmId);
        }

        [Fact]
        public void LeaveMessageList_WhoseProgressReadGivesNoIssue_KeepsTheCallersIssue()
        {
            // The stand-in answers no issue for an unknown id; the window then goes on with the
            // issue its caller handed over, not a blank one.
            var caller = new IssueEntity { issueId = 999999, crmId = "C404", issueDescription = "Posting fails" };
            var window = Window<IssueLeaveMessageListWindow>(new Dictionary<string, object>
            {
                ["_issueService"] = _service, ["_userId"] = _user.UserId, ["_accessToken"] = _token, ["_issue"] = caller
            });
            // Same reference: the window returns the object it was given, not a copy or a new
            // issue.
            Assert.Same(caller, Call(window, "GetIssueProgress", "999999"));
        }

        /// <summary>An issue of the session's company (product P018, type P) with progress records of type Process.</summary>
        private JObject AddIssue(string crmId, string description, string status, DateTime submitted, params string[] progresses)
        {
            // One formatted time serves both as the submit time and as every progress record's
            // time.
            var time = submitted.ToString("yyyy-MM-dd HH:mm:ss");
            var issue = _backend.Store.Table("issues").Add(new JObject
            {
                ["userId"] = _user.UserId, ["serviceCode"] = "SC018", ["productCode"] = "P018", ["issueType"] = "P", ["crmId"] = crmId,
                ["issueDescription"] = description, ["issueStatus"] = status, ["submitTime"] = time,
                ["issueProgresses"] = new JArray(progresses.Select(p => new JObject { ["processType"] = "Process", ["processTime"] = time, ["processor"] = "svc01", ["description"] = p }))
            });
            // The store assigns "id"; the windows and tests read "issueId", so it is copied over.
            issue["issueId"] = issue["id"];
            return issue;
        }

        private static T Window<T>(Dictionary<string, object> fields)
        {
            // GetUninitializedObject allocates without running any constructor, so no WPF setup
            // happens; every field not set below keeps its default.
            var window = (T)FormatterServices.GetUninitializedObject(typeof(T));
            foreach (var field in fields) typeof(T).GetField(field.Key, Flags).SetValue(window, field.Value);
            return window;
        }

        private static object Call(object window, string method, params object[] args)
        {
            // Reflection wraps any exception the method throws in a TargetInvocationException.
            return window.GetType().GetMethod(method, Flags).Invoke(window, args);
        }
    }
}
