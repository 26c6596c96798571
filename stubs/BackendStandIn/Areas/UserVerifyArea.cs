// Stand-in for the REST backend: verify codes (user service /userverify, /SendVerifyCode...) and the
// picture code of the auth service (/authservice/account/...). A code "sent" by mail or SMS is kept
// in the table "verifyCodes" (requestId, account, mode, scene, code, userId), where a test reads it as
// the user would from the mail box or phone; Verify accepts the code of that request (code
// VERIFY_FAIL 6 otherwise). A picture code is kept in "captchas" (sid, code, expireTime) and drawn as
// a PNG; the phone code behind it is only sent for the right picture code. Sends for an existing
// account refuse an unknown one with User_Not_Found (10) and a missing mail or phone with
// UserMail_Empty (12) / UserPhone_Empty (13).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class UserVerifyArea : IArea
    {
        public const string Codes = "verifyCodes";
        private const string Captchas = "captchas";

        private static readonly Random Random = new Random();

        public void Register(BackendServer server)
        {
            // SendMailVerifyCode: query lang, scene; the body is the mail address as plain text (registration).
            server.Post("/userservice/api/userverify/mail", r => Send(r, r.BodyText.Trim(), "m", null));

            // SendPhoneVerifyCode: query lang, scene; the body is the phone number as plain text.
            server.Post("/userservice/SendPhoneVerifyCode", r => Send(r, r.BodyText.Trim(), "p", r.Store.FindUser(r.BodyText.Trim())));

            // SendVerifyCode (mode "p" / otherwise): JSON VerifyMessageRequest, Data = the user's phone or mail.
            server.Post("/userservice/SendVerifyCode", r => SendToUser(r, r.Value("Data"), "p"));
            server.Post("/userservice/api/userverify/send", r => SendToUser(r, r.Value("Data"), r.Value("VerifyMode") == "p" ? "p" : "m"));

            // SendVerifyCode0: JSON VerifyMessageRequest, UserName = the account the code goes to.
            server.Post("/userservice/SendVerifyCode0", r => SendToUser(r, r.Value("UserName"), r.Value("VerifyMode") == "p" ? "p" : "m"));

            // SendVerifyCodeByMail / SendVerifyCodeForCN: JSON VerifyMessageRequest, Data = the account; the code goes to its mail.
            server.Post("/userservice/api/userverify/sendmail", r => SendToUser(r, r.Value("Data"), "m"));
            server.Post("/userservice/api/userverify/sendmailforcn", r => SendToUser(r, r.Value("Data"), "m"));

            // CheckActiveAccountByCellPhoneForCN: query phoneNumber; the user with that phone (userId, data = phone).
            server.Post("/userservice/api/userverify/checkactiveaccountforcn", r =>
            {
                var user = r.Store.FindUser(r.Q("phoneNumber"));
                if (user == null) return Reply.Fail("10", "user not found");
                return Reply.Ok(new JObject { ["userId"] = user.UserId }, user.Cellphone);
            });

            // Verify: query scene; JSON VerifyRequest (RequestId, VerifyCode, VerifyMode, Account).
            server.Post("/userservice/api/userverify/Verify", r =>
            {
                string requestId = r.Value("RequestId"), code = r.Value("VerifyCode"), account = r.Value("Account");
                var row = r.Store.Table(Codes).Where(x => RecordTable.Text(x, "requestId") == requestId && RecordTable.Text(x, "code") == code
                    && (RecordTable.Text(x, "requestId") != RecordTable.Text(x, "scene") || string.Equals(RecordTable.Text(x, "account"), account, StringComparison.OrdinalIgnoreCase))).LastOrDefault();
                if (row == null) return Reply.Fail("6", "verify code error");
                row["verified"] = true;
                return Reply.Ok(null, RecordTable.Text(row, "userId"));
            });

            // getImageVerifyCode: query scene; ResponseBaseV2 data {sid, image (Base64 PNG), expireTime}.
            server.Get("/authservice/account/captcha/image", r =>
            {
                var code = NewCode(4);
                var expireTime = DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss");
                var sid = r.Store.NextId();
                r.Store.Table(Captchas).Add(new JObject { ["sid"] = sid, ["code"] = code, ["scene"] = r.Q("scene"), ["expireTime"] = expireTime });
                return BackendResponse.Json(new JObject
                {
                    ["code"] = "0",
                    ["data"] = new JObject { ["sid"] = sid, ["image"] = Convert.ToBase64String(DrawCode(code)), ["expireTime"] = expireTime }
                });
            });

            // sendPhoneVerifyCode_image: query phone, sid, code (the picture code), scene. The phone
            // code's request id is the scene, as the client then verifies it.
            server.Get("/authservice/account/sendPhoneVerifyCode/v2", r =>
            {
                var captcha = r.Store.Table(Captchas).Find(r.Q("sid"), "sid");
                if (captcha == null || !string.Equals(RecordTable.Text(captcha, "code"), r.Q("code"), StringComparison.OrdinalIgnoreCase)
                    || string.CompareOrdinal(RecordTable.Text(captcha, "expireTime"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) < 0)
                    return Reply.Fail("6", "picture code error");
                r.Store.Table(Captchas).Remove(captcha);
                Keep(r, r.Q("phone"), "p", null, r.Q("scene"));
                return Reply.Ok();
            });
        }

        /// <summary>Sends a code to the user with that user name, mail or phone, by mail ("m") or phone ("p").</summary>
        private static BackendResponse SendToUser(BackendRequest r, string account, string mode)
        {
            var user = r.Store.FindUser(account);
            if (user == null) return Reply.Fail("10", "user not found");
            var to = mode == "p" ? user.Cellphone : user.Mail;
            if (string.IsNullOrEmpty(to)) return Reply.Fail(mode == "p" ? "13" : "12", mode == "p" ? "phone empty" : "mail empty");
            return Send(r, to, mode, user);
        }

        private static BackendResponse Send(BackendRequest r, string to, string mode, UserRecord user)
        {
            if (string.IsNullOrEmpty(to)) return Reply.Fail("5", "no receiver");
            var row = Keep(r, to, mode, user, Guid.NewGuid().ToString("N"));
            return Reply.Ok(new JObject { ["requestId"] = row["requestId"], ["userId"] = user == null ? null : user.UserId }, user == null ? null : to);
        }

        private static JObject Keep(BackendRequest r, string to, string mode, UserRecord user, string requestId)
        {
            return r.Store.Table(Codes).Add(new JObject
            {
                ["requestId"] = requestId,
                ["account"] = to,
                ["mode"] = mode,
                ["scene"] = r.Q("scene"),
                ["code"] = NewCode(6),
                ["userId"] = user == null ? null : user.UserId,
                ["sendTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
        }

        private static string NewCode(int digits)
        {
            lock (Random) return string.Concat(Enumerable.Range(0, digits).Select(i => Random.Next(10).ToString()));
        }

        /// <summary>The digits 0-9 as 3x5 pixel masks, row by row from the top.</summary>
        private static readonly int[] Glyphs = { 0x7B6F, 0x2C97, 0x73E7, 0x73CF, 0x5BC9, 0x79CF, 0x79EF, 0x7249, 0x7BEF, 0x7BCF };

        /// <summary>The code drawn in black on white, 4 pixels to a font pixel, as a grey-scale PNG.</summary>
        private static byte[] DrawCode(string code)
        {
            const int scale = 4;
            int width = (code.Length * 4 + 1) * scale, height = 7 * scale;
            var raw = new byte[(width + 1) * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int gx = x / scale - 1, gy = y / scale - 1, digit = gx / 4, col = gx % 4;
                    bool ink = gx >= 0 && digit < code.Length && col < 3 && gy >= 0 && gy < 5
                        && (Glyphs[code[digit] - '0'] >> (14 - gy * 3 - col) & 1) == 1;
                    raw[y * (width + 1) + 1 + x] = ink ? (byte)0 : (byte)255;
                }
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                Chunk(png, "IHDR", new byte[] { 0, 0, (byte)(width >> 8), (byte)width, 0, 0, (byte)(height >> 8), (byte)height, 8, 0, 0, 0, 0 });
                using (var zlib = new MemoryStream())
                {
                    zlib.WriteByte(0x78);
                    zlib.WriteByte(0x01);
                    using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true)) deflate.Write(raw, 0, raw.Length);
                    uint a = 1, b = 0;
                    foreach (var v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
                    var adler = (b << 16) | a;
                    zlib.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
                    Chunk(png, "IDAT", zlib.ToArray());
                }
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var v in body)
            {
                crc ^= v;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            crc ^= 0xFFFFFFFF;
            var len = data.Length;
            png.Write(new[] { (byte)(len >> 24), (byte)(len >> 16), (byte)(len >> 8), (byte)len }, 0, 4);
            png.Write(body, 0, body.Length);
            png.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
        }
    }
}
