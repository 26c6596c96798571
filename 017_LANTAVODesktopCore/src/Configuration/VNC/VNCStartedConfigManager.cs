/*
 * Records VNC processes that were started, keyed by session id and process id, in a persisted XML
 * configuration. The static manager reads the configuration once, caches it, and works on its
 * dictionary view. That view is built from the serialized list the first time it is accessed.
 * Every successful add or remove, and every fix pass, copies the dictionary back into the list
 * with Push and then writes the file. Any reload argument clears the cache, so the next access
 * reads the file again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration.VNC
{
    public static class VNCStartedConfigManager
    {
        /// <summary>
        /// Both caches are static and shared by all callers. Clearing _vncStartedConfig also
        /// discards its dictionary, because the dictionary belongs to the config object.
        /// </summary>
        private static IVNCStartedConfigService _vncStartedConfigSrv;
        private static VNCStartedConfig _vncStartedConfig;

        private static IVNCStartedConfigService VNCStartedConfigSrv
        {
            get
            {
                if (_vncStartedConfigSrv == null)
                    _vncStartedConfigSrv = new VNCStartedConfigService();
                return _vncStartedConfigSrv;
            }
        }

        private static VNCStartedConfig VNCStartedConfig
        {
            get
            {
                if (_vncStartedConfig == null)
                    _vncStartedConfig = VNCStartedConfigSrv.Read();
                return _vncStartedConfig;
            }
        }

        /// <summary>
        /// 尝试将VNC启动的信息添加到配置中
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="sessionId"></param>
        /// <param name="pid"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool TryAddStartedInfo(VNCStartedMode mode, int sessionId, int pid, string fullPath)
        {
            // Wraps the arguments in a new record and adds it through the overload that takes a
            // record.
            return TryAddStartedInfo(new VNCStartedInfo()
            {
                VNCStartedMode = mode,
                ProcessSessionId = sessionId,
                ProcessId = pid,
                ProcessExeFullPath = fullPath
            });
        }

        /// <summary>
        /// 尝试将VNC启动的信息添加到配置中
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool TryAddStartedInfo(VNCStartedInfo info)
        {
            if (info == null)
                return false;

            var config = VNCStartedConfig;
            var dic = config.VNCStartedDic;
            var key = GetKey(info);
            // Fails when a record with the same session and process id already exists. Nothing is
            // written in that case.
            if (!dic.TryAdd(key, info))
                return false;

            WriteInfo(config);

            return true;
        }

        private static string GetKey(VNCStartedInfo info)
        {
            return info.GetKey();
        }

        /// <summary>
        /// For example, session 1 and pid 4321 give the key "1_4321".
        /// </summary>
        private static string GetKey(int sessionId, int pid)
        {
            return VNCStartedInfo.GetKey(sessionId, pid);
        }

        #region 写入

        /// <summary>
        /// Push must come before Write. The XML form uses the VNCStartedInfos list, and the
        /// dictionary is marked XmlIgnore.
        /// </summary>
        private static void WriteInfo(VNCStartedConfig config = null)
        {
            if (config == null)
                config = VNCStartedConfig;

            config.Push();
            VNCStartedConfigSrv.Write(config);
        }
        #endregion 

        #region 删除
        /// <summary>
        /// 尝试移除信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool TryRemoteStartedInfo(VNCStartedInfo info)
        {
            if (info == null)
                return false;

            return TryRemoteStartedInfo(info.ProcessSessionId, info.ProcessId);
        }

        /// <summary>
        /// 尝试移除信息
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static bool TryRemoteStartedInfo(int sessionId, int pid)
        {
            // Session 0 is accepted, but the pid must be positive. A record whose session was left
            // at the default of -1 cannot be removed by this overload.
            if (sessionId < 0 || pid <= 0)
                return false;

            var key = GetKey(sessionId, pid);
            var config = VNCStartedConfig;
            // Returns false with no write when no record matches the key.
            if (!config.VNCStartedDic.TryRemove(key, out var _))
                return false;

            WriteInfo(config);

            return true;
        }
        #endregion

        #region Get
        /// <summary>
        /// 获取具体VNC信息
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="pid"></param>
        /// <param name="info"></param>
        /// <param name="reload"></param>
        /// <returns></returns>
        public static bool TryGetVNCStartedInfo(int sessionId, int pid, out VNCStartedInfo info, bool reload = false)
        {
            // The out value is null whenever the ids fail validation.
            info = null;

            if (sessionId < 0 || pid <= 0)
                return false;

            // Reload drops the cached config so that the file is read again before the lookup.
            if (reload)
                _vncStartedConfig = null;

            return VNCStartedConfig.VNCStartedDic.TryGetValue(GetKey(sessionId, pid), out info);
        }

        public static bool TryGetVNCStartedInfo(int sessionId, int pid, VNCStartedMode mode, out VNCStartedInfo info, bool reload = false)
        {
            info = null;

            // When a record exists but its mode differs, this returns false while info still holds
            // that record.
            return TryGetVNCStartedInfo(sessionId, pid, out info, reload) && info.VNCStartedMode == mode;
        }

        /// <summary>
        /// Follows the same validation and lookup as TryGetVNCStartedInfo, and reports true only
        /// when the stored mode matches.
        /// </summary>
        public static bool ContainsVNCStartedInfo(int sessionId, int pid, VNCStartedMode mode, bool reload = false)
        {
            if (sessionId < 0 || pid <= 0)
                return false;

            if (reload)
                _vncStartedConfig = null;

            if (!VNCStartedConfig.VNCStartedDic.TryGetValue(GetKey(sessionId, pid), out var info))
                return false;

            return info.VNCStartedMode == mode;
        }
        #endregion

        #region 查询
        /// <summary>
        /// Returns false with infos set to null when no record has the given mode.
        /// </summary>
        public static bool TryGetSpecificModeVNC(VNCStartedMode mode, out List<VNCStartedInfo> infos, bool reload=false)
        {
            if(reload)
                _vncStartedConfig = null;

            var dic = VNCStartedConfig.VNCStartedDic;

            // Capacity is the total record count, which is the upper bound for the matches.
            var complete = new List<VNCStartedInfo>(dic.Count);
            foreach (var item in dic.Values)
            {
                if (item.VNCStartedMode == mode)
                    complete.Add(item);
            }

            if (complete.Count > 0)
            {
                infos = complete;
                return true;
            }

            infos = null;
            return false;
        }
        #endregion

        #region 修正
        /// <summary>
        /// Removes each record of the given mode whose process id is not among the given processes.
        /// A null or empty array removes every record of that mode. Session ids are not compared.
        /// </summary>
        public static void FixVNCStartedInfos(Process[] processes, VNCStartedMode mode)
        {
            var allProcessesIsEmpty = processes == null || processes.Length == 0;
            var config = VNCStartedConfig;
            var dic = config.VNCStartedDic;
            var values = dic.Values;
            var cnt = values.Count;
            // With no records the method returns without writing.
            if (cnt == 0)
                return;

            // Works on a copy of the values so that removing entries does not disturb the loop.
            var vncStartedInfos = values.ToArray();
            for (int i = cnt - 1; i >= 0; i--)
            {
                var startedInfo = vncStartedInfos[i];
                if (startedInfo.VNCStartedMode != mode)
                    continue;

                var find = false;
                var pid = startedInfo.ProcessId;
                var sessionId = startedInfo.ProcessSessionId;

                if (!allProcessesIsEmpty)
                {
                    foreach (var p in processes)
                    {
                        // A record is kept only while a process with its id runs; the session is not
                        // compared, as a service record holds the caller's session, not the service's.
                        if (p.Id == pid)
                        {
                            find = true;
                        }
                    }
                }

                if (find)
                    continue;

                // The key is rebuilt from the record's own session and pid, so it matches the key
                // the record was stored under.
                dic.TryRemove(GetKey(sessionId, pid), out var _);
            }

            // The file is written after the scan even when nothing was removed.
            WriteInfo(config);
        }
        #endregion
    }

    /// <summary>
    /// Supplies the file name VNCStartedConfig.xml to the shared config-file service.
    /// </summary>
    public class VNCStartedConfigService : BaseConfigFileService<VNCStartedConfig>, IVNCStartedConfigService
    {
        /// <summary>
        /// 获取配置文件名称
        /// </summary>
        public override string FileName { get { return "VNCStartedConfig.xml"; } }
    }

    public class VNCStartedConfig : ConfigFile<VNCStartedConfig>
    {
        /// <summary>
        /// Built lazily from VNCStartedInfos and copied back by Push.
        /// </summary>
        private ConcurrentDictionary<string, VNCStartedInfo> _vncStartedDic;
        public VNCStartedConfig()
        {
            // The list starts out empty, so a config with no stored records still yields an empty
            // dictionary.
            VNCStartedInfos = new List<VNCStartedInfo>();
        }

        public List<VNCStartedInfo> VNCStartedInfos { get; set; }

        /// <summary>
        /// 获取VNC启动后的进行信息键值对集合
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ConcurrentDictionary<string, VNCStartedInfo> VNCStartedDic
        {
            get
            {
                // The dictionary is built only once. Replacing VNCStartedInfos afterwards does not
                // rebuild it, and duplicate keys in the list keep the first record.
                if (_vncStartedDic == null)
                {
                    var dic = new ConcurrentDictionary<string, VNCStartedInfo>();
                    var list = VNCStartedInfos;
                    if (list != null)
                    {
                        foreach (var info in list)
                        {
                            dic.TryAdd(info.GetKey(), info);
                        }
                    }

                    _vncStartedDic = dic;
                }
                return _vncStartedDic;
            }
        }

        /// <summary>
        /// Copies from the backing field, so VNCStartedDic must have been accessed first. Each
        /// manager path that writes touches it beforehand.
        /// </summary>
        public void Push()
        {
            VNCStartedInfos = _vncStartedDic.Values.ToList();
        }
    }

    public class VNCStartedInfo
    {
        public VNCStartedInfo()
        {
            // -1 marks a session that was not set. Such a record's key starts with "-1_".
            ProcessSessionId = -1;
        }

        public VNCStartedMode VNCStartedMode { get; set; }

        public int ProcessSessionId { get; set; }

        public int ProcessId { get; set; }

        public string ProcessExeFullPath { get; set; }

        public string GetKey()
        {
            return GetKey(this.ProcessSessionId, this.ProcessId);
        }

        public static string GetKey(int sessionId, int processId)
        {
            return GetKeyCore(sessionId, processId);
        }

        private static string GetKeyCore(int sessionId, int processId)
        {
            // The invariant culture keeps each number's text, including a minus sign, the same on
            // every machine, so keys written in one locale still match in another.
            return $"{sessionId.ToString(CultureInfo.InvariantCulture)}_{processId.ToString(CultureInfo.InvariantCulture)}";
        }
    }
}
