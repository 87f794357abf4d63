using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    /// <summary>Calls of the GARRITIX services through the program's handler, as operator 1001 at a login branch.</summary>
    internal static class Garritix
    {
        public static JObject Call(WebHostFixture web, string service, string method, JObject args, string branch = "G901")
        {
            string answer;
            HttpStatusCode status = web.Post("api/GARRITIX/" + service + "/" + method, args.ToString(), out answer, "1001", branch);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        public static JObject SaveArgs(JObject master, JArray lines, JArray updated, string branch)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = updated,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = branch, ["branchName"] = "", ["err"] = ""
            };
        }

        public static JObject ApproveArgs(JObject master, JArray lines, string branch)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = branch, ["branchName"] = "", ["err"] = ""
            };
        }

        public static JObject Line(decimal qty, decimal flowId = 0, string item = "G900001", decimal price = 10)
        {
            return new JObject { ["flow_id"] = flowId, ["item_no"] = item, ["real_qty"] = qty, ["price"] = price, ["sub_amt"] = price * qty, ["large_qty"] = qty / 6 };
        }
    }
}
