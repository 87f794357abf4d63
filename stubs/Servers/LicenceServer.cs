// Stand-in for the licence server (软加密2.0) at {DB_HOST}:15150/check/lsv2. It holds no licence
// and signs nothing: every request is refused, so no licence check passes.
using System.Net;
using System.Text.Json.Nodes;

namespace OutsideServers
{
    public static class LicenceServer
    {
        public static Reply Handle(HttpListenerContext context, string body)
        {
            if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath.TrimEnd('/') != "/check/lsv2")
                return new Reply(404, "text/plain", "not found");
            // Request<Default>: {"Version":..., "Data":{"Content": AES text of a LicenseRequest}}
            string message;
            try
            {
                message = JsonNode.Parse(body)?["Data"]?["Content"] == null
                    ? "请求格式错误" : "本机没有许可，拒绝请求";
            }
            catch (System.Text.Json.JsonException)
            {
                message = "请求格式错误";
            }
            // Response<DataContent>; Code 1 = LockOperResultCode.Failure, with nothing to decrypt or verify.
            var response = new JsonObject
            {
                ["Code"] = 1,
                ["Message"] = message,
                ["Version"] = "1.0.0",
                ["Data"] = new JsonObject { ["Content"] = "", ["Sign"] = "" }
            };
            return new Reply(200, "application/json", response.ToJsonString());
        }
    }
}
