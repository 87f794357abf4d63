/*
 * Tests the big screen's registry check, title and branch sales chart against the system variables
 * and day sums in the database. Before each test, the constructor removes the registry entry and
 * sets a stored screen name and a light theme, so every test starts unregistered. Dispose then
 * calls Api.Cleanup.
 */
using System;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.TS
{
    [Collection("web")]
    public class ToupingTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public ToupingTests(WebHostFixture web)
        {
            _web = web;
            // Deleting vafunc_27 here means CheckRegistry sees no entry until a test inserts one.
            TestDb.Exec(@"DELETE FROM t_sys_system WHERE sys_var_id IN ('vafunc_27', 'oper_cen_name', 'oper_cen_theme');
                INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('oper_cen_name', N'总部大屏');
                INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('oper_cen_theme', 'light');");
        }

        [Fact]
        public void LicenceNumberIsRequiredAndAnyOtherTextIsRefused()
        {
            Assert.False((bool)Api.Call(_web, "TS/ToupingAppService/CheckRegistry", new { })["result"]);
            var title = Api.Call(_web, "TS/ToupingAppService/GetTitleInfo", new { })["result"];
            // While unregistered, the title and theme are the defaults asserted here, not the
            // stored name and 'light'.
            Assert.Equal("运营指挥中心", (string)title["Title"]);
            Assert.Equal("dark", (string)title["ThemeName"]);

            // A value that is not a licence number: registration still fails, and the title stays
            // the default.
            TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('vafunc_27', 'ESHOP5|ESHOP5|ESHOP5')");
            Assert.False((bool)Api.Call(_web, "TS/ToupingAppService/CheckRegistry", new { })["result"]);
            Assert.Equal("运营指挥中心", (string)Api.Call(_web, "TS/ToupingAppService/GetTitleInfo", new { })["result"]["Title"]);
        }

        [Fact]
        public void BranchSalesOfTheDayAreRankedForTheChart()
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Two branches sell item I1 today. @d is bound to today's date.
            TestDb.Exec(@"DELETE FROM t_da_jxc_daysum WHERE branch_no IN ('T301', 'T302'); DELETE FROM t_bd_branch_info WHERE branch_no IN ('T301', 'T302');
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('T301', N'东店');
                INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('T302', N'西店');
                INSERT INTO t_da_jxc_daysum (oper_date, branch_no, item_no, pos_amt, pos_ret_amt) VALUES (@d, 'T301', 'I1', 900, 100);
                INSERT INTO t_da_jxc_daysum (oper_date, branch_no, item_no, pos_amt, pos_ret_amt) VALUES (@d, 'T302', 'I1', 300, 0);", "@d", today);
            var chart = Api.Call(_web, "TS/ToupingAppService/TopBranchSaleList4", new { top = 10 })["result"];
            Assert.Equal("门店销售额", (string)chart["title"]);
            var names = chart["xAxis"].Select(x => (string)x).ToList();
            var amounts = chart["yAxis"][0].Select(x => (decimal)x).ToList();
            // 800 is pos_amt 900 less pos_ret_amt 100.
            Assert.Equal(800m, amounts[names.IndexOf("东店")]);
            Assert.Equal(300m, amounts[names.IndexOf("西店")]);
            // The smaller amount, 300, comes before 800 on the x axis.
            Assert.True(names.IndexOf("西店") < names.IndexOf("东店"));
            TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE branch_no IN ('T301', 'T302')");
        }

        public void Dispose() { Api.Cleanup(); }
    }
}
