// Stand-in for the REST backend: helpers the areas share for the client's reply envelopes
// (ResponseBase: code "0" = success, errMsg, data, timestamp, status) and for finding the caller.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SCP.Encryption;

namespace BackendStandIn
{
    public static class Reply
    {
        /// <summary>A ResponseBase envelope with code "0"; fields are added at its top level.</summary>
        public static BackendResponse Ok(JObject fields = null, string data = null)
        {
            return Envelope("0", null, fields, data);
        }

        /// <summary>A ResponseBase envelope with an error code (HTTP 200, as the backend answers business errors).</summary>
        public static BackendResponse Fail(string code, string errMsg, JObject fields = null, string data = null)
        {
            return Envelope(code, errMsg, fields, data);
        }

        /// <summary>
        /// The answer to a call whose token is unknown or revoked: HTTP 200 with status "401",
        /// which the client's ResponseErrorHelper reports as an expired authorization.
        /// </summary>
        public static BackendResponse Unauthorized()
        {
            return Envelope("-100", "token invalid", new JObject { ["status"] = "401", ["error"] = "Unauthorized" }, null);
        }

        public static BackendResponse Envelope(string code, string errMsg, JObject fields, string data)
        {
            var body = new JObject
            {
                ["code"] = code,
                ["errMsg"] = errMsg ?? string.Empty,
                ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
            };
            if (data != null) body["data"] = data;
            if (fields != null)
            {
                foreach (var p in fields.Properties()) body[p.Name] = p.Value;
            }
            return BackendResponse.Json(body);
        }

        /// <summary>The token the client sent: query or form "token"/"accessToken", or a "token" header.</summary>
        public static string Token(BackendRequest request)
        {
            return new[] { request.Q("token"), request.Q("accessToken"), request.Header("token") }
                .FirstOrDefault(t => !string.IsNullOrEmpty(t))
                ?? (request.Form.ContainsKey("accessToken") ? request.Form["accessToken"] : request.Form.ContainsKey("token") ? request.Form["token"] : null);
        }

        /// <summary>The user of the token the client sent, or null.</summary>
        public static UserRecord Caller(BackendRequest request)
        {
            return request.Store.UserByToken(Token(request));
        }

        /// <summary>
        /// Whether what the client sent for a password matches the stored one. The client sends it
        /// AES-encrypted (the encryption library), often over an MD5 hex hash or Base64 of the
        /// text, or sometimes plain; each of those forms is accepted.
        /// </summary>
        public static bool PasswordMatches(UserRecord user, string sent)
        {
            if (user == null || sent == null) return false;
            var candidates = new[] { sent, TryDecrypt(sent) }.Where(c => c != null).ToList();
            var password = user.Password ?? string.Empty;
            return candidates.Any(c => c == password
                || string.Equals(c, Md5Hex(password), StringComparison.OrdinalIgnoreCase)
                || c == Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)));
        }

        public static string TryDecrypt(string text)
        {
            try { return AESHelper.Decryption_AES(text); }
            catch (Exception) { return null; }
        }

        public static string Md5Hex(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>A page of rows: page counted from 0 unless firstPage says 1.</summary>
        public static System.Collections.Generic.List<T> Page<T>(System.Collections.Generic.IEnumerable<T> rows, string page, string size, int firstPage = 0)
        {
            int p, s;
            if (!int.TryParse(size, out s) || s <= 0) return rows.ToList();
            if (!int.TryParse(page, out p)) p = firstPage;
            return rows.Skip(Math.Max(0, p - firstPage) * s).Take(s).ToList();
        }
    }
}
