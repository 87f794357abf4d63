/*
 * Runs the value-added project and setting services through the web host. Each test builds a fresh
 * instance, so the constructor resets the TVP payment and the TV-prefixed projects before every
 * test. Dispose then calls Api.Cleanup after every test.
 */
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vas
{
    [Collection("web")]
    public class VasTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public VasTests(WebHostFixture web)
        {
            _web = web;
            // Deletes before inserting so the TVP payment row always exists exactly once, with its
            // name, whatever an earlier run left behind.
            TestDb.Exec(@"DELETE FROM t_is_payment_detail WHERE Trans_no LIKE 'TV%'; DELETE FROM t_bd_payment_info WHERE pay_way = 'TVP';
                INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag) VALUES ('TVP', N'增值支付', '1');");
        }

        [Fact]
        public void ValueAddedProjectsAreSavedListedWithTheirPaymentAndExported()
        {
            // Pay_way names the TVP payment inserted by the constructor. ret_amount_flag "0" is
            // checked below in its listed form.
            var project = new { Trans_no = "TV1", Trans_name = "洗车", Df_Price = 30m, ret_amount_flag = "0", memo = "", Pay_way = "TVP", num1 = 1m, other1 = "" };
            var saved = Api.Call(_web, "Vas/VASProjectAppService/Insert", new { data = project, operId = "1001", operName = "a", branchNo = "0000", branchName = "", error = "" });
            Assert.Equal("TV1", (string)saved["result"]["Trans_no"]);
            // All paging and ordering arguments are null, and the project is then looked up by its
            // number among the rows returned.
            var rows = (JArray)Api.Call(_web, "Vas/VASProjectAppService/LoadData", new { whereExpressions = (object)null, pageIndex = (int?)null, pageSize = (int?)null, orderBy = (object)null, asc = (bool?)null, totalCount = 0 })["result"];
            var row = rows.Single(r => (string)r["Trans_no"] == "TV1");
            // The list shows the payment's name instead of its code TVP, and shows the flag "0" as
            // 否.
            Assert.Equal("增值支付", (string)row["Pay_way"]);
            Assert.Equal("否", (string)row["ret_amount_flag"]);

            var columns = new[] { new { field = "Trans_no", title = "编码", orderIndex = 1 }, new { field = "Trans_name", title = "名称", orderIndex = 2 } };
            // Asks for a two-column export. A false result fails the test with the error the
            // service returned.
            var export = Api.Call(_web, "Vas/VASProjectAppService/Export", new { exps = (object)null, columns, conditions = new { reportName = "增值项目" }, orderBy = (object)null, asc = (bool?)null, filePath = "", error = "" });
            Assert.True((bool)export["result"], (string)export["out"]["error"]);
            string file = (string)export["out"]["filePath"];
            Assert.Contains("ExportFiles", file);
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            // Removes the three settings first, so the value read back can only come from this
            // SaveSetting call.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('is_price_auto', 'lend_limit_day', 'lend_ret_once')");
            var values = new { is_price_auto = "1", lend_limit_day = "7", lend_ret_once = "0" };
            Assert.True((bool)Api.Call(_web, "Vas/VASSettingAppService/SaveSetting", new { dic = values })["result"]);
            Assert.Equal("7", TestDb.Scalar("SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = 'lend_limit_day'"));
        }

        /// <summary>
        /// Runs after each test in this class.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
