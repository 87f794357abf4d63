/*
 * Wraps the stock-sheet screen calls of one service for one branch, both fixed at construction, so
 * a test builds it once and then saves, approves, reads, deletes or imports sheets through it.
 * Every helper builds the JSON body the screen would send and goes through Call, which posts to
 * api/Stm/<service>/<method> as operator 1001 of that branch. Call fails the test on any status
 * other than 200, putting the server's answer in the message, and returns the parsed answer.
 */
using System.IO;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Stm
{
    /// <summary>The calls of the stock sheets' screens through the program's handler, as the operator 1001 of the given branch.</summary>
    public sealed class StmSheetCalls
    {
        private readonly WebHostFixture _web;
        private readonly string _service;
        private readonly string _branch;

        public StmSheetCalls(WebHostFixture web, string service, string branch)
        {
            _web = web;
            _service = service;
            _branch = branch;
        }

        public JObject Call(string method, JObject args)
        {
            string answer;
            // The operator and branch go to Post apart from the body, which is sent as the
            // serialized args.
            HttpStatusCode status = _web.Post("api/Stm/" + _service + "/" + method, args.ToString(), out answer, "1001", _branch);
            Assert.True(status == HttpStatusCode.OK, _service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Lines added, deleted or updated since the last save are optional. When left out, they
        /// are sent as JSON nulls rather than dropped from the body.
        /// </summary>
        public JObject Save(JObject master, JArray lines, JArray added = null, JArray deleted = null, JArray updated = null)
        {
            return Call("SaveSheet", new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = added, ["deletedDetDTOs"] = deleted, ["updatedDetDTOs"] = updated,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = _branch, ["branchName"] = "Stm", ["err"] = ""
            });
        }

        public JObject Approve(JObject master, JToken lines)
        {
            return Call("ApproveSheet", new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["operId"] = "1001", ["operName"] = "admin",
                ["branchNo"] = _branch, ["branchName"] = "Stm", ["err"] = ""
            });
        }

        public JArray Details(string sheetNo)
        {
            // Reads only the first page of 50 lines. The cast throws if the answer's result is not
            // an array.
            return (JArray)Call("GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 50, ["sort"] = null, ["asc"] = true })["result"];
        }

        public JObject Delete(string sheetNo)
        {
            return Call("DeleteSheet", new JObject { ["sheetNo"] = sheetNo, ["operId"] = "1001", ["branchNo"] = _branch, ["err"] = "" });
        }

        /// <summary>Imports a tab-separated text file of item codes and quantities (with a header) through GetImportData.</summary>
        public JArray Import(string stockNo, string text, JObject queryParams = null)
        {
            // The file name holds the service, so each import for that service overwrites the same
            // temp file.
            string file = Path.Combine(Path.GetTempPath(), "stm-import-" + _service + ".txt");
            File.WriteAllText(file, text);
            try
            {
                // The maps send the text's "code" and "qty" columns to item_no and real_qty, so
                // the text's header must name those two columns. Without queryParams, the stock
                // room doubles as the branch number.
                return (JArray)Call("GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["dest"] = "item_no", ["source"] = "code" }, new JObject { ["dest"] = "real_qty", ["source"] = "qty" }),
                    ["stockNo"] = stockNo, ["dicQueryParams"] = queryParams ?? new JObject { ["branchNo"] = stockNo },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = _branch, ["serverMapPath"] = Path.GetTempPath()
                })["result"];
            }
            finally
            {
                // Runs even when Call's assertion fails, so no temp file is left behind.
                File.Delete(file);
            }
        }
    }
}
