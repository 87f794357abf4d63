/*
 * Tests the operator service over HTTP: menu lists filtered by role grants and sorted by menu
 * order, a per-operator usage count for usual menus, and desktop menu lists. It also covers notice
 * counts of approved sheets sent to the operator's branch, and a QR code PNG written under the web
 * root. The constructor seeds operator T911 at branch T111 with role TR1. That role grants TM1 and
 * TM2 with grant0 '1' and TM3 with '0'. Dispose calls Api.Cleanup after each test.
 */
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Adm
{
    [Collection("web")]
    public class OperTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public OperTests(WebHostFixture web)
        {
            _web = web;
            // The menu_order values give the order TM2, TM1, TM3, which is the order the tests
            // expect. TM3 is the only menu with grant0 '0'.
            TestDb.Exec(@"DELETE FROM t_sys_operator WHERE oper_id = 'T911'; DELETE FROM t_sys_oper_roles WHERE oper_id = 'T911';
                DELETE FROM t_sys_role_grant WHERE role_id = 'TR1'; DELETE FROM t_sys_menu WHERE menu_id LIKE 'TM%';
                DELETE FROM t_sys_menu_usual WHERE oper_id = 'T911'; DELETE FROM t_sys_oper_desktop WHERE oper_id = 'T911';
                DELETE FROM t_im_sheet_master WHERE sheet_no LIKE 'TSN%';
                INSERT INTO t_sys_operator (oper_id, oper_name, oper_pw, branch_no, oper_status) VALUES ('T911', N'店长', 'x', 'T111', '0');
                INSERT INTO t_sys_oper_roles (oper_id, role_id) VALUES ('T911', 'TR1');
                INSERT INTO t_sys_menu (menu_id, menu_name, menu_code, menu_type, menu_order, m_order, branch_flag) VALUES ('TM1', N'采购订单', 'PO', 'MODU', 2, '2', '11');
                INSERT INTO t_sys_menu (menu_id, menu_name, menu_code, menu_type, menu_order, m_order, branch_flag) VALUES ('TM2', N'门店要货', 'YH', 'MODU', 1, '1', '11');
                INSERT INTO t_sys_menu (menu_id, menu_name, menu_code, menu_type, menu_order, m_order, branch_flag) VALUES ('TM3', N'会员资料', 'VI', 'MODU', 3, '3', '11');
                INSERT INTO t_sys_role_grant (role_id, menu_id, grant0) VALUES ('TR1', 'TM1', '1');
                INSERT INTO t_sys_role_grant (role_id, menu_id, grant0) VALUES ('TR1', 'TM2', '1');
                INSERT INTO t_sys_role_grant (role_id, menu_id, grant0) VALUES ('TR1', 'TM3', '0');");
        }

        [Fact]
        public void OperatorSeesTheMenusOfHisRolesAndKeepsHisUsualAndDesktopMenus()
        {
            var menus = (JArray)Api.Call(_web, "Adm/OperAppService/GetMenuById", new { operId = "T911", tradeType = "1" })["result"];
            // TM3 is left out because its grant0 is '0'. The other two come back in menu_order,
            // TM2 (1) before TM1 (2).
            Assert.Equal(new[] { "TM2", "TM1" }, menus.Select(m => (string)m["menuId"]).ToArray());

            Api.Call(_web, "Adm/OperAppService/UsualAdd", new { menu_id = "TM1", oper_id = "T911" });
            // Adding the same menu twice must keep a single row and raise use_num to 2.
            Api.Call(_web, "Adm/OperAppService/UsualAdd", new { menu_id = "TM1", oper_id = "T911" });
            var usual = (JArray)Api.Call(_web, "Adm/OperAppService/GetMenuUsual", new { operId = "T911" })["result"];
            Assert.Equal(2, (int)usual.Single()["use_num"]);

            // TM1 and TM3 are both saved, but the desktop list read back holds only TM1 (采购订单),
            // the menu the role grants.
            Assert.True((bool)Api.Call(_web, "Adm/OperAppService/SetDeskTopList", new { operId = "T911", menuIds = new[] { "TM1", "TM3" } })["result"]);
            var desktop = (JArray)Api.Call(_web, "Adm/OperAppService/GetDeskTopList", new { operId = "T911", tradeType = "1" })["result"];
            Assert.Equal("采购订单", (string)desktop.Single()["menuName"]);

            var byOrder = (JArray)Api.Call(_web, "Adm/OperAppService/GetMenusByOrder", new { })["result"];
            // Other menus exist in the table, so only the TM ones are kept. They must follow
            // menu_order whatever the grants.
            var mine = byOrder.Where(m => ((string)m["menu_id"]).StartsWith("TM")).Select(m => (string)m["menu_id"]).ToArray();
            Assert.Equal(new[] { "TM2", "TM1", "TM3" }, mine);
        }

        [Fact]
        public void NoticesCountTheApprovedSheetsSentToTheOperatorsBranch()
        {
            // Two approved DO sheets and one unapproved one are sent to T111, so the expected
            // count is 2.
            TestDb.Exec(@"INSERT INTO t_im_sheet_master (sheet_no, trans_no, branch_no, d_branch_no, approve_flag, order_status) VALUES ('TSN1', 'DO', '0000', 'T111', '1', '0');
                INSERT INTO t_im_sheet_master (sheet_no, trans_no, branch_no, d_branch_no, approve_flag, order_status) VALUES ('TSN2', 'DO', '0000', 'T111', '1', '0');
                INSERT INTO t_im_sheet_master (sheet_no, trans_no, branch_no, d_branch_no, approve_flag, order_status) VALUES ('TSN3', 'DO', '0000', 'T111', '0', '0');");
            var tips = (JArray)Api.Call(_web, "Adm/OperAppService/GetNoticeTip", new { operId = "T911" })["result"];
            var tip = tips.Single(t => (string)t["MenuID"] == "DO");
            Assert.Equal("2", (string)tip["MsgNum"]);
            // With an unknown menu_id, the result is a single tip object rather than an array, and
            // IsShow is false.
            var one = Api.Call(_web, "Adm/OperAppService/GetNoticeTip", new { operId = "T911", menu_id = "XX", param = "" })["result"];
            Assert.False((bool)one["IsShow"]);
        }

        [Fact]
        public void QrCodeOfTheMobilePagesIsWrittenAsPngUnderTheWebRoot()
        {
            // sys_mobile2_name is deleted so no earlier image name can be reused. The URL gives
            // the service a value to encode.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('sys_mobile2_rul', 'sys_mobile2_name'); INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('sys_mobile2_rul', 'http://shop.example/phoneweb2/Index.html')");
            // The image folder sits where the service maps it from the API path (web/api/PhoneWeb/image).
            Directory.CreateDirectory(Path.Combine(WebRoot(), "api", "PhoneWeb", "image"));
            // The answer is a relative path "../PhoneWeb/image/<name>". The Substring below cuts
            // off that exact prefix, so a different prefix would yield a wrong file name.
            string image = Api.Call(_web, "Adm/OperAppService/SetQcodeCreate", new { operId = "T911" })["result"].ToString();
            string name = image.Substring("../PhoneWeb/image/".Length);
            Assert.StartsWith("T911", name);
            string file = Path.Combine(WebRoot(), "api", "PhoneWeb", "image", name);
            byte[] png = File.ReadAllBytes(file);
            // These are the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
            // The generated file name is stored in sys_mobile2_name, which is how the second call
            // can find the image again.
            Assert.Equal(name, TestDb.Scalar("SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = 'sys_mobile2_name'"));
            // The image is reused while it exists.
            Assert.Equal(image, Api.Call(_web, "Adm/OperAppService/SetQcodeCreate", new { operId = "T911" })["result"].ToString());
            // The image is deleted here, and Cleanup removes both sys_mobile2 settings.
            File.Delete(file);
        }

        /// <summary>
        /// Walks up from the test's base directory to the first folder holding web/Web.config and
        /// returns its web subfolder. Trimming the trailing '/' makes GetDirectoryName step to the
        /// parent, not return the same folder.
        /// </summary>
        private static string WebRoot()
        {
            string dir = System.AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "web", "Web.config"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "web");
        }

        /// <summary>
        /// This runs after each test, so rows left by a failed assertion are removed too.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
