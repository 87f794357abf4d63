// The retail sheets through the program's handler: the store income/expense sheet (AO) and the cash hand-in
// sheet (JK) are saved, read back, approved and deleted; an AO sheet whose approval is still running is not
// approved. And the PLUS member plans, which the value-added function vafunc_19 switches on: without it
// the service says the function is off.
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rtm
{
    /// <summary>
    /// The "web" collection hands every test class in it the same WebHostFixture and keeps those
    /// classes from running in parallel with each other. IClassFixture&lt;RtmSeed&gt; makes xUnit
    /// build one RtmSeed before the first test of this class and pass that instance to every test's
    /// constructor.
    /// </summary>
    [Collection("web")]
    public class RtmSheetTests : IClassFixture<RtmSeed>
    {
        /// <summary>
        /// The host that every call in this class posts to, through Call.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// xUnit builds a new instance for each test but passes the same fixture instances into
        /// each one.
        /// </summary>
        public RtmSheetTests(WebHostFixture web, RtmSeed data)
        {
            _web = web;
        }

        /// <summary>
        /// Posts the arguments as JSON text to api/Rtm/{service}/{method} and fails the test,
        /// showing service, method and body, on any status but 200. A business failure still comes
        /// back with 200: the body then has a null "result" and the message in "out.err" (see the
        /// refused approval), so callers check those two fields themselves.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Rtm/" + service + "/" + method, args.ToString(), out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Builds the save envelope the sheet services take. The added, deleted and updated lists
        /// stay empty, so the lines travel only in detDTOs. Operator and branch are fixed to R201,
        /// and err starts empty for the service to fill.
        /// </summary>
        private static JObject Save(JObject master, JArray lines)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = new JArray(), ["deletedDetDTOs"] = new JArray(), ["updatedDetDTOs"] = new JArray(),
                ["operId"] = "R201", ["operName"] = "七七收银员", ["branchNo"] = "R201", ["branchName"] = "七七一店", ["err"] = ""
            };
        }

        /// <summary>
        /// Reads the first page of up to 50 detail lines. sort is null, so the service chooses the
        /// order, and callers sort or look lines up by key before they compare.
        /// </summary>
        private JArray Lines(string service, string sheetNo)
        {
            return (JArray)Call(service, "GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 50, ["sort"] = null, ["asc"] = true })["result"];
        }

        [Fact]
        public void An_income_and_expense_sheet_is_saved_read_back_approved_and_deleted()
        {
            // Rewrites the two IN fee codes the lines refer to, and removes any AO approval
            // project and flow left by an earlier run, so the save and the first reads run with no
            // approval step in place.
            TestDb.Exec(@"DELETE FROM t_bd_base_code WHERE type_no = 'IN' AND code_id LIKE 'R2%';
                          INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('IN', 'R2F1', N'七七水费'), ('IN', 'R2F2', N'七七电费');
                          DELETE FROM t_au_sheet_auditflow WHERE sheet_id = 'AO'; DELETE FROM t_au_project_master WHERE sheet_id = 'AO'");
            var master = new JObject { ["branch_no"] = "R201", ["order_man"] = "R201", ["pay_way"] = "RMB", ["inout_flag"] = -1, ["pay_date"] = "2011-03-08", ["memo"] = "三月水电" };
            // The second line has no memo, so a line without one must save as well.
            var lines = new JArray(new JObject { ["fee_code"] = "R2F1", ["fee_amount"] = 30, ["memo"] = "水" }, new JObject { ["fee_code"] = "R2F2", ["fee_amount"] = 20 });
            JObject saved = Call("AOAppService", "SaveSheet", Save(master, lines));
            // On failure the assertion shows the service's out.err text.
            Assert.True(saved["result"].Type == JTokenType.Object, (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The sheet number starts with the sheet type AO and the branch R201. The service
            // generates the rest.
            Assert.StartsWith("AOR201", sheetNo);
            // 50 is the sum of the line amounts, 30 + 20. The same total must reach sheet_amount
            // in t_fm_cash_master.
            Assert.Equal(50m, (decimal)saved["result"]["sheet_amt"]);
            Assert.Equal(50m, (decimal)TestDb.Scalar("SELECT sheet_amount FROM t_fm_cash_master WHERE sheet_no = @no", "@no", sheetNo));

            JArray back = Lines("AOAppService", sheetNo);
            // The codes are sorted before they are compared because Lines leaves the order to the
            // service.
            Assert.Equal(new[] { "R2F1", "R2F2" }, back.Select(l => (string)l["fee_code"]).OrderBy(c => c).ToArray());
            // The line's dfgdfg field carries the name stored for fee code R2F1 in t_bd_base_code,
            // which shows that GetDetails joins the lines to the base codes.
            Assert.Equal("七七水费", (string)back.Single(l => (string)l["fee_code"] == "R2F1")["dfgdfg"]);

            // While the approval of AO sheets is switched on and its step is not handled, the sheet is not approved.
            TestDb.Exec(@"INSERT INTO t_au_project_master (sheet_id, sheet_name, table_name, is_audited) VALUES ('AO', N'收支单', 't_fm_cash_master', '1');
                          INSERT INTO t_au_sheet_auditflow (au_id, sheet_id, sheet_no, is_audited, is_pass) VALUES (1, 'AO', @no, '0', NULL)", "@no", sheetNo);
            // Approval needs only the sheet number and branch in the master and no lines.
            var approve = new JObject
            {
                ["mstDTO"] = new JObject { ["sheet_no"] = sheetNo, ["branch_no"] = "R201" }, ["detDTOs"] = new JArray(),
                ["operId"] = "R201", ["operName"] = "七七收银员", ["branchNo"] = "R201", ["branchName"] = "七七一店", ["err"] = ""
            };
            // The flow row added above has is_audited '0' and is_pass NULL, so the service refuses
            // the approval.
            JObject refused = Call("AOAppService", "ApproveSheet", approve);
            Assert.Equal(JTokenType.Null, refused["result"].Type);
            // On refusal the result is null and the message sits in out.err, not in an HTTP error.
            Assert.Equal("审批还没完成，不能进行审核！", (string)refused["out"]["err"]);

            // Marking the flow step audited and passed removes the only obstacle, so the same
            // request now goes through.
            TestDb.Exec("UPDATE t_au_sheet_auditflow SET is_audited = '1', is_pass = '1' WHERE sheet_no = @no", "@no", sheetNo);
            JObject approved = Call("AOAppService", "ApproveSheet", approve);
            Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
            // approve_flag '1' marks the master as approved, and confirm_man takes the operId from
            // the envelope.
            Assert.Equal("1", (string)TestDb.Scalar("SELECT approve_flag FROM t_fm_cash_master WHERE sheet_no = @no", "@no", sheetNo));
            Assert.Equal("R201", (string)TestDb.Scalar("SELECT confirm_man FROM t_fm_cash_master WHERE sheet_no = @no", "@no", sheetNo));

            // DeleteSheet takes the sheet number and operator directly rather than the save
            // envelope.
            JObject deleted = Call("AOAppService", "DeleteSheet", new JObject { ["sheetNo"] = sheetNo, ["operId"] = "R201", ["branchNo"] = "R201", ["err"] = "" });
            Assert.True((bool)deleted["result"], (string)deleted["out"]["err"]);
            // After deletion GetDetails answers with an empty array, not an error.
            Assert.Empty(Lines("AOAppService", sheetNo));
            // Removes the approval project and flow this test added, so the other AO test starts
            // with approval off.
            TestDb.Exec("DELETE FROM t_au_sheet_auditflow WHERE sheet_id = 'AO'; DELETE FROM t_au_project_master WHERE sheet_id = 'AO'");
        }

        [Fact]
        public void A_cash_hand_in_sheet_is_saved_read_back_approved_and_deleted()
        {
            var master = new JObject
            {
                ["branch_no"] = "R201", ["selldate"] = "2011-03-07", ["payin_date"] = "2011-03-07", ["oper_id"] = "R201", ["oper_date"] = "2011-03-07 20:00:00", ["memo"] = "交款"
            };
            // Two pay ways at rate 1 with par values 100 and 20.
            var lines = new JArray(new JObject { ["pay_way"] = "RMB", ["par_value"] = 100, ["rate"] = 1, ["cashier_id"] = "R201", ["memo"] = "现金" },
                                   new JObject { ["pay_way"] = "ZR2", ["par_value"] = 20, ["rate"] = 1, ["cashier_id"] = "R201" });
            JObject saved = Call("JKAppService", "SaveSheet", Save(master, lines));
            Assert.True(saved["result"].Type == JTokenType.Object, (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith("JKR201", sheetNo);
            // 120 is 100 + 20, the par values of the two lines, both at rate 1.
            Assert.Equal(120m, (decimal)saved["result"]["sheet_amt"]);

            JArray back = Lines("JKAppService", sheetNo);
            // Sorted before comparing because GetDetails has no set order.
            Assert.Equal(new[] { "RMB", "ZR2" }, back.Select(l => (string)l["pay_way"]).OrderBy(c => c).ToArray());
            Assert.Equal(100m, (decimal)back.Single(l => (string)l["pay_way"] == "RMB")["par_value"]);

            // The cashiers of the store that may hand in: R201 is one.
            JObject cashiers = Call("JKAppService", "QueryCashiers", new JObject { ["query"] = "R2", ["branchNo"] = "R201", ["pageIndex"] = 1, ["pageSize"] = 10 });
            // The cashier list must include R201 under the name the envelopes use.
            Assert.Contains(cashiers["result"], c => (string)c["id"] == "R201" && (string)c["name"] == "七七收银员");

            // Approval sends back the master exactly as the save returned it, so the sheet number
            // and the other fields the service filled in go along with it.
            var mst = (JObject)saved["result"];
            JObject approved = Call("JKAppService", "ApproveSheet", new JObject
            {
                ["mstDTO"] = mst, ["detDTOs"] = lines, ["operId"] = "R201", ["operName"] = "七七收银员", ["branchNo"] = "R201", ["branchName"] = "七七一店", ["err"] = ""
            });
            Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
            // The JK approve result reports its state in isApproved, and the master row must show
            // approve_flag '1'.
            Assert.True((bool)approved["result"]["isApproved"]);
            Assert.Equal("1", (string)TestDb.Scalar("SELECT approve_flag FROM t_rm_payin_master WHERE sheet_no = @no", "@no", sheetNo));

            JObject deleted = Call("JKAppService", "DeleteSheet", new JObject { ["sheetNo"] = sheetNo, ["operId"] = "R201", ["branchNo"] = "R201", ["err"] = "" });
            Assert.True((bool)deleted["result"], (string)deleted["out"]["err"]);
            // Deleting the sheet removes its rows from t_rm_payin_detail.
            Assert.Equal(0, (int)TestDb.Scalar("SELECT COUNT(*) FROM t_rm_payin_detail WHERE sheet_no = @no", "@no", sheetNo));
        }

        [Fact]
        public void An_income_and_expense_sheet_reads_its_lines_back_with_their_row_ids_in_row_order()
        {
            TestDb.Exec(@"DELETE FROM t_bd_base_code WHERE type_no = 'IN' AND code_id LIKE 'R2%';
                          INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('IN', 'R2F1', N'七七水费'), ('IN', 'R2F2', N'七七电费');
                          DELETE FROM t_au_sheet_auditflow WHERE sheet_id = 'AO'; DELETE FROM t_au_project_master WHERE sheet_id = 'AO'");
            var master = new JObject { ["branch_no"] = "R201", ["order_man"] = "R201", ["pay_way"] = "RMB", ["inout_flag"] = -1, ["pay_date"] = "2011-03-09", ["memo"] = "行序" };
            // The row_ids run against the array order, R2F1 getting 2 and R2F2 getting 1, so
            // keeping them and sorting by them can be told apart from insertion order.
            var lines = new JArray(new JObject { ["fee_code"] = "R2F1", ["fee_amount"] = 30, ["row_id"] = 2 }, new JObject { ["fee_code"] = "R2F2", ["fee_amount"] = 20, ["row_id"] = 1 });
            JObject saved = Call("AOAppService", "SaveSheet", Save(master, lines));
            Assert.True(saved["result"].Type == JTokenType.Object, (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The finally block deletes the sheet even when an assertion fails, so no AO sheet is
            // left behind.
            try
            {
                JArray back = Lines("AOAppService", sheetNo);
                // GetDetails returns each line with the row_id it was saved with, not a renumbered
                // one.
                Assert.Equal(2m, (decimal)back.Single(l => (string)l["fee_code"] == "R2F1")["row_id"]);
                Assert.Equal(1m, (decimal)back.Single(l => (string)l["fee_code"] == "R2F2")["row_id"]);
                JArray bySheet = (JArray)Call("AOAppService", "GetDetailDTOBySheetNo", new JObject { ["sheetNo"] = sheetNo })["result"];
                // GetDetailDTOBySheetNo returns the lines ordered by row_id: R2F2, row 1, comes
                // first although it was sent second.
                Assert.Equal(new[] { "R2F2", "R2F1" }, bySheet.Select(l => (string)l["fee_code"]).ToArray());
            }
            finally
            {
                Call("AOAppService", "DeleteSheet", new JObject { ["sheetNo"] = sheetNo, ["operId"] = "R201", ["branchNo"] = "R201", ["err"] = "" });
            }
        }

        [Fact]
        public void PLUS_member_plans_are_listed_with_their_member_level()
        {
            // Two plans: R2P1 with vip_type 'all' and R2P2 tied to the new member type R2T. Old
            // rows are removed first, so the inserts do not meet leftovers.
            TestDb.Exec(@"DELETE FROM t_rm_vip_plus WHERE plus_no LIKE 'R2%'; DELETE FROM t_rm_vip_type WHERE type_id = 'R2T';
                          INSERT INTO t_rm_vip_type (type_id, type_name) VALUES ('R2T', N'七七卡');
                          INSERT INTO t_rm_vip_plus (plus_no, plus_name, sale_price, valid_days, vip_type, flow_id)
                            VALUES ('R2P1', N'七七全员', 99, 365, 'all', 0), ('R2P2', N'七七金卡', 199, 365, 'R2T', 0)");
            try
            {
                // All filter, paging and order arguments are null, so the whole list comes back
                // and the R2 plans are picked out by plus_no.
                JArray plans = (JArray)Call("PlusVipPlanAppService", "LoadData", new JObject { ["whereExpressions"] = null, ["pageIndex"] = null, ["pageSize"] = null, ["orderBy"] = null, ["asc"] = null })["result"];
                // vip_type 'all' is shown as a fixed label, while a real type id such as R2T is
                // replaced by that type's type_name.
                Assert.Equal("所有等级", (string)plans.Single(p => (string)p["plus_no"] == "R2P1")["vip_type"]);
                Assert.Equal("七七卡", (string)plans.Single(p => (string)p["plus_no"] == "R2P2")["vip_type"]);
            }
            finally
            {
                // Removes the plans and member type even when an assertion failed.
                TestDb.Exec("DELETE FROM t_rm_vip_plus WHERE plus_no LIKE 'R2%'; DELETE FROM t_rm_vip_type WHERE type_id = 'R2T'");
            }
        }

        [Fact]
        public void PLUS_member_plans_are_off_without_their_value_added_function()
        {
            // Precondition: no vafunc_19 row holds a value other than '0', whether the row is
            // missing or set to '0'. Without it the next assertion would not test the switched-off
            // case.
            Assert.Equal(0, (int)TestDb.Scalar("SELECT COUNT(*) FROM t_sys_system WHERE sys_var_id = 'vafunc_19' AND sys_var_value <> '0'"));
            // Takes no arguments and answers only with a bool in result.
            JObject answer = Call("PlusVipPlanAppService", "get_IsVipFuncOn", new JObject());
            Assert.False((bool)answer["result"]);
        }
    }
}
