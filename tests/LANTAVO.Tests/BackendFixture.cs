// Shared fixture: starts the stand-in for the REST backend (stubs/BackendStandIn) on a free
// loopback port and sends the program's HTTP calls to it through the program's own proxy setting
// (HKLM ProxyType=ByManual, ProxyIp, ProxyPort, read by ProxySetHelper.SetGlobalProxy). Under Mono
// HKLM is the file store /etc/mono/registry (writable as root) unless MONO_REGISTRY_PATH says
// otherwise. The previous values are put back afterwards.
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using BackendStandIn;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Session;
using Microsoft.Win32;
using Xunit;

// The proxy is process-wide: no test may run beside one that changes it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANTAVO.Tests
{
    [CollectionDefinition(BackendFixture.Collection)]
    public class BackendCollection : ICollectionFixture<BackendFixture> { }

    /// <summary>Use with [Collection(BackendFixture.Collection)] and a constructor taking BackendFixture.</summary>
    public class BackendFixture : IDisposable
    {
        public const string Collection = "Backend";

        private static readonly string[] Keys = { ProxySetHelper.PROXYTYPE, ProxySetHelper.PROXYIP, ProxySetHelper.PROXYPORT,
            ProxySetHelper.PROXYUSERNAME, ProxySetHelper.PROXYPWD, ProxySetHelper.PROXYDOMAIN };
        private static readonly string KeyPath = Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\RENBELIX\SCP" : @"SOFTWARE\RENBELIX\SCP";

        private readonly Dictionary<string, object> _previous = new Dictionary<string, object>();
        private readonly List<string> _createdKeys = new List<string>();
        private readonly IWebProxy _previousProxy = WebRequest.DefaultWebProxy;

        public BackendServer Server { get; private set; }

        public BackendStore Store { get { return Server.Store; } }

        public BackendFixture()
        {
            // Mono keeps a refused CONNECT's connection when the caller leaves the response open
            // (030's GetExtenalIpAddress does), and two such leaks would block the stand-in.
            ServicePointManager.DefaultConnectionLimit = 100;
            EnsureApplicationContext();
            Server = BackendServer.StartNew();
            var path = string.Empty;
            foreach (var part in KeyPath.Split('\\'))
            {
                path = path.Length == 0 ? part : path + "\\" + part;
                if (!RegistryReadWriteHelper.CheckRegistry(Registry.LocalMachine, path)) _createdKeys.Insert(0, path);
            }
            foreach (var key in Keys)
            {
                object value;
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(key, out value)) _previous[key] = value;
                RegistryReadWriteHelper.DeleteHKLMCurrentValue(key);
            }
            RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYTYPE, ProxySetHelper.ProxyType.ByManual.ToString());
            RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYIP, "127.0.0.1");
            RegistryReadWriteHelper.WriteHKLMCurrentValue(ProxySetHelper.PROXYPORT, Server.Port.ToString());
            ProxySetHelper.SetGlobalProxy();

            var proxy = WebRequest.DefaultWebProxy == null ? null : WebRequest.DefaultWebProxy.GetProxy(new Uri("http://es-api.cloud-cn.example/"));
            if (proxy == null || proxy.Port != Server.Port)
            {
                Dispose();
                throw new InvalidOperationException("The proxy setting could not be written to HKLM (run as root, or set MONO_REGISTRY_PATH to a writable folder).");
            }
        }

        /// <summary>
        /// Every base URL reads the service region through ApplicationContext.Current, which asks
        /// wtsapi32.dll for the session; Mono has none, so the singleton is made as Current makes
        /// it for a local session.
        /// </summary>
        public static ApplicationContext EnsureApplicationContext()
        {
            try
            {
                return ApplicationContext.Current;
            }
            catch (DllNotFoundException)
            {
                var context = Activator.CreateInstance(typeof(ApplicationContext), BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new object[] { EnumStartupMode.Local, Environment.MachineName, Environment.UserName, "1", string.Empty }, null);
                typeof(ApplicationContext).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, context);
                return ApplicationContext.Current;
            }
        }

        /// <summary>
        /// Writes the session the shell keeps open for its child programs (UserSession.SessionKey) as
        /// UserSession.Current reads it: an Int32 length, then the serialized session.
        /// </summary>
        public static void WriteSession(UserSession session)
        {
            var data = session.BinarySerializeObject();
            using (var client = new MappedFileClient(UserSession.SessionKey))
            {
                client.WriteInt32(data.Length);
                client.WriteBytes(data, data.Length);
            }
        }

        public void Dispose()
        {
            foreach (var key in Keys)
            {
                object value;
                if (_previous.TryGetValue(key, out value)) RegistryReadWriteHelper.WriteHKLMCurrentValue(key, value.ToString());
                else RegistryReadWriteHelper.DeleteHKLMCurrentValue(key);
            }
            foreach (var path in _createdKeys)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key == null || key.ValueCount > 0 || key.SubKeyCount > 0) continue;
                }
                Registry.LocalMachine.DeleteSubKey(path, false);
            }
            WebRequest.DefaultWebProxy = _previousProxy;
            Server.Dispose();
        }
    }
}
