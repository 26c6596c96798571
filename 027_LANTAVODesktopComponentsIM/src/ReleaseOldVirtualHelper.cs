/*
 * Stores the customer's open virtual chats as an XML list in the data folder and asks the server
 * to release them on a later start. Add and Remove rewrite the file under one lock, replacing or
 * dropping entries by session id. CheckAndReleaseOldVirtual calls the server for each stored entry
 * and keeps only those not confirmed. The file is the only state, and an empty list deletes it.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Keeps the customer's open virtual chats in the data folder, so that after a crash or restart the
    /// next start releases them on the server (customer/crash) before a new chat is applied for.
    /// </summary>
    public static class ReleaseOldVirtualHelper
    {
        private const string FILE_NAME = "ReleaseOldVirtualChat.xml";

        /// <summary>
        /// Serializes every read-modify-write of the file, so concurrent adds and removes in this
        /// process do not overwrite each other.
        /// </summary>
        private static readonly object _lock = new object();

        private static string FilePath
        {
            get { return Path.Combine(new FolderService().GetDataFolder(), FILE_NAME); }
        }

        /// <summary>
        /// Records an open virtual chat (replacing one with the same session id).
        /// </summary>
        public static void AddReleaseOldVirtualChatData(ReleaseOldVirtualChatData data)
        {
            lock (_lock)
            {
                var list = Read();
                // Removing first keeps one entry per session id; adding session "a" twice leaves
                // one entry with the later data.
                list.RemoveAll(d => d.SessionId == data.SessionId);
                list.Add(data);
                Write(list);
            }
        }

        /// <summary>
        /// The chat of this session ended normally: it needs no release.
        /// </summary>
        public static void RemoveReleaseOldVirtualChatData(string sessionId)
        {
            lock (_lock)
            {
                var list = Read();
                // RemoveAll returns the number removed; when nothing matched, the file is not
                // rewritten.
                if (list.RemoveAll(d => d.SessionId == sessionId) > 0)
                {
                    Write(list);
                }
            }
        }

        /// <summary>
        /// Releases every chat left open by an earlier run; those the server accepted are forgotten.
        /// </summary>
        public static void CheckAndReleaseOldVirtual()
        {
            lock (_lock)
            {
                var list = Read();
                if (list.Count == 0)
                {
                    // An empty store needs no service call or token.
                    return;
                }
                ITextCustomerService service = new TextCustomerService();
                string token = ChatConst.CurrentUser.AccessToken;
                // Loops over a copy, because confirmed entries are removed from list inside the
                // loop.
                foreach (var data in list.ToList())
                {
                    try
                    {
                        var task = service.ReleaseOldVirtualChat(data.VirtualId, data.ImRecordId, data.SessionId, token);
                        // Waits at most 5 seconds per chat; a call still running then is not
                        // RanToCompletion, so response stays null and the entry is kept.
                        task.Wait(5000);
                        var response = task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion ? task.Result : null;
                        // Only Data.Code equal to Constants.STR_200 counts as released; any other
                        // result or an exception keeps the entry for the next check.
                        if (response != null && response.Data != null && response.Data.Code == Constants.STR_200)
                        {
                            list.Remove(data);
                        }
                        else
                        {
                            LogHelper.OperationLog("Chat", "release old virtual chat fail, applyId:" + data.SessionId);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog("Chat", "release old virtual chat error, applyId:" + data.SessionId, ex);
                    }
                }
                // Saves the entries still open, or deletes the file when all were released.
                Write(list);
            }
        }

        private static List<ReleaseOldVirtualChatData> Read()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return new List<ReleaseOldVirtualChatData>();
            }
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (List<ReleaseOldVirtualChatData>)new XmlSerializer(typeof(List<ReleaseOldVirtualChatData>)).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Chat", "read old virtual chat data error.", ex);
                // An unreadable file is logged and treated as empty, so the next Write replaces
                // it.
                return new List<ReleaseOldVirtualChatData>();
            }
        }

        private static void Write(List<ReleaseOldVirtualChatData> list)
        {
            string path = FilePath;
            if (list.Count == 0)
            {
                // File.Delete does nothing when the file is already absent.
                File.Delete(path);
                return;
            }
            // File.Create truncates any existing file, so it holds exactly this list.
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(List<ReleaseOldVirtualChatData>)).Serialize(stream, list);
            }
        }
    }
}
