/*
 * Keeps one process-wide cache of drive tokens keyed by user name. GetDriveToken returns a cached
 * token, or logs in through TryGetUserToken when there is none. It caches the result and starts a
 * one-shot timer in RemoveExpiredToken that drops the entry after TokenDueTime seconds, so the
 * next call logs in again. RemoveToken drops an entry early, as DocumentUtils.CheckException does.
 * The cache and the timer registry are concurrent dictionaries, so calls from several threads may
 * overlap.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Document.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace LANTAVO.Desktop.Document
{
    public class TokenProvider
    {
        private const string LOG_NAME = "Document";
        private TokenProvider() { }
        private DriveConfiguration _driveConfiguration;
        /// <summary>
        /// Created once at type initialization; the private constructor leaves GetInstance as the
        /// only way to reach it.
        /// </summary>
        private static TokenProvider tokenProvider = new TokenProvider();

        /// <summary>
        /// 缓存driveToken，userName-driveToken
        /// </summary>
        private ConcurrentDictionary<string, string> driveTokenCache = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 获取唯一实例
        /// </summary>
        /// <returns></returns>
        public static TokenProvider GetInstance()
        {
            return tokenProvider;
        }

        /// <summary>
        /// 重置配置
        /// </summary>
        /// <param name="driveConfiguration"></param>
        public void ResetConfiguration(DriveConfiguration driveConfiguration)
        {
            this._driveConfiguration = driveConfiguration;
        }
        public static object obj = new object();
        private ConcurrentDictionary<Timer, string> timers = new ConcurrentDictionary<Timer, string>();
        /// <summary>
        /// 获取DriveToken
        /// </summary>
        public string GetDriveToken(DriveConfiguration driveConfiguration)
        {
            // Identity must be set; a null identity ends in NotSupportedException before any cache
            // lookup.
            var identity = driveConfiguration.Identity;
            if (identity == null)
            {
                throw new NotSupportedException("未支持的身份类型");
            }
            var userName = identity.UserName;

            string driveToken;
            // A cache hit returns at once, with no network call and no new timer.
            if (driveTokenCache.TryGetValue(userName, out driveToken))
            {
                return driveToken;
            }
            if (!TryGetUserToken(driveConfiguration,out driveToken))
            {
                throw new LANTAVO.Desktop.Document.Model.GetDocUserTokenException(userName + " can't get user Token.");
            }

            // If another thread cached a token for the same user in the meantime, TryAdd keeps
            // that entry and this call still returns its own token; a new timer is started either
            // way.
            driveTokenCache.TryAdd(userName, driveToken);

            // TokenDueTime is taken as seconds; e.g. 3600 removes the entry one hour after this
            // call.
            RemoveExpiredToken(userName, driveConfiguration.TokenDueTime);

            return driveToken;
        }

        /// <summary>
        /// 清除过期的token
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dueTime">token过期时间,单位：秒</param>
        private void RemoveExpiredToken(string key, int dueTime)
        {
            // Every pending timer is held in timers until it fires, so none is collected or
            // disposed before its own token expires.
            Timer current = null;
            // The timer is created disabled with Timeout.Infinite, so current is assigned and
            // registered before the callback can run. The callback needs that reference to
            // unregister and dispose itself.
            current = new Timer((o) =>
            {
                string name;
                timers.TryRemove(current, out name);
                current.Dispose();
                string val;
                driveTokenCache.TryRemove(key, out val);
            }, null, Timeout.Infinite, 0);
            timers[current] = key;
            // A period of 0 makes this a one-shot timer; a dueTime of 0 fires almost at once.
            current.Change(dueTime * 1000, 0);
        }

        public void RemoveToken(string key)
        {
            string val;
            // A missing key is ignored, since TryRemove just returns false.
            driveTokenCache.TryRemove(key, out val);
        }

        /// <summary>
        /// Logs in with the user name and password hash and hands back the "userToken" value of the
        /// response, which GetDriveToken caches as the drive token. It returns false, after
        /// logging, when the response is null, lacks that key, or the request fails.
        /// </summary>
        private bool TryGetUserToken(DriveConfiguration driveConfiguration, out string token)
        {
            var identity = driveConfiguration.Identity;

            var client = new RestAsyncExecuter<Dictionary<string, string>>(driveConfiguration.IdentityResourceUrl);
            var userName = identity.UserName;

            var body = new Dictionary<string, string>();
            body.Add("username", userName);
            body.Add("pwdhash", identity.PwdHash);
            // The handlers below write these captured locals, and they are read after ExecuteSynch
            // returns.
            var isSuccess = false;
            string returnToken = null;

            AsyncRequestExecuter<Dictionary<string, string>> asyncRequestExecuter =
                new AsyncRequestExecuter<Dictionary<string, string>>();

            asyncRequestExecuter.ConfigureRequest(client.ExecutePostTask<Dictionary<string, string>>(body))
                .UseResponseHander(new Action<Dictionary<string, string>>((res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, userName + " get user token fail, res is empty!",
                            new StackTrace().ToString());
                        return;
                    }
                    // A failed TryGetValue leaves returnToken null, and the error path never sets
                    // it, so token is null whenever false is returned.
                    if (!res.TryGetValue("userToken", out returnToken))
                    {
                        LogHelper.ExceptionLog(LOG_NAME, userName + " get user token fail, res not contain \"userToken\" key.!",
                            new StackTrace().ToString());
                        return;
                    }
                    isSuccess = true;
                })
                ).Error(
                    new Action<IRestResponse<Dictionary<string, string>>>((response) =>
                    {
                        var errorMessage = new StringBuilder();
                        if (response.ErrorException != null)
                            errorMessage.AppendLine(response.ErrorException.ToString());
                        errorMessage.Append(response.Content);
                        // The log entry combines the exception text, when present, with the raw
                        // response body.
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, userName+" get user token error.", errorMessage.ToString());
                    })
                ).ExecuteSynch(true);

            token = returnToken;
            return isSuccess;
        }
    }
}
