/*
 * Drives the supplier price adjustment, promotion, delivery price and promotion plan services
 * through the web host and checks the database after each step. Every test works on a store,
 * supplier and item whose codes share one random key drawn in the constructor. Dispose removes the
 * sheets, plans and base rows found by those codes. A sheet test saves through Call with SaveArgs,
 * reads its line back with GetDetails, and puts the new sheet number on the master. It then passes
 * the master and the stored line to ApproveSheet and StopSheet through ApproveArgs. approve_flag
 * is read straight from the tables: 1 after approval, and another value after stop.
 */
using System;
using System.Data;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Pur
{
    /// <summary>
    /// The pricing sheets as the program serves them: the supplier price adjustment (PF), whose approval makes
    /// the promotion sheet (DM) of its special prices and whose stop stops it; the promotion sheet itself,
    /// saved, read back, approved, stopped, and deleted while unapproved; the delivery price sheet (ZZ); and the
    /// promotion plan of the plan guide (a buy-3-get-1 plan).
    /// </summary>
    [Collection("web")]
    public class PurPriceSheetTests : IDisposable
    {
        private readonly WebHostFixture _web;
        /// <summary>
        /// These three codes share one random key, and the rows the tests touch hang on them.
        /// </summary>
        private readonly string _branch, _supplier, _apple;

        public PurPriceSheetTests(WebHostFixture web)
        {
            _web = web;
            // Next(100, 999) gives a key from 100 to 998, so key 512 yields store 7512, supplier
            // FS512 and item FA512. Each test instance draws its own key.
            string key = new Random().Next(100, 999).ToString();
            _branch = "7" + key;
            _supplier = "FS" + key;
            _apple = "FA" + key;
            TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_header, trade_type) VALUES (@b, 'price test store', '0000', '0')", "@b", _branch);
            TestDb.Exec("INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES (@s, 'price test supplier', 'S')", "@s", _supplier);
            // The apple costs 10 and sells at 15, which are the old prices the PF and DM lines
            // quote.
            TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, status, item_stock, sale_flag, combine_sta, unit_no, main_supcust, purchase_tax)" +
                        " VALUES (@a, 'apple', @a, 10, 15, '1', '1', '0', '0', 'kg', @s, 0.13)", "@a", _apple, "@s", _supplier);
        }

        public void Dispose()
        {
            // Detail and branch rows are matched through their masters, so each master is deleted
            // after them. Plans are found by oper_branch, the value SavePlan stores from
            // OperBranch.
            TestDb.Exec("DELETE FROM t_dm_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_dm_sheet_master WHERE branch_no = @b)", "@b", _branch);
            TestDb.Exec("DELETE FROM t_dm_sheet_branch WHERE sheet_no IN (SELECT sheet_no FROM t_dm_sheet_master WHERE branch_no = @b)", "@b", _branch);
            TestDb.Exec("DELETE FROM t_dm_sheet_master WHERE branch_no = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_pf_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_pf_sheet_master WHERE branch_no = @b)", "@b", _branch);
            TestDb.Exec("DELETE FROM t_pf_sheet_master WHERE branch_no = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_pd_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_pd_sheet_master WHERE branch_no = @b)", "@b", _branch);
            TestDb.Exec("DELETE FROM t_pd_sheet_master WHERE branch_no = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_rm_plan_detail WHERE plan_no IN (SELECT plan_no FROM t_rm_plan_master WHERE oper_branch = @b)", "@b", _branch);
            TestDb.Exec("DELETE FROM t_rm_plan_branch WHERE branch_no = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_rm_plan_master WHERE oper_branch = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no = @a", "@a", _apple);
            TestDb.Exec("DELETE FROM t_bd_supcust_info WHERE supcust_no = @s", "@s", _supplier);
            TestDb.Exec("DELETE FROM t_bd_branch_info WHERE branch_no = @b", "@b", _branch);
        }

        [Fact]
        public void PriceAdjustmentApprovedMakesThePromotionAndStoppedStopsIt()
        {
            JObject master = new JObject
            {
                ["branch_list"] = _branch, ["sup_no"] = _supplier, ["dm_flag"] = "1",
                ["start_date"] = "2019-05-01", ["end_date"] = "2019-05-31"
            };
            // The cost drops from 10 to 9, and the special sale price of 13 sits below the old 15.
            // That 13 is what the DM sheet must carry later.
            JObject line = new JObject { ["flow_id"] = 0, ["item_no"] = _apple, ["old_price"] = 10, ["new_price"] = 9, ["old_saleprice"] = 15, ["spec_saleprice"] = 13 };
            JObject saved = Call("Pur", "PFAppService", "SaveSheet", SaveArgs(master, new JArray(line)));
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            // With key 512 the number starts with PF7512.
            Assert.StartsWith("PF" + _branch, sheetNo);

            // A null sort leaves the order to the service; the one line is result[0].
            JObject read = Call("Pur", "PFAppService", "GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true, ["total"] = 0 });
            JToken stored = read["result"][0];
            Assert.Equal(9m, (decimal)stored["new_price"]);
            Assert.Equal(13m, (decimal)stored["spec_saleprice"]);

            // The same master object, now carrying sheet_no, tells approve and stop which sheet to
            // act on.
            master["sheet_no"] = sheetNo;
            // The line passed is the stored one read back, not the one sent to SaveSheet.
            JObject approved = Call("Pur", "PFAppService", "ApproveSheet", ApproveArgs(master, new JArray(stored)));
            Assert.Equal("", (string)approved["out"]["err"]);
            // approve_flag is trimmed before the comparison, so trailing padding from the column
            // cannot fail the check.
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_pf_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            // pf_sheetno links the DM sheet to this PF sheet. Joining its detail and branch rows
            // gives one row per line and branch, so a count of 1 means one line at one store.
            DataTable dm = TestDb.Table("SELECT m.sheet_no, m.approve_flag, d.item_no, d.spec_saleprice, b.branch_no FROM t_dm_sheet_master m JOIN t_dm_sheet_detail d ON d.sheet_no = m.sheet_no" +
                " JOIN t_dm_sheet_branch b ON b.sheet_no = m.sheet_no WHERE m.pf_sheetno = @n", "@n", sheetNo);
            Assert.Equal(1, dm.Rows.Count);
            Assert.Equal(13m, Convert.ToDecimal(dm.Rows[0]["spec_saleprice"]));
            Assert.Equal(_branch, ((string)dm.Rows[0]["branch_no"]).Trim());
            Assert.Equal("1", ((string)dm.Rows[0]["approve_flag"]).Trim());

            JObject stopped = Call("Pur", "PFAppService", "StopSheet", ApproveArgs(master, new JArray(stored)));
            Assert.Equal("", (string)stopped["out"]["err"]);
            // After stop the PF sheet holds 3 and its DM sheet holds 2, while approval had set 1.
            Assert.Equal("3", ((string)TestDb.Scalar("SELECT approve_flag FROM t_pf_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            Assert.Equal("2", ((string)TestDb.Scalar("SELECT approve_flag FROM t_dm_sheet_master WHERE pf_sheetno = @n", "@n", sheetNo)).Trim());
        }

        [Fact]
        public void PromotionIsSavedReadBackApprovedStoppedAndDeletedWhileOpen()
        {
            // The DM master names one store in branch_no, and saving also writes a
            // t_dm_sheet_branch row for that store.
            JObject master = new JObject { ["branch_no"] = _branch, ["vip_type"] = "ALL", ["start_date"] = "2019-05-01", ["end_date"] = "2019-05-31" };
            JObject line = new JObject { ["flow_id"] = 0, ["item_no"] = _apple, ["old_price"] = 15, ["spec_saleprice"] = 12, ["limit_qty"] = 0, ["pre_saleqty"] = 10, ["rate_flag"] = "不启用" };
            JObject saved = Call("Prc", "DMAppService", "SaveSheet", SaveArgs(master, new JArray(line)));
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith("DM" + _branch, sheetNo);
            Assert.Equal(_branch, ((string)TestDb.Scalar("SELECT branch_no FROM t_dm_sheet_branch WHERE sheet_no = @n", "@n", sheetNo)).Trim());

            JObject read = Call("Prc", "DMAppService", "GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true, ["total"] = 0 });
            JToken stored = read["result"][0];
            Assert.Equal(12m, (decimal)stored["spec_saleprice"]);

            // a second, unapproved sheet is deleted with its lines and branches
            JObject other = Call("Prc", "DMAppService", "SaveSheet", SaveArgs(master, new JArray(line)));
            // master has no sheet_no yet, so this save makes a second sheet instead of updating
            // the first.
            string otherNo = (string)other["result"]["sheet_no"];
            JObject deleted = Call("Prc", "DMAppService", "DeleteSheet", new JObject { ["sheetNo"] = otherNo, ["operId"] = "1001", ["branchNo"] = _branch, ["err"] = "" });
            // The text from out.err becomes the failure message if result is false.
            Assert.True((bool)deleted["result"], (string)deleted["out"]["err"]);
            // Counts can't be negative, so a sum of 0 means both the lines and the master are
            // gone.
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_dm_sheet_detail WHERE sheet_no = @n", "@n", otherNo))
                + Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_dm_sheet_master WHERE sheet_no = @n", "@n", otherNo)));

            master["sheet_no"] = sheetNo;
            JObject approved = Call("Prc", "DMAppService", "ApproveSheet", ApproveArgs(master, new JArray(stored)));
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_dm_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            // Stopping a DM sheet sets approve_flag to 2, the same value the PF stop gave its DM
            // sheet.
            JObject stopped = Call("Prc", "DMAppService", "StopSheet", ApproveArgs(master, new JArray(stored)));
            Assert.Equal("", (string)stopped["out"]["err"]);
            Assert.Equal("2", ((string)TestDb.Scalar("SELECT approve_flag FROM t_dm_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
        }

        [Fact]
        public void DeliveryPriceSheetIsSavedReadBackApprovedAndStopped()
        {
            // The delivery sheet names its stores in branch_list. Its number starts with ZZ, but
            // its rows live in the t_pd tables.
            JObject master = new JObject { ["branch_list"] = _branch, ["start_date"] = "2019-05-01", ["end_date"] = "2019-05-31" };
            // diff_price 1 equals plan_scheme_price 12 minus scheme_price 11.
            JObject line = new JObject { ["flow_id"] = 0, ["item_no"] = _apple, ["scheme_price"] = 11, ["plan_scheme_price"] = 12, ["diff_price"] = 1 };
            JObject saved = Call("Prc", "PDeliveryAppService", "SaveSheet", SaveArgs(master, new JArray(line)));
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith("ZZ" + _branch, sheetNo);

            JObject read = Call("Prc", "PDeliveryAppService", "GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true, ["total"] = 0 });
            JToken stored = read["result"][0];
            Assert.Equal(12m, (decimal)stored["plan_scheme_price"]);

            master["sheet_no"] = sheetNo;
            JObject approved = Call("Prc", "PDeliveryAppService", "ApproveSheet", ApproveArgs(master, new JArray(stored)));
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_pd_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
            JObject stopped = Call("Prc", "PDeliveryAppService", "StopSheet", ApproveArgs(master, new JArray(stored)));
            Assert.Equal("", (string)stopped["out"]["err"]);
            // Stop is only checked to leave the sheet unapproved; no particular stopped value is
            // required.
            Assert.NotEqual("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_pd_sheet_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
        }

        [Fact]
        public void PromotionPlanIsSavedReadBackApprovedStoppedAndDeleted()
        {
            // Buy 3 get 1 as the plan guide sends it: an empty PlanNo, Week listing 1 to 7, rule
            // FE over items (range_type I), one rule row with full_qty 3 and one send row giving 1
            // apple.
            JObject plan = new JObject
            {
                ["PlanNo"] = "", ["PlanName"] = "buy 3 get 1", ["Week"] = "1,2,3,4,5,6,7", ["BeginDate"] = "2019-05-01", ["EndDate"] = "2019-05-31",
                ["TimeStart"] = "00:00:00", ["TimeEnd"] = "23:59:59", ["VipType"] = "ALL", ["OperMan"] = "1001", ["OperBranch"] = _branch,
                ["BranchNoList"] = new JArray(new JObject { ["BranchNo"] = _branch }), ["range_type"] = "I", ["rule_type"] = "FE",
                ["Item_details"] = new JArray(new JObject { ["item_no"] = _apple }),
                ["rule_details"] = new JArray(new JObject { ["full_qty"] = 3, ["limit_qty"] = 1, ["limit_amt"] = 0 }),
                ["send_details"] = new JArray(new JObject { ["item_no"] = _apple, ["send_qty"] = 1 })
            };
            // SavePlan's answer isn't read. Scalar takes the first plan_no stored for the branch,
            // which is the only plan this test saves there.
            Call("Prc", "PromotionGuideAppService", "SavePlan", new JObject { ["dto"] = plan });
            string planNo = (string)TestDb.Scalar("SELECT plan_no FROM t_rm_plan_master WHERE oper_branch = @b", "@b", _branch);
            // With key 512 the plan number starts with PS7512.
            Assert.StartsWith("PS" + _branch, planNo);
            // The three reads fetch the item, rule and send rows separately. The method names keep
            // their spelling because the URL is built from them.
            Assert.Equal(_apple, (string)Call("Prc", "PromotionGuideAppService", "GetFEPromotionItemDeatils", new JObject { ["planNo"] = planNo })["result"][0]["item_no"]);
            Assert.Equal(3m, (decimal)Call("Prc", "PromotionGuideAppService", "GetFEPromotionRuleDeatils", new JObject { ["planNo"] = planNo })["result"][0]["full_qty"]);
            Assert.Equal(1m, (decimal)Call("Prc", "PromotionGuideAppService", "GetFEPromotionSendDeatils", new JObject { ["planNo"] = planNo })["result"][0]["send_qty"]);

            // One argument object serves approve, stop and delete. Unlike the sheets, its error
            // key is named error, and each call answers a bool in result.
            JObject list = new JObject { ["planNoList"] = new JArray(planNo), ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = _branch, ["branchName"] = "price test store", ["error"] = "" };
            Assert.True((bool)Call("Prc", "PromotionGuideAppService", "ApproveSheet", list)["result"]);
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_rm_plan_master WHERE plan_no = @n", "@n", planNo)).Trim());
            Assert.True((bool)Call("Prc", "PromotionGuideAppService", "StopSheet", list)["result"]);
            // Stop moves the plan's flag from 1 to 2.
            Assert.Equal("2", ((string)TestDb.Scalar("SELECT approve_flag FROM t_rm_plan_master WHERE plan_no = @n", "@n", planNo)).Trim());
            // Delete runs after stop; the same sum of counts then proves that both the detail rows
            // and the master are gone.
            Assert.True((bool)Call("Prc", "PromotionGuideAppService", "Delete", list)["result"]);
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_plan_detail WHERE plan_no = @n", "@n", planNo))
                + Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_plan_master WHERE plan_no = @n", "@n", planNo)));
        }

        /// <summary>
        /// Posts args as JSON to api/module/service/method as operator 1001 at the test's store. It
        /// fails the test with the body as the message when the status is not 200, and otherwise
        /// returns the parsed body with its result and out parts.
        /// </summary>
        private JObject Call(string module, string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/" + module + "/" + service + "/" + method, args.ToString(), out answer, "1001", _branch);
            Assert.True(status == HttpStatusCode.OK, answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// The save body every sheet service here takes: the whole line list goes in detDTOs, and
        /// the added, deleted and updated lists stay null.
        /// </summary>
        private JObject SaveArgs(JObject master, JArray lines)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = _branch, ["branchName"] = "price test store", ["err"] = ""
            };
        }

        /// <summary>
        /// Approve and stop take the save body without the three change lists.
        /// </summary>
        private JObject ApproveArgs(JObject master, JArray lines)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["operId"] = "1001", ["operName"] = "admin",
                ["branchNo"] = _branch, ["branchName"] = "price test store", ["err"] = ""
            };
        }
    }
}
