/*
 * Tests server role detection, quick-install matching and the client agent's config files, using
 * HKLM keys, INI files and a temporary root that each test creates and removes. ErpMachine writes
 * the registry values and INI files that GeneralDBDetector and GeneralAPDetector read. SignIn
 * stores a session with a fresh token in the named shared memory that detection reads.
 * EsClientProbe runs DetectInstallBase's steps over both detectors. The SaveEsClientConfig tests
 * activate a customer held in the backend's store and read the written files back through
 * ConfigFileHelper. Dispose removes the Conductor and Erp keys, and the RENBELIX key too when it
 * is left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using BackendStandIn;
using BackendStandIn.Areas;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Integration;
using Microsoft.Win32;
using SCP.Encryption;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsClient.Encryption;

namespace LANTAVO.Tests
{
    /// <summary>020: server roles from the registry and INI files, the quick-install offer and the client agent's config files, against the stand-in backend.</summary>
    [Collection(BackendFixture.Collection)]
    public class IntegrationTests : IDisposable
    {
        private const string Renbelix = @"SOFTWARE\RENBELIX";
        private readonly BackendFixture _backend;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "lantavo-integration-" + Guid.NewGuid().ToString("N"));
        // The session the programs read (UserSession.Current) lives in this named shared memory.
        private readonly MemoryMappedFile _session = MappedFileServer.CreateMappedFile(UserSession.SessionKey);

        public IntegrationTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            _session.Dispose();
            // Passing false means a missing key is not an error, since tests that never call
            // ErpMachine create neither key.
            foreach (var key in new[] { Renbelix + @"\Conductor", Renbelix + @"\Erp" })
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            // The parent key is deleted only when it is left with no subkeys and no values, so
            // anything else stored under it stays.
            using (var key = Registry.LocalMachine.OpenSubKey(Renbelix))
                if (key != null && key.SubKeyCount == 0 && key.ValueCount == 0) Registry.LocalMachine.DeleteSubKey(Renbelix, false);
            Directory.Delete(_root, true);
        }

        /// <summary>The detection steps as DetectEsClientInstall runs them, less the Windows service check (Mono has no service manager).</summary>
        private sealed class EsClientProbe : DetectInstallBase
        {
            protected override string LogFileName { get { return "IntegrationTests"; } }
            protected override bool HasInstalled { get { return false; } }

            /// <summary>
            /// Each detector that finds its role adds one entry, DB first and AP second, which is
            /// the order the tests index by. Returning false when neither finds a role ends
            /// detection with RoleNotMatch, as the step-by-step test shows.
            /// </summary>
            protected override bool TryGetMachineRole(out List<MachineRoleInfoBase> machineRoleInfoList)
            {
                machineRoleInfoList = new List<MachineRoleInfoBase>();
                foreach (var detector in new ISupportDetectRole[] { new GeneralDBDetector(), new GeneralAPDetector() })
                {
                    MachineRoleInfoBase role;
                    if (detector.TryDetectRole(out role)) machineRoleInfoList.Add(role);
                }
                return machineRoleInfoList.Count > 0;
            }
        }

        /// <summary>An ERP database server (RegInfo\RegIP, ServerPath) and an AP (ClientPath), each folder with its INI when given.</summary>
        private void ErpMachine(string serverIni, string clientIni)
        {
            var server = Directory.CreateDirectory(Path.Combine(_root, "server")).FullName;
            var client = Directory.CreateDirectory(Path.Combine(_root, "client")).FullName;
            // A null INI leaves its folder without one. The DB detector then names the server from
            // RegIP, and the AP role is not reported in the tests that do this.
            if (serverIni != null) File.WriteAllText(Path.Combine(server, "ConductorS.INI"), serverIni);
            if (clientIni != null) File.WriteAllText(Path.Combine(client, "ConductorC.INI"), clientIni);
            // RegIP gives the DB server's name when the server folder has no INI naming one.
            using (var key = Registry.LocalMachine.CreateSubKey(Renbelix + @"\Erp\RegInfo"))
                key.SetValue("RegIP", "erp-db-by-regip");
            using (var key = Registry.LocalMachine.CreateSubKey(Renbelix + @"\Conductor"))
            {
                key.SetValue("ServerPath", server);
                key.SetValue("ClientPath", client);
            }
        }

        private void SignIn(string serviceCode)
        {
            // The user and the session share the service code, so products and quick-install
            // entries added under that code are found with this token.
            var token = _backend.Store.IssueToken(_backend.Store.AddUser(serviceCode + ".admin", "pw", serviceCode));
            BackendFixture.WriteSession(new UserSession { ServiceCode = serviceCode, AccessToken = token, ServiceRegion = "CN" });
        }

        [Fact]
        public void Detect_ReadsTheDBAndAPRolesFromRegistryAndIni_AndTakesTheOneProductOffered()
        {
            ErpMachine("[DBE Setting]\r\nMainServerName=SQLMAIN\r\n[ProductVersion]\r\nVersion=9.3.1\r\n",
                       "[Server Information]\r\nComputerName=127.0.0.1\r\n[ProductVersion]\r\nVersion=9.3.1\r\n");
            SignIn("SC-QI1");
            // P100's erpVersion 9.3 matches the detected 9.3.1; P200's 8. does not, so only P100
            // is expected to be offered.
            _backend.Store.AddProduct("SC-QI1", "P100", "ERP")["erpVersion"] = "9.3";
            _backend.Store.AddProduct("SC-QI1", "P200", "MES")["erpVersion"] = "8.";
            // Promote puts the service code on the quick-install list with a timestamp, which
            // comes back as PromoteTimestamp. Without it, detection stops at WhileListNotMatch.
            QuickInstallArea.Promote(_backend.Store, "SC-QI1", new DateTime(2024, 1, 2));

            InstallInfo info;
            Assert.Equal(InstallDetectStatus.Matched, new EsClientProbe().TryGetInstallInfo(out info));

            var db = Assert.IsType<DBMachineInfo>(info.MachineRoleInfoList[0]);
            Assert.Equal("SQLMAIN", db.ServerName);
            Assert.Equal(Path.Combine(_root, "server"), db.ProgramPath);
            var ap = info.MachineRoleInfoList[1];
            Assert.Equal(MachineRoleType.APServer, ap.MachineRoleType);
            Assert.Equal("9.3.1", ap.ProgramVersion);
            Assert.Equal("P100", Assert.Single(info.ProductInfoList).ProductCode);
            // Every detected role takes the product code of the single matched product.
            Assert.All(info.MachineRoleInfoList, role => Assert.Equal("P100", role.ProductCode));
            Assert.Equal(new DateTime(2024, 1, 2), info.PromoteTimestamp);
        }

        [Fact]
        public void Detectors_RefuseAnApIniNamingAnotherMachine_AndNameTheDBServerByRegIPWithoutIni()
        {
            // There is no server INI, and the AP INI names a host other than this machine.
            ErpMachine(null, "[Server Information]\r\nComputerName=erp-ap-host\r\n");

            MachineRoleInfoBase role;
            Assert.False(new GeneralAPDetector().TryDetectRole(out role));
            Assert.True(new GeneralDBDetector().TryDetectRole(out role));
            Assert.Equal("erp-db-by-regip", ((DBMachineInfo)role).ServerName);
        }

        [Fact]
        public void Detect_StopsAtTheFirstStepNotMet()
        {
            InstallInfo info;
            SignIn("SC-QI2");
            // No registry roles exist yet, so detection stops at the role step.
            Assert.Equal(InstallDetectStatus.RoleNotMatch, new EsClientProbe().TryGetInstallInfo(out info));

            // A DB role at version 7.0 and a product requiring 9. are set up, but the code is not
            // promoted yet, so the whitelist step fails before any product check.
            ErpMachine("[ProductVersion]\r\nVersion=7.0\r\n", null);
            _backend.Store.AddProduct("SC-QI2", "P300", "ERP")["erpVersion"] = "9.";
            Assert.Equal(InstallDetectStatus.WhileListNotMatch, new EsClientProbe().TryGetInstallInfo(out info));

            QuickInstallArea.Promote(_backend.Store, "SC-QI2", DateTime.Today);
            // Once the code is promoted, detection reaches the product step, where 7.0 does not
            // match 9.
            Assert.Equal(InstallDetectStatus.ProductNotMatch, new EsClientProbe().TryGetInstallInfo(out info));

            _backend.Store.RevokeToken(UserSession.Current.AccessToken);
            // With the session's token revoked the backend request fails, and info is returned as
            // null.
            Assert.Equal(InstallDetectStatus.RequestFail, new EsClientProbe().TryGetInstallInfo(out info));
            Assert.Null(info);
        }

        private List<MachineRoleInfoBase> Roles(string productCode)
        {
            // The Account and Password values go into the DB connection setting that db.cfg is
            // checked against below.
            var db = new DBMachineInfo(MachineRoleType.DBServer, @"D:\erp\server", "9.3.1", "SQLMAIN") { ProductCode = productCode, ProductName = "ERP", Account = "sa", Password = "dbpw" };
            var ap = new MachineRoleInfoBase(MachineRoleType.APServer, @"D:\erp\client", "9.3.1") { ProductCode = productCode };
            return new List<MachineRoleInfoBase> { db, ap };
        }

        private T Read<T>(string name) where T : new()
        {
            T config;
            // The assertion fails the test if the file under Config is missing or cannot be read
            // as T.
            Assert.True(ConfigFileHelper.TryReadConfigFile(Path.Combine(_root, "Config", name), out config));
            return config;
        }

        [Fact]
        public void SaveEsClientConfig_ActivatesTheCustomer_AndWritesTheConfigFilesThatReadBack()
        {
            // The returned customer row is live, so the test reads the fields the save writes into
            // it: customerId, activated and settingCenteraddress.
            var customer = QuickInstallArea.AddEsClientCustomer(_backend.Store, "SC-EC1", "Customer One", "agentpw");
            // The proxy password is kept DES-encrypted in the registry; the agent's config holds it in the agent's scheme.
            RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYPWD, DESEncrypt.Encrypt("s3cret"));
            // The try/finally removes the registry value even when the save throws.
            try
            {
                Assert.True(EsClientConfigHelper.SaveEsClientConfig(_root, "SC-EC1", Roles("P100"), null, "en-US"));
            }
            finally
            {
                RegistryReadWriteHelper.DeleteHKLMCurrentValue(ProxySetHelper.PROXYPWD);
            }

            var customerId = (string)customer["customerId"];
            Assert.Equal(32, customerId.Length);
            Assert.True((bool)customer["activated"]);
            Assert.EndsWith(":7512", (string)customer["settingCenteraddress"]);
            Assert.True(EsClientConfigHelper.CheckConfigExist(_root));

            var cfg = Read<EsClientConfig>("eSClient.cfg");
            Assert.True(cfg.IsSettingCenter);
            Assert.Equal((string)customer["settingCenteraddress"], cfg.SettingCenterAddress);
            // The proxy address and port written are those of the backend server the process is
            // set to reach through its proxy setting.
            Assert.Equal("127.0.0.1", cfg.ProxyAddress);
            Assert.Equal(_backend.Server.Port.ToString(), cfg.ProxyPort);
            Assert.Equal(DESHelper.Encrypt("s3cret"), cfg.ProxyPwd);
            Assert.True(cfg.CustomerAgreementState.Actived && cfg.CustomerAgreementState.AgreeToUxImproving);
            var product = Assert.Single(cfg.CurrentProducts);
            Assert.Equal("P100", product.ProductCode);
            // Server roles are written as their enum names, in the order the role list gives them.
            Assert.Equal(new[] { "DBServer", "APServer" }, product.ServerRoles);

            var db = Assert.Single(Read<DBConfig>("db.cfg").DBConnectSettings);
            Assert.Equal("SQLMAIN", db.ServerName);
            Assert.Equal("sa", db.Account);
            Assert.Equal(DBType.SQLServer, db.DBType);

            var license = Read<EsLicense>("eSLicense.xml");
            Assert.Equal(customerId, license.CustomerID);
            Assert.Equal("Customer One", license.CustomerName);
            // EsAccount must equal Reply.Md5Hex of the service code, the literal EsClient and the
            // agent password, joined by double underscores.
            Assert.Equal(Reply.Md5Hex("SC-EC1__EsClient__agentpw"), license.EsAccount);
            Assert.Equal((string)customer["registerCode"], license.RegisterCode);

            // Once activated, the customer id comes from the backend and no new activation is made.
            customer["settingCenteraddress"] = "unchanged";
            // This call omits the optional arguments. The unchanged settingCenteraddress shows
            // that no second activation rewrote the customer row.
            Assert.True(EsClientConfigHelper.SaveEsClientConfig(_root, "SC-EC1", Roles("P100")));
            Assert.Equal("unchanged", (string)customer["settingCenteraddress"]);
            Assert.Equal(customerId, Read<EsLicense>("eSLicense.xml").CustomerID);
        }

        [Fact]
        public void SaveEsClientConfig_FetchesANewTokenOnceWhenActivationIsRefusedWith401()
        {
            var customer = QuickInstallArea.AddEsClientCustomer(_backend.Store, "SC-EC2", "Customer Two", "agentpw");
            Assert.True(EsClientConfigHelper.SaveEsClientConfig(_root, "SC-EC2", Roles("P200"), null, "en-US", "", false));
            // The first save activates the customer and leaves exactly one cached token row.
            var firstToken = (string)Assert.Single(_backend.Store.Table("esclientTokens").All())["token"];

            // The backend drops the cached token and forgets the activation.
            _backend.Store.Table("esclientTokens").Remove(_backend.Store.Table("esclientTokens").Find(firstToken, "token"));
            customer["customerId"] = null;

            // The save still succeeds, because after the 401 it fetches a new token and retries
            // the activation.
            Assert.True(EsClientConfigHelper.SaveEsClientConfig(_root, "SC-EC2", Roles("P200"), null, "en-US", "", false));
            Assert.NotNull((string)customer["customerId"]);
            // There is still exactly one token row and it differs from the first, so the retry
            // fetched one new token.
            Assert.NotEqual(firstToken, (string)Assert.Single(_backend.Store.Table("esclientTokens").All())["token"]);
            // With this argument list no db.cfg is written, even though Roles includes a DB role.
            Assert.False(File.Exists(Path.Combine(_root, "Config", "db.cfg")));
        }
    }
}
