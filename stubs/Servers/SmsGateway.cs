// Stand-in for the SMS gateways (setting link_net_ref is this server's address plus the gateway's
// path and "?"). Each accepted message is recorded, one per mobile; GET /stub/messages lists them.
//   /jxt  吉信通  id, pwd, to, content (GB2312)                   answer "000/<id>", or the error code
//   /kyt  快易通  the same parameters and answer
//   /jn   久宁    sn, pwd, mobile, content (UTF-8), rrid, ...      answer <string>rrid or id</string>, or the error code
//   /ssdj 三三得玖 username=id:user, password, to, content (GB2312) answer "OK:<id>" or "ERROR:<reason>"
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

namespace OutsideServers
{
    public class SmsGateway
    {
        private readonly List<SmsMessage> _messages = new List<SmsMessage>();
        private long _lastId = DateTime.Now.Ticks / 10000;

        public Reply Handle(HttpListenerContext context, string body)
        {
            string path = context.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            string raw = context.Request.RawUrl;
            string query = raw.Contains('?') ? raw.Substring(raw.IndexOf('?') + 1) : string.Empty;
            lock (_messages)
            {
                switch (path)
                {
                    case "/jxt":
                        return Jixintong("吉信通", HttpUtility.ParseQueryString(query, Encoding.GetEncoding("GB18030")));
                    case "/kyt":
                        return Jixintong("快易通", HttpUtility.ParseQueryString(query, Encoding.GetEncoding("GB18030")));
                    case "/jn":
                        return Jiuning(HttpUtility.ParseQueryString(query, Encoding.UTF8));
                    case "/ssdj":
                        return Sansandejiu(HttpUtility.ParseQueryString(query, Encoding.GetEncoding("GB18030")));
                    case "/stub/messages":
                        return new Reply(200, "application/json", JsonSerializer.Serialize(_messages));
                    default:
                        return new Reply(404, "text/plain", "not found");
                }
            }
        }

        private Reply Jixintong(string gateway, NameValueCollection q)
        {
            string code = "000";
            string[] mobiles = Split(q["to"]);
            if (Empty(q["id"]) || Empty(q["pwd"]) || mobiles.Length == 0 || Empty(q["content"]))
                code = "-4";
            else if (mobiles.Any(m => !IsMobile(m)))
                code = "-5";
            else if (mobiles.Length > 100)
                code = "-10";
            if (code != "000")
                return Text(code);
            return Text("000/" + Record(gateway, q["id"], mobiles, q["content"], null));
        }

        private Reply Jiuning(NameValueCollection q)
        {
            string rrid = q["rrid"] ?? string.Empty;
            string[] mobiles = Split(q["mobile"]);
            string result = null;
            if (Empty(q["sn"]))
                result = "-601";
            else if (Empty(q["pwd"]))
                result = "-603";
            else if (mobiles.Length == 0)
                result = "-604";
            else if (Empty(q["content"]))
                result = "-605";
            else if (rrid.Length > 18)
                result = "-609";
            else if (rrid.Length > 0 && !rrid.All(char.IsDigit))
                result = "-610";
            if (result == null)
                result = Record("久宁短信", q["sn"], mobiles, q["content"], rrid.Length > 0 ? rrid : null);
            return new Reply(200, "text/xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">"
                + System.Security.SecurityElement.Escape(result) + "</string>");
        }

        private Reply Sansandejiu(NameValueCollection q)
        {
            string[] mobiles = Split(q["to"]);
            string username = q["username"] ?? string.Empty;
            if (username.IndexOf(':') <= 0 || username.EndsWith(":") || Empty(q["password"]))
                return Text("ERROR:用户名或密码错误");
            if (mobiles.Length == 0 || mobiles.Any(m => !IsMobile(m)))
                return Text("ERROR:手机号码错误");
            if (Empty(q["content"]))
                return Text("ERROR:短信内容为空");
            return Text("OK:" + Record("三三得玖", username, mobiles, q["content"], null));
        }

        /// <summary>
        /// Unlike a real gateway, nothing is delivered: each mobile gets an in-memory entry sharing
        /// one id, plus a console line, and the list is lost when the process ends.
        /// </summary>
        private string Record(string gateway, string account, string[] mobiles, string content, string id)
        {
            id = id ?? (++_lastId).ToString();
            foreach (string mobile in mobiles)
            {
                _messages.Add(new SmsMessage { Id = id, Gateway = gateway, Account = account, Mobile = mobile, Content = content, Time = DateTime.Now });
                Console.WriteLine("SMS {0} {1} -> {2}: {3}", gateway, account, mobile, content);
            }
            return id;
        }

        private static string[] Split(string mobiles)
        {
            return (mobiles ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(m => m.Trim()).ToArray();
        }

        private static bool IsMobile(string mobile)
        {
            return Regex.IsMatch(mobile, @"^1\d{10}$");
        }

        private static bool Empty(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        private static Reply Text(string text)
        {
            return new Reply(200, "text/plain", text);
        }
    }

    public class SmsMessage
    {
        public string Id { get; set; }
        public string Gateway { get; set; }
        public string Account { get; set; }
        public string Mobile { get; set; }
        public string Content { get; set; }
        public DateTime Time { get; set; }
    }
}
