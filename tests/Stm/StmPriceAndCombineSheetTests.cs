/*
 * Drives the price change and combine/split services through StmSheetCalls and checks what they
 * store with TestDb, with StmData made before each test and cleared after it. The PC test takes a
 * new price from a text file, then carries the imported line through save, read-back, approval,
 * and a second save that is deleted. The CS test first stores a recipe row saying 9SI002 is made
 * of two 9SI001. It lets the service turn the whole item into its part line, saves and approves
 * the sheet, and removes the recipe row in finally whatever the outcome.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Stm
{
    /// <summary>
    /// The price/cost change sheet (PC) and the combine/split sheet (CS) at the store 9S01 of StmData, as their
    /// screens drive them: lines are looked up or imported, the sheet is saved, read back and approved; a second
    /// sheet is deleted.
    /// </summary>
    [Collection("web")]
    public class StmPriceAndCombineSheetTests : IDisposable
    {
        /// <summary>
        /// The host of the "web" collection that StmSheetCalls posts through.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// Runs before each test, so each starts from the rows of StmData.
        /// </summary>
        public StmPriceAndCombineSheetTests(WebHostFixture web)
        {
            _web = web;
            StmData.Make();
        }

        /// <summary>
        /// Clears the StmData rows after each test.
        /// </summary>
        public void Dispose()
        {
            StmData.Clear();
        }

        [Fact]
        public void PriceChangeSheetTakesImportedPricesAndIsApproved()
        {
            var calls = new StmSheetCalls(_web, "PCAppService", "9S01");
            // This lookup passes no branchNo; the sale_price of 10 comes from StmData.
            JObject items = calls.Call("GetItems", new JObject
            {
                ["stockNo"] = "9S01", ["queryParams"] = new JObject { ["itemNo"] = "9SI001", ["isItemExactMatch"] = true },
                ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["msg"] = ""
            });
            Assert.Equal(1, (int)items["result"]);
            Assert.Equal(10m, (decimal)items["out"]["itemDTO"]["sale_price"]);

            // The file has a header row, code and price, and one row setting 9SI001 to 6; finally
            // deletes it even if the call throws.
            string file = Path.Combine(Path.GetTempPath(), "stm-pc-import.txt");
            File.WriteAllText(file, "code\tprice\n9SI001\t6\n");
            JArray imported;
            try
            {
                // columnMaps tie each file column (source) to a line field (dest).
                imported = (JArray)calls.Call("GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["dest"] = "item_no", ["source"] = "code" }, new JObject { ["dest"] = "price", ["source"] = "price" }),
                    ["stockNo"] = "9S01", ["dicQueryParams"] = new JObject(), ["currentOperId"] = "1001", ["currentBranchNo"] = "9S01",
                    ["serverMapPath"] = Path.GetTempPath()
                })["result"];
            }
            finally
            {
                File.Delete(file);
            }
            JObject line = (JObject)imported.Single();
            Assert.Equal(6m, (decimal)line["price"]);
            // The service fills old_price with the current price of 5 beside the new price of 6
            // from the file.
            Assert.Equal(5m, (decimal)line["old_price"]);
            line["flow_id"] = 0;

            // This head names the branch in branchNo and branch_list, not branch_no.
            JObject master = new JObject { ["branchNo"] = "9S01", ["branch_list"] = "9S01", ["memo"] = "Stm price change" };
            JObject saved = calls.Save(master, new JArray(line));
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith("PC9S01", sheetNo);
            // The imported price is stored as new_price.
            DataTable stored = TestDb.Table("SELECT item_no, old_price, new_price FROM t_pc_price_flow_detail WHERE sheet_no = @n", "@n", sheetNo);
            Assert.Equal(6m, Convert.ToDecimal(stored.Rows[0]["new_price"]));
            Assert.Equal("9SI001", (string)calls.Details(sheetNo).Single()["item_no"]);

            // The approval is sent the imported line, not lines read back.
            JObject approved = calls.Approve((JObject)saved["result"], new JArray(line));
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_pc_price_flow_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());

            // A second sheet saved from the same head and line is deleted; the count of 0 shows no
            // detail line is left.
            string second = (string)calls.Save(master, new JArray(line))["result"]["sheet_no"];
            Assert.True((bool)calls.Delete(second)["result"]);
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_pc_price_flow_detail WHERE sheet_no = @n", "@n", second)));
        }

        [Fact]
        public void CombineSheetTakesThePartsOfTheWholeItemAndIsApproved()
        {
            // Any earlier recipe of 9SI002 is deleted first, so exactly one part row of 2 × 9SI001
            // exists.
            TestDb.Exec("DELETE FROM t_bd_item_combsplit WHERE comb_item_no = '9SI002'; INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES ('9SI002', '9SI001', 2)");
            try
            {
                var calls = new StmSheetCalls(_web, "CSAppService", "9S01");
                JObject whole = calls.Call("GetItems", new JObject
                {
                    ["stockNo"] = "9S01", ["queryParams"] = new JObject { ["itemNo"] = "9SI002", ["isItemExactMatch"] = true },
                    ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["msg"] = ""
                });
                Assert.Equal(1, (int)whole["result"]);
                // Asked for the whole item, the service answers its parts from the recipe: one
                // line of 9SI001 with real_qty 2 for one 9SI002.
                JArray parts = (JArray)calls.Call("ImportVoucherOrderDetails", new JObject
                {
                    ["itemNo"] = "9SI002", ["branchNo"] = "9S01", ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["pageIndex"] = 1, ["pageSize"] = 20
                })["result"];
                JObject part = (JObject)parts.Single();
                Assert.Equal("9SI001", (string)part["item_no"]);
                Assert.Equal(2m, (decimal)part["real_qty"]);
                part["flow_id"] = 0;
                // The part line is given price 5 before it is saved.
                part["price"] = 5;

                // The head is one 9SI002 at price 8 with db_no "+".
                JObject master = new JObject { ["branch_no"] = "9S01", ["branch_name"] = "Stm store 1", ["db_no"] = "+", ["item_no"] = "9SI002", ["qty"] = 1, ["price"] = 8 };
                JObject saved = calls.Save(master, new JArray(part));
                Assert.Equal("", (string)saved["out"]["err"]);
                string sheetNo = (string)saved["result"]["sheet_no"];
                Assert.StartsWith("CS9S01", sheetNo);
                Assert.Equal("9SI002", ((string)TestDb.Scalar("SELECT item_no FROM t_im_comb_split_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());
                // The stored part quantity is 1 whole × 2 parts = 2.
                Assert.Equal(2m, Convert.ToDecimal(TestDb.Scalar("SELECT SUM(qty) FROM t_im_comb_split_detail WHERE sheet_no = @n", "@n", sheetNo)));

                // The print call's answer is not checked.
                calls.Call("CreatePosPrintContent", new JObject { ["printDto"] = new JObject(), ["master"] = saved["result"], ["details"] = new JArray(part) });
                JObject approved = calls.Approve((JObject)saved["result"], calls.Details(sheetNo));
                Assert.Equal("", (string)approved["out"]["err"]);
                Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_im_comb_split_master WHERE sheet_no = @n", "@n", sheetNo)).Trim());

                // A second sheet from the same head and part is deleted; the count of 0 shows its
                // head row is gone.
                string second = (string)calls.Save(master, new JArray(part))["result"]["sheet_no"];
                Assert.True((bool)calls.Delete(second)["result"]);
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_im_comb_split_master WHERE sheet_no = @n", "@n", second)));
            }
            finally
            {
                // Removes the recipe row even when an assertion fails, so it is not left for other
                // tests.
                TestDb.Exec("DELETE FROM t_bd_item_combsplit WHERE comb_item_no = '9SI002'");
            }
        }
    }
}
