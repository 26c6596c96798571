/*
 * Tests the shell's command parsing, the ERP sign-on steps, the saved-account login, the child
 * programs a command starts, and the AIOps check, all against the backend fixture. The constructor
 * points ProfilePath at a new temporary folder, saves any existing login.bin, clears the shared
 * ApplicationContext, and seeds a user with modules, a product and an ERP binding. Dispose undoes
 * each of these steps. Tests that sign on first write login.bin or set the context through SignOn,
 * then call the commands and services directly. Requested checks the server's request log,
 * counting only the requests made after construction.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading;
using BackendStandIn;
using BackendStandIn.Areas;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Desktop.Core.Services.LogBin;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.AioUser;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Shell.Commands;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 026 shell: the command lines ERP and the web send, the ERP sign-on, the saved-account login and
    /// the child programs a command starts, against the REST stand-in (ErpAuthArea). The sign-on
    /// shows its texts through Application.Current, which is null under Mono, so a step that shows
    /// one cannot run here. Config files go under a temporary ProfilePath; the test's login.bin
    /// replaces the one in %TEMP%\SCP\Users for the test.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class ShellTests : IDisposable
    {
        private readonly BackendFixture _backend;
        /// <summary>
        /// A unique folder per test instance; Dispose deletes it along with everything written
        /// under it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ShellTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the value from
        /// before the test changes it.
        /// </summary>
        private readonly string _savedProfilePath = ApplicationParameter.ProfilePath;
        /// <summary>
        /// Creates the shared-memory region under the session key, so the session written by the
        /// sign-on can be read back through UserSession.Current.
        /// </summary>
        private readonly MemoryMappedFile _session = MappedFileServer.CreateMappedFile(UserSession.SessionKey);
        /// <summary>
        /// A fixed machine-wide path, which is why its previous contents are saved and then
        /// restored.
        /// </summary>
        private readonly string _loginBin = Path.Combine(Path.GetTempPath(), "SCP", "Users", "login.bin");
        /// <summary>
        /// Null when no login.bin existed; Dispose then deletes the one the test wrote.
        /// </summary>
        private readonly byte[] _savedLoginBin;
        private readonly ApplicationContext _context;
        private readonly UserRecord _user;
        /// <summary>
        /// Requested skips this many log entries, so requests from earlier tests cannot satisfy its
        /// checks.
        /// </summary>
        private readonly int _requestsBefore;

        public ShellTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            _requestsBefore = backend.Server.RequestLog.Count;
            // Must be set before any ShellConfigService reads or writes, so that config files land
            // under _root.
            ApplicationParameter.ProfilePath = _root;
            _savedLoginBin = File.Exists(_loginBin) ? File.ReadAllBytes(_loginBin) : null;
            _context = ApplicationContext.Current;
            // Clears whatever user an earlier test left on the shared ApplicationContext.Current.
            _context.ClearSession();
            _context.ServiceRegion = "CN";
            // The sign-on test later expects the user's Language on the server to become this
            // value.
            _context.Language = "zh-CN";
            _user = backend.Store.AddUser("erp.alice", "pw", "S100");
            _user.Cellphone = "13800000000";
            _user.Mail = "alice@example.org";
            // These module names are what the ERP sign-on test expects to find in
            // _context.Modules.
            _user.Extra["modules"] = new JArray("Issue", "Toolbox");
            // The sign-on test checks the product code "E10-6" and the product type "E10" against
            // this product.
            backend.Store.AddProduct("S100", "E10-6", "E10");
            // Binds license "LC-1", ERP user "alice" and account set "A01" to the user;
            // WriteLoginBin uses the same values so Authorize succeeds, while the unbound "bob"
            // gets User_Not_Found.
            ErpAuthArea.Bind(backend.Store, _user, "LC-1", "alice", "A01");
        }

        /// <summary>
        /// Clears the session before the shared-memory file is disposed, and restores ProfilePath
        /// before deleting the folder it pointed to.
        /// </summary>
        public void Dispose()
        {
            _context.ClearSession();
            if (_savedLoginBin != null) File.WriteAllBytes(_loginBin, _savedLoginBin);
            else if (File.Exists(_loginBin)) File.Delete(_loginBin);
            _session.Dispose();
            ApplicationParameter.ProfilePath = _savedProfilePath;
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        /// <summary>login.bin as the ERP writes it: per field a key byte, an Int32 length and UTF-8 text.</summary>
        private void WriteLoginBin(string erpUser, string accountSet, string licenseCode)
        {
            // Array position i is written under key byte i + 1, and null entries are skipped, so
            // keys 2, 8 and 9 are absent; erpUser goes under key 6, accountSet under 10 and
            // licenseCode under 12.
            var fields = new[] { "ERP", null, "E10", "6.0", "1", erpUser, "Alice", null, null, accountSet, "seed", licenseCode, "key" };
            // The SCP\Users folder may not exist yet on a fresh machine.
            Directory.CreateDirectory(Path.GetDirectoryName(_loginBin));
            using (var writer = new BinaryWriter(File.Create(_loginBin)))
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (fields[i] == null) continue;
                    var bytes = Encoding.UTF8.GetBytes(fields[i]);
                    writer.Write((byte)(i + 1));
                    // BinaryWriter writes the length as a four-byte little-endian Int32; "alice",
                    // for example, is written as key 6, then 5, then five bytes.
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
            }
        }

        /// <summary>
        /// Sets the context as a finished sign-on would leave it, using a token the store issued so
        /// the backend accepts it; only the service code of the customer info is filled in.
        /// </summary>
        private void SignOn()
        {
            _context.UserId = _user.UserId;
            _context.AccessToken = _backend.Store.IssueToken(_user);
            _context.UserBasicInfo = new UserBasicInfo { UserId = _user.UserId, UserName = _user.UserName, Cellphone = _user.Cellphone, Mail = _user.Mail };
            _context.CustomerBasicInfo = new CustomerBasicInfo { CustomerServiceCode = "S100" };
        }

        private bool Requested(string path)
        {
            // A substring match on the logged requests, so a path followed by a query string still
            // counts.
            return _backend.Server.RequestLog.Skip(_requestsBefore).Any(r => r.Contains(path));
        }

        /// <summary>
        /// The rows show that an ERP Issue line passes only its trailing words on as Args, and that
        /// -l or a missing -m gives a ReloginCommand with null Args. A missing -s, a lowercase
        /// "erp" or an unknown module such as Mall gives no command.
        /// </summary>
        [Theory]
        [InlineData("-s ERP -m Issue 42 detail", typeof(IssueCommand), "42 detail")]
        [InlineData("-s WEB -m Search -op kbshare -opid 1", typeof(SearchCommand), "-s WEB -m Search -op kbshare -opid 1")]
        [InlineData("-s ERP -m Version -p E10", typeof(OperationCommand), "-s ERP -m Version -p E10")]
        [InlineData("-s ERP -m VersionCheck", typeof(OperationCommand), "")]
        [InlineData("-s WEB -m RemoteAssist -id 7", typeof(RemoteAssistCommand), "-s WEB -m RemoteAssist -id 7")]
        [InlineData("-s ERP -m MisRemote -d 1", typeof(MisRemoteCommand), "-s ERP -m MisRemote -d 1")]
        [InlineData("-s ERP -m CustomerService", typeof(CustomerServiceCommand), "")]
        [InlineData("-s ERP -m Profile", typeof(ProfileCommand), "")]
        [InlineData("-s ERP -m Remote", typeof(RemoteCommand), "")]
        [InlineData("-s WEB -m IM", typeof(IMCommand), "")]
        [InlineData("-s ERP -l -m Issue", typeof(ReloginCommand), null)]
        [InlineData("-s ERP", typeof(ReloginCommand), null)]
        [InlineData("-m Issue", null, null)]
        [InlineData("-s erp -m Issue", null, null)]
        [InlineData("-s WEB -m Mall", null, null)]
        public void CommandParser_TurnsTheLineIntoItsCommand(string line, Type command, string args)
        {
            var parsed = new CommandParser().Parse(line);
            // Compares types so that a null result can be matched against a null expected type;
            // Args is checked only when a command came back.
            Assert.Equal(command, parsed == null ? null : parsed.GetType());
            if (parsed != null) Assert.Equal(args, parsed.Args);
        }

        [Fact]
        public void ErpLine_ForTheUserSignedOn_ReadsLoginBinAndSignsOnNoSecondTime()
        {
            // The ERP user, account set and license match the binding, so the file names the user
            // already signed on.
            WriteLoginBin("alice", "A01", "LC-1");
            SignOn();
            string module = null;
            var command = new ReloginCommand { ModuleNavigateRequired = (s, e) => module = e.ModuleName };

            // With the same user already signed on, the expected result is a move to Profile after
            // the identical-user check, with no ERP authorize request and no change of UserId.
            command.ErpCommandExecute(command);

            Assert.Equal("Profile", module);
            Assert.True(Requested("/userservice/api/CheckIdenticalUserByERP"));
            Assert.False(Requested("/ERPUser/Authorize"));
            Assert.Equal(_user.UserId, _context.UserId);
        }

        /// <summary>ErpCommandExecute's sign-on steps, one by one (each of its branches first shows a text).</summary>
        [Fact]
        public void ErpSignOn_LoginBinAuthorizes_LoadsTheUser_WritesShellConfigAndTheSharedSession()
        {
            WriteLoginBin("alice", "A01", "LC-1");
            LogBin logBin;
            // Parses the file the same way the sign-on does; true means that every field it needs
            // was found.
            Assert.True(new LogBinReadService().TryParseLogBin(_loginBin, out logBin));
            var task = new ERPAuthorizeService().Authorize("", logBin.User, logBin.AccountSet, logBin.LicenseKeySeed, logBin.LicenseCode, logBin.LicenseKey,
                logBin.ProductCategory, new ShellConfigService().Read().ServiceCode);
            // Result blocks until the request has finished.
            var authorized = task.Result.Data;
            Assert.Equal(ResponseCode.SUCCESS.ToString(), authorized.Code);

            // This single call is expected to load the user, the customer product and the modules,
            // and to write both the shell config and the shared session, as the asserts below
            // check.
            new ReloginCommand().InitLoginUserInfo(EnumUserType.ERP, authorized.AccessToken, authorized.UserId, authorized.CustomerCode, authorized.Eid, authorized.Sid);

            Assert.Equal("erp.alice", _context.UserBasicInfo.UserName);
            Assert.Equal("E10-6", _context.CustomerBasicInfo.ProductInfo.ProductCode);
            Assert.Equal(new[] { "Issue", "Toolbox" }, _context.Modules);
            var config = new ShellConfigService().Read(_user.UserId);
            Assert.Equal("S100", config.ServiceCode);
            Assert.Equal("E10", config.ProductType);
            Assert.Equal(_user.UserId, config.LastLoginUserId);
            var session = UserSession.Current;
            Assert.Equal(_user.UserId, session.UserId);
            Assert.Equal(authorized.AccessToken, session.AccessToken);
            // Polls for up to 100 × 50 ms = 5 s, because the user's language reaches the server
            // only after InitLoginUserInfo has returned.
            for (int i = 0; i < 100 && _user.Language == null; i++) Thread.Sleep(50);
            Assert.Equal("zh-CN", _user.Language);
        }

        /// <summary>
        /// The codes ErpCommandExecute branches on (service-code prompt, ERP registration): its
        /// Authorize call with the service code the prompt saved in ShellConfig, and with an ERP user
        /// the installation has not bound. The branches themselves open windows.
        /// </summary>
        [Fact]
        public void ErpSignOn_WrongServiceCodeOrUnboundErpUser_GetsTheCodesOfItsBranches()
        {
            var shellConfigService = new ShellConfigService();
            var config = shellConfigService.Read();
            // Saves a wrong service code in the default config, as the service-code prompt would;
            // the first Authorize reads it back and gets SERVICECODE_ERROR.
            config.ServiceCode = "S999";
            shellConfigService.Write(config);
            WriteLoginBin("alice", "A01", "LC-1");
            LogBin logBin;
            new LogBinReadService().TryParseLogBin(_loginBin, out logBin);

            var wrongCode = new ERPAuthorizeService().Authorize("", logBin.User, logBin.AccountSet, logBin.LicenseKeySeed, logBin.LicenseCode, logBin.LicenseKey,
                logBin.ProductCategory, shellConfigService.Read().ServiceCode).Result.Data;
            // Uses the correct service code with an ERP user that has no binding; the answer still
            // carries the installation's customer code.
            var unbound = new ERPAuthorizeService().Authorize("", "bob", logBin.AccountSet, logBin.LicenseKeySeed, logBin.LicenseCode, logBin.LicenseKey,
                logBin.ProductCategory, "S100").Result.Data;

            Assert.Equal(ResponseCode.SERVICECODE_ERROR.ToString(), wrongCode.Code);
            Assert.Equal(ResponseCode.User_Not_Found.ToString(), unbound.Code);
            Assert.Equal(_user.CustomerCode, unbound.CustomerCode);
        }

        [Fact]
        public void SavedAccount_WithAnExpiredToken_AsksForTheLoginWindow()
        {
            // Saves an ERP account under the user id whose token the server will reject.
            var saved = new ShellConfigService().Read(_user.UserId);
            saved.UserType = EnumUserType.ERP.ToString();
            saved.ServiceRegion = "CN";
            saved.AccessToken = "expired";
            saved.ERPUserName = "alice";
            saved.AccountSet = "A01";
            saved.LicenseCode = "LC-1";
            saved.ProductType = "E10";
            new ShellConfigService().Write(saved, _user.UserId);
            ShellConfig asked = null;
            // The event receives the saved ShellConfig when the token check fails.
            var command = new LoginCommand { SwitchUserByWindow = (s, e) => asked = e.ShellConfig };

            command.ExecuteBySwitchUser(_user.UserId);

            Assert.Equal("expired", asked.AccessToken);
            Assert.True(Requested("/userservice/api/token/valid?token=expired"));
            // A token the store has just issued passes the same check, so the failure above comes
            // from the token and not from the request.
            Assert.True(command.CheckValidToken("CN", _backend.Store.IssueToken(_user)));
        }

        /// <summary>A token check that never gets an answer (a proxy that takes the connection and stays silent) counts as invalid after its 5 seconds.</summary>
        [Fact]
        public void CheckValidToken_ServerNeverAnswers_CountsTheTokenInvalidInTime()
        {
            // Port 0 lets the system pick a free port. The listener accepts connections but never
            // answers, and every WebRequest is routed to it through the default proxy.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            var savedProxy = System.Net.WebRequest.DefaultWebProxy;
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("127.0.0.1", ((System.Net.IPEndPoint)silent.LocalEndpoint).Port);
            try
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.False(new LoginCommand().CheckValidToken("CN", "any"));
                // The 20 s bound is looser than the 5 s timeout; it only shows that the check
                // returns instead of hanging.
                Assert.InRange(watch.Elapsed.TotalSeconds, 0, 20);

                // The sign-on's customer-info request gives up after its 5 seconds too.
                SignOn();
                watch.Restart();
                new ReloginCommand().GetCustomerBasicInfo(_context.AccessToken, _user.UserId);
                Assert.InRange(watch.Elapsed.TotalSeconds, 0, 20);
                // The service code set by SignOn is still there after the timed-out request.
                Assert.Equal("S100", _context.CustomerBasicInfo.CustomerServiceCode);
            }
            finally
            {
                // Restored in finally so later tests are not routed to the silent port.
                System.Net.WebRequest.DefaultWebProxy = savedProxy;
                silent.Stop();
            }
        }

        [Fact]
        public void ImAndIssueCommands_StartTheirProgramsWithTheSessionAndUser()
        {
            // The commands start their programs from this Shared folder; it is deleted afterwards
            // only if this test created it.
            var shared = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Shared");
            var createdShared = !Directory.Exists(shared);
            Directory.CreateDirectory(shared);
            try
            {
                foreach (var exe in new[] { "LANTAVO.Desktop.Client.IM.exe", "LANTAVO.Desktop.Client.Issue.exe" })
                {
                    var script = Path.Combine(shared, exe);
                    // Each script writes the arguments it received to "<exe>.args" and then sleeps
                    // for 1 s.
                    File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"$0.args\"\nsleep 1\n");
                    System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
                }
                SignOn();
                var pid = System.Diagnostics.Process.GetCurrentProcess().Id;

                // An empty navigation handler is given to each command before it runs.
                new IMCommand("") { ModuleNavigateRequired = (s, e) => { } }.InternalExecute();
                new IssueCommand("42 detail") { ModuleNavigateRequired = (s, e) => { } }.InternalExecute();

                // IM gets the session key and the caller's process id, while Issue gets its own
                // args followed by the user id, token, phone, email and process id.
                Assert.Equal("-isShowRobot false -sessionKey scp_session -Pid " + pid, ReadArgs(Path.Combine(shared, "LANTAVO.Desktop.Client.IM.exe.args")));
                Assert.Equal("42 detail -u " + _user.UserId + " -at " + _context.AccessToken + " -phone 13800000000 -email alice@example.org -Pid " + pid,
                    ReadArgs(Path.Combine(shared, "LANTAVO.Desktop.Client.Issue.exe.args")));
            }
            finally
            {
                // Waits longer than the scripts' 1 s sleep so that they have ended before the
                // folder is deleted.
                Thread.Sleep(1500);
                if (createdShared) Directory.Delete(shared, true);
            }
        }

        /// <summary>
        /// The sign-on's AIOps check, the calls of MainWindow.CheckAndLoginIam (the window itself cannot
        /// load under Mono, it needs WindowsFormsIntegration): the IAM token, then the tenant's AIOps
        /// module count, both https; a count above zero sets _hasAiopsEid, which picks the Operation
        /// page's AIOps view. Run synchronously here, where the shell runs them in the background.
        /// </summary>
        [Fact]
        public void SignOnAiopsCheck_GetsTheIamToken_AndCountsTheTenantsModules_NoneForAnUnknownServiceCode()
        {
            var modules = _backend.Store.Table("tenantModules");
            // Two module rows for S100, so the first count should be 2.
            modules.Add(new JObject { ["serviceCode"] = "S100", ["moduleCode"] = "AIOPS" });
            modules.Add(new JObject { ["serviceCode"] = "S100", ["moduleCode"] = "ITMS" });
            SignOn();
            // The session is persisted here, and again after the service code changes, before each
            // count is taken.
            _context.PersistUserSession();
            Func<int?> moduleCount = () =>
            {
                // Stays null if the helper never calls back; a count of 0 means it did call back
                // with no modules.
                int? count = null;
                AioUserLoginHelper.GetTenantModuleCountByServiceCode(false, "ShellTests", c => count = c);
                return count;
            };

            // Gets an IAM token that differs from the access token but maps to the same user in
            // the store.
            AioUserLoginHelper.LoginIamGetToken(false, "ShellTests", true);
            Assert.NotEqual(_context.AccessToken, _context.Token);
            Assert.Same(_user, _backend.Store.UserByToken(_context.Token));
            Assert.Equal(2, moduleCount());

            _context.CustomerBasicInfo.CustomerServiceCode = "S999";
            _context.PersistUserSession();
            // An unknown service code still gets a callback, with a count of zero rather than
            // null.
            Assert.Equal(0, moduleCount());
        }

        private static string ReadArgs(string file)
        {
            // Polls for up to 5 s for the script's output, then waits another 100 ms so that the
            // echo has finished writing; Trim drops the trailing newline.
            for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(50);
            Thread.Sleep(100);
            return File.ReadAllText(file).Trim();
        }
    }
}
