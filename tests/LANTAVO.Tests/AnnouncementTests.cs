using System;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BackendStandIn;
using LANTAVO.Common;
using LANTAVO.Desktop.Client.Announcement;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Announcement;
using Xunit;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 010's windows are WPF. The announcement count runs MainWindow's own method (on a window whose
    /// constructor never runs, so no WPF member is touched); the list, the read mark and the
    /// password change are the calls the windows make, with their arguments and the user of the
    /// session the shell shares ("scp_session"), against the stand-in.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class AnnouncementTests : IDisposable
    {
        private readonly BackendFixture _backend;
        private readonly MemoryMappedFile _session = MappedFileServer.CreateMappedFile(UserSession.SessionKey);
        private readonly UserRecord _user;
        private readonly string _token;

        public AnnouncementTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            _user = backend.Store.AddUser("ann.reader", "Old2024pw", "SC010");
            _user.Mail = "ann.reader@example.com";
            _token = backend.Store.IssueToken(_user);
            BackendFixture.WriteSession(new UserSession { UserId = _user.UserId, UserName = _user.UserName, AccessToken = _token, ServiceCode = "SC010", ServiceRegion = "CN" });
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        [Fact]
        public void AnnouncementList_IsCountedByTheWindow_PagedFiveAtATimeUntilTheCount_AndAnOpenedOneIsReadForTheSessionUser()
        {
            for (int i = 1; i <= 7; i++) _backend.Store.AddAnnouncement("System notice " + i, "<p>text " + i + "</p>", "all", (int)AnnMessageType.System);
            _backend.Store.AddAnnouncement("Product news", "for P010", "P010", (int)AnnMessageType.Product);
            _backend.Store.AddAnnouncement("Other product", "not for P010", "P999", (int)AnnMessageType.System);
            var session = UserSession.Current;
            var service = new AnnouncementService();

            // MainWindow.AnnouncementCount, as a tab click calls it: the count decides "check more".
            var window = FormatterServices.GetUninitializedObject(typeof(MainWindow));
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(MainWindow).GetField("_announcementSrv", flags).SetValue(window, service);
            typeof(MainWindow).GetField("_accessToken", flags).SetValue(window, session.AccessToken);
            Func<AnnMessageType, int> count = type => (int)typeof(MainWindow).GetMethod("AnnouncementCount", flags)
                .Invoke(window, new object[] { "P010", type, session.ServiceRegion, session.UserId, session.ServiceCode });
            Assert.Equal(7, count(AnnMessageType.System));
            Assert.Equal(1, count(AnnMessageType.Product));

            // LoadAnnouncementInfo pages 5 at a time (_size); "check more" asks the next page while the count is above the rows shown.
            var first = Run(service.GetAnnList(session.AccessToken, session.UserId, session.DeviceId, "P010", AnnMessageType.System.ToString(), 5, 1, session.ServiceRegion, session.ServiceCode));
            Assert.Equal(5, first.AnnInfo.Count);
            var second = Run(service.GetAnnList(session.AccessToken, session.UserId, session.DeviceId, "P010", AnnMessageType.System.ToString(), 5, 2, session.ServiceRegion, session.ServiceCode));
            var shown = first.AnnInfo.Concat(second.AnnInfo).ToList();
            Assert.Equal(7, shown.Count);
            Assert.Equal(7, shown.Select(a => a.Id).Distinct().Count());

            // Listbox_DetailMouseLeftButtonDownEvent: the opened row, its own message type, the shared session.
            var opened = shown[3];
            Assert.Equal(AnnMessageType.System, opened.AnnMessageType);
            Assert.Equal("0", Run(service.SetAnnouncementRead(opened.Id.ToString(), opened.AnnMessageType, UserSession.Current)).Code);
            Assert.Contains(_backend.Store.Table("annReads").All(), r => (string)r["annId"] == opened.Id.ToString() && (string)r["userId"] == _user.UserId);
        }

        [Fact]
        public void PasswordChange_AsTheWindowSendsIt_RefusesAWrongOldPassword_AndTakesTheRightOne()
        {
            var session = UserSession.Current;
            var service = new UserService();

            // ChangePassword.ModifyPassword: the old password checked; code "2" is the window's "wrong old password".
            var wrong = Run(service.UpdateUserPassword(session.AccessToken, session.UserId, _user.Mail, null, "NotMine1", "New2025pw", true, session.ServiceRegion, string.Empty));
            Assert.Equal("2", wrong.Code);

            Assert.Equal("0", Run(service.UpdateUserPassword(session.AccessToken, session.UserId, _user.Mail, null, "Old2024pw", "New2025pw", true, session.ServiceRegion, string.Empty)).Code);
            Assert.Equal("2", Run(service.UpdateUserPassword(session.AccessToken, session.UserId, _user.Mail, null, "Old2024pw", "Other2026pw", true, session.ServiceRegion, string.Empty)).Code);
        }
    }
}
