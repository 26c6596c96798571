/*
 * Checks the ERP patch check and the update-request issues against the test backend. The
 * constructor resets the server, adds a user and token, writes a Default.dcc logon file into a
 * temporary ERP folder and registers two modules for product "37". Check prepares a
 * VersionCheckingPage by reflection and runs its private methods to read the product version. It
 * then fetches the released patches for one module and keeps each patch that any of three server
 * roles lacks or holds at an older version. The second test submits two update requests, lists
 * them, then confirms one and sends the other back after their status is changed in the store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BackendStandIn;
using BackendStandIn.Areas;
using LANTAVO.Common;
using LANTAVO.Desktop.Client.Operation;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.RestfulService.ErpPatch.Implement;
using LANTAVO.Desktop.RestfulService.ErpPatch.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using Xunit;
using IssueEntity = LANTAVO.Desktop.RestfulService.Issue.Issue;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 003's screens are WPF pages and windows. The patch check runs VersionCheckingPage's own
    /// methods that read the ERP install and ask its AP server (on a page whose constructor never
    /// runs, so no WPF member is touched); the REST calls are the ones the screens make, in their
    /// order and with their arguments, against the stand-in.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class OperationTests : IDisposable
    {
        /// <summary>
        /// These flags reach only private instance members; any other name makes GetField or
        /// GetMethod return null.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly BackendFixture _backend;
        /// <summary>
        /// Each test instance gets its own ERP folder.
        /// </summary>
        private readonly string _erpFolder = Path.Combine(Path.GetTempPath(), "OperationTests-" + Guid.NewGuid().ToString("N"));
        private readonly UserRecord _user;
        private readonly string _token;

        public OperationTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            _user = backend.Store.AddUser("erp.keeper", "pw", "SC37");
            _token = backend.Store.IssueToken(_user);
            // The ERP install's logon file names its AP server; a name, which the proxy setting sends to the stand-in.
            Directory.CreateDirectory(_erpFolder);
            File.WriteAllText(Path.Combine(_erpFolder, "Default.dcc"), "<LogOnConfiguration><ServerUrl>http://erp-ap.test:7001/</ServerUrl></LogOnConfiguration>");
            // These two modules are expected back as exactly two category headers, "Finance" then
            // "Logistics".
            ErpPatchArea.AddModule(backend.Store, "37", "Finance", "FI", "Ledger");
            ErpPatchArea.AddModule(backend.Store, "37", "Logistics", "SD", "Sales");
        }

        public void Dispose()
        {
            Directory.Delete(_erpFolder, true);
        }

        /// <summary>
        /// MethodInfo.Invoke returns the method's boxed result, or null for a void method, and
        /// wraps any exception the method throws in a TargetInvocationException.
        /// </summary>
        private static object Call(object page, string method, params object[] args)
        {
            return typeof(VersionCheckingPage).GetMethod(method, Flags).Invoke(page, args);
        }

        /// <summary>VersionCheckingPage.CheckERPPatch for one module: the product version, the released patches, each server role's versions, the newer ones listed.</summary>
        private List<string> Check(string module)
        {
            var page = FormatterServices.GetUninitializedObject(typeof(VersionCheckingPage));
            // Both fields must be set before GetProductVersion runs, because ProductFolder is
            // where the Default.dcc file was written.
            typeof(VersionCheckingPage).GetField("_shellConfig", Flags).SetValue(page, new ShellConfig { ProductFolder = _erpFolder });
            typeof(VersionCheckingPage).GetField("_productCode", Flags).SetValue(page, "37");
            Call(page, "GetProductVersion");
            // GetProductVersion stores its result in this field instead of returning it; the first
            // test installs 5.2.0.0.0 before calling Check.
            var productVersion = (string)typeof(VersionCheckingPage).GetField("_productVersion", Flags).GetValue(page);
            Assert.Equal("5.2.0.0.0", productVersion);

            var released = Run(new ErpPatchService().GetReleasedPatchs(_token, "37", productVersion, module));
            Assert.Equal(module, released.ModuleCode);
            // CheckServer and CheckPatchs: a patch is listed once when a role lacks the program or has an older version.
            return new[] { "APSERVER", "DEPLOYSERVER", "WEBSERVER" }.SelectMany(role =>
            {
                // The cast requires GetCurrentVersion to return a List<PatchVersion> for the role.
                var current = (List<PatchVersion>)Call(page, "GetCurrentVersion", role, released.ReleasedPatchs);
                return released.ReleasedPatchs.Where(p =>
                {
                    // Find gives null when the role has no program with this code, and the patch
                    // then counts as missing.
                    var installed = current.Find(o => o.ProgramCode == p.ProgramCode);
                    // A positive result means the released version is newer than the installed
                    // one.
                    return installed == null || (int)Call(page, "CompareVersion", p.ProgramVersion, installed.ProgramVersion) > 0;
                });
            }).Distinct().Select(p => p.ProgramCode).ToList();
        }

        private void Install(string programCode, string version)
        {
            // Installing on every role keeps any role from reporting the program as missing.
            foreach (var role in new[] { "APSERVER", "DEPLOYSERVER", "WEBSERVER" }) ErpServerArea.InstallProgram(_backend.Store, role, programCode, version);
        }

        [Fact]
        public void PatchCheck_ListsReleasedPatchesNewerThanTheErpServersPrograms_AndAnIgnoredPatchIsNoLongerOffered()
        {
            ErpServerArea.InstallProduct(_backend.Store, "37", "5.2.0.0.0");
            // The returned row is kept so its patchId can be used when the patch is ignored.
            var voucher = ErpPatchArea.ReleasePatch(_backend.Store, "37", "FI", "GL001", "Voucher", "5.2.0.0.10", 4, "Totals");
            ErpPatchArea.ReleasePatch(_backend.Store, "37", "FI", "GL002", "Ledger", "5.2.0.0.1", 3, "Rounding");
            ErpPatchArea.ReleasePatch(_backend.Store, "37", "FI", "GL003", "Closing", "5.2.0.1.0", 2, "Period end");
            // This patch belongs to module SD, so Check("FI") must not list it.
            ErpPatchArea.ReleasePatch(_backend.Store, "37", "SD", "SD001", "Orders", "5.2.0.0.9", 2, "Other module");
            Install("GL001", "5.2.0.0.9");
            // GL002 is installed at its released version, so CompareVersion gives no positive
            // result and it is not listed.
            Install("GL002", "5.2.0.0.1");
            // GL003 is only on APSERVER, so DEPLOYSERVER and WEBSERVER report it missing.
            ErpServerArea.InstallProgram(_backend.Store, "APSERVER", "GL003", "5.2.0.1.0");

            // VersionCheckStartPage.LoadErpModules: product "37", one header per category.
            var modules = Run(new ErpPatchService().GetErpModules(_token, "37")).Modules;
            Assert.Equal(new[] { "Finance", "Logistics" }, modules.Select(m => m.ModuleCategaroy));
            // Single also checks that "Finance" holds only the FI module.
            Assert.Equal("FI", modules[0].ModuleList.Single().ModuleCode);

            // 5.2.0.0.10 is newer than 5.2.0.0.9 by number; GL003 is missing on two roles.
            Assert.Equal(new[] { "GL001", "GL003" }, Check("FI"));

            // VersionCheckingPage.Item_btnIgnore_Clicked.
            Assert.Equal("0", Run(new ErpPatchService().IgnorePatchs(_token, _user.UserId, voucher["patchId"].ToString(), _user.ServiceCode)).Code);
            // Once GL001's patch is ignored, only GL003 is still offered.
            Assert.Equal(new[] { "GL003" }, Check("FI"));
        }

        [Fact]
        public void UpdateRequest_IsSubmittedAsTheVersionViewBuildsIt_ListedForTheUser_AndConfirmedOrSentBackUnderReview()
        {
            // The released 5.2.0.0.3 is newer than the 5.2.0.0.1 that GetLatestPatch is asked
            // about below.
            var patch = ErpPatchArea.ReleasePatch(_backend.Store, "37", "FI", "GL001", "Voucher", "5.2.0.0.3", 4, "Totals");
            var service = new IssueService();

            // VersionViewWindow.LoadProgramPatchInfo: the version view of program GL001 at 5.2.0.0.1.
            var latest = Run(new ErpPatchService().GetLatestPatch(_token, "37", "GL001", "5.2.0.0.0", "5.2.0.0.1"));
            Assert.Equal("0", latest.Code);
            Assert.Equal((int)patch["patchId"], latest.LatestPatchId);
            // GL001 has exactly one released patch, and UpdateNum is expected to be 1.
            Assert.Equal(1, latest.UpdateNum);

            // VersionViewWindow.GetIssue, then AppointmentOptionWindow.btnSubmit_Click with the chosen contact and times.
            Func<string> submit = () =>
            {
                var issue = new IssueEntity
                {
                    serviceCode = _user.ServiceCode, productCode = "37", productVersion = "5.2.0.0.0", submitTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    userContact = { userId = _user.UserId, name = "Keeper", phone01 = "13800000000", email = "keeper@example.com" },
                    issueDescription = "Voucher update", userId = _user.UserId, submitWay = "SCP_" + VersionHelper.GetVersion(), issueStatus = "C",
                    issueAttachments = new List<IssueAttachment>(), requestPatchId = latest.LatestPatchId, programCode = "GL001", programVersion = "5.2.0.0.1",
                    issueType = "U", syncStatus = "Z", planDownloadTime = "2030-01-02 09:30", planUpdateTime = "2030-01-03 18:00"
                };
                // The response's Data is the new issue's id, which the list is compared against.
                var submitted = Run(service.SubmitUpdateRequestIssue(issue, _user.UserId, _token));
                Assert.Equal("0", submitted.Code);
                return submitted.Data;
            };
            var first = submit();
            var second = submit();

            // The "37" and "U" filters match the productCode and issueType set on both submitted
            // issues.
            var listed = Run(service.GetIssues(_user.UserId, "", 1, 10, _token, "37", "U", "")).Issues;
            // The newest issue comes first, so the second submission is listed before the first.
            Assert.Equal(new[] { second, first }, listed.Select(i => i.issueId.ToString()));
            Assert.Equal(latest.LatestPatchId, listed[0].requestPatchId);
            Assert.Equal("keeper@example.com", listed[0].userContact.email);

            // VersionViewWindow in Confirm mode (-type Confirm -issueId N -issuestatus T).
            Assert.NotEqual("0", Run(service.ConfirmUpdateRequestIssue(first, _token, "")).Code);
            // Find returns the stored row itself, so these writes change the issues that the
            // service reads next.
            foreach (var id in new[] { first, second }) _backend.Store.Table("issues").Find(id, "issueId")["issueStatus"] = "T";
            Assert.Equal("0", Run(service.ConfirmUpdateRequestIssue(first, _token, "")).Code);
            Assert.Equal("0", Run(service.SendBackUpdateRequestIssue(second, _token, "")).Code);
            var statuses = Run(service.GetIssues(_user.UserId, "", 1, 10, _token, "37", "U", "")).Issues.Select(i => i.issueStatus);
            // Following the list order, second then first, the sent-back issue reads "D" and the
            // confirmed one reads "N".
            Assert.Equal(new[] { "D", "N" }, statuses);
        }
    }
}
