/*
 * Redeems a coupon into an issue the way the coupon window builds one, then checks that the issue
 * service lists it back with its coupon fields, contact and attachment bytes. The window comes
 * from FormatterServices.GetUninitializedObject, and only its private _baseInfo field is set by
 * reflection, so GetAttachments runs against that BaseInfo without the window's constructor. Every
 * test instance gets a new user with service code SC032, a token for that user and its own
 * temporary folder, which Dispose deletes with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using BackendStandIn;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;
using Newtonsoft.Json.Linq;
using Xunit;
using BaseInfo = LANTAVO.Desktop.Client.Issue.BaseInfo;
using CouponWindow = LANTAVO.Desktop.Client.CouponIssue.MainWindow;
using IssueEntity = LANTAVO.Desktop.RestfulService.Issue.Issue;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 032's window is WPF. Its attachments are read by the window's own GetAttachments (on a window
    /// whose constructor never runs, so no WPF member is touched) from the BaseInfo it keeps; the
    /// issue is filled from it as GetCustomerIssue fills it for the coupon given by -cn/-cr, and
    /// sent as btnSubmit sends it, against the stand-in.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class CouponIssueTests : IDisposable
    {
        /// <summary>
        /// Both _baseInfo and GetAttachments are non-public instance members, so every reflection
        /// lookup uses these flags.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly BackendFixture _backend;
        /// <summary>
        /// The GUID in the name gives every test instance its own folder, so no leftover files from
        /// another run are picked up.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "CouponIssueTests" + Guid.NewGuid().ToString("N"));
        private readonly UserRecord _user;
        private readonly string _token;

        public CouponIssueTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            // The third argument is the user's service code, which matches the SC032 in BaseInfo.
            _user = backend.Store.AddUser("coupon.holder", "pw", "SC032");
            _token = backend.Store.IssueToken(_user);
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Coupon_IsRedeemedIntoAnIssue()
        {
            // This row ties coupon CP-032-7 to the user; the issue below refers to it through
            // couponNo.
            _backend.Store.Table("coupons").Add(new JObject { ["couponNo"] = "CP-032-7", ["userId"] = _user.UserId });
            var file = Path.Combine(_folder, "screen.png");
            // Four arbitrary bytes are enough here, because the attachment is later compared byte
            // for byte and its format is never checked.
            File.WriteAllBytes(file, new byte[] { 137, 80, 78, 71 });
            var baseInfo = new BaseInfo { ServiceCode = "SC032", ProductCode = "P032", Issuer = "Han Mei", IssuerMail = "han.mei@example.com", IssuerTelephone = "021-5550132" };
            // GetAttachments reads the files named in AttachmentFileNames, so the path has to be
            // registered here.
            baseInfo.AttachmentFileNames.Add(file);
            var window = FormatterServices.GetUninitializedObject(typeof(CouponWindow));
            // Every other field of the uninitialized window stays at its default, which leaves
            // _baseInfo as the only state GetAttachments can draw on.
            typeof(CouponWindow).GetField("_baseInfo", Flags).SetValue(window, baseInfo);

            // Status, type, sync status and description are the fixed coupon values the window
            // uses. issueSubmitMode is the enum's name, "CouponUse", and the listing returns it as
            // that text.
            var issue = new IssueEntity
            {
                serviceCode = baseInfo.ServiceCode, productCode = baseInfo.ProductCode, userId = _user.UserId,
                issueStatus = "C", issueType = "P", syncStatus = "N",
                issueSubmitMode = IssueSubmitMode.CouponUse.ToString(), couponNo = "CP-032-7", couponRuleName = "Free visit",
                issueDescription = "[Exchange coupon-Free visit]Reinstall the client",
                issueAttachments = (List<IssueAttachment>)typeof(CouponWindow).GetMethod("GetAttachments", Flags).Invoke(window, null)
            };
            // A new Issue already holds issueCasedetail and userContact objects, because their
            // members are assigned here without creating them first.
            issue.issueCasedetail.issueClassification = "080F";
            // SplitPhone parses the telephone string, and only its Phone part goes into phone01.
            var phone = PhoneSplitHelper.SplitPhone(baseInfo.IssuerTelephone);
            issue.userContact.name = baseInfo.Issuer;
            issue.userContact.email = baseInfo.IssuerMail;
            issue.userContact.phone01 = phone.Phone;
            // The reply's Data holds the new issue id, which is compared with the listed issueId
            // below.
            var submitted = Run(new IssueService().SubmitCouponIssue(issue, _user.UserId, _token));
            Assert.Equal("0", submitted.Code);

            // Empty filters with page 1 and a page size of 10. The user has no other issues, so
            // exactly one comes back.
            var listed = Assert.Single(Run(new IssueService().GetIssues(_user.UserId, "", 1, 10, _token, "", "", "")).Issues);
            Assert.Equal(submitted.Data, listed.issueId.ToString());
            Assert.Equal("CP-032-7", listed.couponNo);
            Assert.Equal("Free visit", listed.couponRuleName);
            Assert.Equal("CouponUse", listed.issueSubmitMode);
            Assert.Equal("Han Mei", listed.userContact.name);
            // The attachment content that comes back must equal the file's bytes exactly.
            Assert.Equal(File.ReadAllBytes(file), Assert.Single(listed.issueAttachments).attachment);
        }
    }
}
