// The receipt print of the promotion sheet (src/Prc DM) through the program's handler: a promotion of two items
// at store P201 is saved, read back as the screen reads it (GetMaster, GetDetails) and handed to
// CreatePosPrintContent, whose receipt holds the sheet's number, its member level and store, and each item with
// its special price (the promotion receipt has no total).
using System.Net;
using EVMETOR.ESHOP5.Tests.GARRITIX;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Pur
{
    /// <summary>
    /// xUnit runs the tests of the web collection one after another and hands each the shared
    /// WebHostFixture through the constructor. It also builds a new instance for every test and
    /// calls Dispose after it, so each test gets the setup below and its own cleanup.
    /// </summary>
    [Collection("web")]
    public class PrcPrintTests : System.IDisposable
    {
        /// <summary>
        /// The one branch code used throughout: it is the sheet's branch_no, the branchNo of the
        /// save and the last argument of every SheetPrint call. The literal P201 in the inserts and
        /// in Dispose must match it.
        /// </summary>
        private const string Store = "P201";
        private readonly WebHostFixture _web;

        public PrcPrintTests(WebHostFixture web)
        {
            _web = web;
            // Clearing first removes any rows a run that stopped midway may have left, so the
            // inserts below start with no P201 store and no P2A0 items.
            Dispose();
            TestDb.Exec(@"INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_header, trade_type) VALUES ('P201', N'促销店', '0000', '0');
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, status, item_stock, sale_flag, combine_sta, unit_no)
VALUES ('P2A01', N'苹果', 'P2A01', 10, 15, '1', '1', '0', '0', 'kg'), ('P2A02', N'香蕉', 'P2A02', 4, 6, '1', '1', '0', '0', 'kg');");
        }

        public void Dispose()
        {
            // Detail and branch rows are found through their master's sheet_no, so they are
            // deleted before the master rows. Deleting the masters first would leave those rows
            // unmatched.
            TestDb.Exec(@"DELETE FROM t_dm_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_dm_sheet_master WHERE branch_no = 'P201');
DELETE FROM t_dm_sheet_branch WHERE sheet_no IN (SELECT sheet_no FROM t_dm_sheet_master WHERE branch_no = 'P201');
DELETE FROM t_dm_sheet_master WHERE branch_no = 'P201';
DELETE FROM t_bd_item_info WHERE item_no LIKE 'P2A0%';
DELETE FROM t_bd_branch_info WHERE branch_no = 'P201';");
        }

        /// <summary>
        /// Builds one promotion line: price goes to old_price and special goes to spec_saleprice.
        /// The limit, the planned quantity and rate_flag are the same for every line.
        /// </summary>
        private static JObject Line(string item, decimal price, decimal special)
        {
            return new JObject { ["flow_id"] = 0, ["item_no"] = item, ["old_price"] = price, ["spec_saleprice"] = special, ["limit_qty"] = 0, ["pre_saleqty"] = 10, ["rate_flag"] = "不启用" };
        }

        [Fact]
        public void A_saved_promotion_prints_its_number_store_and_each_special_price()
        {
            var master = new JObject { ["branch_no"] = Store, ["vip_type"] = "ALL", ["start_date"] = "2019-05-01", ["end_date"] = "2019-05-31", ["memo"] = "P2" };
            JObject saved = SheetPrint.Post(_web, "Prc/DMAppService/SaveSheet", new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = new JArray(Line("P2A01", 15, 12.5m), Line("P2A02", 6, 4.8m)), ["addedDetDTOs"] = null,
                ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null, ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Store,
                ["branchName"] = "促销店", ["err"] = ""
            }, Store);
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];

            // Prints the saved sheet by its number, passing the operator name admin and an empty
            // confirmer name.
            string content = SheetPrint.PosContent(_web, "Prc/DMAppService", sheetNo, Store, new JObject { ["oper_name"] = "admin", ["confirm_manName"] = "" }, null);
            Assert.Contains("No:" + sheetNo, content);
            Assert.Contains("会员等级:ALL", content);
            Assert.Contains("分店列表:" + Store, content);
            // The item's code and HTML-encoded name close one table row, and its special price
            // opens the next, right-aligned. For P2A01, whose old price is 15, that is 12.5.
            Assert.Contains("P2A01/" + WebUtility.HtmlEncode("苹果") + "</td></tr><tr><td colspan=\"2\" align=\"right\">12.5", content);
            Assert.Contains("P2A02/" + WebUtility.HtmlEncode("香蕉") + "</td></tr><tr><td colspan=\"2\" align=\"right\">4.8", content);
            Assert.Contains("备注：P2", content);
        }

        [Fact]
        public void A_saved_promotion_gives_its_lines_sorted_by_the_item_number()
        {
            var master = new JObject { ["branch_no"] = Store, ["vip_type"] = "ALL", ["start_date"] = "2019-05-01", ["end_date"] = "2019-05-31", ["memo"] = "P2" };
            // The lines go in as P2A02 and then P2A01, so the order read back comes from the sort
            // and not from the order of saving.
            JObject saved = SheetPrint.Post(_web, "Prc/DMAppService/SaveSheet", new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = new JArray(Line("P2A02", 6, 4.8m), Line("P2A01", 15, 12.5m)), ["addedDetDTOs"] = null,
                ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null, ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Store,
                ["branchName"] = "促销店", ["err"] = ""
            }, Store);
            Assert.Equal("", (string)saved["out"]["err"]);

            // Asks for the first page of 20, sorted by item_no ascending; both lines fit on it.
            JObject read = SheetPrint.Post(_web, "Prc/DMAppService/GetDetails", new JObject { ["sheetNo"] = saved["result"]["sheet_no"], ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = "item_no", ["asc"] = true, ["total"] = 0 }, Store);
            Assert.Equal(new[] { "P2A01", "P2A02" }, new[] { (string)read["result"][0]["item_no"], (string)read["result"][1]["item_no"] });
        }

        [Fact]
        public void Delivery_prices_are_completed_for_the_known_items_of_a_list_that_holds_an_unknown_one()
        {
            // P2A09 is never inserted, so the list holds one known item and one unknown one.
            JObject done = SheetPrint.Post(_web, "Prc/PDeliveryAppService/CompletePriceInfo", new JObject
            {
                ["items"] = new JArray(new JObject { ["item_no"] = "P2A01" }, new JObject { ["item_no"] = "P2A09" }),
                ["stockNo"] = Store, ["queryParams"] = new JObject(), ["curOperId"] = "1001", ["curBranchNo"] = Store
            }, Store);
            JArray items = (JArray)done["args"]["items"];
            // 15 equals the sale_price the constructor stores for P2A01; the unknown item's
            // scheme_price comes back as a JSON null.
            Assert.Equal(15m, (decimal)items[0]["scheme_price"]);
            Assert.Equal(JTokenType.Null, items[1]["scheme_price"].Type);
        }
    }
}
