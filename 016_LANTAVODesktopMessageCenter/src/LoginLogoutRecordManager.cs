/*
 * Tracks which user is logged in on which device, reports logins and logouts to a server, and
 * keeps unconfirmed records in an XML file in the data folder. AddLoginRecord stores a record in a
 * concurrent dictionary keyed by user and device. It rewrites the file from the whole dictionary
 * and then uploads the login in the background. RemoveLoginRecord uploads a logout for a stored
 * record. Only a reply with code "0" removes the entry, and the file is then rewritten, or deleted
 * once the dictionary is empty. UploadLogoutData reads a file left by an earlier run, loads it
 * into the dictionary and sends a logout for each record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using System.IO;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System.Collections.Concurrent;
using Zentelix.EsClient.Appilication;

namespace LANTAVO.Desktop.MessageCenter
{
    public class LoginLogoutRecordManager
    {
        /// <summary>
        /// Shared by every call. It supplies the timestamp stamped on each new login record.
        /// </summary>
        private static Desktop.RestfulService.EsCloudDateTimeService _esCloudDateTimeService;

        private static object _lockerObject;

        /// <summary>
        /// Created on first read of Instance; the constructor is private, so Instance is the only
        /// way to get one.
        /// </summary>
        private static LoginLogoutRecordManager _instance;

        /// <summary>
        /// Holds each record whose logout the server has not yet accepted, keyed as built by
        /// GetKey. The XML file is always rewritten from the full contents of this dictionary.
        /// </summary>
        private ConcurrentDictionary<string, LoginLogoutRecord> _loginRecordData = new ConcurrentDictionary<string, LoginLogoutRecord>();

        private IUserLoginLogoutService _userLoginLogoutSrv;
        private const String LOGINLOGOUTRECORDDATA = "LoginLogoutRecordData.xml";
        private const string LOG_NAME = "LoginLogoutRecordManager";

        /// <summary>
        /// Creates the lock object before Instance can be read, so the lock in the getter never
        /// sees null.
        /// </summary>
        static LoginLogoutRecordManager()
        {
            _lockerObject = new object();
            _esCloudDateTimeService = Desktop.RestfulService.EsCloudDateTimeService.Instence();

        }
        private LoginLogoutRecordManager()
        {
           
        }

        /// <summary>
        /// The first null check skips the lock once the instance exists. The second check, made
        /// inside the lock, stops a thread that waited on the lock from making a second instance.
        /// </summary>
        public static LoginLogoutRecordManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockerObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new LoginLogoutRecordManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private IUserLoginLogoutService UserLoginLogoutSrv
        {
            get
            {
                if (_userLoginLogoutSrv == null)
                {
                    _userLoginLogoutSrv = new UserLoginLogoutService();
                }
                return _userLoginLogoutSrv;
            }
        }
        private IFolderService _folderSrv;
        private string _xmlFullname;
        private IFolderService FolderSrv
        {
            get {
                if (_folderSrv == null) {
                    _folderSrv = new FolderService();
                }
                return _folderSrv; 
            }
        }
        /// <summary>
        /// Built once from the data folder and the file name, then reused for as long as it is not
        /// blank.
        /// </summary>
        private string XmlFullname
        {
            get {
                if (string.IsNullOrWhiteSpace(_xmlFullname))
                {
                    _xmlFullname = Path.Combine(FolderSrv.GetDataFolder(), LOGINLOGOUTRECORDDATA);
                }
                return _xmlFullname; 
            }
        }

        /// <summary>
        /// Ignores blank user ids and ids that start with "fake_" in any letter case. TryAdd fails
        /// when the key is already present, so a second login for the same user and device keeps
        /// the first record and neither writes the file nor uploads anything.
        /// </summary>
        public void AddLoginRecord(String userId, String deviceId)
        {
            if (string.IsNullOrWhiteSpace(userId)||userId.StartsWith("fake_",StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // The time comes from the cloud time service and is stored as text in the form
            // yyyy-MM-dd HH:mm:ss.fff, with milliseconds.
            LoginLogoutRecord record = new LoginLogoutRecord(userId, deviceId, ToDateTimeString(_esCloudDateTimeService.Now));
            string key = GetKey(userId, deviceId);
            if (this._loginRecordData.TryAdd(key, record))
            {
                // The file is written before the upload starts, so the record is on disk even if
                // the upload never finishes.
                WriteLoginLogoutRecordData(key);
                UploadLoginRecord(record, key);
            }
        }


        private string ToDateTimeString(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }


        /// <summary>
        /// For example, user "u1" on device "d7" gives the key "u1-d7".
        /// </summary>
        private string GetKey(string userId, string deviceId)
        {
            return userId + "-" + deviceId;
        }

        /// <summary>
        /// isAsync picks how the logout request is run; see UploadLogoutRecord. If no login record
        /// exists for this user and device, nothing is sent.
        /// </summary>
        public void RemoveLoginRecord(String userId, String deviceId, bool isAsync = true)
        {
            if (string.IsNullOrWhiteSpace(userId) || userId.StartsWith("fake_", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            LoginLogoutRecord record;
            string key = GetKey(userId, deviceId);
            if (this._loginRecordData.TryGetValue(key, out record))
            {
                UploadLogoutRecord(record, key, isAsync);
            }
        }

        /// <summary>
        /// Runs in the background. Each failure is only logged, and the record stays in the
        /// dictionary and the file either way.
        /// </summary>
        private void UploadLoginRecord(LoginLogoutRecord record, string key)
        {          
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(
                    UserLoginLogoutSrv.UserLoginRecord(record.UserId,
                        record.DeviceId,
                        record.RecordTime,
                        UserSession.Current.AccessToken)
                )
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, key+" upload login record fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }
                    var code = res.Code;
                    // Only the code "0" counts as success. Any other code is logged together with
                    // the server's ErrMsg.
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, key+" upload login record fail, code is " + code, res.ErrMsg);
                        return;
                    }                    


                })
                .Error(response =>
                {
                    string errormsg;
                    // Uses the general error text that ResponseErrorHelper can parse. When it
                    // cannot parse one, the raw error message and exception text are joined
                    // instead.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out errormsg))
                    {
                        errormsg = response.ErrorMessage + response.ErrorException;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, key+" upload login record error.", errormsg);
                })
                .Execute();
        }

        /// <summary>
        /// Sends the record's stored RecordTime, which is the time taken when the login was added.
        /// The request timeout comes from ApiWaitMillisecond in the system config. SetRetryHandler
        /// gets 2 and a function that rebuilds the same request, reading the session's current
        /// access token again.
        /// </summary>
        private void UploadLogoutRecord(LoginLogoutRecord record, string key, bool isAsync=true)
        {
            // The service and ids are copied into locals so that the first request and the retry
            // function are built from the same values.
            var srv = UserLoginLogoutSrv;
            var userId = record.UserId;
            var deviceId = record.DeviceId;
            var exe =  new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(
                    srv.UserLogoutRecord(userId,
                       deviceId,
                        record.RecordTime,
                        UserSession.Current.AccessToken)
                )
                .SetRequestTimeOut(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond)
                .SetRetryHandler(2,()=>
                {
                   return srv.UserLogoutRecord(userId,
                       deviceId,
                        record.RecordTime,
                        UserSession.Current.AccessToken);
                })
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, key+" upload logout record fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }
                    var code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, key+" upload logout record fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    // The record is removed only after the server accepts the logout. The file is
                    // then rewritten from what remains, which deletes it when nothing is left.
                    if (this._loginRecordData.TryRemove(key,out record))
                    {
                        WriteLoginLogoutRecordData(key);
                    }


                })
                .Error(response =>
                {
                    string errormsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out errormsg))
                    {
                        errormsg = response.ErrorMessage + response.ErrorException;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, key+" upload logout record error.", errormsg);
                });

            // When isAsync is true the request runs through Execute; when it is false it runs
            // through ExecuteSynch(true).
            if (isAsync)
            {
                exe.Execute();
            }
            else
            {
                exe.ExecuteSynch(true);
            }
        }

        /// <summary>
        /// Writes every record in the dictionary, not just the one for key; key is used only in the
        /// log text. The data folder is created if it is missing.
        /// </summary>
        private void WriteLoginLogoutRecordData(String key)
        {
            String datafolder = FolderSrv.GetDataFolder();

            if (!Directory.Exists(datafolder))
            {
                Directory.CreateDirectory(datafolder);
            }

            String filename = Path.Combine(datafolder, LOGINLOGOUTRECORDDATA);
            // An empty dictionary means nothing is pending, so the file is deleted instead of
            // being written as an empty list.
            if (this._loginRecordData.Count == 0)
            {
                File.Delete(filename);
                return;
            }
            try
            {
                var data = this._loginRecordData.Values.ToList();
                if (File.Exists(filename))
                {
                    // Clears attributes such as read-only so WriteAllText can overwrite the file.
                    File.SetAttributes(filename, FileAttributes.Normal);
                }
                File.WriteAllText(filename, SerializationUtils.XmlSerialize(data));
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, key+ " write login record to file fail."+ filename, ex);
            }
        }

        /// <summary>
        /// Meant for records left by an earlier run. Each record is uploaded in the background, and
        /// each success handler removes its entry and rewrites the file.
        /// </summary>
        public void UploadLogoutData()
        {
            String filename = this.XmlFullname;
            if (!File.Exists(filename))
            {
                return;
            }
            List<LoginLogoutRecord> datas = null;
            int n = 0;
            try
            {
                datas = SerializationUtils.XmlDeserializeFromFile<List<LoginLogoutRecord>>(filename);
                // n is set inside the condition. A null or empty list deletes the file and stops.
                if (datas == null ||(n = datas.Count )== 0)
                {
                    File.SetAttributes(filename, FileAttributes.Normal);
                    File.Delete(filename);
                    return;
                }
                // The records go into the dictionary first, so each success handler's TryRemove
                // finds its key and the file shrinks as logouts are confirmed.
                this.LoadToDic(datas);
                // Walks the list from the last record to the first and skips null entries.
                for (int i = n - 1; i >= 0; i--)
                {
                    var record = datas[i];
                    if (record == null)
                    {
                        continue;
                    }
                    var key = this.GetKey(record.UserId, record.DeviceId);
                    this.UploadLogoutRecord(record, key,true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "UploadLogoutData error!"+filename, ex);
            }
        }

        /// <summary>
        /// Null records are skipped. When two records share a key, the first one added is kept.
        /// </summary>
        private void LoadToDic(List<LoginLogoutRecord> datas)
        {
            foreach (var record in datas)
            {
                if (record==null)
                {
                    continue;
                }
                this._loginRecordData.TryAdd(GetKey(record.UserId, record.DeviceId), record);
            }
        }
    }
}
