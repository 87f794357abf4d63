// Stand-in for the WeChat micro-store API (settings wsd_url, evmetor_shop_api_domain, app settings
// StoresApiUrl/StoresTestApiUrl point here). It keeps the campaigns, award counts and prize states
// it is given:
//   POST /OperAtion/C?operation=getawardorderinfo        form shopid=..  -> the shop's campaign (dates as \/Date(ms)\/), {} if none
//   POST /OperAtion/T?operation=UpdateAwardVipNum        DES hex of "shopid\n\nopenid\nid\nawardId\nnum" -> {"ErrorNo":0,...}
//   POST /OperAtion/C?operation=UpdateAwardWinUserState  form orderno, shopid, cashState -> {"errorCode":"0000",...}
//   POST /OperAtion/C?operation=GetAwardWinUser          form shopid -> {"errorCode":"0000","data":[the shop's award winners]},
//                                                        dealtype the cashState that UpdateAwardWinUserState set for the order
//   PUT  /stub/awardorderinfo   a campaign (JSON with shopid, id, ...) as the store's back office would set it
//   PUT  /stub/awardwinuser     an award winner (JSON with shopid, orderno, openid, user_name, win_award_type, ...)
//   GET  /stub/state            everything kept
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

namespace OutsideServers
{
    public class MicroStore
    {
        private readonly string _desKey;
        private readonly Dictionary<string, JsonObject> _campaigns = new Dictionary<string, JsonObject>();
        private readonly List<JsonObject> _awardNums = new List<JsonObject>();
        private readonly Dictionary<string, JsonObject> _winUserStates = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> _winUsers = new Dictionary<string, JsonObject>();

        public MicroStore(string desKey)
        {
            _desKey = desKey;
        }

        public Reply Handle(HttpListenerContext context, string body)
        {
            string path = Regex.Replace(context.Request.Url.AbsolutePath, "/+", "/").TrimEnd('/').ToLowerInvariant();
            string operation = (context.Request.QueryString["operation"] ?? string.Empty).ToLowerInvariant();
            lock (_campaigns)
            {
                if (path == "/operation/c" && operation == "getawardorderinfo")
                    return GetAwardOrderInfo(Parameters(body));
                if (path == "/operation/c" && operation == "updateawardwinuserstate")
                    return UpdateAwardWinUserState(Parameters(body));
                if (path == "/operation/c" && operation == "getawardwinuser")
                    return GetAwardWinUser(Parameters(body));
                if (path == "/stub/awardwinuser" && context.Request.HttpMethod != "GET")
                    return SetWinUser(body);
                if (path == "/operation/t" && operation == "updateawardvipnum")
                    return UpdateAwardVipNum(body);
                if (path == "/stub/awardorderinfo" && context.Request.HttpMethod != "GET")
                    return SetCampaign(body);
                if (path == "/stub/state")
                    return Json(new JsonObject
                    {
                        ["campaigns"] = new JsonArray(_campaigns.Values.Select(c => c.DeepClone()).ToArray()),
                        ["awardNums"] = new JsonArray(_awardNums.Select(a => a.DeepClone()).ToArray()),
                        ["winUserStates"] = new JsonArray(_winUserStates.Values.Select(w => w.DeepClone()).ToArray())
                    }.ToJsonString());
                return new Reply(404, "text/plain", "not found");
            }
        }

        private Reply GetAwardOrderInfo(NameValueCollection p)
        {
            JsonObject campaign;
            if (!_campaigns.TryGetValue(p["shopid"] ?? string.Empty, out campaign))
                return Json("{}");
            var reply = (JsonObject)campaign.DeepClone();
            foreach (string field in new[] { "starttime", "endtime" })
            {
                DateTime time;
                if (reply[field] != null && DateTime.TryParse(reply[field].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out time))
                    reply[field] = "/Date(" + new DateTimeOffset(time).ToUnixTimeMilliseconds() + ")/";
            }
            // The store writes dates the way the old .NET JSON serializers did: "\/Date(ms)\/".
            return Json(reply.ToJsonString().Replace("\"/Date(", "\"\\/Date(").Replace(")/\"", ")\\/\""));
        }

        private Reply UpdateAwardVipNum(string body)
        {
            string text;
            try
            {
                text = DesDecrypt(body.Trim());
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentException)
            {
                return DrawResult(1, "数据解密失败");
            }
            string[] f = text.Split('\n');
            long id, awardId;
            int num;
            if (f.Length != 6 || f[0].Length == 0 || f[2].Length == 0 || !long.TryParse(f[3], out id) || !long.TryParse(f[4], out awardId) || !int.TryParse(f[5], out num))
                return DrawResult(2, "参数错误");
            JsonObject campaign;
            if (!_campaigns.TryGetValue(f[0], out campaign) || campaign["id"]?.ToString() != f[3])
                return DrawResult(3, "抽奖活动不存在");
            _awardNums.Add(new JsonObject { ["shopid"] = f[0], ["openid"] = f[2], ["id"] = id, ["awardId"] = awardId, ["num"] = num, ["time"] = DateTime.Now });
            return DrawResult(0, string.Empty);
        }

        private Reply UpdateAwardWinUserState(NameValueCollection p)
        {
            string[] orders = (p["orderno"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.Trim()).ToArray();
            if (string.IsNullOrWhiteSpace(p["shopid"]) || orders.Length == 0 || string.IsNullOrWhiteSpace(p["cashState"]))
                return Json(new JsonObject { ["errorCode"] = "0001", ["errorMessage"] = "参数错误", ["data"] = null }.ToJsonString());
            foreach (string order in orders)
                _winUserStates[p["shopid"] + "\t" + order] = new JsonObject { ["shopid"] = p["shopid"], ["orderno"] = order, ["cashState"] = p["cashState"], ["time"] = DateTime.Now };
            return Json(new JsonObject { ["errorCode"] = "0000", ["errorMessage"] = "", ["data"] = orders.Length }.ToJsonString());
        }

        private Reply GetAwardWinUser(NameValueCollection p)
        {
            string shopId = p["shopid"];
            if (string.IsNullOrWhiteSpace(shopId))
                return Json(new JsonObject { ["errorCode"] = "0001", ["errorMessage"] = "参数错误", ["data"] = null }.ToJsonString());
            var winners = new JsonArray();
            foreach (JsonObject winner in _winUsers.Values.Where(w => w["shopid"]?.ToString() == shopId))
            {
                var reply = (JsonObject)winner.DeepClone();
                JsonObject state;
                if (_winUserStates.TryGetValue(shopId + "\t" + winner["orderno"], out state))
                    reply["dealtype"] = state["cashState"].ToString();
                winners.Add(reply);
            }
            return Json(new JsonObject { ["errorCode"] = "0000", ["errorMessage"] = "", ["data"] = winners }.ToJsonString());
        }

        private Reply SetWinUser(string body)
        {
            var winner = JsonNode.Parse(body) as JsonObject;
            if (string.IsNullOrEmpty(winner?["shopid"]?.ToString()) || string.IsNullOrEmpty(winner["orderno"]?.ToString()))
                return new Reply(400, "text/plain", "a winner needs shopid and orderno");
            _winUsers[winner["shopid"] + "\t" + winner["orderno"]] = winner;
            return Json(winner.ToJsonString());
        }

        private Reply SetCampaign(string body)
        {
            var campaign = JsonNode.Parse(body) as JsonObject;
            string shopId = campaign?["shopid"]?.ToString();
            if (string.IsNullOrEmpty(shopId))
                return new Reply(400, "text/plain", "a campaign needs shopid");
            _campaigns[shopId] = campaign;
            return Json(campaign.ToJsonString());
        }

        private static NameValueCollection Parameters(string body)
        {
            return HttpUtility.ParseQueryString(body, Encoding.UTF8);
        }

        /// <summary>
        /// The counterpart of the program's EvmetorDES.TEncrypt: DES-CBC, key and IV the first 8
        /// characters of the upper-case MD5 hex of the key text, hex cipher text.
        /// </summary>
        private string DesDecrypt(string hex)
        {
            string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(_desKey)));
            using (DES des = DES.Create())
            {
                des.Key = des.IV = Encoding.ASCII.GetBytes(md5.Substring(0, 8));
                byte[] cipher = Convert.FromHexString(hex);
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Reply DrawResult(int errorNo, string errorInfo)
        {
            return Json(new JsonObject { ["ErrorNo"] = errorNo, ["ErrorInfo"] = errorInfo }.ToJsonString());
        }

        private static Reply Json(string json)
        {
            return new Reply(200, "application/json", json);
        }
    }
}
