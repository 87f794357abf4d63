/*
 * Tests the store-settings services through the shared web host, checking both the service answers
 * and the database rows they write. xUnit builds a new instance for each test, so the constructor
 * reseeds the data every time. It sets up branch T831 and item TE01, whose head-office prices are
 * 10 sale, 9 vip and 8 vip2. TE01 also gets a T831 price row with sale 11 and vip_price2 7, so a
 * test can tell which source a service read. Each test calls a service route and then reads tables
 * with TestDb.Scalar to confirm the effect.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Bas
{
    /// <summary>Store settings: store mode, TV display items, branch item service, item business settings, appointments, the TV dashboard.</summary>
    [Collection("web")]
    public class BasSettingsTests : System.IDisposable
    {
        /// <summary>
        /// Host fixture shared by the "web" collection; xUnit runs the tests of one collection one
        /// after another, so the shared rows seeded here are not raced.
        /// </summary>
        private readonly WebHostFixture _web;

        public BasSettingsTests(WebHostFixture web)
        {
            _web = web;
            // The 'TE%' deletes come first so rows left by earlier tests, including TE04, TE05 and
            // TE11–TE13, don't clash with the inserts. The branch row's prices (11, 7) differ from
            // the item's (10, 8) so the price source can be told apart.
            TestDb.Exec(@"DELETE FROM t_bd_item_info WHERE item_no LIKE 'TE%'; DELETE FROM t_pc_branch_price WHERE item_no LIKE 'TE%';
                DELETE FROM t_bd_branch_info WHERE branch_no = 'T831';
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('T831', N'设置店');
                INSERT INTO t_bd_item_info (item_no, item_name, unit_no, sale_price, vip_price, vip_price2, item_picture, combine_sta, status, sale_flag)
                    VALUES ('TE01', N'展示商品', N'个', 10, 9, 8, 'p.png', '0', '1', '0');
                INSERT INTO t_pc_branch_price (branch_no, item_no, sale_price, vip_price2, sale_flag) VALUES ('T831', 'TE01', 11, 7, '0');");
        }

        [Fact]
        public void StoreModeIsSavedAndReadPastTheSettingsCache()
        {
            // Only fills the service's message argument; its value is never checked.
            string message = "";
            Assert.True((bool)Api.Call(_web, "Bas/ShopModeAppService/InsertOrUpdate", new { styleNo = "1", message })["result"]);
            Assert.Equal("1", (string)Api.Call(_web, "Bas/ShopModeAppService/LoadSystem", new { })["result"]["styleNo"]);
            // Writes the stored mode directly, bypassing the service. LoadSystem must then answer
            // '2', not the '1' it returned just before, so the read cannot come from a cached
            // copy.
            TestDb.Exec("UPDATE t_sys_system SET sys_var_value = '2' WHERE sys_var_id = 'shop_mode'");
            var system = Api.Call(_web, "Bas/ShopModeAppService/LoadSystem", new { })["result"];
            Assert.Equal("2", (string)system["styleNo"]);
            // Expects three supported store modes to be listed.
            Assert.Equal(3, ((JArray)system["support"]).Count);
        }

        [Fact]
        public void TvDisplayGroupShowsItsItemsWithTheChosenMemberPrice()
        {
            // Removes the vip_price_show row so the default answer of GetSystemValue can be
            // checked.
            TestDb.Exec("DELETE FROM t_bd_tv_show_item WHERE group_id = 91; DELETE FROM t_sys_system WHERE sys_var_id = 'vip_price_show'");
            var items = new[] { new { group_id = 91m, item_no = "TE01" } };
            Assert.True((bool)Api.Call(_web, "Bas/ItemTVShowSetAppService/Save", new { data = items, err = "" })["result"]);
            // With no stored row, the setting is expected to read as "vip_price".
            Assert.Equal("vip_price", (string)Api.Call(_web, "Bas/ItemTVShowSetAppService/GetSystemValue", new { systemId = "vip_price_show" })["result"]);
            Assert.True((bool)Api.Call(_web, "Bas/ItemTVShowSetAppService/SetSystemValue", new { sys_var_id = "vip_price_show", sys_var_value = "vip_price2" })["result"]);
            // After vip_price2 is chosen, the query for branch T831 is expected to take prices
            // from the branch row: sale 11, not the item's 10, and vip 7, not the item's 9 or 8.
            var shown = (JArray)Api.Call(_web, "Bas/ItemTVShowSetAppService/QueryItems", new { groupId = 91, branchNo = "T831" })["result"];
            var item = shown.Single();
            Assert.Equal("展示商品", (string)item["item_name"]);
            Assert.Equal(11m, (decimal)item["sale_price"]);
            Assert.Equal("vip_price2", (string)item["vip_priceid"]);
            Assert.Equal(7m, (decimal)item["vip_price"]);
        }

        [Fact]
        public void BranchItemsAreStoppedAndReturnedToSale()
        {
            // sale_flag "0" matches the seeded on-sale state; stopping is expected to set the
            // branch row to '1'.
            var item = new[] { new { item_no = "TE01", branch_no = "T831", sale_flag = "0", stock_qty = 0m } };
            var stopped = Api.Call(_web, "Bas/BranchSettingAppService/StopService", new { itemNos = item, err = "" });
            Assert.True((bool)stopped["result"], (string)stopped["out"]["err"]);
            Assert.Equal("1", TestDb.Scalar("SELECT sale_flag FROM t_pc_branch_price WHERE branch_no = 'T831' AND item_no = 'TE01'"));
            // Sending the item again with sale_flag "1", already stopped, is expected to be
            // refused with the "nothing selected to stop" message, since no row qualifies.
            var none = Api.Call(_web, "Bas/BranchSettingAppService/StopService", new { itemNos = new[] { new { item_no = "TE01", branch_no = "T831", sale_flag = "1", stock_qty = 0m } }, err = "" });
            Assert.Equal("您没有选择任何需要停售的商品！", (string)none["out"]["err"]);
            var back = new[] { new { item_no = "TE01", branch_no = "T831", sale_flag = "1", stock_qty = 0m } };
            // Recovery also takes the operator and login branch, and is expected to put sale_flag
            // back to '0'.
            Assert.True((bool)Api.Call(_web, "Bas/BranchSettingAppService/RecoverService", new { itemNos = back, OperId = "1001", LoginBranchNo = "0000", err = "" })["result"]);
            Assert.Equal("0", TestDb.Scalar("SELECT sale_flag FROM t_pc_branch_price WHERE branch_no = 'T831' AND item_no = 'TE01'"));
        }

        [Fact]
        public void StoppingACombinationItemInTwoBranchesStopsItsPartsInBoth()
        {
            // TE04 is marked combine_sta '4' and split into one TE05. Both items get on-sale price
            // rows in T831 and in the extra branch T832.
            TestDb.Exec(@"DELETE FROM t_bd_item_combsplit WHERE comb_item_no = 'TE04'; DELETE FROM t_bd_branch_info WHERE branch_no = 'T832';
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('T832', N'设置二店');
                INSERT INTO t_bd_item_info (item_no, item_name, combine_sta) VALUES ('TE04', N'组合装', '4'), ('TE05', N'单品', '0');
                INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES ('TE04', 'TE05', 1);
                INSERT INTO t_pc_branch_price (branch_no, item_no, sale_flag) VALUES ('T831', 'TE04', '0'), ('T832', 'TE04', '0'), ('T831', 'TE05', '0'), ('T832', 'TE05', '0');");
            // One item in two branches; stopping the combination is expected to stop its part TE05
            // in each branch (checked below).
            var items = new[] { new { item_no = "TE04", branch_no = "T831", sale_flag = "0", stock_qty = 0m }, new { item_no = "TE04", branch_no = "T832", sale_flag = "0", stock_qty = 0m } };
            Assert.True((bool)Api.Call(_web, "Bas/BranchSettingAppService/StopService", new { itemNos = items, err = "" })["result"]);
            Assert.Equal("1", TestDb.Scalar("SELECT sale_flag FROM t_pc_branch_price WHERE branch_no = 'T831' AND item_no = 'TE05'"));
            Assert.Equal("1", TestDb.Scalar("SELECT sale_flag FROM t_pc_branch_price WHERE branch_no = 'T832' AND item_no = 'TE05'"));
        }

        [Fact]
        public void TvItemPickerCountsEveryMatchWhenPaged()
        {
            // Three items in class TEC2, one more than the page size used below.
            TestDb.Exec(@"INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, combine_sta, status) VALUES ('TE11', N'一', 'TEC2', '0', '1'), ('TE12', N'二', 'TEC2', '0', '1'), ('TE13', N'三', 'TEC2', '0', '1');");
            // Asks for page 1 of size 2.
            var page = Api.Call(_web, "Bas/ItemTVShowSetAppService/LoadSelectItems", new { type = "cls", id = "TEC2", stockNo = "0000", dicQueryParams = new { }, currentOperId = "1001", currentBranchNo = "0000", pageIndex = 1, pageSize = 2, total = 0 });
            Assert.Equal(2, ((JArray)page["result"]).Count);
            // The out total counts all three matches, not only the two rows on the page.
            Assert.Equal(3, (int)page["out"]["total"]);
        }

        [Fact]
        public void ItemBusinessSettingIsSavedWithItsItemsAndDeleted()
        {
            // A parameter setting TPS1 must exist for the business setting to point at.
            TestDb.Exec(@"DELETE FROM t_bd_parameter_setting WHERE setting_no = 'TPS1'; DELETE FROM t_bd_paramset_master WHERE setting_no = 'TPS1';
                INSERT INTO t_bd_parameter_setting (setting_no, setting_name) VALUES ('TPS1', N'不打折');");
            var master = new { setting_no = "TPS1", pro_type = "1", flag = "1" };
            Assert.True((bool)Api.Call(_web, "Bas/ItemBuinessSettingAppService/AddItemBuinessSetting", new { Master = master, Details = new[] { new { item_no = "TE01" } } })["result"]);
            // pro_id is generated by the database, so it is read back to drive the query and
            // delete calls. QueryMast takes it as a string and QueryDatetial as a number.
            int proId = Convert.ToInt32(TestDb.Scalar("SELECT pro_id FROM t_bd_paramset_master WHERE setting_no = 'TPS1'"));
            var saved = (JArray)Api.Call(_web, "Bas/ItemBuinessSettingAppService/QueryMast", new { proid = proId.ToString() })["result"];
            Assert.Equal("不打折", (string)saved.Single()["setting_name"]);
            var items = (JArray)Api.Call(_web, "Bas/ItemBuinessSettingAppService/QueryDatetial", new { proid = proId })["result"];
            Assert.Equal("TE01", (string)items.Single()["item_no"]);
            Assert.True((bool)Api.Call(_web, "Bas/ItemBuinessSettingAppService/DeleteItemSetting", new { id = proId })["result"]);
            // Expected to come back null once the master row has been deleted.
            Assert.Null(TestDb.Scalar("SELECT pro_id FROM t_bd_paramset_master WHERE setting_no = 'TPS1'"));
        }

        [Fact]
        public void TvDashboardShowsTheDaysSales()
        {
            // Local date in yyyy-MM-dd form is the oper_date key the dashboard reads for "today".
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Sales 120 minus returns 20 should show as 100 on the dashboard.
            TestDb.Exec(@"DELETE FROM t_da_jxc_daysum WHERE oper_date = @d;
                INSERT INTO t_da_jxc_daysum (oper_date, branch_no, item_no, pos_amt, pos_ret_amt) VALUES (@d, 'T831', 'TE01', 120, 20);", "@d", today);
            var day = Api.Call(_web, "Bas/OperationTVAppService/GetDaymap", new { })["result"];
            Assert.True((bool)day["IsLogin"]);
            Assert.Equal(100m, (decimal)day["SaleAmount"]);
            // Removes today's seeded row again.
            TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE oper_date = @d", "@d", today);
        }
    

        [Fact]
        public void ItemDisplayOrderIsSaved()
        {
            // Gives TE01 display position 3; the save is expected to write it into
            // t_bd_item_info.item_order.
            var order = new[] { new { item_no = "TE01", item_order = 3 } };
            Assert.True((bool)Api.Call(_web, "Bas/ItemSortAppService/Save", new { data = order, err = "" })["result"]);
            Assert.Equal(3, System.Convert.ToInt32(TestDb.Scalar("SELECT item_order FROM t_bd_item_info WHERE item_no = 'TE01'")));
        }

        [Fact]
        public void ClassSkuLimitOfABranchIsSavedAndListed()
        {
            // Class TEC must exist, and T831's old limits are cleared, so the insert below is the
            // only row for the branch.
            TestDb.Exec(@"DELETE FROM t_bd_branchcls_sku WHERE branch_no = 'T831'; DELETE FROM t_bd_item_cls WHERE item_clsno = 'TEC';
                INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('TEC', N'饮料');");
            // The answer is expected to echo the saved row, and the limit 30 is then read straight
            // from the table.
            var saved = Api.Call(_web, "Bas/BranchSkuSettingAppService/Insert", new { data = new { branch_no = "T831", item_clsno = "TEC", sku = 30, memo = "" }, operId = "1001", operName = "admin", branchNo = "0000", branchName = "", error = "" });
            Assert.Equal("TEC", (string)saved["result"]["item_clsno"]);
            Assert.Equal(30, System.Convert.ToInt32(TestDb.Scalar("SELECT sku FROM t_bd_branchcls_sku WHERE branch_no = 'T831' AND item_clsno = 'TEC'")));
        }

        /// <summary>
        /// Runs after each test.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
