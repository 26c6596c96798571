/*
 * Checks that a customer issue, built the way the main window builds it, is accepted by the issue
 * service and listed back with its contact and attachment, and that a trial issue is refused once
 * the trial limit is used up. Each test gets a fresh user and token after the server is reset,
 * plus a temporary folder that Dispose deletes. Submit gets the attachment list from the window's
 * private GetAttachments, fills the rest of the issue by hand and sends it through IssueService.
 * List reads the first page of that user's issues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using BackendStandIn;
using LANTAVO.Common;
using LANTAVO.Desktop.Client.Issue;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;
using Newtonsoft.Json.Linq;
using Xunit;
using IssueEntity = LANTAVO.Desktop.RestfulService.Issue.Issue;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 031's window is WPF. The attachments are read by MainWindow's own GetAttachments (on a window
    /// whose constructor never runs, so no WPF member is touched) from the BaseInfo the window keeps
    /// (the files added and the checked contact); the issue is filled from it as GetCustomerIssue
    /// fills it, and submitted, listed and limited by the calls the window makes, against the
    /// stand-in.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class IssueSubmitTests : IDisposable
    {
        /// <summary>
        /// GetField and GetMethod return null for any member outside these flags, and the SetValue
        /// or Invoke that follows would then throw.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly BackendFixture _backend;
        /// <summary>
        /// xUnit makes a new instance for each test, so the Guid in "N" form gives each test its
        /// own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "IssueSubmitTests" + Guid.NewGuid().ToString("N"));
        private readonly UserRecord _user;
        private readonly string _token;

        public IssueSubmitTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            _user = backend.Store.AddUser("issue.submitter", "pw", "SC031");
            _token = backend.Store.IssueToken(_user);
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive flag is needed because the folder still holds the written log file.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Issue_WithAttachmentAndContact_IsSubmittedAndListed()
        {
            var file = Path.Combine(_folder, "posting.log");
            File.WriteAllText(file, "ORA-00942 at step 3");
            var baseInfo = NewBaseInfo();
            // The full path goes in, but the listed attachment is expected to carry only the name
            // "posting.log".
            baseInfo.AttachmentFileNames.Add(file);

            var submitted = Submit(baseInfo, "Posting fails", false);
            Assert.Equal("0", submitted.Code);

            var listed = Assert.Single(List());
            // The submit response's Data is the new issue's id as text.
            Assert.Equal(submitted.Data, listed.issueId.ToString());
            Assert.Equal("Posting fails", listed.issueDescription);
            Assert.Equal("Li Lei", listed.userContact.name);
            Assert.Equal("li.lei@example.com", listed.userContact.email);
            Assert.Equal("021-5550100", listed.userContact.phone01);
            var attachment = Assert.Single(listed.issueAttachments);
            Assert.Equal("posting.log", attachment.fileName);
            // The stored attachment must equal the file's bytes exactly.
            Assert.Equal(File.ReadAllBytes(file), attachment.attachment);
        }

        [Fact]
        public void TrialLimit_RefusesTheSubmissionPastIt()
        {
            // This limit row matches the service and product codes of NewBaseInfo, so the first
            // trial submission below uses up its count of 1.
            _backend.Store.Table("trialIssueLimits").Add(new JObject { ["serviceCode"] = "SC031", ["productCode"] = "P031", ["limitIssueCount"] = 1 });
            Assert.Equal("0", Submit(NewBaseInfo(), "First trial question", true).Code);

            // Remaining is the limit minus what was submitted: 1 − 1 = 0.
            var limit = Run(new IssueService().TrialSubmitIssueLimit("SC031", "P031", _token));
            Assert.Equal(1, limit.SubmitedIssueCount);
            Assert.Equal(0, limit.RemaindIssueCount);

            // The code SubmitResponseHandler shows as the trial refusal.
            Assert.Equal("2", Submit(NewBaseInfo(), "Second trial question", true).Code);
            // The refused issue is not stored, so only the first issue is listed.
            Assert.Equal("First trial question", Assert.Single(List()).issueDescription);
        }

        /// <summary>
        /// A new BaseInfo on each call keeps attachments from one submission out of the next.
        /// </summary>
        private static BaseInfo NewBaseInfo()
        {
            return new BaseInfo { ServiceCode = "SC031", ProductCode = "P031", Issuer = "Li Lei", IssuerMail = "li.lei@example.com", IssuerTelephone = "021-5550100" };
        }

        /// <summary>The issue as GetCustomerIssue fills it from the window's BaseInfo (isTrial: IsTrail), sent as btnSubmit sends it.</summary>
        private SubmitResponse Submit(BaseInfo baseInfo, string description, bool isTrial)
        {
            // All the window's fields start null or zero; only _baseInfo is set next.
            var window = FormatterServices.GetUninitializedObject(typeof(MainWindow));
            typeof(MainWindow).GetField("_baseInfo", Flags).SetValue(window, baseInfo);
            var issue = new IssueEntity
            {
                serviceCode = baseInfo.ServiceCode, productCode = baseInfo.ProductCode, issueDescription = description, userId = _user.UserId,
                issueStatus = "C", issueType = "P", isTrial = isTrial,
                issueAttachments = (List<IssueAttachment>)typeof(MainWindow).GetMethod("GetAttachments", Flags).Invoke(window, null)
            };
            // The first test expects phone01 to come back as the whole "021-5550100".
            var phone = PhoneSplitHelper.SplitPhone(baseInfo.IssuerTelephone);
            // userContact is written into rather than assigned, so it must already exist once the
            // issue is constructed.
            issue.userContact.name = baseInfo.Issuer;
            issue.userContact.email = baseInfo.IssuerMail;
            issue.userContact.phone01 = phone.Phone;
            issue.userContact.phone02 = phone.PhoneExt;
            return Run(new IssueService().SubmitIssue(issue, _user.UserId, _token));
        }

        private List<IssueEntity> List()
        {
            // One page of ten is enough because no test here stores more than one issue.
            return Run(new IssueService().GetIssues(_user.UserId, "", 1, 10, _token, "", "", "")).Issues;
        }
    }
}
