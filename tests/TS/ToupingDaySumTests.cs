/*
 * Seeds one class with two items and three day-sum rows dated today, then checks the big screen's
 * item list and class list against them. The numbers are net of returns: item 9ZT1 sold 5 with 1
 * returned at store 9ZB1 and 2 at 9ZB2, giving a quantity of 6.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.TS
{
    /// <summary>The big screen's item and class lists of the day, read from t_rm_daysum (its sale_price; the class is the item's).</summary>
    [Collection("web")]
    public class ToupingDaySumTests
    {
        private readonly WebHostFixture _web;

        public ToupingDaySumTests(WebHostFixture web) { _web = web; }

        [Fact]
        public void Items_and_classes_of_the_day_are_ranked()
        {
            // Deletes in child-to-parent order (day sums, items, class), so a rerun after a failed
            // test starts from empty rows.
            const string clean = @"DELETE FROM t_rm_daysum WHERE item_no IN ('9ZT1','9ZT2'); DELETE FROM t_bd_item_info WHERE item_no IN ('9ZT1','9ZT2');
                DELETE FROM t_bd_item_cls WHERE item_clsno = '9ZC';";
            // @d is bound to today's date, since the lists read the current day.
            TestDb.Exec(clean + @"
                INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('9ZC', N'九饮料');
                INSERT INTO t_bd_item_info (item_no, item_name, item_clsno) VALUES ('9ZT1', N'九可乐', '9ZC'), ('9ZT2', N'九雪碧', '9ZC');
                INSERT INTO t_rm_daysum (branch_no, item_no, oper_date, sale_qty, ret_qty, sale_amt, ret_amt, sale_price)
                VALUES ('9ZB1', '9ZT1', @d, 5, 1, 15, 3, 3), ('9ZB2', '9ZT1', @d, 2, 0, 8, 0, 4), ('9ZB1', '9ZT2', @d, 1, 0, 2.5, 0, 2.5);",
                "@d", DateTime.Now.ToString("yyyy-MM-dd"));
            try
            {
                var items = Api.Call(_web, "TS/ToupingAppService/TopItemSaleList4", new { pageSize = 50 })["result"];
                var cola = items.Single(r => (string)r["ItemName"] == "九可乐");
                Assert.Equal(6m, (decimal)cola["Quantity"]);
                // 3.5 is the mean of the two rows' sale_price, 3 and 4.
                Assert.Equal(3.5m, (decimal)cola["SalePrice"]);
                var classes = Api.Call(_web, "TS/ToupingAppService/TopClsSaleList3", new { pageSize = 50 })["result"];
                // 22.5 is the class's sales of 15 + 8 + 2.5, less the 3 returned.
                Assert.Equal(22.5m, (decimal)classes.Single(r => (string)r["ItemName"] == "九饮料")["SaleAmount"]);
            }
            finally
            {
                // Runs even when an assertion fails.
                TestDb.Exec(clean);
            }
        }
    }
}
