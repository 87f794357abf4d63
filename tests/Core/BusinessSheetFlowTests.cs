/*
 * Drives the sheet service over HTTP through the shared web host, with its data seeded straight
 * into the database. The constructor inserts a branch, a supplier, two items, a barcode for the
 * pear and branch stock for the apple, all under a random key, and Dispose deletes them again.
 * Each test posts JSON through Call, which fails on any non-200 status and parses the answer.
 * SaveArgs and ApproveArgs wrap a master and its lines in the request shape, while Lines and
 * SheetAmount read the stored results back from the tables.
 */
using System;
using System.Data;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Core
{
    /// <summary>
    /// The business-sheet flow of Application.Core (BaseBusinessAppService over BaseSheetAppService)
    /// through a real sheet service as the program serves it: the supplier return sheet ZR of
    /// GARRITIX. Items are looked up by code and barcode, a sheet is saved, changed and approved.
    /// </summary>
    [Collection("web")]
    public class BusinessSheetFlowTests : IDisposable
    {
        /// <summary>
        /// Route prefix of the service; Call appends the method name.
        /// </summary>
        private const string Service = "api/GARRITIX/ZRAppService/";
        private readonly WebHostFixture _web;
        private readonly string _branch;
        private readonly string _supplier;
        private readonly string _apple;
        private readonly string _pear;
        private readonly string _barcode;

        public BusinessSheetFlowTests(WebHostFixture web)
        {
            _web = web;
            // Next(100, 999) gives a key from 100 to 998, so the branch, supplier and item codes
            // of one run differ from those left by another.
            string key = new Random().Next(100, 999).ToString();
            _branch = "9" + key;
            _supplier = "CS" + key;
            _apple = "CA" + key;
            _pear = "CP" + key;
            // "69", the 3-digit key and 8 more digits make a 13-digit barcode.
            _barcode = "69" + key + "0000011";
            TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES (@b, 'core test store', '0')", "@b", _branch);
            TestDb.Exec("INSERT INTO t_bd_supcust_info (supcust_no, sup_name) VALUES (@s, 'core test supplier')", "@s", _supplier);
            // Apple has a price of 10 and pear 8; this price column is what the item and scan
            // lookups return and what Line multiplies.
            TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, status, item_stock, sale_flag, combine_sta, item_clsno, item_brand, unit_no, purchase_spec, main_supcust, purchase_tax)" +
                        " VALUES (@a, 'apple', @a, 10, 15, '1', '1', '0', '0', '01', 'B1', 'kg', 12, @s, 0.13), (@p, 'pear', @p, 8, 12, '1', '1', '0', '0', '01', 'B1', 'kg', 6, @s, 0.13)",
                "@a", _apple, "@p", _pear, "@s", _supplier);
            TestDb.Exec("INSERT INTO t_bd_item_barcode (item_no, item_barcode) VALUES (@p, @c)", "@p", _pear, "@c", _barcode);
            // Only the apple has stock in the branch: 5 at an average cost of 9.5, which GetItems
            // reports as stock_qty.
            TestDb.Exec("INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES (@b, @a, 5, 9.5)", "@b", _branch, "@a", _apple);
        }

        public void Dispose()
        {
            // Details go before masters, and items before the supplier and branch, so rows that
            // refer to others are removed first.
            TestDb.Exec("DELETE FROM t_zm_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_zm_sheet_master WHERE branch_no = @b)", "@b", _branch);
            TestDb.Exec("DELETE FROM t_zm_sheet_master WHERE branch_no = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_im_branch_stock WHERE branch_no = @b", "@b", _branch);
            TestDb.Exec("DELETE FROM t_bd_item_barcode WHERE item_no IN (@a, @p)", "@a", _apple, "@p", _pear);
            TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no IN (@a, @p)", "@a", _apple, "@p", _pear);
            TestDb.Exec("DELETE FROM t_bd_supcust_info WHERE supcust_no = @s", "@s", _supplier);
            TestDb.Exec("DELETE FROM t_bd_branch_info WHERE branch_no = @b", "@b", _branch);
        }

        [Fact]
        public void SheetIsSavedWithItemsByCodeChangedAndApprovedOnce()
        {
            // The item typed by its code comes back priced and stocked for the branch.
            JObject items = Call("GetItems", new JObject
            {
                ["stockNo"] = _branch, ["queryParams"] = new JObject { ["itemNo"] = _apple, ["isItemExactMatch"] = true, ["branchNo"] = _branch },
                ["curOperId"] = "1001", ["curBranchNo"] = _branch, ["msg"] = ""
            });
            // A result of 1 marks a found item, and its DTO carries the price 10 and the branch
            // stock 5.
            Assert.Equal(1, (int)items["result"]);
            JToken apple = items["out"]["itemDTO"];
            Assert.Equal(_apple, (string)apple["item_no"]);
            Assert.Equal(10m, (decimal)apple["price"]);
            Assert.Equal(5m, (decimal)apple["stock_qty"]);

            // The new master has no sheet_no, and the service assigns one starting with "ZR" and
            // the branch number. One apple line of 2 at 10 gives sub_amt 20 and sheet_amt 20.
            JObject saved = Call("SaveSheet", SaveArgs(new JObject { ["branch_no"] = _branch, ["sup_no"] = _supplier },
                new JArray(Line(apple, 2, 0)), null, null));
            string sheetNo = (string)saved["result"]["sheet_no"];
            // Success leaves err empty; a failure puts its message there and returns a null
            // result, as the later tests check.
            Assert.Equal("", (string)saved["out"]["err"]);
            Assert.StartsWith("ZR" + _branch, sheetNo);
            DataTable lines = Lines(sheetNo);
            Assert.Equal(1, lines.Rows.Count);
            Assert.Equal(20m, Convert.ToDecimal(lines.Rows[0]["sub_amt"]));
            Assert.Equal(20m, SheetAmount(sheetNo));

            // The pear is scanned by its barcode; the update adds it and deletes the apple.
            JObject scan = Call("GetScanDetail", new JObject
            {
                ["stockNo"] = _branch, ["itemNo"] = _barcode, ["count"] = 3, ["dicQueryParams"] = new JObject { ["branchNo"] = _branch },
                ["curOperId"] = "1001", ["curBranchNo"] = _branch, ["msg"] = ""
            });
            // The barcode finds the pear, and a count of 3 at price 8 gives sub_amt 3 × 8 = 24.
            Assert.Equal(1, (int)scan["result"]);
            JToken pear = scan["out"]["detailDTO"];
            Assert.Equal(_pear, (string)pear["item_no"]);
            Assert.Equal(24m, (decimal)pear["sub_amt"]);

            // The apple line is deleted by the flow_id stored for it, while a new line goes in
            // with flow_id 0.
            JObject appleLine = Line(apple, 2, Convert.ToDecimal(lines.Rows[0]["flow_id"]));
            JObject pearLine = Line(pear, 3, 0);
            // The pear is passed both in the full list and as added, the apple only as deleted.
            // Afterwards the sheet holds the pear alone, with a total of 24.
            JObject updated = Call("SaveSheet", SaveArgs(new JObject { ["sheet_no"] = sheetNo, ["branch_no"] = _branch, ["sup_no"] = _supplier },
                new JArray(pearLine), new JArray(pearLine), new JArray(appleLine)));
            Assert.Equal("", (string)updated["out"]["err"]);
            lines = Lines(sheetNo);
            Assert.Equal(1, lines.Rows.Count);
            Assert.Equal(_pear, (string)lines.Rows[0]["item_no"]);
            Assert.Equal(24m, SheetAmount(sheetNo));

            JObject master = new JObject { ["sheet_no"] = sheetNo, ["branch_no"] = _branch, ["sup_no"] = _supplier };
            // Approval sends the stored flow_id of the pear line, and the operator of the request
            // (1001) is recorded as confirm_man.
            JObject approved = Call("ApproveSheet", ApproveArgs(master, new JArray(Line(pear, 3, Convert.ToDecimal(lines.Rows[0]["flow_id"])))));
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.True((bool)approved["result"]["isApproved"]);
            DataTable stored = TestDb.Table("SELECT approve_flag, confirm_man FROM t_zm_sheet_master WHERE sheet_no = @n", "@n", sheetNo);
            // The flag and operator columns come back padded, so they are trimmed before
            // comparing.
            Assert.Equal("1", ((string)stored.Rows[0]["approve_flag"]).Trim());
            Assert.Equal("1001", ((string)stored.Rows[0]["confirm_man"]).Trim());

            // An approved sheet is neither approved again nor changed.
            JObject again = Call("ApproveSheet", ApproveArgs(master, new JArray(Line(pear, 3, Convert.ToDecimal(lines.Rows[0]["flow_id"])))));
            // The second approval returns a null result with the already-approved message.
            Assert.Equal(JTokenType.Null, again["result"].Type);
            Assert.Equal("单据已审核，不能重复审核！", (string)again["out"]["err"]);
        }

        [Fact]
        public void ValidatorRefusesSheetWithoutSupplier()
        {
            // Line only needs item_no and price from the item, so a bare JObject stands for the
            // looked-up item.
            JObject apple = new JObject { ["item_no"] = _apple, ["price"] = 10 };
            JObject refused = Call("SaveSheet", SaveArgs(new JObject { ["branch_no"] = _branch }, new JArray(Line(apple, 1, 0)), null, null));
            Assert.Equal(JTokenType.Null, refused["result"].Type);
            Assert.Equal("供应商不能为空！", (string)refused["out"]["err"]);
            // No master row was written for the branch: the refusal comes before any insert.
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_zm_sheet_master WHERE branch_no = @b", "@b", _branch)));
        }

        [Fact]
        public void SheetChangedByAnotherUserSinceItWasReadIsNotSaved()
        {
            JObject apple = new JObject { ["item_no"] = _apple, ["price"] = 10 };
            JObject saved = Call("SaveSheet", SaveArgs(new JObject { ["branch_no"] = _branch, ["sup_no"] = _supplier }, new JArray(Line(apple, 1, 0)), null, null));
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The client read the sheet at row version 1; another user's save moved it on to 2.
            TestDb.Exec("UPDATE t_zm_sheet_master SET time_stamp = @t WHERE sheet_no = @n", "@t", new byte[] { 2 }, "@n", sheetNo);

            // The client sends time_stamp 1 while the stored row holds 2, so the save is refused
            // with the changed-by-another-user message and memo stays NULL.
            JObject master = new JObject { ["sheet_no"] = sheetNo, ["branch_no"] = _branch, ["sup_no"] = _supplier, ["memo"] = "late", ["time_stamp"] = new byte[] { 1 } };
            JObject stale = Call("SaveSheet", SaveArgs(master, new JArray(Line(apple, 1, 0)), null, null));
            Assert.Equal(JTokenType.Null, stale["result"].Type);
            Assert.Equal("此单据已被其它用户修改，请重新打开！", (string)stale["out"]["err"]);
            Assert.Equal(DBNull.Value, TestDb.Scalar("SELECT memo FROM t_zm_sheet_master WHERE sheet_no = @n", "@n", sheetNo));
        }

        private JObject Call(string method, JObject args)
        {
            string answer;
            // Post sends operator 1001 and the test branch along with the body. The answer text
            // becomes the assertion message, so a failed call shows the server's reply.
            HttpStatusCode status = _web.Post(Service + method, args.ToString(), out answer, "1001", _branch);
            Assert.True(status == HttpStatusCode.OK, answer);
            return JObject.Parse(answer);
        }

        private JObject SaveArgs(JObject master, JArray lines, JArray added, JArray deleted)
        {
            // updatedDetDTOs is null in every call here; changes to lines go through added and
            // deleted lines.
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = added, ["deletedDetDTOs"] = deleted, ["updatedDetDTOs"] = null,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = _branch, ["branchName"] = "core test store", ["err"] = ""
            };
        }

        private JObject ApproveArgs(JObject master, JArray lines)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["operId"] = "1001", ["operName"] = "admin",
                ["branchNo"] = _branch, ["branchName"] = "core test store", ["err"] = ""
            };
        }

        private static JObject Line(JToken item, decimal qty, decimal flowId)
        {
            // sub_amt is price × qty, so the first apple line is 10 × 2 = 20.
            decimal price = (decimal)item["price"];
            return new JObject
            {
                ["flow_id"] = flowId, ["item_no"] = item["item_no"], ["real_qty"] = qty, ["price"] = price, ["sub_amt"] = price * qty
            };
        }

        private static decimal SheetAmount(string sheetNo)
        {
            return Convert.ToDecimal(TestDb.Scalar("SELECT sheet_amt FROM t_zm_sheet_master WHERE sheet_no = @n", "@n", sheetNo));
        }

        private static DataTable Lines(string sheetNo)
        {
            // Ordered by flow_id, so row 0 is the line stored first.
            return TestDb.Table("SELECT flow_id, item_no, real_qty, valid_price, sub_amt FROM t_zm_sheet_detail WHERE sheet_no = @n ORDER BY flow_id", "@n", sheetNo);
        }
    }
}
