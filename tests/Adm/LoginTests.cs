/*
 * Tests the login service: the password check, area login, binding an operator to a computer
 * address, and the POS login-status call. The constructor seeds two operators and two branches,
 * and Dispose calls Api.Cleanup after each test. Operator T901 has area 'T1', which equals the
 * class of branch T101 but not of T201. Operator T902 has no area.
 */
using EVMETOR.ESHOP5.Tests.Web;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Adm
{
    [Collection("web")]
    public class LoginTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public LoginTests(WebHostFixture web)
        {
            _web = web;
            // The existing rows are deleted first, so the inserts also work after an interrupted
            // run. The area and class values are what the area-login test depends on.
            TestDb.Exec(@"DELETE FROM t_sys_operator WHERE oper_id IN ('T901','T902'); DELETE FROM t_sys_operator_mac WHERE oper_id = 'T901';
                DELETE FROM t_bd_branch_info WHERE branch_no IN ('T101','T201');
                INSERT INTO t_sys_operator (oper_id, oper_name, oper_pw, branch_no, oper_status, area_no) VALUES ('T901', N'收银员', 'pw1', '0000', '0', 'T1');
                INSERT INTO t_sys_operator (oper_id, oper_name, oper_pw, branch_no, oper_status) VALUES ('T902', N'普通员', 'pw2', 'T101', '0');
                INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno) VALUES ('T101', N'区内店', 'T1');
                INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno) VALUES ('T201', N'区外店', 'T2');");
        }

        [Fact]
        public void PasswordIsCheckedAgainstTheOperator()
        {
            var ok = Api.Call(_web, "Adm/LogInAppService/CheckUIdAndPwd", new { uId = "T901", uPwd = "pw1" });
            Assert.True((bool)ok["result"]["Success"]);
            Assert.Equal("收银员", (string)ok["result"]["OperName"]);
            var bad = Api.Call(_web, "Adm/LogInAppService/CheckUIdAndPwd", new { uId = "T901", uPwd = "nope" });
            Assert.False((bool)bad["result"]["Success"]);
            // The message text is compared exactly, so any change to the service's wording breaks
            // this test.
            Assert.Equal("密码错误！", (string)bad["result"]["Message"]);
        }

        [Fact]
        public void AreaLoginAcceptsOnlyBranchesOfTheOperatorsArea()
        {
            // T101's class 'T1' matches T901's area, so the login succeeds and echoes the chosen
            // branch.
            var inArea = Api.Call(_web, "Adm/LogInAppService/AreaLoginAuth", new { uId = "T901", uPwd = "pw1", branch = "T101" });
            Assert.True((bool)inArea["result"]["Success"]);
            Assert.Equal("T101", (string)inArea["result"]["BranchNo"]);
            var outside = Api.Call(_web, "Adm/LogInAppService/AreaLoginAuth", new { uId = "T901", uPwd = "pw1", branch = "T201" });
            Assert.False((bool)outside["result"]["Success"]);
            // T902 has no area, so the login is refused even for branch T101.
            var notArea = Api.Call(_web, "Adm/LogInAppService/AreaLoginAuth", new { uId = "T902", uPwd = "pw2", branch = "T101" });
            Assert.False((bool)notArea["result"]["Success"]);
        }

        [Fact]
        public void BoundComputersOnlyMayLogIn()
        {
            var auth = new { Success = true, OperId = "T901" };
            // Before any binding exists, the check is expected to let T901 through.
            Assert.True((bool)Api.Call(_web, "Adm/LogInAppService/CheckMac", new { authResult = auth, mac = "AA-01" })["result"]["Success"]);
            // NewMac binds AA-01 to T901. The t_sys_mac row is then deleted, leaving only the
            // operator link. The assertions expect AA-01 to still pass through that link, while
            // the unbound BB-02 is refused.
            Api.Call(_web, "Adm/LogInAppService/NewMac", new { macName = "pc1", macStr = "AA-01", userId = "T901", reMark = "" });
            TestDb.Exec("DELETE FROM t_sys_mac WHERE mac_addr = 'AA-01'");
            Assert.True((bool)Api.Call(_web, "Adm/LogInAppService/CheckMac", new { authResult = auth, mac = "AA-01" })["result"]["Success"]);
            Assert.False((bool)Api.Call(_web, "Adm/LogInAppService/CheckMac", new { authResult = auth, mac = "BB-02" })["result"]["Success"]);
        }

        [Fact]
        public void PosLoginStatusAsksTheLicenceServerWhichRefuses()
        {
            // The test expects the licence request to fail. The call must return false, an errMsg
            // starting with the fixed prefix, and an empty customer.
            var answer = Api.Call(_web, "Adm/LogInAppService/CheckPOSLoginStatus",
                new { operid = "T901", qGuid = "0123456789abcdef0123456789abcdef0001", branchNo = "T101", tradeV = "1", errMsg = "", customer = "" });
            Assert.False((bool)answer["result"]);
            Assert.StartsWith("请求许可服务异常", (string)answer["out"]["errMsg"]);
            Assert.Equal("", (string)answer["out"]["customer"]);
        }

        public void Dispose() { Api.Cleanup(); }
    }
}
