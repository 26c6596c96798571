// Stand-in for the REST backend: the in-memory data it answers from. Nothing is preset: a test
// seeds what the real backend's administrators would have set up (users, products, regions,
// announcements) through these methods, and everything else is created by the calls it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace BackendStandIn
{
    public class UserRecord
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>Plain text; logins compare it with what the client sends (AES, MD5 or plain).</summary>
        public string Password { get; set; }
        public string NickName { get; set; }
        public string Mail { get; set; }
        public string Cellphone { get; set; }
        public string ServiceCode { get; set; }
        public string CustomerCode { get; set; }
        public string ServiceRegion { get; set; }
        public string Language { get; set; }
        public long Sid { get; set; }
        public long Eid { get; set; }
        public List<string> Roles { get; set; }
        /// <summary>Any further fields an area keeps for the user.</summary>
        public JObject Extra { get; set; }
    }

    /// <summary>A named list of JSON records (thread-safe); each record gets a numeric "id" when it has none.</summary>
    public class RecordTable
    {
        private readonly List<JObject> _rows = new List<JObject>();
        private readonly BackendStore _store;

        internal RecordTable(BackendStore store) { _store = store; }

        public JObject Add(JObject row)
        {
            lock (_rows)
            {
                if (row["id"] == null) row["id"] = _store.NextId();
                _rows.Add(row);
            }
            return row;
        }

        public List<JObject> All()
        {
            lock (_rows) return _rows.ToList();
        }

        public List<JObject> Where(Func<JObject, bool> predicate)
        {
            lock (_rows) return _rows.Where(predicate).ToList();
        }

        /// <summary>The record whose field (default "id") equals value as text, or null.</summary>
        public JObject Find(string value, string field = "id")
        {
            lock (_rows) return _rows.FirstOrDefault(r => string.Equals(Text(r, field), value, StringComparison.OrdinalIgnoreCase));
        }

        public bool Remove(JObject row)
        {
            lock (_rows) return _rows.Remove(row);
        }

        public int Count { get { lock (_rows) return _rows.Count; } }

        /// <summary>A field as text (case-insensitive name), null when absent or null.</summary>
        public static string Text(JObject row, string field)
        {
            var t = row.GetValue(field, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    public class BackendStore
    {
        private long _nextId = 1000;
        private readonly List<UserRecord> _users = new List<UserRecord>();
        private readonly Dictionary<string, UserRecord> _tokens = new Dictionary<string, UserRecord>(StringComparer.Ordinal);
        private readonly Dictionary<string, RecordTable> _tables = new Dictionary<string, RecordTable>(StringComparer.OrdinalIgnoreCase);

        public long NextId() { return Interlocked.Increment(ref _nextId); }

        /// <summary>The table of that name, created empty on first use. Areas keep their data here.</summary>
        public RecordTable Table(string name)
        {
            lock (_tables)
            {
                RecordTable table;
                if (!_tables.TryGetValue(name, out table)) _tables[name] = table = new RecordTable(this);
                return table;
            }
        }

        #region users and tokens
        public UserRecord AddUser(string userName, string password, string serviceCode = null)
        {
            var id = NextId();
            var user = new UserRecord
            {
                UserId = "u" + id,
                UserName = userName,
                Password = password,
                NickName = userName,
                ServiceCode = serviceCode,
                CustomerCode = serviceCode,
                ServiceRegion = "CN",
                Sid = id,
                Eid = id,
                Roles = new List<string>(),
                Extra = new JObject()
            };
            lock (_users) _users.Add(user);
            return user;
        }

        public List<UserRecord> Users { get { lock (_users) return _users.ToList(); } }

        /// <summary>The user whose user name, mail or cellphone is the given text (case-insensitive).</summary>
        public UserRecord FindUser(string nameMailOrPhone)
        {
            if (string.IsNullOrEmpty(nameMailOrPhone)) return null;
            lock (_users) return _users.FirstOrDefault(u => Same(u.UserName, nameMailOrPhone) || Same(u.Mail, nameMailOrPhone) || Same(u.Cellphone, nameMailOrPhone));
        }

        public UserRecord FindUserById(string userId)
        {
            if (string.IsNullOrEmpty(userId)) return null;
            lock (_users) return _users.FirstOrDefault(u => Same(u.UserId, userId));
        }

        public string IssueToken(UserRecord user)
        {
            var token = Guid.NewGuid().ToString("N");
            lock (_tokens) _tokens[token] = user;
            return token;
        }

        /// <summary>The user a token was issued to, or null for an unknown or revoked token.</summary>
        public UserRecord UserByToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return null;
            lock (_tokens)
            {
                UserRecord user;
                return _tokens.TryGetValue(token, out user) ? user : null;
            }
        }

        public bool RevokeToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return false;
            lock (_tokens) return _tokens.Remove(token);
        }
        #endregion

        #region reference data a test seeds
        /// <summary>A product the customer with that service code has (table "products").</summary>
        public JObject AddProduct(string serviceCode, string productCode, string productCategory)
        {
            return Table("products").Add(new JObject { ["serviceCode"] = serviceCode, ["productCode"] = productCode, ["productCategory"] = productCategory });
        }

        /// <summary>A service region offered to users (table "serviceRegions").</summary>
        public JObject AddServiceRegion(string region, string displayName, bool isDefault = false)
        {
            return Table("serviceRegions").Add(new JObject { ["region"] = region, ["regionDisplayName"] = displayName, ["displayLanguageKey"] = displayName, ["isDefault"] = isDefault });
        }

        /// <summary>A language offered to users (table "languages").</summary>
        public JObject AddLanguage(string language, string displayName, bool isDefault = false)
        {
            return Table("languages").Add(new JObject { ["language"] = language, ["displayName"] = displayName, ["isDefault"] = isDefault });
        }

        /// <summary>
        /// A published announcement (table "announcements"). productCode "all" reaches every
        /// product; annMessageType is the client's AnnMessageType number (1 System, 2 Product, ...).
        /// </summary>
        public JObject AddAnnouncement(string title, string content, string productCode = "all", int annMessageType = 1, string serviceRegion = null)
        {
            return Table("announcements").Add(new JObject
            {
                ["title"] = title,
                ["content"] = content,
                ["productCode"] = productCode,
                ["annMessageType"] = annMessageType,
                ["serviceRegion"] = serviceRegion,
                ["senderTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["loseEffectTime"] = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd HH:mm:ss")
            });
        }
        #endregion

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
