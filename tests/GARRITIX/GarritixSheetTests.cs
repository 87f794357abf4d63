// The distribution sheets (src/GARRITIX) through the program's handler: a sheet is saved, read back, changed and
// approved once; another one is deleted before approval.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    /// <summary>
    /// The "web" collection lets this class share one WebHostFixture with the other classes in that
    /// collection, and xUnit does not run tests of one collection in parallel.
    /// IClassFixture&lt;GarritixSeed&gt; makes xUnit build the seed once before the first test of
    /// this class, even though the constructor does not take it.
    /// </summary>
    [Collection("web")]
    public class GarritixSheetTests : IClassFixture<GarritixSeed>
    {
        /// <summary>
        /// The hosted program that every Garritix.Call in this class goes through.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// xUnit passes in the collection's shared host; the constructor only keeps it, so every
        /// test here posts to the same running site.
        /// </summary>
        public GarritixSheetTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>Service, login branch, sheet type, tables (t_im / t_pm / t_zm), the master's own columns.</summary>
        public static IEnumerable<object[]> Sheets()
        {
            // Master for the t_im sheets: it goes from G901 (branch_no) to G902 (d_branch_no),
            // with operator 1001 as order_man.
            const string toStore = "{\"branch_no\":\"G901\",\"d_branch_no\":\"G902\",\"order_man\":\"1001\"}";
            // Master for the t_pm sheets. It turns the two branches around and adds a valid_date.
            const string asked = "{\"branch_no\":\"G902\",\"d_branch_no\":\"G901\",\"order_man\":\"1001\",\"valid_date\":\"2099-12-31\"}";
            // Master for the t_zm sheets. It names an out_branch_no and a supplier (sup_no)
            // instead of a d_branch_no.
            const string transfer = "{\"branch_no\":\"G902\",\"out_branch_no\":\"G901\",\"sup_no\":\"G9S01\",\"order_man\":\"1001\"}";
            // Each row is a service, the login branch passed to every call, the expected
            // two-letter type, the table prefix used by Master and Lines, and the master JSON.
            // DYKTAppService shares type DY and the t_pm tables with DYAppService.
            return new List<object[]>
            {
                new object[] { "APAppService", "G901", "AP", "t_im", toStore },
                new object[] { "CHAppService", "G901", "CH", "t_im", toStore },
                new object[] { "DIAppService", "G902", "DI", "t_im", toStore },
                new object[] { "DOAppService", "G901", "DO", "t_im", toStore },
                new object[] { "MDAppService", "G901", "MD", "t_im", toStore },
                new object[] { "TAAppService", "G901", "TA", "t_im", toStore },
                new object[] { "TCAppService", "G901", "TC", "t_im", toStore },
                new object[] { "TIAppService", "G901", "TI", "t_im", toStore },
                new object[] { "TNAppService", "G901", "TN", "t_im", toStore },
                new object[] { "TOAppService", "G901", "TO", "t_im", toStore },
                new object[] { "TYAppService", "G901", "TY", "t_im", toStore },
                new object[] { "DYAppService", "G902", "DY", "t_pm", asked },
                new object[] { "DYKTAppService", "G902", "DY", "t_pm", asked },
                new object[] { "YDAppService", "G902", "YD", "t_pm", asked },
                new object[] { "ZIAppService", "G902", "ZI", "t_zm", transfer },
                new object[] { "ZRAppService", "G902", "ZR", "t_zm", transfer },
            };
        }

        /// <summary>
        /// One sheet goes through saving, reading back, changing and approving, then a second sheet
        /// is deleted. Each step checks the database through Master and Lines, not only the
        /// answers. Worked case for AP: save 6 at price 10, change to 12 so sub_amt is 120,
        /// approve, and see a second approval refused.
        /// </summary>
        [Theory]
        [MemberData(nameof(Sheets))]
        public void A_sheet_is_saved_read_back_changed_approved_once_and_another_deleted(string service, string branch, string type, string tables, string master)
        {
            // On the first save the third SaveArgs argument is null. The update below passes the
            // changed line there again. The last argument gives the call its login branch.
            JObject saved = Garritix.Call(_web, service, "SaveSheet", Garritix.SaveArgs(JObject.Parse(master), new JArray(Garritix.Line(6)), null, branch), branch);
            // A failed save answers a result that is not an object. The assertion message then
            // shows out.err from the answer.
            Assert.True(saved["result"].Type == JTokenType.Object, service + ": " + saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The sheet number starts with the type followed by the login branch. For the AP row
            // that is "APG901", followed by whatever the program appends.
            Assert.StartsWith(type + branch, sheetNo);
            // The master row is read straight from <tables>_sheet_master, so trans_no and
            // approve_flag are checked as stored.
            DataTable head = Master(tables, sheetNo);
            Assert.Equal(type, Text(head, "trans_no"));
            // A newly saved sheet is stored unapproved, with approve_flag "0".
            Assert.Equal("0", Text(head, "approve_flag"));
            DataTable lines = Lines(tables, sheetNo);
            Assert.Equal(1, lines.Rows.Count);
            // Garritix.Line(6) gives real_qty 6. The valid_price of 10 is asserted here and gives
            // the 120 checked after the update.
            Assert.Equal(6m, Convert.ToDecimal(lines.Rows[0]["real_qty"]));
            Assert.Equal(10m, Convert.ToDecimal(lines.Rows[0]["valid_price"]));

            // GetMaster takes only the sheet number and must answer the same sheet with the
            // branch_no from the master JSON.
            JObject read = Garritix.Call(_web, service, "GetMaster", new JObject { ["sheetNo"] = sheetNo }, branch);
            Assert.Equal(sheetNo, (string)read["result"]["sheet_no"]);
            Assert.Equal(JObject.Parse(master)["branch_no"].ToString(), (string)read["result"]["branch_no"]);

            // The stored line's flow_id is passed into Garritix.Line, so the changed line names
            // the row it replaces.
            decimal flowId = Convert.ToDecimal(lines.Rows[0]["flow_id"]);
            // A fresh parse of the master, so the JSON kept in the test data is not changed.
            // sheet_no aims the second SaveSheet at the sheet just saved, and memo is the changed
            // field.
            JObject changed = JObject.Parse(master);
            changed["sheet_no"] = sheetNo;
            changed["memo"] = "changed";
            JObject line = Garritix.Line(12, flowId);
            // The same line object goes into both line arrays of SaveArgs.
            JObject updated = Garritix.Call(_web, service, "SaveSheet", Garritix.SaveArgs(changed, new JArray(line), new JArray(line), branch), branch);
            Assert.True(updated["result"].Type == JTokenType.Object, service + " update: " + updated["out"]["err"]);
            lines = Lines(tables, sheetNo);
            Assert.Equal(12m, Convert.ToDecimal(lines.Rows[0]["real_qty"]));
            // 12 units at the stored price of 10 give sub_amt 12 × 10 = 120.
            Assert.Equal(120m, Convert.ToDecimal(lines.Rows[0]["sub_amt"]));

            // Approval is sent with the changed master and its line.
            JObject approved = Garritix.Call(_web, service, "ApproveSheet", Garritix.ApproveArgs(changed, new JArray(line), branch), branch);
            Assert.True(approved["result"].Type == JTokenType.Object, service + " approve: " + approved["out"]["err"]);
            head = Master(tables, sheetNo);
            // After approval approve_flag is "1" and confirm_man holds the approving operator
            // 1001.
            Assert.Equal("1", Text(head, "approve_flag"));
            Assert.Equal("1001", Text(head, "confirm_man"));
            // A second approval of the same sheet must fail: the result is null and out.err is not
            // empty.
            JObject again = Garritix.Call(_web, service, "ApproveSheet", Garritix.ApproveArgs(changed, new JArray(line), branch), branch);
            Assert.Equal(JTokenType.Null, again["result"].Type);
            Assert.False(string.IsNullOrEmpty((string)again["out"]["err"]));

            // A second, unapproved sheet with one line of quantity 1. It is the one DeleteSheet
            // removes.
            JObject other = Garritix.Call(_web, service, "SaveSheet", Garritix.SaveArgs(JObject.Parse(master), new JArray(Garritix.Line(1)), null, branch), branch);
            string otherNo = (string)other["result"]["sheet_no"];
            // DeleteSheet takes the sheet number, operator, branch and an empty err field, and
            // answers true on success.
            JObject deleted = Garritix.Call(_web, service, "DeleteSheet", new JObject { ["sheetNo"] = otherNo, ["operId"] = "1001", ["branchNo"] = branch, ["err"] = "" }, branch);
            Assert.True((bool)deleted["result"], service + " delete: " + deleted["out"]["err"]);
            // Deletion must remove both the master row and its detail rows.
            Assert.Equal(0, Master(tables, otherNo).Rows.Count);
            Assert.Equal(0, Lines(tables, otherNo).Rows.Count);
        }

        internal static DataTable Master(string tables, string sheetNo)
        {
            return TestDb.Table("SELECT * FROM " + tables + "_sheet_master WHERE sheet_no = @n", "@n", sheetNo);
        }

        /// <summary>
        /// Rows are ordered by flow_id, so Rows[0] is the sheet's first stored line.
        /// </summary>
        internal static DataTable Lines(string tables, string sheetNo)
        {
            return TestDb.Table("SELECT * FROM " + tables + "_sheet_detail WHERE sheet_no = @n ORDER BY flow_id", "@n", sheetNo);
        }

        /// <summary>
        /// Reads a column of the first row as trimmed text, so padded values compare equal to "0",
        /// "1" or "1001". A table with no rows makes Rows[0] throw.
        /// </summary>
        internal static string Text(DataTable table, string column)
        {
            return Convert.ToString(table.Rows[0][column]).Trim();
        }

        /// <summary>The cigarette order's store lookup pages the area's branches and answers how many there are.</summary>
        [Fact]
        public void The_cigarette_order_store_lookup_counts_all_branches_of_the_area()
        {
            // The lookup asks for area G9, page 1 of size 2, without a login branch. The page must
            // hold 2 branches while out.total counts all 4 of the area.
            JObject answer = Garritix.Call(_web, "DYKTAppService", "QueryBranches", new JObject
            {
                ["isArea"] = true, ["areaNo"] = "G9", ["queryParams"] = new JObject(), ["pageIndex"] = 1, ["pageSize"] = 2
            });
            Assert.Equal(2, ((JArray)answer["result"]).Count);
            Assert.Equal(4, (int)answer["out"]["total"]);
        }

        /// <summary>The cigarette order's item pick list shows the stock of the warehouse asked, one after the other.</summary>
        [Fact]
        public void The_cigarette_order_pick_list_shows_each_warehouse_its_own_stock()
        {
            // The warehouses are asked one after the other. The same item must show 100 in G90101
            // and 20 in G90201.
            foreach (var stock in new[] { new { no = "G90101", qty = 100m }, new { no = "G90201", qty = 20m } })
            {
                // The pick list is loaded for class "G9" and one stockNo, with null paging, as
                // branch G902.
                JArray items = (JArray)Garritix.Call(_web, "DYKTAppService", "LoadSelectItems", new JObject
                {
                    ["type"] = "cls", ["id"] = "G9", ["stockNo"] = stock.no, ["dicQueryParams"] = new JObject(), ["currentOperId"] = "1001",
                    ["currentBranchNo"] = "G902", ["pageIndex"] = null, ["pageSize"] = null
                }, "G902")["result"];
                // The pick list is searched for item G900001. If the item is missing, biscuits
                // stays null and the cast on the next line throws.
                JToken biscuits = null;
                foreach (JToken item in items)
                    if ((string)item["item_no"] == "G900001") biscuits = item;
                Assert.Equal(stock.qty, (decimal)biscuits["stock_qty"]);
            }
        }

        /// <summary>A trial transfer-in (TI) sheet is stored with the saving operator as its maker, and a changed destination is stored.</summary>
        [Fact]
        public void A_trial_transfer_in_keeps_its_maker_and_a_changed_destination()
        {
            var master = JObject.Parse("{\"branch_no\":\"G901\",\"d_branch_no\":\"G902\",\"order_man\":\"1001\"}");
            // This call passes no login branch, unlike the theory above.
            JObject saved = Garritix.Call(_web, "TIAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(Garritix.Line(6)), null, "G901"));
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The master JSON carries no oper_id, yet the stored sheet has operator 1001 as its
            // maker.
            Assert.Equal("1001", Text(Master("t_im", sheetNo), "oper_id"));

            // The stored line's flow_id ties the resent line to it when the sheet is saved again.
            decimal flowId = Convert.ToDecimal(Lines("t_im", sheetNo).Rows[0]["flow_id"]);
            master["sheet_no"] = sheetNo;
            // The destination changes from G902 to G90201. The second save must store the new
            // value.
            master["d_branch_no"] = "G90201";
            JObject line = Garritix.Line(6, flowId);
            JObject updated = Garritix.Call(_web, "TIAppService", "SaveSheet", Garritix.SaveArgs(master, new JArray(line), new JArray(line), "G901"));
            Assert.True(updated["result"].Type == JTokenType.Object, (string)updated["out"]["err"]);
            Assert.Equal("G90201", Text(Master("t_im", sheetNo), "d_branch_no"));
        }

        /// <summary>A branch that is not of trade type "0" is offered only its own purchase receipts.</summary>
        [Theory]
        [InlineData("MDAppService")]
        [InlineData("DOAppService")]
        public void A_branch_is_offered_only_its_own_purchase_receipts(string service)
        {
            // The lambda asks for PI receipts of trade type "1" whose number matches "PIG9", as
            // the given branch, with null paging.
            Func<string, JArray> receipts = branch => (JArray)Garritix.Call(_web, service, "QuerySheetNoList", new JObject
            {
                ["sheetType"] = "PI", ["tradeType"] = "1", ["curBranchNo"] = branch, ["query"] = "PIG9", ["pageIndex"] = null, ["pageSize"] = null
            }, branch)["result"];
            // G902 is offered no receipt. For G901, Single requires exactly one receipt, and its
            // number must be PIG9000001.
            Assert.Empty(receipts("G902"));
            Assert.Equal("PIG9000001", (string)receipts("G901").Single()["sheet_no"]);
        }

        /// <summary>A branch looked up by its code answers only the branches whose code holds it.</summary>
        [Theory]
        [InlineData("TOAppService", "G902", "{\"loginBranchNo\":\"0000\",\"loginTradeType\":\"0\"}")]
        [InlineData("TYAppService", "G901", "{\"branchHeader\":\"0000\"}")]
        public void A_branch_looked_up_by_its_code_answers_that_branch(string service, string id, string login)
        {
            // The login fields differ per service (loginBranchNo and loginTradeType, or
            // branchHeader). The remaining keys are the same for both services.
            JObject args = JObject.Parse(login);
            args["id"] = id;
            args["tradeType"] = "";
            args["filterTradeType"] = "";
            args["clsNo"] = "G9";
            args["currentOperId"] = "1001";
            JArray branches = (JArray)Garritix.Call(_web, service, "GetFromBranchById", args)["result"];
            // Assert.All also holds for an empty array. The test checks only that every answered
            // id contains the searched code.
            Assert.All(branches, b => Assert.Contains(id, (string)b["id"]));
        }

        /// <summary>A new sheet sent without a maker is stored with the saving operator as its maker.</summary>
        [Theory]
        [InlineData("DOAppService", "G901", "t_im", "{\"branch_no\":\"G901\",\"d_branch_no\":\"G902\",\"order_man\":\"1001\"}")]
        [InlineData("DYKTAppService", "G902", "t_pm", "{\"branch_no\":\"G902\",\"d_branch_no\":\"G901\",\"order_man\":\"1001\",\"valid_date\":\"2099-12-31\"}")]
        [InlineData("CHAppService", "G901", "t_im", "{\"branch_no\":\"G901\",\"d_branch_no\":\"G902\",\"order_man\":\"1001\"}")]
        public void A_new_sheet_is_stored_with_the_saving_operator_as_its_maker(string service, string branch, string tables, string master)
        {
            // No oper_id is sent in the master. The stored oper_id must be the operator 1001 that
            // the call is made with.
            JObject saved = Garritix.Call(_web, service, "SaveSheet", Garritix.SaveArgs(JObject.Parse(master), new JArray(Garritix.Line(6)), null, branch), branch);
            Assert.True(saved["result"].Type == JTokenType.Object, service + ": " + saved["out"]["err"]);
            Assert.Equal("1001", Text(Master(tables, (string)saved["result"]["sheet_no"]), "oper_id"));
        }
    }
}
