/*
 * Copies the login state in an ApplicationContext into a new UserSession and writes a log entry of
 * it with both tokens blanked. It then binary-serializes the session and writes it through a
 * MappedFileClient as a 32-bit length followed by that many bytes. The parameterless overload
 * writes under the fixed key "scp_session". The other overload first sets the static
 * UserSession.SessionKey and then writes under the key it was given, so sessions with different
 * keys can exist side by side. Logging restores the tokens before it returns, so the serialized
 * bytes still carry both tokens.
 */
using System;

namespace LANTAVO.Desktop.Core
{
    using Core.Session;
    using Common;
    using Core.Communication;
    using Core.Communication.SharedMemory;

    public static class ApplicationContextExtension
    {        
        /// <summary>
        /// Stores the session under "scp_session", which is also the key
        /// ScreenshotManager.StartScreenshot passes to the screenshot tool by default.
        /// </summary>
        public static void PersistUserSession(this ApplicationContext context)
        {
            var session = new UserSession();
            var userId = context.UserId;
            session.UserId = userId;
            session.AccessToken = context.AccessToken;
            session.Language = context.Language;
            session.ConnectArea = context.ConnectArea;
            session.IsXP = context.IsXP;
            // A blank current user id keeps the last-login id already in the context; any other id
            // becomes the last login. For example, UserId "" keeps the context value, while UserId
            // "u1" sets "u1".
            session.LastLoginUserId = string.IsNullOrWhiteSpace(userId) ? context.LastLoginUserId : userId;
            session.ServiceRegion = context.ServiceRegion;
            session.TimeZone = context.TimeZone;
            session.Eid = context.Eid;
            session.Sid = context.Sid;
            session.Token = context.Token;
            session.IsWin8Later = context.IsWin8Later;
            session.IsDotNet46Later = context.IsDotNet46Later;
            session.UserSid = context.UserSid;
            // Without basic user info, the name, nickname, phone and mail fields keep their
            // defaults instead of throwing.
            if (context.UserBasicInfo != null)
            {
                session.UserName = context.UserBasicInfo.UserName;
                session.UserNickName = context.UserBasicInfo.NickName;
                session.UserCellPhone = context.UserBasicInfo.Cellphone;
                session.UserMail = context.UserBasicInfo.Mail;
                session.UserCellPhoneTw = context.UserBasicInfo.CellphoneTw;
            }
            if (context.CustomerBasicInfo != null)
            {
                session.IsOutOfDate = context.CustomerBasicInfo.IsOutOfDate;
                session.ServiceCode = context.CustomerBasicInfo.CustomerServiceCode;
                session.CustomerBasicInfo = context.CustomerBasicInfo;
            }
            //log user information
            LogUserSession(session);
            var sessionData = session.BinarySerializeObject<UserSession>();
            using (var mfc = new MappedFileClient("scp_session"))
            {
                // The length goes first so a reader knows how many serialized bytes follow it.
                mfc.WriteInt32(sessionData.Length);
                mfc.WriteBytes(sessionData, sessionData.Length);
            }
        }

        public static void PersistUserSession(this ApplicationContext context,string sessionKey)
        {
            // The static key is set before anything else, so it matches the key this call writes
            // under.
            UserSession.SessionKey = sessionKey;

            var session = new UserSession();
            var userId = context.UserId;
            session.UserId = userId;
            session.AccessToken = context.AccessToken;
            session.Language = context.Language;
            session.ConnectArea = context.ConnectArea;
            session.IsXP = context.IsXP;
            session.LastLoginUserId = string.IsNullOrWhiteSpace(userId) ? context.LastLoginUserId : userId;
            session.ServiceRegion = context.ServiceRegion;
            session.TimeZone = context.TimeZone;
            session.Eid = context.Eid;
            session.Sid = context.Sid;
            session.Token = context.Token;
            session.IsWin8Later = context.IsWin8Later;
            session.IsDotNet46Later = context.IsDotNet46Later;
            session.UserSid = context.UserSid;
            if (context.UserBasicInfo != null)
            {
                session.UserName = context.UserBasicInfo.UserName;
                session.UserNickName = context.UserBasicInfo.NickName;
                session.UserCellPhone = context.UserBasicInfo.Cellphone;
                session.UserCellPhoneTw = context.UserBasicInfo.CellphoneTw;
                session.UserMail = context.UserBasicInfo.Mail;
            }
            if (context.CustomerBasicInfo != null)
            {
                session.CustomerBasicInfo = context.CustomerBasicInfo;
                session.IsOutOfDate = context.CustomerBasicInfo.IsOutOfDate;
                session.ServiceCode = context.CustomerBasicInfo.CustomerServiceCode;
            }

            LogUserSession(session);
            var sessionData = session.BinarySerializeObject<UserSession>();
            using (var mfc = new MappedFileClient(sessionKey))
            {
                mfc.WriteInt32(sessionData.Length);
                mfc.WriteBytes(sessionData, sessionData.Length);
            }
        }

        private static void LogUserSession(UserSession session)
        {
            // Saves both tokens and clears them so the JSON log line leaves them out. It then puts
            // them back, because the caller serializes this same object right afterwards.
            var accessToken = session.AccessToken;
            var token = session.Token;
            session.AccessToken = null;
            session.Token = null;
            LogHelper.OperationLog("User", JsonHelper.SerializeObject(session, true, false, "yyyy-MM-dd HH:mm:ss"));
            session.AccessToken = accessToken;
            session.Token = token;
        }
    }
}
