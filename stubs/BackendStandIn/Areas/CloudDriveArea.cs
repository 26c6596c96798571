// Stand-in for the REST backend: the cloud-drive record service (/clouddrive) and the document
// server whose address that service hands out (this server's own loopback address, /api/dmc/v1).
// The record service keeps the file records the client registers (table "cloudFiles") and gives
// each user an account on the document server (table "docAccounts"). The document server logs
// those accounts in (table "docTokens"), keeps the bytes it is sent, in one POST or in segments
// (table "docFiles" for the file, the bytes beside it), and serves them back whole or by range.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using SCP.Encryption;

namespace BackendStandIn.Areas
{
    public class CloudDriveArea : IArea
    {
        private const string Api = "/clouddrive";
        private const string Dmc = "/api/dmc/v1";
        private const string UserTokenHeader = "fentetor-middleware-auth-user";
        private const string ApiArgHeader = "fentetor-middleware-drive-arg";
        /// <summary>Seconds a document-server login stays valid in the client's cache.</summary>
        private const int TokenDueTime = 3600;

        /// <summary>The bytes of each stored document, by file id, kept with the store they belong to.</summary>
        private readonly ConditionalWeakTable<BackendStore, ConcurrentDictionary<string, MemoryStream>> _contents = new ConditionalWeakTable<BackendStore, ConcurrentDictionary<string, MemoryStream>>();

        private ConcurrentDictionary<string, MemoryStream> Contents(BackendStore store)
        {
            return _contents.GetValue(store, s => new ConcurrentDictionary<string, MemoryStream>());
        }

        public void Register(BackendServer server)
        {
            server.Get(Api + "/server/getServerConf", ServerConf);
            server.Post(Api + "/file/addFile", AddFile);
            server.Post(Api + "/file/updateFile", UpdateFile);
            server.Delete(Api + "/file/deleteFile", DeleteFile);
            server.Get(Api + "/file/checkFileIsExist", CheckFileIsExist);
            server.Get(Api + "/file/getFiles", r => ListFiles(r, f => true, true));
            server.Get(Api + "/file/getFilesByType", r => ListFiles(r, f => OfType(f, r.Q("fileType")), false));
            server.Get(Api + "/file/getUnuploadFiles", r => ListFiles(r, f => !IsComplete(f), false));
            server.Get(Api + "/file/getUnuploadFilesByToUser", r => ListFiles(r, f => !IsComplete(f) && RecordTable.Text(f, "toUserId") == r.Q("toUserId"), false));
            server.Get(Api + "/file/getFilesCount", r => Reply.Ok(data: UserFiles(r).Count.ToString()));

            server.Post(Dmc + "/auth/login", Login);
            server.Post(Dmc + "/buckets/{bucket}/files", UploadWhole);
            server.Post(Dmc + "/buckets/{bucket}/files/segment", StartSegments);
            server.Post(Dmc + "/buckets/{bucket}/files/{fileId}/{from}/{to}/{total}", UploadSegment);
            server.Get(Dmc + "/buckets/{bucket}/files/{fileId}/status", r => Stored(r, (row, data) => BackendResponse.Json(Status(row, data))));
            server.Get(Dmc + "/buckets/{bucket}/files/{fileId}", r => Stored(r, (row, data) => BackendResponse.Bytes(Slice(data, 0, long.MaxValue))));
            server.Get(Dmc + "/buckets/{bucket}/files/{fileId}/{begin}/{count}", r => Stored(r, (row, data) => BackendResponse.Bytes(Slice(data, long.Parse(r.Route("begin")), long.Parse(r.Route("count"))))));
            server.Delete(Dmc + "/buckets/{bucket}/files/{fileId}", r => Stored(r, (row, data) =>
            {
                MemoryStream removed;
                Contents(r.Store).TryRemove(r.Route("fileId"), out removed);
                r.Store.Table("docFiles").Remove(row);
                return BackendResponse.Json(true);
            }));
        }

        #region record service
        /// <summary>The document server of the caller: address, account (encrypted when asked), bucket.</summary>
        private BackendResponse ServerConf(BackendRequest r)
        {
            var user = Reply.Caller(r);
            if (user == null) return Reply.Unauthorized();
            var account = AccountOf(r.Store, user);
            bool encrypt = string.Equals(r.Q("encrypt"), "true", StringComparison.OrdinalIgnoreCase);
            var password = RecordTable.Text(account, "password");
            var pwdHash = RecordTable.Text(account, "pwdHash");
            return Reply.Ok(new JObject
            {
                ["docServer"] = new JObject
                {
                    ["documentServerUrl"] = r.Server.BaseAddress,
                    ["userName"] = RecordTable.Text(account, "userName"),
                    ["password"] = encrypt ? AESHelper.Encryption_AES(password) : password,
                    ["pwdHash"] = encrypt ? AESHelper.Encryption_AES(pwdHash) : pwdHash,
                    ["bucket"] = RecordTable.Text(account, "bucket"),
                    ["tokenDueTime"] = TokenDueTime
                }
            });
        }

        /// <summary>The user's document-server account, created with a bucket of its own on first use.</summary>
        private JObject AccountOf(BackendStore store, UserRecord user)
        {
            var accounts = store.Table("docAccounts");
            lock (accounts)
            {
                var account = accounts.Find(user.UserId, "userId");
                if (account != null) return account;
                var password = Guid.NewGuid().ToString("N");
                return accounts.Add(new JObject
                {
                    ["userId"] = user.UserId,
                    ["userName"] = "doc-" + Guid.NewGuid().ToString("N").Substring(0, 12),
                    ["password"] = password,
                    ["pwdHash"] = Reply.Md5Hex(password),
                    ["bucket"] = "bucket-" + user.UserId
                });
            }
        }

        private BackendResponse AddFile(BackendRequest r)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var row = r.Json as JObject;
            if (row == null) return Reply.Fail("404", "no file record");
            foreach (var id in row.Properties().Where(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase)).ToList()) id.Remove();
            r.Store.Table("cloudFiles").Add(row);
            return Reply.Ok(data: RecordTable.Text(row, "id"));
        }

        private BackendResponse UpdateFile(BackendRequest r)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var sent = r.Json as JObject;
            var row = sent == null ? null : r.Store.Table("cloudFiles").Find(RecordTable.Text(sent, "id"));
            if (row == null) return Reply.Fail("404", "file record not found");
            lock (row)
            {
                foreach (var p in sent.Properties().Where(p => !string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase)))
                    row[p.Name] = p.Value.DeepClone();
            }
            return Reply.Ok(data: "true");
        }

        private BackendResponse DeleteFile(BackendRequest r)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var table = r.Store.Table("cloudFiles");
            var row = table.Find(r.Q("cloudFileId"));
            if (row == null) return Reply.Fail("404", "file record not found");
            return Reply.Ok(data: table.Remove(row) ? "true" : "false");
        }

        /// <summary>Whether a completed upload with the same content (MD5) is already stored; if so, its record.</summary>
        private BackendResponse CheckFileIsExist(BackendRequest r)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var md5 = r.Q("fileMd5");
            var row = r.Store.Table("cloudFiles").Where(f => IsComplete(f)
                && string.Equals(RecordTable.Text(f, "md5"), md5, StringComparison.OrdinalIgnoreCase)
                && IsStoredWhole(r.Store, RecordTable.Text(f, "fileId"))).FirstOrDefault();
            if (row == null) return Reply.Ok(data: "false");
            return Reply.Ok(new JObject { ["fileMetadata"] = row.DeepClone() }, "true");
        }

        /// <summary>The caller's files matching the filter, newest first; a page when paged.</summary>
        private BackendResponse ListFiles(BackendRequest r, Func<JObject, bool> filter, bool paged)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var rows = UserFiles(r).Where(filter).OrderByDescending(f => long.Parse(RecordTable.Text(f, "id")));
            var list = paged ? Reply.Page(rows, r.Q("pageIndex"), r.Q("size"), 1) : rows.ToList();
            return Reply.Ok(new JObject { ["cloudFiles"] = new JArray(list.Select(f => f.DeepClone())) });
        }

        /// <summary>The files the user of the query's userId sent or received.</summary>
        private static System.Collections.Generic.List<JObject> UserFiles(BackendRequest r)
        {
            var userId = r.Q("userId");
            return r.Store.Table("cloudFiles").Where(f => RecordTable.Text(f, "fromUserId") == userId || RecordTable.Text(f, "toUserId") == userId);
        }

        private static bool IsComplete(JObject file)
        {
            return RecordTable.Text(file, "status") == "Complete";
        }

        /// <summary>fileType as the client's FileType name or number (File 0, Image 1, All 2).</summary>
        private static bool OfType(JObject file, string fileType)
        {
            var names = new[] { "File", "Image", "All" };
            int n;
            var name = int.TryParse(fileType, out n) && n >= 0 && n < names.Length ? names[n] : fileType;
            return string.Equals(name, "All", StringComparison.OrdinalIgnoreCase)
                || string.Equals(RecordTable.Text(file, "fileType"), name, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsStoredWhole(BackendStore store, string fileId)
        {
            MemoryStream data;
            var row = string.IsNullOrEmpty(fileId) ? null : store.Table("docFiles").Find(fileId, "fileId");
            return row != null && Contents(store).TryGetValue(fileId, out data) && data.Length == (long)row["size"];
        }
        #endregion

        #region document server
        /// <summary>Body {username, pwdhash}: a known account gets a user token; anything else 401.</summary>
        private static BackendResponse Login(BackendRequest r)
        {
            var userName = r.Value("username");
            var pwdHash = r.Value("pwdhash");
            var account = r.Store.Table("docAccounts").Find(userName, "userName");
            if (account == null || string.IsNullOrEmpty(pwdHash) || RecordTable.Text(account, "pwdHash") != pwdHash)
                return BackendResponse.Json(new JObject { ["error"] = "InvalidUser" }, 401);
            var token = Guid.NewGuid().ToString("N");
            r.Store.Table("docTokens").Add(new JObject { ["token"] = token, ["userName"] = userName });
            return BackendResponse.Json(new JObject { ["userToken"] = token });
        }

        /// <summary>The logged-in account of the request when it owns the bucket of the URL; else the refusal.</summary>
        private static BackendResponse Refusal(BackendRequest r)
        {
            var login = r.Store.Table("docTokens").Find(r.Header(UserTokenHeader) ?? string.Empty, "token");
            var account = login == null ? null : r.Store.Table("docAccounts").Find(RecordTable.Text(login, "userName"), "userName");
            if (account == null) return BackendResponse.Json(new JObject { ["error"] = "InvalidToken" }, 401);
            if (RecordTable.Text(account, "bucket") != r.Route("bucket")) return BackendResponse.Json(new JObject { ["error"] = "InsufficientPermissions" }, 403);
            return null;
        }

        /// <summary>One POST: the header carries the file's description (URL-encoded JSON), the body its bytes.</summary>
        private BackendResponse UploadWhole(BackendRequest r)
        {
            var refusal = Refusal(r);
            if (refusal != null) return refusal;
            var arg = r.Header(ApiArgHeader);
            var info = string.IsNullOrEmpty(arg) ? new JObject() : JObject.Parse(Uri.UnescapeDataString(arg.Replace('+', ' ')));
            var row = NewStoredFile(r, info, r.Body.LongLength);
            Contents(r.Store)[RecordTable.Text(row, "fileId")] = new MemoryStream(r.Body, 0, r.Body.Length, true, true);
            return BackendResponse.Json(Describe(row));
        }

        /// <summary>Opens a segmented upload for the file described in the JSON body.</summary>
        private BackendResponse StartSegments(BackendRequest r)
        {
            var refusal = Refusal(r);
            if (refusal != null) return refusal;
            var info = r.Json as JObject ?? new JObject();
            var row = NewStoredFile(r, info, info["size"] == null ? 0 : (long)info["size"]);
            Contents(r.Store)[RecordTable.Text(row, "fileId")] = new MemoryStream();
            return BackendResponse.Json(Describe(row));
        }

        /// <summary>Bytes from..to (inclusive) of a segmented upload; each segment starts at or before the bytes held.</summary>
        private BackendResponse UploadSegment(BackendRequest r)
        {
            return Stored(r, (row, data) =>
            {
                long from = long.Parse(r.Route("from")), to = long.Parse(r.Route("to")), total = long.Parse(r.Route("total"));
                if (to - from + 1 != r.Body.LongLength || total != (long)row["size"] || to >= total)
                    return BackendResponse.Status(400, "segment does not match its range");
                lock (data)
                {
                    if (from > data.Length) return BackendResponse.Status(400, "segment leaves a gap");
                    data.Position = from;
                    data.Write(r.Body, 0, r.Body.Length);
                }
                return BackendResponse.Json(Status(row, data));
            });
        }

        private JObject NewStoredFile(BackendRequest r, JObject info, long size)
        {
            return r.Store.Table("docFiles").Add(new JObject
            {
                ["fileId"] = Guid.NewGuid().ToString("N"),
                ["bucket"] = r.Route("bucket"),
                ["fileName"] = info["fileName"],
                ["displayName"] = info["displayName"],
                ["size"] = size
            });
        }

        private static JObject Describe(JObject row)
        {
            return new JObject
            {
                ["id"] = row["fileId"],
                ["fileId"] = row["fileId"],
                ["fileName"] = row["fileName"],
                ["displayName"] = row["displayName"],
                ["size"] = row["size"]
            };
        }

        private static JObject Status(JObject row, MemoryStream data)
        {
            lock (data) return new JObject { ["completedBytes"] = data.Length, ["totalBytes"] = row["size"] };
        }

        /// <summary>Runs the action on a stored file of the URL's bucket for a logged-in owner; 404 for an unknown file.</summary>
        private BackendResponse Stored(BackendRequest r, Func<JObject, MemoryStream, BackendResponse> action)
        {
            var refusal = Refusal(r);
            if (refusal != null) return refusal;
            var fileId = r.Route("fileId");
            var row = r.Store.Table("docFiles").Find(fileId, "fileId");
            MemoryStream data;
            if (row == null || RecordTable.Text(row, "bucket") != r.Route("bucket") || !Contents(r.Store).TryGetValue(fileId, out data))
                return BackendResponse.Status(404, "no such file");
            return action(row, data);
        }

        private static byte[] Slice(MemoryStream data, long begin, long count)
        {
            lock (data)
            {
                var length = data.Length;
                begin = Math.Min(Math.Max(0, begin), length);
                count = Math.Min(count, length - begin);
                var result = new byte[count];
                Buffer.BlockCopy(data.GetBuffer(), (int)begin, result, 0, (int)count);
                return result;
            }
        }
        #endregion
    }
}
