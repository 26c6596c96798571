using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BackendStandIn.Areas;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Remote;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 029: the VNC engine against the stand-in remote service. winvnc and the viewer are shell
    /// scripts that log their command lines, in the folder the engine looks in (VNC\x64_1420 beside
    /// the test host, as on Windows 10).
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class RemoteTests : IDisposable
    {
        private const string WindowsNT = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private static readonly System.Reflection.PropertyInfo AutoInstall = Type.GetType(
            "System.Windows.Forms.WindowsFormsSynchronizationContext, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089").GetProperty("AutoInstall");
        private readonly BackendFixture _backend;
        private readonly MemoryMappedFile _session = MappedFileServer.CreateMappedFile(UserSession.SessionKey);
        // Application.StartupPath: the test host's folder.
        private readonly string _vncRoot = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Environment.GetCommandLineArgs()[0])), "VNC");
        private readonly string _vnc;
        /// <summary>The outermost key on the way to WindowsNT that the test makes (null: it was there).</summary>
        private readonly string _createdKey;
        private readonly SystemConfig _system = SystemConfigManager.Instance.SystemConfig;
        private readonly string[] _users = { "remote-peer-" + Guid.NewGuid().ToString("N"), "remote-peer-" + Guid.NewGuid().ToString("N") };

        public RemoteTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            // Mono's Control constructor puts a WinForms context on the (pool) test thread; the
            // HTTP completions it captures then wait for a message loop while Execute blocks.
            AutoInstall.SetValue(null, false);
            SynchronizationContext.SetSynchronizationContext(null);
            RemoteArea.AddRepeater(backend.Store, "R-TW-1", "127.0.0.1", 5901);

            _createdKey = new[] { @"SOFTWARE\Microsoft", @"SOFTWARE\Microsoft\Windows NT", WindowsNT }
                .FirstOrDefault(k => !RegistryReadWriteHelper.CheckRegistry(Registry.LocalMachine, k));
            using (var key = Registry.LocalMachine.CreateSubKey(WindowsNT))
            {
                key.SetValue("CurrentMajorVersionNumber", 10);
                key.SetValue("CurrentBuildNumber", "19045");
            }
            _vnc = Directory.CreateDirectory(Path.Combine(_vncRoot, "x64_1420")).FullName;
            File.WriteAllText(Path.Combine(_vnc, "ultravnc.ini"), "[ultravnc]\n");
            // winvnc ends while Start still waits, as its exit is then not handled: the handler
            // stops the Windows service, which Mono cannot do.
            StandIn("winvnc_scp.exe", "winvnc.log", "case \"$1\" in -multi) exec sleep 0.3;; esac");
            StandIn("vncviewer.exe", "viewer.log", "exec sleep 60");
            _system.VNCSetPwdByIniMode = true;

            BackendFixture.WriteSession(new UserSession { UserId = "u-remote", UserName = "remote.user", ServiceRegion = "TW" });
        }

        public void Dispose()
        {
            foreach (var user in _users) RemoteServiceManager.GetInstance().RemoveRemote(user);
            foreach (var pid in Lines("pids"))
            {
                try { Process.GetProcessById(int.Parse(pid)).Kill(); }
                catch (Exception) { }
            }
            _system.VNCSetPwdByIniMode = false;
            AutoInstall.SetValue(null, true);
            _session.Dispose();
            if (_createdKey != null) Registry.LocalMachine.DeleteSubKeyTree(_createdKey, false);
            else
            {
                using (var key = Registry.LocalMachine.OpenSubKey(WindowsNT, true))
                {
                    key.DeleteValue("CurrentMajorVersionNumber", false);
                    key.DeleteValue("CurrentBuildNumber", false);
                }
            }
            Directory.Delete(_vncRoot, true);
        }

        /// <summary>
        /// A program of the VNC set: logs its pid and arguments (and its pid in pids), then does what
        /// body says. It first closes what it inherited beyond stdio (Mono hands children its
        /// sockets, and a socket kept open by a child stalls the connection to the stand-in).
        /// </summary>
        private void StandIn(string exe, string log, string body)
        {
            var path = Path.Combine(_vnc, exe);
            File.WriteAllText(path, "#!/bin/bash\nfor fd in /proc/$$/fd/*; do n=${fd##*/}; [ \"$n\" -gt 2 ] && eval \"exec $n>&-\"; done\n"
                + "echo $$ >> \"" + Path.Combine(_vnc, "pids") + "\"\necho \"$$ $*\" >> \"" + Path.Combine(_vnc, log) + "\"\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        private string[] Lines(string file)
        {
            var path = Path.Combine(_vnc, file);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        /// <summary>
        /// The arguments of each start, in the order the program made the starts: pids rise in that
        /// order, while two programs started one after the other may write their lines either way.
        /// </summary>
        private string[] Log(string log)
        {
            return Lines(log).Select(l => l.Split(new[] { ' ' }, 2)).OrderBy(p => int.Parse(p[0])).Select(p => p[1]).ToArray();
        }

        /// <summary>The password as the ini keeps it: DES-ECB under the key 1..8, hex, then "00".</summary>
        private static string DecodeIniPassword(string value)
        {
            var bytes = Enumerable.Range(0, 8).Select(i => Convert.ToByte(value.Substring(i * 2, 2), 16)).ToArray();
            using (var des = DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                var plain = des.CreateDecryptor(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, null).TransformFinalBlock(bytes, 0, 8);
                return Encoding.ASCII.GetString(plain).TrimEnd('\0');
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void ControlledStart_RegistersWinvncAtTheRepeaterUnderANewId_WithTheEncodedPasswordInTheIni()
        {
            var controlled = RemoteServiceManager.GetInstance().GetRemoteService(_users[0]);
            Assert.IsType<VNCRemoteControl>(controlled);
            int ready = 0;
            controlled.Ready += (s, e) => ready++;

            controlled.Start();

            Assert.Equal(1, ready);
            Assert.Matches("^[1-9][0-9]{8}$", controlled.LocalId);
            Assert.Matches("^[1-9][0-9]{3}$", controlled.LocalPassword);
            Assert.Equal(new[] { controlled.LocalId }, controlled.VNCIds);
            Assert.Equal(new[] { "-multi -run", "-id:" + controlled.LocalId + " -connect 127.0.0.1::5901" }, Log("winvnc.log"));

            var wait = _backend.Store.Table(RemoteArea.ServerWaits).Find(controlled.LocalId, "vncId");
            Assert.Equal("remote.user", (string)wait["serverUser"]);

            var ini = File.ReadAllText(Path.Combine(_vnc, "ultravnc.ini"));
            Assert.Contains("PortNumber=5900", ini);
            Assert.Contains("DSMPlugin=SecureVNCPlugin.dsm", ini);
            var passwd = Regex.Match(ini, @"(?m)^passwd=([0-9A-F]{16})00\s*$");
            Assert.True(passwd.Success, ini);
            Assert.Equal(controlled.LocalPassword, DecodeIniPassword(passwd.Groups[1].Value));
        }

        [Fact]
        public void MasterStart_OpensTheViewerThroughTheIdsRepeater_AndTheViewersExitClosesTheSession()
        {
            var controlled = RemoteServiceManager.GetInstance().GetRemoteService(_users[0]);
            controlled.Start();
            var master = RemoteServiceManager.GetInstance().GetRemoteService(_users[1]);
            int disconnected = 0;
            master.Disconnected += (s, e) => disconnected++;

            Assert.ThrowsAny<Exception>(() => master.Start(controlled.LocalId, "0000"));
            Assert.Empty(Log("viewer.log"));

            master.Start(controlled.LocalId, controlled.LocalPassword);

            Assert.True(master.IsConnected);
            var viewer = Assert.Single(Log("viewer.log"));
            Assert.Contains(" -proxy 127.0.0.1::5901 id:" + controlled.LocalId + " -dsmplugin SecureVNCPlugin.dsm ", viewer);
            Assert.EndsWith(" -password " + controlled.LocalPassword, viewer);
            var session = Assert.Single(_backend.Store.Table(RemoteArea.Connections).All());
            Assert.Equal(controlled.LocalId, (string)session["vncId"]);
            Assert.Equal("remote.user", (string)session["viewer"]);

            master.Stop();

            WaitFor(() => disconnected == 1 && session["endTime"] != null);
            Assert.Null(_backend.Store.Table(RemoteArea.ServerWaits).Find(controlled.LocalId, "vncId"));
        }

        [Fact]
        public void CheckZentelixInnerInfo_FindsTheMachineInner_OnlyWhenTheInnerIpsListItsExternalAddress()
        {
            var user = _backend.Store.AddUser("remote.inner", "pw");
            BackendFixture.WriteSession(new UserSession { UserId = user.UserId, UserName = user.UserName, AccessToken = _backend.Store.IssueToken(user), ServiceRegion = "TW" });
            var innerIps = _backend.Store.Table("innerIps");
            innerIps.Add(new JObject { ["ip"] = "198.51.100.7" });
            var outside = RemoteServiceManager.GetInstance().GetRemoteService(_users[0]);

            outside.CheckZentelixInnerInfo(null);

            Assert.True(outside.IsRunCheckZentelixInnerInfo);
            Assert.False(outside.IsZentelixInner);

            Assert.Equal("127.0.0.1", IPAddressHelper.GetExtenalIpAddress());
            innerIps.Add(new JObject { ["ip"] = "127.0.0.1" });
            var inside = RemoteServiceManager.GetInstance().GetRemoteService(_users[1]);

            inside.CheckZentelixInnerInfo(null);

            Assert.True(inside.IsZentelixInner);
        }
    }
}
