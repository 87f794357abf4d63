/*
 * Tests the price-change (PX) and automatic price rule (PA) sheet services: saving, reading lines
 * back, approving and refusing a delete. For PX it also covers the login step that puts an
 * approved price in force. Before every test the constructor reseeds item TX01 with cost 5 and
 * sale 10, both on the item and on a T811 branch price row. It also clears PX masters that have no
 * lines and adds a TradeVersions setting only if none exists. The two theory tests run the same
 * lookup against both services.
 */
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Bas
{
    [Collection("web")]
    public class PriceSheetTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public PriceSheetTests(WebHostFixture web)
        {
            _web = web;
            // Detail rows are deleted before masters because the master delete picks PX sheets
            // that no longer have any detail row.
            TestDb.Exec(@"DELETE FROM t_bd_item_info WHERE item_no = 'TX01'; DELETE FROM t_pc_branch_price WHERE item_no = 'TX01';
                DELETE FROM t_pc_price_flow_detail WHERE item_no = 'TX01';
                DELETE FROM t_pc_price_flow_master WHERE sheet_no NOT IN (SELECT sheet_no FROM t_pc_price_flow_detail) AND trans_no = 'PX';
                DELETE FROM t_bd_branch_info WHERE branch_no = 'T811';
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('T811', N'调价店');
                INSERT INTO t_bd_item_info (item_no, item_name, price, sale_price, status, sale_flag, combine_sta) VALUES ('TX01', N'调价品', 5, 10, '1', '0', '0');
                INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag) VALUES ('T811', 'TX01', 5, 10, '0');
                IF NOT EXISTS (SELECT 1 FROM t_sys_system WHERE sys_var_id = 'TradeVersions') INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('TradeVersions', '1');");
        }

        [Fact]
        public void PriceChangeIsSavedReadBackApprovedAndPutInForceAtLogin()
        {
            var master = new { branch_area = "0000", branch_list = "T811", price_list = "01000000000000000000", memo = "降价" };
            // Lowers the sale price from 10 to 9 and leaves the cost at 5.
            var line = new { item_no = "TX01", old_price = 5m, price = 5m, old_sale_price = 10m, sale_price = 9m };
            var saved = Api.Call(_web, "Bas/PXAppService/SaveSheet", new
            {
                mstDTO = master, detDTOs = new[] { line }, addedDetDTOs = new object[0], deletedDetDTOs = new object[0], updatedDetDTOs = new object[0],
                operId = "1001", operName = "admin", branchNo = "0000", branchName = "", err = ""
            });
            // The service generates the sheet number, which is expected to carry the PX prefix.
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith("PX", sheetNo);

            // Reads the lines back without paging; item_name is expected to be filled in from the
            // item even though the line sent only item_no.
            var lines = (JArray)Api.Call(_web, "Bas/PXAppService/GetDetails", new { sheetNo, pageIndex = (int?)null, pageSize = (int?)null, sort = "", asc = true, total = 0 })["result"];
            Assert.Equal(10m, (decimal)lines.Single()["old_sale_price"]);
            Assert.Equal(9m, (decimal)lines.Single()["sale_price"]);
            Assert.Equal("调价品", (string)lines.Single()["item_name"]);

            var approved = Api.Call(_web, "Bas/PXAppService/ApproveSheet", new
            {
                mstDTO = new { sheet_no = sheetNo, branch_area = "0000", branch_list = "T811", price_list = "01000000000000000000" },
                detDTOs = new[] { line }, operId = "1001", operName = "admin", branchNo = "0000", branchName = "", err = ""
            });
            Assert.True((bool)approved["result"]["isApproved"], (string)approved["out"]["err"]);
            // Approval alone leaves the branch price at the old 10.
            Assert.Equal(10m, (decimal)TestDb.Scalar("SELECT sale_price FROM t_pc_branch_price WHERE branch_no = 'T811' AND item_no = 'TX01'"));

            // The login step GetProdPX is expected to apply the approved sheet: the branch price
            // becomes 9 and the sheet is marked valid.
            Assert.True((bool)Api.Call(_web, "Adm/LogInAppService/GetProdPX", new { })["result"]);
            Assert.Equal(9m, (decimal)TestDb.Scalar("SELECT sale_price FROM t_pc_branch_price WHERE branch_no = 'T811' AND item_no = 'TX01'"));
            Assert.Equal("1", TestDb.Scalar("SELECT valid_flag FROM t_pc_price_flow_master WHERE sheet_no = @s", "@s", sheetNo));

            // An approved sheet that is already in force is expected to refuse deletion.
            var delete = Api.Call(_web, "Bas/PXAppService/DeleteSheet", new { sheetNo, operId = "1001", branchNo = "0000", err = "" });
            Assert.False((bool)delete["result"]);
        }
    

        [Fact]
        public void AutomaticPriceRuleIsSavedReadBackAndApprovedForItsBranches()
        {
            // Clears auto-price rows for T811 and TX01 left from earlier runs.
            TestDb.Exec("DELETE FROM t_pc_price_auto_branch WHERE branch_no = 'T811'; DELETE FROM t_pc_price_auto_detail WHERE oper_code = 'TX01'");
            var master = new { branch_area = "01", branch_list = "T811", start_date = "2026-01-01", end_date = "2026-12-31", memo = "自动调价" };
            // The only rule field checked after saving is compute_val, 1.5.
            var rule = new { item_no = "TX01", oper_type = "1", oper_code = "TX01", price_type = "sale_price", baseprice_type = "price", compute_sign = "*", compute_val = 1.5m, lastnum_type = "0", dec_num = "2" };
            var saved = Api.Call(_web, "Bas/PAAppService/SaveSheet", new
            {
                mstDTO = master, detDTOs = new[] { rule }, addedDetDTOs = new object[0], deletedDetDTOs = new object[0], updatedDetDTOs = new object[0],
                operId = "1001", operName = "admin", branchNo = "0000", branchName = "", err = ""
            });
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith("PA", sheetNo);
            var lines = (JArray)Api.Call(_web, "Bas/PAAppService/GetDetails", new { sheetNo, pageIndex = (int?)null, pageSize = (int?)null, sort = "", asc = true, total = 0 })["result"];
            Assert.Equal(1.5m, (decimal)lines.Single()["compute_val"]);
            // The branch list of the master is expected to be stored as a row per branch, keyed by
            // the sheet number.
            Assert.Equal("T811", TestDb.Scalar("SELECT branch_no FROM t_pc_price_auto_branch WHERE sheet_no = @s", "@s", sheetNo));

            // Approval sends no detail lines and is expected to set approve_flag to '1'.
            var approved = Api.Call(_web, "Bas/PAAppService/ApproveSheet", new
            {
                mstDTO = new { sheet_no = sheetNo, branch_area = "01", branch_list = "T811", start_date = "2026-01-01", end_date = "2026-12-31" },
                detDTOs = new object[0], operId = "1001", operName = "admin", branchNo = "0000", branchName = "", err = ""
            });
            Assert.True((bool)approved["result"]["isApproved"], (string)approved["out"]["err"]);
            Assert.Equal("1", TestDb.Scalar("SELECT approve_flag FROM t_pc_price_auto_master WHERE sheet_no = @s", "@s", sheetNo));
        }

        [Theory]
        [InlineData("PAAppService")]
        [InlineData("PXAppService")]
        public void AnItemWithoutAHeadOfficePriceRowIsFoundForTheSheet(string service)
        {
            // TX01 has a price row only for branch T811 and none for 0000. An exact item-code
            // search from 0000 is still expected to report one match and return the item in
            // itemDTO.
            var found = Api.Call(_web, "Bas/" + service + "/GetItems", new
            {
                stockNo = "0000", areaNo = "", isAreaLogin = false, queryParams = new { itemNo = "TX01", isItemExactMatch = true },
                curOperId = "1001", curBranchNo = "0000", itemDTO = (object)null, msg = ""
            });
            Assert.Equal(1, (int)found["result"]);
            Assert.Equal("调价品", (string)found["out"]["itemDTO"]["item_name"]);
        }

        [Theory]
        [InlineData("PAAppService")]
        [InlineData("PXAppService")]
        public void BranchPickerOfAStoreGroupKeepsItsSearchAndLeavesClosedBranchesOut(string service)
        {
            // Three branches under header T812: the group itself, an open store and a closed store
            // (IsClose '1').
            TestDb.Exec(@"DELETE FROM t_bd_branch_info WHERE branch_no LIKE 'T812%';
                INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_header, IsClose) VALUES ('T812', N'片区', 'T812', '0'), ('T8120001', N'营业店', 'T812', '0'), ('T8120002', N'关店', 'T812', '1');");
            // The search "店" matches the names of both stores but not the group, so only the open
            // store T8120001 should be left, with a total of 1.
            var found = Api.Call(_web, "Bas/" + service + "/QueryBranches", new
            {
                loginBranchNo = "T812", isArea = false, areaNo = "", clsNo = "", contrainTradeTypes = "", filterTradeTypes = "", status = "", query = "店",
                pageIndex = 1, pageSize = 10, total = 0, loginTradeType = "", isRptQuery = "1", queryType = ""
            });
            Assert.Equal("T8120001", (string)((JArray)found["result"]).Single()["id"]);
            Assert.Equal(1, (int)found["out"]["total"]);
        }

        /// <summary>
        /// Runs after each test.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
