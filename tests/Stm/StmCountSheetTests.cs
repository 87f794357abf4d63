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
    /// The stock-take of the stock room 9S0101 of StmData, as its screens drive it: the stock-take of the class
    /// 9S01 is started (PD, pr_im_check_init keeps the stock it begins with), a pre-count sheet (YP) is saved, its
    /// lines and a scanned item go onto a count sheet (CR) that is saved and approved, lines are imported into a
    /// count sheet, and the stock-take is approved.
    /// </summary>
    [Collection("web")]
    public class StmCountSheetTests : IDisposable
    {
        private const string Room = "9S0101";
        private readonly WebHostFixture _web;

        public StmCountSheetTests(WebHostFixture web)
        {
            _web = web;
            StmData.Make();
        }

        public void Dispose()
        {
            StmData.Clear();
        }

        [Fact]
        public void StockTakeIsStartedCountedFromAPreCountApprovedAndImported()
        {
            var pd = new StmSheetCalls(_web, "PDAppService", Room);
            var cr = new StmSheetCalls(_web, "CRAppService", Room);
            var yp = new StmSheetCalls(_web, "YPAppService", Room);

            JObject take = pd.Call("SaveCheckNo", new JObject
            {
                ["mstDTO"] = new JObject { ["branch_no"] = Room, ["oper_range"] = "2", ["check_cls"] = "9S01" },
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Room, ["branchName"] = "Stm stock room 1", ["err"] = ""
            });
            Assert.Equal("", (string)take["out"]["err"]);
            string checkNo = (string)take["result"]["sheet_no"];
            // both items of the class: 16 of item 1 in stock, none of item 2
            DataTable plan = TestDb.Table("SELECT item_no, stock_qty FROM t_im_check_sum WHERE sheet_no = @n ORDER BY item_no", "@n", checkNo);
            Assert.Equal(2, plan.Rows.Count);
            Assert.Equal(16m, Convert.ToDecimal(plan.Rows[0]["stock_qty"]));
            Assert.Equal(16m, Convert.ToDecimal(TestDb.Scalar("SELECT stock_qty FROM t_im_check_bak WHERE sheet_no = @n AND item_no = '9SI001'", "@n", checkNo)));

            JObject pre = yp.Save(new JObject { ["branch_no"] = Room, ["check_id"] = "1001", ["shelf_no"] = "A1" },
                new JArray(new JObject { ["flow_id"] = 0, ["item_no"] = "9SI001", ["c_qty"] = 14, ["f_qty"] = 15, ["m_qty"] = 15 }));
            Assert.Equal("", (string)pre["out"]["err"]);
            string preNo = (string)pre["result"]["sheet_no"];
            JArray preLines = yp.Details(preNo);
            Assert.True(preLines.Count == 1, preLines.ToString());
            Assert.Equal(15m, (decimal)preLines[0]["m_qty"]);

            // the pre-count's last count becomes the count line, beside the stock the stock-take began with
            JArray voucherLines = (JArray)cr.Call("ImportVoucherOrderDetails", new JObject
            {
                ["check_no"] = checkNo, ["voucherNo"] = preNo, ["operRange"] = "2", ["clsBrand"] = "9S01", ["pageIndex"] = 1, ["pageSize"] = 20
            })["result"];
            Assert.True(voucherLines.Count == 1, voucherLines.ToString());
            JObject fromPre = (JObject)voucherLines[0];
            Assert.Equal(15m, (decimal)fromPre["real_qty"]);
            Assert.Equal(16m, (decimal)fromPre["cr_stock_qty"]);

            JObject scan = cr.Call("GetScanDetail", new JObject
            {
                ["stockNo"] = Room, ["itemNo"] = "9SI002", ["count"] = 1, ["dicQueryParams"] = new JObject { ["checkNo"] = checkNo },
                ["curOperId"] = "1001", ["curBranchNo"] = Room, ["msg"] = ""
            });
            Assert.Equal(1, (int)scan["result"]);
            JObject scanned = (JObject)scan["out"]["detailDTO"];
            fromPre["flow_id"] = 0;
            scanned["flow_id"] = 0;

            JObject head = new JObject { ["branch_no"] = Room, ["branch_name"] = "Stm stock room 1", ["check_no"] = checkNo, ["voucher_no"] = preNo, ["oper_range"] = "2", ["check_cls"] = "9S01" };
            JObject saved = cr.Save(head, new JArray(fromPre, scanned));
            Assert.Equal("", (string)saved["out"]["err"]);
            string countNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith("CR" + Room, countNo);
            Assert.Equal(16m, Convert.ToDecimal(TestDb.Scalar("SELECT SUM(real_qty) FROM t_im_check_detail WHERE sheet_no = @n", "@n", countNo)));
            // the pre-count is marked as taken
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT is_quote FROM t_im_checkrecord_master WHERE sheet_no = @n", "@n", preNo)).Trim());

            JObject approved = cr.Approve((JObject)saved["result"], cr.Details(countNo));
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_im_check_master WHERE sheet_no = @n", "@n", countNo)).Trim());

            string file = Path.Combine(Path.GetTempPath(), "stm-cr-import.txt");
            // item 1 is kept by batch (stock_type P): its lines name the batch
            File.WriteAllText(file, "code\tqty\tbatch\n9SI001\t3\t9SB0001\n9SX999\t1\t\n");
            try
            {
                JObject imported = cr.Call("GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["dest"] = "item_no", ["source"] = "code" }, new JObject { ["dest"] = "real_qty", ["source"] = "qty" },
                        new JObject { ["dest"] = "item_barcode", ["source"] = "batch" }),
                    ["stockNo"] = Room, ["dicQueryParams"] = new JObject { ["checkNo"] = checkNo }, ["currentOperId"] = "1001", ["currentBranchNo"] = Room,
                    ["serverMapPath"] = Path.GetTempPath()
                });
                JObject line = (JObject)((JArray)imported["result"]).Single();
                Assert.Equal(3m, (decimal)line["real_qty"]);
                JArray invalid = (JArray)imported["out"]["lstInvalidItemNo"];
                // the report file lists every row: the unknown code as refused, the counted one as taken
                Assert.Equal("商品不存在或已淘汰", (string)invalid.Single(i => (string)i["item_no"] == "9SX999")["reason_msg"]);
            }
            finally
            {
                File.Delete(file);
            }

            // a pre-count takes its lines from a file too; a pre-count not taken into a count is deleted
            JArray preImported = yp.Import(Room, "code\tqty\n9SI002\t2\n");
            Assert.Equal("9SI002", (string)preImported.Single()["item_no"]);
            string spare = (string)yp.Save(new JObject { ["branch_no"] = Room, ["check_id"] = "1001", ["shelf_no"] = "A2" },
                new JArray(new JObject { ["flow_id"] = 0, ["item_no"] = "9SI002", ["c_qty"] = 2, ["f_qty"] = 2, ["m_qty"] = 2 }))["result"]["sheet_no"];
            Assert.True((bool)yp.Delete(spare)["result"]);
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_im_checkrecord_detail WHERE sheet_no = @n", "@n", spare)));

            JObject closed = pd.Approve((JObject)take["result"], new JArray());
            Assert.Equal("", (string)closed["out"]["err"]);
            Assert.Equal("1", ((string)TestDb.Scalar("SELECT approve_flag FROM t_im_check_init WHERE sheet_no = @n", "@n", checkNo)).Trim());
        }

        /// <summary>The count sheet's item picker opened on the class 9S01 without paging, with no page-size setting stored: both items.</summary>
        [Fact]
        public void CountItemPickerWithoutPagingListsTheClassItems()
        {
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'pop_pagesize_set'");
            JObject picked = new StmSheetCalls(_web, "CRAppService", Room).Call("LoadSelectItems", new JObject
            {
                ["type"] = "cls", ["id"] = "9S01", ["stockNo"] = Room, ["dicQueryParams"] = new JObject(), ["currentOperId"] = "1001", ["currentBranchNo"] = Room,
                ["pageIndex"] = null, ["pageSize"] = null, ["total"] = 0
            });
            Assert.Equal(new[] { "9SI001", "9SI002" }, ((JArray)picked["result"]).Select(i => ((string)i["item_no"]).Trim()).OrderBy(i => i).ToArray());
        }
    }
}
