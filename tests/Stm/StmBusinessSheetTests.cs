/*
 * Drives each stock sheet service through the shared web host as its screen would, with
 * StmSheetCalls posting the calls and TestDb reading back the tables they write. The theory runs
 * one sequence for each service row from Sheets: lookup, scan, save, change, print, export,
 * approve, a second save with delete, and import. The fact checks the bundle filter on lookup and
 * on scan. Later steps feed on the sheet number, head and line that earlier steps answered, so the
 * steps must stay in this order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Stm
{
    /// <summary>
    /// The stock sheets kept in t_im_sheet_master/detail, as their screens drive them at the store 9S01 of StmData:
    /// an item is looked up and scanned, the sheet is saved, read back, changed and approved; a second sheet is
    /// deleted; lines come in from a text file; the lines are exported and printed.
    /// </summary>
    [Collection("web")]
    public class StmBusinessSheetTests : IDisposable
    {
        /// <summary>
        /// The host of the "web" collection; every StmSheetCalls made here posts through it.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// xUnit builds a new instance for each theory row and each fact, so StmData.Make runs
        /// before every case and StmData.Clear, from Dispose, after it.
        /// </summary>
        public StmBusinessSheetTests(WebHostFixture web)
        {
            _web = web;
            StmData.Make();
        }

        public void Dispose()
        {
            StmData.Clear();
        }

        /// <summary>
        /// Each row is passed as (service, prefix, head): the service name, the start of the sheet
        /// number its save must answer, and the JSON head that the test completes with branch and
        /// operator fields.
        /// </summary>
        public static IEnumerable<object[]> Sheets()
        {
            // service, sheet-number prefix, the head the screen fills
            yield return new object[] { "JOAppService", "JO", "{\"db_no\":\"-\",\"reason_no\":\"9S1\"}" };
            // The OO and IO rows name the second store 9S02 in d_branch_no and differ in the sign
            // they put in db_no.
            yield return new object[] { "OOAppService", "OO", "{\"d_branch_no\":\"9S02\",\"db_no\":\"-\",\"reason_no\":\"9S2\"}" };
            yield return new object[] { "IOAppService", "IO", "{\"d_branch_no\":\"9S02\",\"db_no\":\"+\"}" };
            // the shortage sheet is written as a transfer-out sheet (OO) by its service
            yield return new object[] { "KOAppService", "OO", "{\"d_branch_no\":\"9S02\",\"db_no\":\"+\"}" };
            // TG also names the supplier 9SS1 of StmData in sup_no.
            yield return new object[] { "TGAppService", "TG", "{\"d_branch_no\":\"9S02\",\"db_no\":\"-\",\"sup_no\":\"9SS1\"}" };
        }

        [Theory]
        [MemberData(nameof(Sheets))]
        public void SheetIsSavedChangedApprovedDeletedImportedAndExported(string service, string prefix, string head)
        {
            // Every call below goes to this service for the store 9S01, whichever row runs.
            var calls = new StmSheetCalls(_web, service, "9S01");
            JObject items = calls.Call("GetItems", new JObject
            {
                ["stockNo"] = "9S01", ["queryParams"] = new JObject { ["itemNo"] = "9SI001", ["isItemExactMatch"] = true, ["branchNo"] = "9S01" },
                ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["msg"] = ""
            });
            // A result of 1 means the exact-match lookup found the item; its price of 5 comes from
            // StmData.
            Assert.Equal(1, (int)items["result"]);
            Assert.Equal(5m, (decimal)items["out"]["itemDTO"]["price"]);

            JObject scan = calls.Call("GetScanDetail", new JObject
            {
                ["stockNo"] = "9S01", ["itemNo"] = "9SI001", ["count"] = 2, ["dicQueryParams"] = new JObject { ["branchNo"] = "9S01" },
                ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["msg"] = ""
            });
            // Scanning with count 2 answers a ready line whose real_qty is that count.
            Assert.Equal(1, (int)scan["result"]);
            JObject line = (JObject)scan["out"]["detailDTO"];
            Assert.Equal(2m, (decimal)line["real_qty"]);
            // flow_id is set to 0 before the line is saved, as the other sheet tests do with each
            // line they add.
            line["flow_id"] = 0;

            // Each row's head gets the same branch, branch name and operator; this object is also
            // reused for the second sheet further down.
            JObject master = JObject.Parse(head);
            master["branch_no"] = "9S01";
            master["branch_name"] = "Stm store 1";
            master["order_man"] = "1001";
            JObject saved = calls.Save(master, new JArray(line));
            // An empty err in the out part means the save went through; result then holds the
            // saved head.
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith(prefix + "9S01", sheetNo);
            // Amount sums sub_amt over the stored lines: 2 scanned × price 5 = 10.
            Assert.Equal(10m, Amount(sheetNo));

            JArray lines = calls.Details(sheetNo);
            JObject stored = (JObject)lines.Single();
            Assert.Equal("9SI001", (string)stored["item_no"]);
            // The stored line is changed to 3 at price 5 and sent back with the saved head, both
            // as the lines and again in the fifth argument.
            stored["real_qty"] = 3;
            stored["price"] = 5;
            JObject savedHead = (JObject)saved["result"];
            JObject changed = calls.Save(savedHead, new JArray(stored), null, null, new JArray(stored));
            Assert.Equal("", (string)changed["out"]["err"]);
            // the screen goes on with the head the save answered (its row version moved on)
            savedHead = (JObject)changed["result"];
            // The change is checked in the table itself, not through the service.
            Assert.Equal(3m, Convert.ToDecimal(TestDb.Scalar("SELECT real_qty FROM t_im_sheet_detail WHERE sheet_no = @n", "@n", sheetNo)));

            // the screen prints the head and lines it shows
            savedHead["d_branch_name"] = "Stm store 2";
            // The print call's answer is not checked here.
            calls.Call("CreatePosPrintContent", new JObject { ["printDto"] = new JObject(), ["master"] = savedHead, ["details"] = new JArray(line) });
            JObject export = calls.Call("Convert2ItemDetailExportDataTable", new JObject { ["sheetNo"] = sheetNo, ["dt"] = new JArray(), ["error"] = "" });
            // The export answers true on success; the error in its out part is used as the failure
            // message.
            Assert.True((bool)export["result"], (string)export["out"]["error"]);

            // Lines are read back fresh for the approval, so they carry what the change stored.
            JObject approved = calls.Approve(savedHead, calls.Details(sheetNo));
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.True((bool)approved["result"]["isApproved"]);
            DataTable row = TestDb.Table("SELECT approve_flag, confirm_man FROM t_im_sheet_master WHERE sheet_no = @n", "@n", sheetNo);
            // Trim is needed because the stored flag and operator code can come back with trailing
            // padding.
            Assert.Equal("1", ((string)row.Rows[0]["approve_flag"]).Trim());
            Assert.Equal("1001", ((string)row.Rows[0]["confirm_man"]).Trim());

            // A second sheet is saved from the first head with a line of 1, then deleted; the
            // count of 0 shows its head row is gone.
            line["real_qty"] = 1;
            string second = (string)calls.Save(master, new JArray(line))["result"]["sheet_no"];
            Assert.True((bool)calls.Delete(second)["result"]);
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_im_sheet_master WHERE sheet_no = @n", "@n", second)));

            // Tab-separated text with a header row: two codes give two lines, and 9SI001 takes the
            // quantity 4 from the file.
            JArray imported = calls.Import("9S01", "code\tqty\n9SI001\t4\n9SI002\t1\n");
            Assert.Equal(2, imported.Count);
            Assert.Equal(4m, (decimal)imported.Single(l => (string)l["item_no"] == "9SI001")["real_qty"]);
        }

        /// <summary>
        /// A sheet that forbids bundled items (filterItemNoType "1") finds the ordinary item 1, typed or scanned, and
        /// refuses a bundle as one.
        /// </summary>
        [Fact]
        public void SheetThatForbidsBundlesFindsAnOrdinaryItem()
        {
            // Adds a bundle item 9SIB1 (combine_sta '1') with a price at 9S01, so the lookup finds
            // a row it can refuse.
            TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_subno, item_name, item_clsno, item_brand, main_supcust, unit_no, item_size, price, sale_price, purchase_spec, item_stock, stock_type, status, sale_flag, combine_sta)"
                + " VALUES ('9SIB1', '9SB1', 'Stm bundle', '9S01', '9SB', '9SS1', 'pc', 'S', 5, 10, 1, '1', '0', '1', '0', '1');"
                + " INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag, supcust_no) VALUES ('9S01', '9SIB1', 5, 10, '0', '9SS1')");
            var oo = new StmSheetCalls(_web, "OOAppService", "9S01");
            JObject typed = oo.Call("GetItems", new JObject
            {
                ["stockNo"] = "9S01", ["queryParams"] = new JObject { ["itemNo"] = "9SI001", ["isItemExactMatch"] = true, ["branchNo"] = "9S01", ["filterItemNoType"] = "1" },
                ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["msg"] = ""
            });
            // The ordinary item still passes the filter on the OO service.
            Assert.Equal(1, (int)typed["result"]);
            Assert.Equal("9SI001", ((string)typed["out"]["itemDTO"]["item_no"]).Trim());
            JObject bundle = oo.Call("GetItems", new JObject
            {
                ["stockNo"] = "9S01", ["queryParams"] = new JObject { ["itemNo"] = "9SIB1", ["isItemExactMatch"] = true, ["branchNo"] = "9S01", ["filterItemNoType"] = "1" },
                ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["msg"] = ""
            });
            // The bundle is refused with result 0, and the message names its code.
            Assert.Equal(0, (int)bundle["result"]);
            Assert.Equal("该商品【9SIB1】属于【捆绑商品】,不允许捆绑商品发生业务！", (string)bundle["out"]["msg"]);
            JObject bundleScanned = oo.Call("GetScanDetail", new JObject
            {
                ["stockNo"] = "9S01", ["itemNo"] = "9SIB1", ["count"] = 1, ["dicQueryParams"] = new JObject { ["branchNo"] = "9S01", ["filterItemNoType"] = "1" },
                ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["msg"] = ""
            });
            // A scanned bundle is refused as well.
            Assert.Equal(0, (int)bundleScanned["result"]);
            // The IO service scans the ordinary item with the same filter and finds it.
            JObject scanned = new StmSheetCalls(_web, "IOAppService", "9S01").Call("GetScanDetail", new JObject
            {
                ["stockNo"] = "9S01", ["itemNo"] = "9SI001", ["count"] = 1, ["dicQueryParams"] = new JObject { ["branchNo"] = "9S01", ["filterItemNoType"] = "1" },
                ["curOperId"] = "1001", ["curBranchNo"] = "9S01", ["msg"] = ""
            });
            Assert.Equal(1, (int)scanned["result"]);
            Assert.Equal("9SI001", ((string)scanned["out"]["detailDTO"]["item_no"]).Trim());
        }

        /// <summary>
        /// Sums sub_amt over every detail line of the sheet.
        /// </summary>
        private static decimal Amount(string sheetNo)
        {
            return Convert.ToDecimal(TestDb.Scalar("SELECT SUM(sub_amt) FROM t_im_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
        }
    }
}
