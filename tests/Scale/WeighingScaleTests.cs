/*
 * Drives the scale service over the shared web host: items are assigned to a scale, then listed,
 * counted, reported and deleted. Item scale settings are saved and replaced. Items from an
 * approved price-change sheet are offered with their new price, and a special price is limited to
 * its branches. xUnit builds a new instance for each test, so the constructor clears and
 * re-creates branch T701, scale TSC1 and items TW01–TW03 before every test, and Dispose calls
 * Api.Cleanup after each. Requests are anonymous objects passed to Api.Call, and answers are read
 * from result and out.err.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Scale
{
    /// <summary>
    /// Shares the web host with the other "web" classes and runs one at a time with them.
    /// </summary>
    [Collection("web")]
    public class WeighingScaleTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public WeighingScaleTests(WebHostFixture web)
        {
            _web = web;
            // Deletes first and then inserts, so a run that stopped halfway does not leave
            // duplicate keys. The items differ in measure_flag ('1', '2', '0'), and the
            // price-change test relies on that.
            TestDb.Exec(@"DELETE FROM t_bd_scale_transfer_flow WHERE scale_code LIKE 'TSC%'; DELETE FROM t_bd_scale_info WHERE scale_code LIKE 'TSC%';
                DELETE FROM t_rm_balance_info WHERE item_no LIKE 'TW%'; DELETE FROM t_bd_item_info WHERE item_no LIKE 'TW%';
                DELETE FROM t_pc_price_flow_master WHERE sheet_no = 'TPC01'; DELETE FROM t_pc_price_flow_detail WHERE sheet_no = 'TPC01';
                DELETE FROM t_bd_branch_info WHERE branch_no = 'T701';
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('T701', N'称重店');
                INSERT INTO t_bd_scale_info (scale_code, scale_name, branch_no, bartype, ip_addr, port) VALUES ('TSC1', N'一号秤', 'T701', '18', '127.0.0.1', 4001);
                INSERT INTO t_bd_item_info (item_no, item_name, item_subno, unit_no, measure_flag, sale_price, item_clsno) VALUES ('TW01', N'苹果', 'A1', 'kg', '1', 9.8, '01');
                INSERT INTO t_bd_item_info (item_no, item_name, item_subno, unit_no, measure_flag, sale_price, item_clsno) VALUES ('TW02', N'香蕉', 'A2', 'kg', '2', 5.5, '01');
                INSERT INTO t_bd_item_info (item_no, item_name, item_subno, unit_no, measure_flag, sale_price, item_clsno) VALUES ('TW03', N'矿泉水', 'A3', '瓶', '0', 2, '02');");
        }

        private static object Ctx(object extra) { return extra; }

        [Fact]
        public void ItemsAreSentToScalesListedAndDeleted()
        {
            // One scale and two items in department 22. SaveSheet takes both sides as arrays.
            var scales = new[] { new { scale_code = "TSC1", branch_no = "T701", bartype = "18" } };
            var items = new[] { new { item_no = "TW01", depart_no = "22" }, new { item_no = "TW02", depart_no = "22" } };
            var saved = Api.Call(_web, "Scale/WeighingScaleAppService/SaveSheet",
                new { mstDTO = scales, detDTOs = items, operId = "1001", operName = "admin", branchNo = "T701", branchName = "", err = "" });
            // A result of 1 is success. An empty item list gives 0 with a message, as the end of
            // this test shows.
            Assert.Equal(1, (int)saved["result"]);

            var conditions = new Dictionary<string, string> { { "scale_code", "TSC1" } };
            // beginPosition and endPosition ask for rows 1 to 20 of the list filtered by
            // scale_code.
            var rows = (JArray)Api.Call(_web, "Scale/WeighingScaleAppService/LoadData",
                new { beginPosition = 1, endPosition = 20, sort = "", asc = true, conditions, currentOperId = "1001", currentBranchNo = "0000", currentBranchTradeType = "0", isAreaLogin = false, currentAreaNo = "" })["result"];
            // Sorted before comparing because the list order is not fixed.
            Assert.Equal(new[] { "TW01", "TW02" }, rows.Select(r => (string)r["item_no"]).OrderBy(x => x).ToArray());
            Assert.Equal("一号秤", (string)rows.First()["scale_name"]);
            // The depart_no that was sent comes back under the name department_no, and the scale's
            // name is joined in from t_bd_scale_info.
            Assert.Equal("22", (string)rows.First()["department_no"]);
            var sum = Api.Call(_web, "Scale/WeighingScaleAppService/CreateReportSum",
                new { conditions, currentOperId = "1001", currentBranchNo = "0000", currentBranchTradeType = "0", isAreaLogin = false, currentAreaNo = "" })["result"];
            // total 2 counts the two item rows assigned to TSC1.
            Assert.Equal(2, (int)sum["total"]);

            // The report service takes its conditions as an object, not a dictionary, and filters
            // by item.
            var report = (JArray)Api.Call(_web, "Scale/WeighingScaleInfoService/Query",
                new { beginPosition = 1, endPosition = 20, sort = "", asc = true, conditions = new { item_no = "TW01" }, currentOperId = "1001", currentBranchNo = "0000", currentBranchTradeType = "0" })["result"];
            // The report row carries the scale's address, so it joins the item rows to the scale
            // info.
            Assert.Equal("127.0.0.1", (string)report.Single()["ip_addr"]);

            // DeleteSheet is keyed by the row's numeric id, passed as sheetNo, not by a sheet
            // number.
            int id = (int)rows.First(r => (string)r["item_no"] == "TW01")["id"];
            Assert.True((bool)Api.Call(_web, "Scale/WeighingScaleAppService/DeleteSheet", new { sheetNo = id, operId = "1001", branchNo = "T701", err = "" })["result"]);
            // Deleting TW01's row leaves only TW02's, so the listed rows are those of
            // t_bd_scale_transfer_flow.
            Assert.Equal(1L, System.Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM t_bd_scale_transfer_flow WHERE scale_code = 'TSC1'")));

            var none = Api.Call(_web, "Scale/WeighingScaleAppService/SaveSheet",
                new { mstDTO = scales, detDTOs = new object[0], operId = "1001", operName = "admin", branchNo = "T701", branchName = "", err = "" });
            // With no items the save is refused with result 0 and the message in out.err.
            Assert.Equal(0, (int)none["result"]);
            Assert.Equal("请选择电子秤和商品！", (string)none["out"]["err"]);
        }

        [Fact]
        public void ScaleSettingsOfItemsAreReplacedAndCounted()
        {
            // One setting for TW01, including a tare of 0.05.
            var settings = new[] { new { item_no = "TW01", id = "101", weighing = "1", usedate = "3", unit = "kg", tare = "0.05", packweight = "", depart_no = "22" } };
            // Saving the same setting twice must succeed both times, so the second save replaces
            // the first instead of colliding with it.
            for (int i = 0; i < 2; i++)
                Assert.Equal(1, (int)Api.Call(_web, "Scale/WeighingScaleAppService/SaveItemInfo",
                    new { detDTOs = settings, operId = "1001", operName = "admin", branchNo = "T701", branchName = "", err = "" })["result"]);
            // The tare is stored in t_rm_balance_info.
            Assert.Equal(0.05m, (decimal)TestDb.Scalar("SELECT tare FROM t_rm_balance_info WHERE item_no = 'TW01'"));
            var sum = Api.Call(_web, "Scale/WeighingScaleAppService/CreateItemSum",
                new { conditions = new { item_no = "TW0" }, currentOperId = "1001", currentBranchNo = "0000", currentBranchTradeType = "0", isAreaLogin = false, currentAreaNo = "" })["result"];
            // TW0 is not an exact item code, yet the count is 1: the filter reaches TW01, the only
            // item with settings, and the two saves left one row, not two.
            Assert.Equal(1, (int)sum["total"]);
            // Removes the setting by item number.
            Assert.True((bool)Api.Call(_web, "Scale/WeighingScaleAppService/DeleteItemInfo", new { itemNo = "TW01", operId = "1001", branchNo = "T701", err = "" })["result"]);
        }

        [Fact]
        public void WeighedItemsOfApprovedPriceChangesAreOfferedWithTheirNewPrice()
        {
            // An approved ('1') price-change sheet for branch T701 lowers TW01 from 9.8 to 8.8 and
            // TW03 to 1.5.
            TestDb.Exec(@"INSERT INTO t_pc_price_flow_master (sheet_no, trans_no, branch_no, branch_list, approve_flag, oper_date) VALUES ('TPC01', 'PC', 'T701', 'T701', '1', GETDATE());
                INSERT INTO t_pc_price_flow_detail (sheet_no, item_no, new_price1) VALUES ('TPC01', 'TW01', 8.8);
                INSERT INTO t_pc_price_flow_detail (sheet_no, item_no, new_price1) VALUES ('TPC01', 'TW03', 1.5);");
            // Sheet numbers of type PC for the login branch are searched by the text TPC.
            var sheets = (JArray)Api.Call(_web, "Scale/WeighingScaleAppService/QuerySheetNoList",
                new { sheetType = "PC", loginBranchNo = "T701", tradeType = "0", query = "TPC", pageIndex = 1, pageSize = 10, total = 0 })["result"];
            Assert.Equal("TPC01", (string)sheets.Single()["sheet_no"]);
            // Null paging asks for all lines of the sheet.
            var lines = (JArray)Api.Call(_web, "Scale/WeighingScaleAppService/ImportVoucherOrderDetails",
                new { voucherNo = "TPC01", sheetType = "PC", curOperId = "1001", curBranchNo = "T701", pageIndex = (int?)null, pageSize = (int?)null, total = 0 })["result"];
            // Only TW01 is offered, although the sheet also holds TW03: TW01 has measure_flag '1'
            // and TW03 has '0'.
            var line = lines.Single();
            Assert.Equal("TW01", (string)line["item_no"]);
            // The offered price is the sheet's new_price1, 8.8, not the item's 9.8.
            Assert.Equal(8.8m, (decimal)line["sale_price"]);
        }

        [Fact]
        public void DeletingASheetThatIsNotThereAnswersFalse()
        {
            // Id -1 matches no row.
            var answer = Api.Call(_web, "Scale/WeighingScaleAppService/DeleteSheet", new { sheetNo = -1, operId = "1001", branchNo = "T701", err = "" });
            Assert.False((bool)answer["result"]);
            // A missing row gives result false and a message, not an HTTP error.
            Assert.Equal("单据不存在", (string)answer["out"]["err"]);
        }

        [Fact]
        public void SpecialPriceOfAnotherBranchLeavesTheBranchPrice()
        {
            // TW01 gets a branch price of 9.8 at T701. The approved PS plan TPS01 runs for TW01 at
            // 5 on every weekday over a wide date range, but its branch list holds only T702.
            TestDb.Exec(@"DELETE FROM t_rm_plan_branch WHERE plan_no = 'TPS01'; DELETE FROM t_rm_plan_detail WHERE plan_no = 'TPS01'; DELETE FROM t_rm_plan_master WHERE plan_no = 'TPS01';
                DELETE FROM t_pc_branch_price WHERE item_no = 'TW01'; UPDATE t_bd_item_info SET status = '1', sale_flag = '0' WHERE item_no = 'TW01';
                INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag) VALUES ('T701', 'TW01', 6, 9.8, '0');
                INSERT INTO t_rm_plan_master (plan_no, rule_no, range_flag, approve_flag, begin_date, end_date, week, vip_type) VALUES ('TPS01', 'PS', 'I', '1', '2000-01-01', '2099-12-31', '1111111', 'ALL');
                INSERT INTO t_rm_plan_detail (plan_no, row_id, rule_para, rule_val, stop_flag) VALUES ('TPS01', 1, 'ITEM', 'TW01', '0'), ('TPS01', 1, 'R1', '5', '0');
                INSERT INTO t_rm_plan_branch (plan_no, branch_no) VALUES ('TPS01', 'T702');");
            // The finally block removes the plan and the branch price whatever the outcome.
            try
            {
                // T701 is not in the plan's branch list, so it keeps its branch sale price of 9.8.
                Assert.Equal(9.8m, (decimal)Api.Call(_web, "Scale/WeighingScaleAppService/GetPSPrice", new { branchNo = "T701", itemNo = "TW01" })["result"]);
                // T702 is in the list, so it gets the plan's R1 value of 5.
                Assert.Equal(5m, (decimal)Api.Call(_web, "Scale/WeighingScaleAppService/GetPSPrice", new { branchNo = "T702", itemNo = "TW01" })["result"]);
            }
            finally
            {
                TestDb.Exec(@"DELETE FROM t_rm_plan_branch WHERE plan_no = 'TPS01'; DELETE FROM t_rm_plan_detail WHERE plan_no = 'TPS01'; DELETE FROM t_rm_plan_master WHERE plan_no = 'TPS01';
                    DELETE FROM t_pc_branch_price WHERE item_no = 'TW01';");
            }
        }

        /// <summary>
        /// xUnit disposes each test's instance, so this runs once after every test.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
