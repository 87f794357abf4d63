/*
 * Drives the store base-data services over HTTP through the shared web host, then checks both the
 * JSON answers and the rows left in the database. The constructor runs before every test and
 * rebuilds the same fixture each time. It makes branch T821 and two suppliers: TDS1, granted to
 * 0000 with discount 0.9, and TDS2, granted to T821 with discount 0.8. It also makes item TD01,
 * whose price and stock rows at T821 name TDS1. The self-purchase tests move TD01 from TDS1 to
 * TDS2 and read the price and stock rows back. The technician and combined-item tests add their
 * own rows first.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Bas
{
    /// <summary>Base data of the stores: self-purchase, technicians and grades, combined items.</summary>
    [Collection("web")]
    public class BasDataTests : System.IDisposable
    {
        /// <summary>
        /// Host of the "web" collection; every Api.Call in this class goes through it.
        /// </summary>
        private readonly WebHostFixture _web;

        public BasDataTests(WebHostFixture web)
        {
            _web = web;
            // Each delete runs before its insert, so every test starts from the same rows whatever
            // an earlier run or test left. The TD prefix and the fixed codes limit the deletes to
            // rows this class makes.
            TestDb.Exec(@"DELETE FROM t_bd_item_info WHERE item_no LIKE 'TD%'; DELETE FROM t_pc_branch_price WHERE item_no LIKE 'TD%';
                DELETE FROM t_im_branch_stock WHERE item_no LIKE 'TD%'; DELETE FROM t_bd_supcust_info WHERE supcust_no IN ('TDS1', 'TDS2');
                DELETE FROM t_bd_selfpurchase_detail WHERE item_no LIKE 'TD%';
                DELETE FROM t_bd_branch_info WHERE branch_no = 'T821';
                INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_header) VALUES ('T821', N'自采店', '0000');
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, branch_grant, discount) VALUES ('TDS1', N'原供应商', 'S', '0000', 0.9);
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, branch_grant, discount) VALUES ('TDS2', N'本地供应商', 'S', 'T821', 0.8);
                INSERT INTO t_bd_item_info (item_no, item_name, item_subno, unit_no, combine_sta, item_stock, status, sale_flag, main_supcust)
                    VALUES ('TD01', N'本地蔬菜', 'V1', 'kg', '0', '1', '1', '0', 'TDS1');
                INSERT INTO t_pc_branch_price (branch_no, item_no, supcust_no, sale_price, sale_flag) VALUES ('T821', 'TD01', 'TDS1', 3, '0');
                INSERT INTO t_im_branch_stock (branch_no, item_no, supcust_no, stock_qty) VALUES ('T821', 'TD01', 'TDS1', 5);");
        }

        [Fact]
        public void SelfPurchaseApplicationIsSavedModifiedAndApprovedToTheLocalSupplier()
        {
            // Asks that TD01 at T821 be bought from TDS2 at rate 0.7. approve_flag starts at 0,
            // and approval later turns it to 1.
            var data = new { master = new { supcust_no = "TDS2", branch_no = "T821", sp_memo = "申请自采", approve_flag = "0" }, detail = new[] { new { item_no = "TD01", sup_rate = 0.7m } } };
            // T931 and T821, the last arguments, match operId and branchNo in the body. The
            // answer's result is the saved master, whose generated sp_no keys the later Modify,
            // Approve and Delete calls.
            var saved = Api.Call(_web, "Bas/SelfpurchaseAppAppService/Insert", new { data, operId = "T931", operName = "店长", branchNo = "T821", branchName = "", error = "" }, "T931", "T821");
            string spNo = (string)saved["result"]["sp_no"];
            // The error from the out part is the assertion message, so a failed save shows why.
            Assert.False(string.IsNullOrEmpty(spNo), (string)saved["out"]["error"]);
            // The request sends only the code TDS2; the name comes back filled in from that
            // supplier's record.
            Assert.Equal("本地供应商", (string)saved["result"]["supcust_name"]);

            // Same sp_no, with a new memo and rate 0.75. The checks after approval expect 0.75, so
            // approval applies the modified detail, not the inserted 0.7.
            var changed = new { master = new { sp_no = spNo, supcust_no = "TDS2", branch_no = "T821", sp_memo = "改为七五折", approve_flag = "0" }, detail = new[] { new { item_no = "TD01", sup_rate = 0.75m } } };
            var modified = Api.Call(_web, "Bas/SelfpurchaseAppAppService/Modify", new { data = changed, operId = "T931", operName = "店长", branchNo = "T821", branchName = "", error = "" }, "T931", "T821");
            Assert.Equal("改为七五折", (string)modified["result"]["sp_memo"]);

            // Approved by user 1001 at branch 0000. master is an array of sp_no entries.
            var approved = Api.Call(_web, "Bas/SelfpurchaseAppAppService/Approve", new { data = new { master = new[] { new { sp_no = spNo } } }, approve = true, operId = "1001", operName = "admin", branchNo = "0000", branchName = "", error = "" });
            Assert.True((bool)approved["result"], (string)approved["out"]["error"]);
            // Approval rewrites the store's price row to supplier TDS2 and sup_rate 0.75.
            var price = TestDb.Table("SELECT supcust_no, sup_rate FROM t_pc_branch_price WHERE branch_no = 'T821' AND item_no = 'TD01'").Rows[0];
            Assert.Equal("TDS2", price["supcust_no"]);
            Assert.Equal(0.75m, price["sup_rate"]);
            // The stock row at T821 follows the same supplier change.
            Assert.Equal("TDS2", TestDb.Scalar("SELECT supcust_no FROM t_im_branch_stock WHERE branch_no = 'T821' AND item_no = 'TD01'"));
            Assert.Equal("1", TestDb.Scalar("SELECT approve_flag FROM t_bd_selfpurchase_master WHERE sp_no = @s", "@s", spNo));

            // A second approval of the same sp_no returns false. Delete is refused with an error
            // saying an application in the approved state cannot be deleted.
            var again = Api.Call(_web, "Bas/SelfpurchaseAppAppService/Approve", new { data = new { master = new[] { new { sp_no = spNo } } }, approve = true, operId = "1001", operName = "admin", branchNo = "0000", branchName = "", error = "" });
            Assert.False((bool)again["result"]);
            var delete = Api.Call(_web, "Bas/SelfpurchaseAppAppService/Delete", new { data = new { master = new[] { new { sp_no = spNo } } }, operId = "1001", operName = "admin", branchNo = "0000", branchName = "", error = "" });
            Assert.Equal("状态为[同意]的申请不能删除！", (string)delete["out"]["error"]);
        }

        [Fact]
        public void BranchItemSuppliersAreListedAndChangedForSelfPurchase()
        {
            // Before any change, TD01 shows TDS1's name, the supplier on the price row the
            // constructor wrote.
            var rows = (JArray)Api.Call(_web, "Bas/SelfpurchaseInfoAppService/LoadData", new { data = new { branchNo = "T821", OperId = "1001" }, whereExpressions = new object[0], pageIndex = (int?)null, pageSize = (int?)null, orderBy = (object)null, asc = (bool?)null, total = 0 })["result"];
            var row = rows.Single(r => (string)r["item_no"] == "TD01");
            Assert.Equal("原供应商", (string)row["sup_name"]);

            // Update moves the listed items of T821 to TDS2 directly, with no application or
            // approval step.
            var update = Api.Call(_web, "Bas/SelfpurchaseInfoAppService/Update", new { data = new { supcust_no = "TDS2", details = new[] { new { item_no = "TD01" } } }, operId = "1001", operName = "admin", branchNo = "T821", branchName = "", error = "" });
            Assert.True((bool)update["result"], (string)update["out"]["error"]);
            var price = TestDb.Table("SELECT supcust_no, sup_rate FROM t_pc_branch_price WHERE branch_no = 'T821' AND item_no = 'TD01'").Rows[0];
            Assert.Equal("TDS2", price["supcust_no"]);
            // No rate is sent, and sup_rate becomes 0.8, the discount on the TDS2 supplier record.
            Assert.Equal(0.8m, price["sup_rate"]);
        }

        [Fact]
        public void TechniciansAreSavedWithTheirGradeListedAndExported()
        {
            // The grade and technician below use the fixed codes TT01 and TG1, so their old rows
            // go first.
            TestDb.Exec(@"DELETE FROM t_bd_technician_info WHERE technician_no = 'TT01'; DELETE FROM t_bd_technician_service WHERE technician_no = 'TT01';
                DELETE FROM t_bd_technician_grade WHERE grade_no = 'TG1';");
            // The grade is saved before the technician, whose grade field names TG1.
            var grade = Api.Call(_web, "Bas/TechnicianGradeAppService/Insert", new { data = new { grade_no = "TG1", grade_name = "金牌", memo = "" }, operId = "1001", operName = "admin", branchNo = "0000", branchName = "", error = "" });
            Assert.Equal("TG1", (string)grade["result"]["grade_no"]);

            var technician = new { technician_no = "TT01", technician_name = "李师傅", branch_no = "T821", grade = "TG1", deduct_amt = 12m, sex = "1" };
            // isAdd true saves a new technician with service S1; the added and deleted service
            // lists are empty.
            var saved = Api.Call(_web, "Bas/TechnicianInfoAppService/SaveTechnicianInfo", new
            {
                isAdd = true, curBranchNo = "0000", err = "", technicianinfo = technician,
                services = new[] { new { service_id = "S1" } }, addServices = new object[0], delServices = new object[0]
            });
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            // grade_name is not in the saved technician, so the list must take it from grade TG1
            // saved above.
            var list = (JArray)Api.Call(_web, "Bas/TechnicianInfoAppService/LoadTechnicianInfo", new { exps = new object[0], pageIndex = 1, pageSize = 10, orderBy = (object)null, asc = true, total = 0 })["result"];
            var row = list.Single(r => (string)r["technician_no"] == "TT01");
            Assert.Equal("金牌", (string)row["grade_name"]);
            // Export gets one technician_name column; only the call's success is checked, not the
            // file.
            var export = Api.Call(_web, "Bas/TechnicianInfoAppService/Export", new
            {
                exps = new object[0], columns = new[] { new { field = "technician_name", title = "姓名", orderIndex = 1 } },
                conditions = new { reportName = "技师" }, orderBy = (object)null, asc = (bool?)null, filePath = "", error = ""
            });
            Assert.True((bool)export["result"], (string)export["out"]["error"]);
        }

        [Fact]
        public void CombinedItemsAreListedWithTheirSplitState()
        {
            // TD09 is combined (combine_sta 1) from two TD01. Its split row is what hav_sub
            // reports on.
            TestDb.Exec(@"DELETE FROM t_bd_item_combsplit WHERE comb_item_no = 'TD09';
                INSERT INTO t_bd_item_info (item_no, item_name, combine_sta, item_clsno) VALUES ('TD09', N'礼盒', '1', '01');
                INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES ('TD09', 'TD01', 2);");
            // With item_no TD0 the answer holds TD09 among its rows, and Single picks it out.
            var orders = (JArray)Api.Call(_web, "Bas/ItemComposeAppService/QueryOrders", new { item_no = "TD0" })["result"];
            var box = orders.Single(o => (string)o["item_no"] == "TD09");
            // combine_sta comes back as display text, not the stored 1, and hav_sub reads yes
            // because the split row exists.
            Assert.Equal("捆绑商品", (string)box["combine_sta"]);
            Assert.Equal("是", (string)box["hav_sub"]);
        }

        /// <summary>
        /// Runs after every test of this class.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
