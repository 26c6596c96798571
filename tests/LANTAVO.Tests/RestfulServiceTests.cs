using System.Collections.Generic;
using System.Linq;
using BackendStandIn;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.Language;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.ServiceRegion;
using LANTAVO.Desktop.WPF.Utility;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xunit;
using IssueEntity = LANTAVO.Desktop.RestfulService.Issue.Issue;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>008's services and runners against the stand-in backend, reached through the proxy setting.</summary>
    [Collection(BackendFixture.Collection)]
    public class RestfulServiceTests
    {
        private readonly BackendFixture _backend;

        public RestfulServiceTests(BackendFixture backend)
        {
            _backend = backend;
            // xUnit builds a new instance for every test, so this reset runs before each test and
            // keeps seeded rows and logged requests from leaking between tests.
            backend.Server.Reset();
        }

        /// <summary>
        /// Only the token is kept. Run asserts that no error callback fired, so a failed sign-in
        /// stops the calling test here.
        /// </summary>
        private string SignIn(string userName, string password)
        {
            return Run(new ESCloudAuthorizeService().AuthorizeLock("", userName, password, "")).AccessToken;
        }

        [Fact]
        public void AuthorizeLock_SignsInWithTheRightPassword_AndAWrongOneGetsTheUserPasswordErrorCode()
        {
            var user = _backend.Store.AddUser("auth.user@example.com", "Pa55word!", "SC100");

            var ok = Run(new ESCloudAuthorizeService().AuthorizeLock("", "auth.user@example.com", "Pa55word!", ""));
            Assert.Equal(ResponseCode.SUCCESS.ToString(), ok.Code);
            Assert.Equal(user.UserId, ok.UserId);
            Assert.Equal("SC100", ok.ServiceCode);
            Assert.Same(user, _backend.Store.UserByToken(ok.AccessToken));

            // Read through .Result rather than Run so the failed response can be inspected
            // directly instead of being asserted as a failure.
            var wrong = new ESCloudAuthorizeService().AuthorizeLock("", "auth.user@example.com", "wrong", "").Result;
            string errorMsg;
            // False here means the failure was not a general error, so the specific code can be
            // looked up next.
            Assert.False(ResponseErrorHelper.TryAnalysisGeneralError(wrong, out errorMsg));
            ResponseCode code;
            Assert.True(ResponseCode.TryFindResponseCode(wrong.Data.Code, out code));
            Assert.Same(ResponseCode.USERNAMEPASSWORD_ERROR, code);
            // The code is expected to stop the flow, and no token is issued for the rejected
            // password.
            Assert.False(code.IsContinue);
            Assert.Null(wrong.Data.AccessToken);
        }

        [Fact]
        public void UserInfoAndCustomerProducts_AreReadBack()
        {
            var user = _backend.Store.AddUser("info.user", "pw", "SC200");
            user.Mail = "info.user@example.com";
            _backend.Store.AddProduct("SC200", "P200", "ERP");
            // A product under another service code is seeded so that the single result below
            // proves the list is filtered by SC200.
            _backend.Store.AddProduct("SC999", "P999", "BI");

            var info = Run(new UserService().GetUserInfoByUserId(SignIn("info.user", "pw"), user.UserId));
            Assert.Equal("0", info.Code);
            Assert.Equal("info.user", info.UserBasicInfo.UserName);
            Assert.Equal("info.user@example.com", info.UserBasicInfo.Mail);

            var products = Run(new CustomerProductService().GetProductInfos("SC200"));
            var product = Assert.Single(products);
            Assert.Equal("P200", product.ProductCode);
            Assert.Equal("ERP", product.ProductCategory);
        }

        [Fact]
        public void SubmittedIssue_IsListed_AndItsDetailReadBack()
        {
            var user = _backend.Store.AddUser("issue.user", "pw", "SC300");
            var token = SignIn("issue.user", "pw");
            var service = new IssueService();

            var submitted = Run(service.SubmitIssue(new IssueEntity { productCode = "P300", issueDescription = "Printing stops at page 2", serviceCode = "SC300" }, user.UserId, token));
            Assert.Equal("0", submitted.Code);
            // Data holds the new issue id as a string. The list entry's numeric issueId is
            // compared against it through ToString.
            var issueId = submitted.Data;

            // This asks for page 1 with 10 per page. Only one issue exists, so Assert.Single also
            // checks that nothing else is listed for this user.
            var listed = Assert.Single(Run(service.GetIssues(user.UserId, "", 1, 10, token, "", "", "")).Issues);
            Assert.Equal(issueId, listed.issueId.ToString());
            Assert.Equal("Printing stops at page 2", listed.issueDescription);

            var detail = Run(service.GetIssueProgress(issueId, user.UserId, token)).Issue;
            Assert.Equal("P300", detail.productCode);
            Assert.Equal(user.UserId, detail.userId);
            Assert.Equal("I", detail.issueStatus);
        }

        [Fact]
        public void IssueSearch_SendsTheAccessTokenInTheBodysTokenField()
        {
            var user = _backend.Store.AddUser("search.user", "pw", "SC310");
            var token = SignIn("search.user", "pw");

            // Only the sent body matters here, so .Result is used and the response is not handed
            // through Run.
            var response = new IssueService().GetIssuesbydescription(user.UserId, "", 1, 10, token, "", "", new SearchByItem[0], new OrderByItem[0], "", "", "SC310", "").Result;

            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            // The body is taken back from the request's single RequestBody parameter and cast to
            // its request type to read the Token field that was actually sent.
            var body = (IssuesGetRequest)response.Request.Parameters.Single(p => p.Type == ParameterType.RequestBody).Value;
            Assert.Equal(token, body.Token);
        }

        [Fact]
        public void CustomerAllUserInfo_SendsTheSearchConditionToTheServer()
        {
            var user = _backend.Store.AddUser("users.user", "pw", "SC320");

            var users = Run(new CustomerService().GetCustomerAllUserInfo("SC320", "manager", SignIn("users.user", "pw")));

            Assert.Equal(user.UserId, Assert.Single(users).UserId);
            // The request log shows that the service code went into the path and the search text
            // went into the condition query parameter.
            Assert.Contains(_backend.Server.RequestLog, l => l.Contains("/es/user/customer/service/code/SC320?") && l.Contains("condition=manager"));
        }

        [Fact]
        public void FileMetadata_RoundTripsThroughItsDictionary_WithTheDirectoryId()
        {
            var metadata = new FileMetadata { FileId = "f1", Name = "report.pdf", DisplayName = "Report", Length = 42, DirectoryId = "d7" };

            FileMetadata read;
            // The metadata is turned into a dictionary and parsed back, and the parse must
            // succeed.
            Assert.True(FileMetadata.TryCreateByValues(metadata.ToDictionary(), out read));

            Assert.Equal("d7", read.DirectoryId);
            Assert.Equal("f1", read.FileId);
            // An empty ExtensionProperties shows that every key written by ToDictionary was read
            // back into a named property.
            Assert.Empty(read.ExtensionProperties);
        }

        [Fact]
        public void Announcements_AreListedForTheProduct_AndMarkingOneReadClearsItFromTheUnreadCount()
        {
            var user = _backend.Store.AddUser("ann.user", "pw", "SC400");
            var token = SignIn("ann.user", "pw");
            var published = _backend.Store.AddAnnouncement("Maintenance tonight", "Services stop 22:00-23:00", "all", (int)AnnMessageType.System);
            // This announcement belongs to product P999, so it must not appear in the P400 list or
            // in its unread count.
            _backend.Store.AddAnnouncement("Other product news", "Not for P400", "P999", (int)AnnMessageType.System);
            var service = new AnnouncementService();

            var list = Run(service.GetAnnList(token, user.UserId, "dev1", "P400", AnnMessageType.System.ToString(), 10, 1, "CN", "SC400"));
            var ann = Assert.Single(list.AnnInfo);
            Assert.Equal("Maintenance tonight", ann.Title);
            // The unread count comes back as a string in Data: "1" before marking the announcement
            // read and "0" after.
            Assert.Equal("1", Run(service.GetAnnUnReadCount(token, "P400", user.UserId, "dev1", "CN", "SC400")).Data);

            // SetAnnouncementRead takes its user, token, service code and region from a session
            // object instead of separate arguments.
            var session = new UserSession { AccessToken = token, UserId = user.UserId, UserName = user.UserName, ServiceCode = "SC400", ServiceRegion = "CN" };
            Assert.Equal("0", Run(service.SetAnnouncementRead(ann.Id.ToString(), AnnMessageType.System, session)).Code);

            Assert.Equal("0", Run(service.GetAnnUnReadCount(token, "P400", user.UserId, "dev1", "CN", "SC400")).Data);
            // The store must hold a read record that links the published announcement's id to this
            // user.
            Assert.Contains(_backend.Store.Table("annReads").All(), r => (string)r["annId"] == published["id"].ToString() && (string)r["userId"] == user.UserId);
        }

        [Fact]
        public void ServiceRegionAndLanguageLists_AreRead()
        {
            _backend.Store.AddServiceRegion("CN", "China", true);
            _backend.Store.AddServiceRegion("TW", "Taiwan");
            _backend.Store.AddLanguage("zh-CN", "Chinese (Simplified)", true);
            _backend.Store.AddLanguage("en-US", "English");

            var regions = Run(new ServiceRegionService().GetServiceRegionList("")).ServiceRegionInfoList;
            // Regions are expected in the order they were added, and the first one carries the
            // default flag set when it was seeded.
            Assert.Equal(new[] { "CN", "TW" }, regions.Select(r => r.Region));
            Assert.True(regions[0].IsDefault);

            var languages = Run(new LanguageService().GetLanguageList("")).LanguageInfoList;
            Assert.Equal(new[] { "zh-CN", "en-US" }, languages.Select(l => l.Language));
            Assert.Equal("English", languages[1].DisplayName);
        }

        [Fact]
        public void OperationLog_IsWrittenToTheLogService()
        {
            var log = new OperateLog { OperateId = "op-1", UserId = "u-log", OperateType = "Click", OperateContent = "Opened the issue list", Sid = 7 };

            // RecordOperateLog hands back a bool, and true is expected once the log service
            // accepts the entry.
            Assert.True(Run(new RecordService().RecordOperateLog(log)));

            var stored = Assert.Single(_backend.Store.Table("logs").Where(r => (string)r["kind"] == "operationLogMessage"));
            Assert.Equal("op-1", RecordTable.Text(stored, "OperateId"));
            Assert.Equal("Opened the issue list", RecordTable.Text(stored, "OperateContent"));
            // The integer Sid is read back as the text "7".
            Assert.Equal("7", RecordTable.Text(stored, "Sid"));
        }

        [Fact]
        public void ResponseData_WithANestedObject_ParsesToNestedDictionaries()
        {
            var response = new ResponseBaseV2 { Data = JObject.Parse("{\"total\":2,\"summary\":{\"open\":1}}") };

            IDictionary<string, object> dic;
            Assert.True(response.TryParseToDic(out dic));
            // Integer JSON values come back as long, so 2L is compared, and the nested object
            // becomes its own dictionary.
            Assert.Equal(2L, dic["total"]);
            Assert.Equal(1L, ((IDictionary<string, object>)dic["summary"])["open"]);
        }
    }
}
