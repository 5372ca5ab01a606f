// Stand-in for the bid platform's HTTP API (see Program.cs): login by SMS code or by name, password
// and verify code, the user's sections and their detail, bidders' plaintext files, update info and
// the installer download.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Server
    {
        readonly PlatformData _data;
        readonly int _port;
        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentDictionary<string, User> _tokens = new ConcurrentDictionary<string, User>();
        readonly ConcurrentDictionary<string, string> _smsCodes = new ConcurrentDictionary<string, string>();
        readonly ConcurrentDictionary<string, bool> _verifyCodes = new ConcurrentDictionary<string, bool>();
        readonly CaShare _caShare;

        public Server(PlatformData data, int port)
        {
            _data = data;
            _port = port;
            _caShare = new CaShare(data);
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Run()
        {
            _listener.Start();
            while (true)
            {
                var context = _listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath;
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                if (path == "/CAShare/Components") Reply(context, _caShare.Handle(context.Request, body));
                else if (path == "/CAShare/scan") Reply(context, _caShare.Scan(context.Request.QueryString["tid"], context.Request.QueryString["status"]));
                else if (path.StartsWith("/files/")) Download(context, path);
                else Reply(context, Api(context.Request, path, body));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        }

        static object Ok(object data) => new { code = 0, msg = "成功", data };

        static object Fail(string msg) => new { code = 1, msg, data = (object)null };

        object Api(HttpListenerRequest request, string path, string body)
        {
            var json = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            switch (path)
            {
                case "/api/sms/send":
                {
                    var user = _data.users.FirstOrDefault(u => u.phone == (string)json["phone"]);
                    if (user == null) return Fail("手机号未注册");
                    var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                    _smsCodes[user.phone] = code;
                    Console.WriteLine($"SMS to {user.phone}: {code}");
                    return Ok("短信已发送");
                }
                case "/api/sms/outbox":
                    return _smsCodes.TryGetValue(request.QueryString["phone"] ?? "", out var sent) ? Ok(sent) : Fail("没有短信");
                case "/api/login/sms":
                {
                    var phone = (string)json["phone"];
                    if (!_smsCodes.TryGetValue(phone ?? "", out var code) || code != (string)json["verifyCode"]) return Fail("验证码错误");
                    _smsCodes.TryRemove(phone, out _);
                    return Login(_data.users.First(u => u.phone == phone));
                }
                case "/api/verifycode":
                {
                    var code = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
                    _verifyCodes[code] = true;
                    return Ok(code);
                }
                case "/api/login/name":
                {
                    if (!_verifyCodes.TryRemove((string)json["verifyCode"] ?? "", out _)) return Fail("验证码错误");
                    var user = _data.users.FirstOrDefault(u => u.name == (string)json["name"] && u.password == (string)json["password"]);
                    return user == null ? Fail("用户名或密码错误") : Login(user);
                }
                case "/api/update":
                {
                    var u = _data.update;
                    return Ok(new { u.notice, u.version, u.updateType, u.updateAt, u.forceStatus, downloadUrl = $"{BaseUrl}/files/{u.installer}" });
                }
            }
            var userOf = User(request);
            if (userOf == null) return Fail("请先登录");
            if (path == "/api/sections")
                return Ok(_data.sections.Where(s => userOf.sections.Contains(s.sectionId)).Select(s => new { s.sectionId, s.sectionName, s.sectionCode }));
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var section = parts.Length >= 3 && parts[1] == "sections" ? _data.sections.FirstOrDefault(s => s.sectionId == Uri.UnescapeDataString(parts[2])) : null;
            if (section == null || !userOf.sections.Contains(section.sectionId)) return Fail("标段不存在");
            if (parts.Length == 3)
                return Ok(new
                {
                    section.sectionId, section.sectionName, section.sectionCode, section.projectId, section.projectName, section.projectCode,
                    section.needEncrypt, section.encryptAlgorithm, section.maxFileSize, section.toubuaohanFileSize,
                    bidder = new { name = userOf.orgName, creditCode = userOf.orgCode, userType = "02" },
                    section.chants, section.files, section.reviewItems,
                });
            if (parts.Length == 4 && parts[3] == "bidders")
                return Ok(new
                {
                    section.sectionName, section.sectionCode,
                    bidderFileInfoList = section.bidders.Select(b => new
                    {
                        b.bidderName, b.bidderLicenseNumber, b.anonymityBidCode,
                        plainFileUrl = $"{BaseUrl}/files/{section.sectionId}/{b.bidderLicenseNumber}.tar",
                    }),
                });
            return Fail("接口不存在");
        }

        string BaseUrl => $"http://127.0.0.1:{_port}";

        object Login(User user)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = user;
            return Ok(new { token });
        }

        User User(HttpListenerRequest request)
        {
            var auth = request.Headers["Authorization"] ?? "";
            return auth.StartsWith("Bearer ") && _tokens.TryGetValue(auth.Substring(7), out var user) ? user : null;
        }

        /// <summary>/files/{installer}, or /files/{sectionId}/{license}.tar: the bidder's 投标文件.xml and the files it lists.</summary>
        void Download(HttpListenerContext context, string path)
        {
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            byte[] bytes = null;
            if (parts.Length == 2 && parts[1] == _data.update.installer)
                bytes = Encoding.UTF8.GetBytes("installer " + _data.update.version);
            if (parts.Length == 3)
            {
                var bidder = _data.sections.FirstOrDefault(s => s.sectionId == parts[1])?.bidders
                    .FirstOrDefault(b => b.bidderLicenseNumber + ".tar" == parts[2]);
                if (bidder != null) bytes = BidderTar(bidder);
            }
            if (bytes == null)
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static byte[] BidderTar(Bidder bidder)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><项目信息><唱标信息>");
            foreach (var c in bidder.chants)
                xml.Append($"<唱标 字段名称=\"{Escape(c["fieldName"])}\" 字段ID=\"{Escape(c["fieldId"])}\" 字段类型=\"{Escape(c["fieldType"])}\" 字段描述=\"{Escape(c["fieldDesc"])}\"/>");
            xml.Append("</唱标信息><文件列表>");
            var no = 1;
            foreach (var f in bidder.files)
                xml.Append($"<文件 文件类型=\"投标文件\" 文件ID=\"{Escape(f.fileId)}\" 序号=\"{no++}\" 评审类型=\"{Escape(f.secrecyType)}\" 文件名称=\"{Escape(f.name)}\" 文件路径=\"{Escape(f.name)}\" 文件大小=\"{Encoding.UTF8.GetByteCount(f.content)}\" 签章状态=\"已签章\"/>");
            xml.Append("</文件列表></项目信息>");
            using var output = new MemoryStream();
            using (var writer = new TarWriter(output, leaveOpen: true))
            {
                Add(writer, "投标文件.xml", xml.ToString());
                foreach (var f in bidder.files.Where(f => !f.missing)) Add(writer, f.name, f.content);
            }
            return output.ToArray();
        }

        static string Escape(string value) => SecurityElement.Escape(value ?? "");

        static void Add(TarWriter writer, string name, string content)
            => writer.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(content)) });

        static void Reply(HttpListenerContext context, object reply)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
