/*
 * Inserts a portal user through the web-user service, then checks three things. The stored
 * password is not the plain text, the list leaves the password out and shows the flags as display
 * text, and a second insert of the same code is refused with an error.
 */
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.WebUser
{
    [Collection("web")]
    public class WebUserManageTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public WebUserManageTests(WebHostFixture web)
        {
            _web = web;
            // Runs before each test, so a TWU1 left by a failed run cannot trigger the duplicate
            // error early.
            TestDb.Exec("DELETE FROM t_sys_webuser WHERE web_id LIKE 'TWU%'");
        }

        [Fact]
        public void PortalUsersAreStoredEncryptedListedWithoutPasswordAndUnique()
        {
            var user = new { web_id = "TWU1", web_name = "供应商门户", web_pwd = "secret", web_status = "0", supcust_flag = "1" };
            var inserted = Api.Call(_web, "Web/WebUserManageAppService/Insert", new { data = user, operId = "1001", operName = "a", branchNo = "0000", branchName = "", error = "" });
            Assert.Equal("TWU1", (string)inserted["result"]["web_id"]);
            Assert.NotEqual("secret", TestDb.Scalar("SELECT web_pwd FROM t_sys_webuser WHERE web_id = 'TWU1'"));
            var rows = (JArray)Api.Call(_web, "Web/WebUserManageAppService/LoadData", new { whereExpressions = (object)null, pageIndex = (int?)null, pageSize = (int?)null, orderBy = (object)null, asc = (bool?)null, total = 0 })["result"];
            var row = rows.Single(r => (string)r["web_id"] == "TWU1");
            Assert.Null((string)row["web_pwd"]);
            // The stored flag values come back as display strings, not as their codes.
            Assert.Equal("√", (string)row["supcust_flag"]);
            Assert.Equal("正常", (string)row["web_status"]);
            var again = Api.Call(_web, "Web/WebUserManageAppService/Insert", new { data = user, operId = "1001", operName = "a", branchNo = "0000", branchName = "", error = "" });
            // The refusal is read from out.error of the answer.
            Assert.Equal("已存在编码[TWU1]！", (string)again["out"]["error"]);
        }

        public void Dispose() { Api.Cleanup(); }
    }
}
