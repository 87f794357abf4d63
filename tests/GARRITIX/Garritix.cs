/*
 * Helpers that drive the GARRITIX sheet services over HTTP through the test web host, always as
 * operator 1001. Call posts a JSON body to api/GARRITIX/{service}/{method}, asserts a 200 status
 * and parses the reply. SaveArgs, ApproveArgs and Line build the request bodies and sheet lines.
 * ApprovedDO chains these: it saves a DO sheet from G901 to G902, reads the saved line's flow_id
 * from the database, then approves the sheet with that line.
 */
using System;
using System.IO;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    /// <summary>Calls of the GARRITIX services through the program's handler, as operator 1001 at a login branch.</summary>
    internal static class Garritix
    {
        /// <summary>
        /// The branch defaults to G901. The reply text goes into the assertion message, so a
        /// non-200 answer shows the service's own error.
        /// </summary>
        public static JObject Call(WebHostFixture web, string service, string method, JObject args, string branch = "G901")
        {
            string answer;
            HttpStatusCode status = web.Post("api/GARRITIX/" + service + "/" + method, args.ToString(), out answer, "1001", branch);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// addedDetDTOs and deletedDetDTOs are always sent as null, only the updated lines are
        /// passed through, and err starts empty.
        /// </summary>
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

        /// <summary>A DO sheet of the centre to the store, saved and approved through the DO service; its number.</summary>
        public static string ApprovedDO(WebHostFixture web, decimal qty)
        {
            var master = new JObject { ["branch_no"] = "G901", ["d_branch_no"] = "G902", ["order_man"] = "1001", ["oper_date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
            JObject saved = Call(web, "DOAppService", "SaveSheet", SaveArgs(master, new JArray(Line(qty)), null, "G901"));
            string sheetNo = (string)saved["result"]["sheet_no"];
            master["sheet_no"] = sheetNo;
            // The approve call is sent the line again, this time carrying the flow_id the database
            // gave it at save. That id is looked up by the new sheet number.
            decimal flowId = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_im_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
            JObject approved = Call(web, "DOAppService", "ApproveSheet", ApproveArgs(master, new JArray(Line(qty, flowId)), "G901"));
            Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
            return sheetNo;
        }

        /// <summary>The physical file of a path the site answered ("ExportFiles/x.xls").</summary>
        public static string SiteFile(string sitePath)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "web", "Web.config"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "web", sitePath);
        }

        public static JObject Line(decimal qty, decimal flowId = 0, string item = "G900001", decimal price = 10)
        {
            // sub_amt is price times qty and large_qty is qty / 6. With the defaults, Line(6)
            // gives price 10, sub_amt 60 and large_qty 1.
            return new JObject { ["flow_id"] = flowId, ["item_no"] = item, ["real_qty"] = qty, ["price"] = price, ["sub_amt"] = price * qty, ["large_qty"] = qty / 6 };
        }
    }
}
