// The phone's own business: goods applications (save, change, approve into the item file, delete), customers and
// suppliers, the personal menu, weighing-item numbers; tour-guide registration; coupon write-off; the report menu.
// Through the program's handler, on rows the tests make (codes starting P8) and remove.
using System;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Phone
{
    /// <summary>
    /// Shares the xUnit "web" collection and its WebHostFixture, so these tests don't run in
    /// parallel with the other classes there.
    /// </summary>
    [Collection("web")]
    public class PhoneBasicTests
    {
        private readonly WebHostFixture _web;

        public PhoneBasicTests(WebHostFixture web) { _web = web; }

        /// <summary>
        /// Posts the JSON to "api/" plus the path as the given operator and branch, by default the
        /// test operator P8OP at P801. Any status but 200 fails the test with the server's answer
        /// as the message.
        /// </summary>
        private JObject Call(string path, string json, string operId = "P8OP", string branchNo = "P801")
        {
            string answer;
            HttpStatusCode status = _web.Post("api/" + path, json, out answer, operId, branchNo);
            Assert.True(status == HttpStatusCode.OK, answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Builds a goods application by joining strings, so name and unit must hold no quote or
        /// backslash. The purchase price is fixed at 5, which makes a sale price of 4 the refused
        /// case. sub_no is the code plus S, and class, brand and supplier point at the rows the
        /// test makes.
        /// </summary>
        private static string Goods(string itemNo, string name, string unit, decimal salePrice)
        {
            return "{\"entity\":{\"item_no\":\"" + itemNo + "\",\"item_name\":\"" + name + "\",\"sub_no\":\"" + itemNo + "S\",\"item_clsno\":\"P801\",\"item_brand\":\"P8\","
                + "\"item_brandname\":\"P8品牌\",\"unit_no\":\"" + unit + "\",\"price\":5,\"sale_price\":" + salePrice + ",\"base_price\":7,\"purchase_tax\":0.13,\"sale_tax\":0.13,"
                + "\"supplies_no\":\"P8SP\",\"supplies_name\":\"P8供应商\"},\"err\":\"\"}";
        }

        [Fact]
        public void A_goods_application_is_saved_changed_and_approved_into_the_item_file_or_deleted_while_pending()
        {
            // ReportData deletes its rows when the using block ends, after the finally below has
            // removed the P8 items.
            using (var rows = new ReportData())
            {
                // Clears P8 items left by an earlier run, so the saves start from nothing.
                TestDb.Exec("DELETE FROM t_bd_appitem_info WHERE item_no LIKE 'P8%'");
                TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no LIKE 'P8%'");
                // The supplier's sale_way A and discount 0.9 reappear on the pending application
                // as item_sup_flag and sup_ly_rate.
                rows.Row("t_bd_supcust_info", new { supcust_no = "P8SP", sup_name = "P8供应商", supcust_flag = "S", sale_way = "A", discount = 0.9m });
                rows.Row("t_bd_item_cls", new { item_clsno = "P801", item_clsname = "P8类", item_flag = "0" });
                rows.Row("t_bd_item_brand", new { item_brand = "P8", item_brandname = "P8品牌" });
                try
                {
                    const string service = "Phone/PhoneBasicAppService/";
                    Assert.True((bool)Call(service + "SaveGoodApplicate", Goods("P8N1", "P8新品一", "个", 9))["result"]);
                    Assert.True((bool)Call(service + "SaveGoodApplicate", Goods("P8N2", "P8新品二", "个", 9))["result"]);
                    // Sale price 4 is below the purchase price 5, so this third application is
                    // refused with a false result and a message.
                    var refused = Call(service + "SaveGoodApplicate", Goods("P8N3", "P8新品三", "个", 4));
                    Assert.False((bool)refused["result"]);
                    Assert.Equal("零售价必须大于进价！", (string)refused["out"]["err"]);
                    // While pending, the application can be changed: name, unit and sale price
                    // become those of this second call.
                    Assert.True((bool)Call(service + "ModifyGoodApplicate", Goods("P8N1", "P8新品改", "盒", 11))["result"]);
                    var pending = TestDb.Table("SELECT approve_flag, app_branch_no, item_sup_flag, sup_ly_rate FROM t_bd_appitem_info WHERE item_no = 'P8N1'").Rows[0];
                    Assert.Equal("0", pending["approve_flag"]);
                    // The application records the caller's branch, P801.
                    Assert.Equal("P801", pending["app_branch_no"]);
                    Assert.Equal("A", pending["item_sup_flag"]);
                    Assert.Equal(0.9m, Convert.ToDecimal(pending["sup_ly_rate"]));

                    // Approval runs as 1001 at 0000 and writes the changed values into the item
                    // file. It sets P8SP as main supplier and purchase_spec to 1, which the
                    // application never sends.
                    Assert.True((bool)Call(service + "ApproveGoodApplicate", "{\"item_no\":\"P8N1\",\"err\":\"\"}", "1001", "0000")["result"]);
                    var item = TestDb.Table("SELECT item_name, unit_no, sale_price, main_supcust, purchase_spec FROM t_bd_item_info WHERE item_no = 'P8N1'").Rows[0];
                    Assert.Equal("P8新品改", item["item_name"]);
                    Assert.Equal("盒", item["unit_no"]);
                    Assert.Equal(11m, Convert.ToDecimal(item["sale_price"]));
                    Assert.Equal("P8SP", item["main_supcust"]);
                    Assert.Equal(1m, Convert.ToDecimal(item["purchase_spec"]));
                    // A second approval of the same item is refused, with a message in out.err.
                    var again = Call(service + "ApproveGoodApplicate", "{\"item_no\":\"P8N1\",\"err\":\"\"}", "1001", "0000");
                    Assert.Equal("已被审核,无法重复操作", (string)again["out"]["err"]);

                    // item_no is an array here. The approved P8N1 can't be deleted, while the
                    // pending P8N2 is removed from the table.
                    Assert.False((bool)Call(service + "DelGoodApplicate", "{\"item_no\":[\"P8N1\"],\"err\":\"\"}")["result"]);
                    Assert.True((bool)Call(service + "DelGoodApplicate", "{\"item_no\":[\"P8N2\"],\"err\":\"\"}")["result"]);
                    Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_bd_appitem_info WHERE item_no = 'P8N2'")));
                }
                finally
                {
                    TestDb.Exec("DELETE FROM t_bd_appitem_info WHERE item_no LIKE 'P8%'");
                    TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no LIKE 'P8%'");
                }
            }
        }

        [Fact]
        public void Customers_and_suppliers_are_saved_for_the_login_branch_and_a_bad_phone_is_refused()
        {
            try
            {
                const string service = "Phone/PhoneBasicAppService/";
                // A three-digit mobile is refused; the same supplier with eleven digits is then
                // saved.
                var bad = Call(service + "SaveSupcust", "{\"entity\":{\"supcust_no\":\"P8SU1\",\"sup_name\":\"P8供应商一\",\"mobile\":\"139\"},\"err\":\"\"}");
                Assert.False((bool)bad["result"]);
                Assert.Equal("手机号格式不正确", (string)bad["out"]["err"]);
                Assert.True((bool)Call(service + "SaveSupcust", "{\"entity\":{\"supcust_no\":\"P8SU1\",\"sup_name\":\"P8供应商一\",\"mobile\":\"13800000002\"},\"err\":\"\"}")["result"]);
                Assert.True((bool)Call(service + "SaveCustomer", "{\"entity\":{\"supcust_no\":\"P8CU1\",\"sup_name\":\"P8客户一\",\"mobile\":\"13800000003\",\"discount\":0.95},\"err\":\"\"}")["result"]);
                // Ordered by code, the customer P8CU1 comes first. The supplier gets flag S and
                // the login branch P801 as branch_grant.
                var saved = TestDb.Table("SELECT supcust_no, supcust_flag, branch_grant FROM t_bd_supcust_info WHERE supcust_no IN ('P8SU1', 'P8CU1') ORDER BY supcust_no");
                Assert.Equal(2, saved.Rows.Count);
                Assert.Equal("C", saved.Rows[0]["supcust_flag"]);
                Assert.Equal("S", saved.Rows[1]["supcust_flag"]);
                Assert.Equal("P801", saved.Rows[1]["branch_grant"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_bd_supcust_info WHERE supcust_no IN ('P8SU1', 'P8CU1')");
            }
        }

        [Fact]
        public void The_personal_menu_is_kept_per_operator_in_its_order_and_a_weighing_item_gets_the_first_free_number()
        {
            try
            {
                const string service = "Phone/PhoneBasicAppService/";
                // The entries are sent with sort 2 before sort 1 and must come back as P8M1 then
                // P8M2, so the query orders by sort and not by sending order.
                Assert.True((bool)Call(service + "SaveMenuPersonal", "{\"dtos\":[{\"menu_id\":\"P8M2\",\"sort\":2},{\"menu_id\":\"P8M1\",\"sort\":1}],\"err\":\"\"}")["result"]);
                var menus = (JArray)Call(service + "QueryMenuPersonal", "{}")["result"];
                Assert.Equal(new[] { "P8M1", "P8M2" }, new[] { (string)menus[0]["menu_id"], (string)menus[1]["menu_id"] });
                // Another operator, P8OQ, sees none of P8OP's entries.
                Assert.Empty((JArray)Call(service + "QueryMenuPersonal", "{}", "P8OQ")["result"]);

                // With 00000 taken and 00001 cleared, the first free weighing number is 00001.
                TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no IN ('00000', '00001')");
                TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_name) VALUES ('00000', 'P8称重一')");
                Assert.Equal("00001", (string)Call(service + "CreateItemNo_WeightNo", "{}")["result"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_menu_personal WHERE oper_id = 'P8OP'");
                TestDb.Exec("DELETE FROM t_bd_item_info WHERE item_no = '00000'");
            }
        }

        [Fact]
        public void A_guide_gets_the_next_number_with_the_agency_and_a_second_guide_on_that_phone_is_refused()
        {
            try
            {
                // Clears earlier guides in the 0088 range and the test phone. 008841 holds another
                // phone, and P8A001 has letters in its code, so the expected next number 008842
                // follows 008841 without being upset by the letter code.
                TestDb.Exec("DELETE FROM t_bd_travel_guide WHERE guide_no LIKE '0088%' OR phone = '13900000088'");
                TestDb.Exec("INSERT INTO t_bd_travel_guide (guide_no, guide_name, phone) VALUES ('008841', 'P8老导游', '13000000088')");
                TestDb.Exec("INSERT INTO t_bd_travel_guide (guide_no, guide_name) VALUES ('P8A001', 'P8字母编号')");
                const string service = "Phone.GuideInfo/MGuideAppService/";
                string guide = "{\"Model\":{\"guide_name\":\"P8导游\",\"phone\":\"13900000088\",\"branch_no\":\"P801\",\"agency_no\":\"P8AG\"},\"msg\":\"\"}";
                var saved = Call(service + "Save", guide);
                string guideNo = (string)saved["result"]["guide_no"];
                // The test expects no numeric guide code above 008841 in the database.
                Assert.Equal("008842", guideNo);
                // The agency is linked to the new number in t_bd_travel_guideagency.
                Assert.Equal("P8AG", TestDb.Scalar("SELECT agency_no FROM t_bd_travel_guideagency WHERE guide_no = @g", "@g", guideNo));
                // The same request again carries the same phone, so it is refused. result is JSON
                // null, and this service returns its message in out.msg.
                var refused = Call(service + "Save", guide);
                Assert.Equal(JTokenType.Null, refused["result"].Type);
                Assert.Equal("存在相同电话，请重新输入！", (string)refused["out"]["msg"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_bd_travel_guideagency WHERE agency_no = 'P8AG'");
                TestDb.Exec("DELETE FROM t_bd_travel_guide WHERE guide_no IN ('008841', '008842', 'P8A001')");
            }
        }

        [Fact]
        public void A_count_coupon_is_written_off_in_part_and_no_further_than_it_holds()
        {
            try
            {
                TestDb.Exec("DELETE FROM t_rm_certificate_detail WHERE giftcert_no = 'P8G1'");
                TestDb.Exec("DELETE FROM t_rm_gift_certificate WHERE giftcert_no = 'P8G1'");
                // A count coupon worth 20, with quantity 3 and status 1.
                TestDb.Exec("INSERT INTO t_rm_gift_certificate (giftcert_no, cert_code, gift_type, gift_money, status, controlflag, quantity) VALUES ('P8G1', 'P8CERT', '0', 20, '1', '2', 3)");
                const string service = "Phone.Vip/MMakeVipWriteAppservice/GiftWrite";
                string writeOff = "{\"conditions\":{\"giftcert_no\":\"P8G1\",\"memo\":\"核销\",\"oper_id\":\"P8OP\",\"branch_no\":\"P801\",\"use_count\":\"2\"},\"messing\":\"\"}";
                // Writing off 2 of 3 leaves quantity 1 and status 1 and marks the paying branch.
                // It books 2 × 20 = 40 in the detail.
                Assert.True((bool)Call(service, writeOff)["result"]);
                var coupon = TestDb.Table("SELECT status, quantity, pay_branch, pay_oper FROM t_rm_gift_certificate WHERE giftcert_no = 'P8G1'").Rows[0];
                Assert.Equal("1", coupon["status"]);
                Assert.Equal(1, Convert.ToInt32(coupon["quantity"]));
                Assert.Equal("P801", coupon["pay_branch"]);
                Assert.Equal(40m, Convert.ToDecimal(TestDb.Scalar("SELECT gift_money FROM t_rm_certificate_detail WHERE giftcert_no = 'P8G1'")));
                // The same request asks for 2 more when only 1 is left, so it is refused and the
                // message names the remaining 1. This service answers in out.messing.
                var refused = Call(service, writeOff);
                Assert.False((bool)refused["result"]);
                Assert.Equal("礼券核销失败，超过剩余数量 1", (string)refused["out"]["messing"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_certificate_detail WHERE giftcert_no = 'P8G1'");
                TestDb.Exec("DELETE FROM t_rm_gift_certificate WHERE giftcert_no = 'P8G1'");
            }
        }

        [Fact]
        public void A_coupon_past_its_end_date_is_not_written_off()
        {
            try
            {
                TestDb.Exec("DELETE FROM t_rm_gift_certificate WHERE giftcert_no = 'P8G2'");
                // The dates run from 30 days ago to yesterday, counted from today, so the coupon
                // is past its end on every run. No use_count is given.
                TestDb.Exec("INSERT INTO t_rm_gift_certificate (giftcert_no, cert_code, gift_type, gift_money, status, controlflag, begin_date, end_date) VALUES ('P8G2', 'P8CERT', '0', 20, '1', '1', @b, @e)",
                    "@b", DateTime.Today.AddDays(-30), "@e", DateTime.Today.AddDays(-1));
                var refused = Call("Phone.Vip/MMakeVipWriteAppservice/GiftWrite", "{\"conditions\":{\"giftcert_no\":\"P8G2\",\"memo\":\"核销\",\"oper_id\":\"P8OP\",\"branch_no\":\"P801\"},\"messing\":\"\"}");
                Assert.False((bool)refused["result"]);
                Assert.Equal("该礼券状态不可核销", (string)refused["out"]["messing"]);
                // The refused write-off leaves status at 1.
                Assert.Equal("1", TestDb.Scalar("SELECT status FROM t_rm_gift_certificate WHERE giftcert_no = 'P8G2'"));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_gift_certificate WHERE giftcert_no = 'P8G2'");
            }
        }

        [Fact]
        public void Card_issuing_reads_a_system_setting_and_falls_back_to_the_default_when_it_is_unset_or_empty()
        {
            try
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('P8VAR1', 'P8VAR2')");
                TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('P8VAR1', 'P8VAR1', '7'), ('P8VAR2', 'P8VAR2', '')");
                const string service = "Phone.Vip/MMakeVipCardAppService/GetSystemValByVarId";
                // A set value comes back as stored, and an empty one gives the defaultVal 0. With
                // no row and no defaultVal, the answer is an empty string.
                Assert.Equal("7", (string)Call(service, "{\"varId\":\"P8VAR1\",\"defaultVal\":\"0\"}")["result"]);
                Assert.Equal("0", (string)Call(service, "{\"varId\":\"P8VAR2\",\"defaultVal\":\"0\"}")["result"]);
                Assert.Equal("", (string)Call(service, "{\"varId\":\"P8VAR3\"}")["result"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('P8VAR1', 'P8VAR2')");
            }
        }

        [Fact]
        public void The_report_menu_lists_the_phone_report_entries_the_operator_may_open()
        {
            try
            {
                TestDb.Exec("DELETE FROM t_sys_menu WHERE menu_id IN ('G1P81', 'G1P82')");
                TestDb.Exec("DELETE FROM t_sys_role_grant WHERE role_id = 'P8R'");
                TestDb.Exec("DELETE FROM t_sys_oper_roles WHERE oper_id = 'P8OP'");
                // Two report entries; role P8R, given to P8OP, is granted only G1P82.
                TestDb.Exec("INSERT INTO t_sys_menu (menu_id, menu_name, menu_order) VALUES ('G1P81', 'P8报表一', 1), ('G1P82', 'P8报表二', 2)");
                TestDb.Exec("INSERT INTO t_sys_oper_roles (oper_id, role_id) VALUES ('P8OP', 'P8R')");
                TestDb.Exec("INSERT INTO t_sys_role_grant (role_id, menu_id, grant0) VALUES ('P8R', 'G1P82', 1)");
                // As 1001 at 0000, the list includes G1P81, though no role in this test grants it.
                var all = (JArray)Call("Phone/RptMenuAppservice/Query", "{\"currentOperId\":\"1001\",\"currentSaleFlag\":false,\"currentSaleId\":\"\"}", "1001", "0000")["result"];
                Assert.Contains(all, m => (string)m["menu_id"] == "G1P81");
                var granted = (JArray)Call("Phone/RptMenuAppservice/Query", "{\"currentOperId\":\"P8OP\",\"currentSaleFlag\":false,\"currentSaleId\":\"\"}")["result"];
                // Equal checks the first entry and Single checks that there is no other, so P8OP
                // sees G1P82 alone.
                Assert.Equal(new[] { "G1P82" }, new[] { (string)granted[0]["menu_id"] });
                Assert.Single(granted);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_menu WHERE menu_id IN ('G1P81', 'G1P82')");
                TestDb.Exec("DELETE FROM t_sys_role_grant WHERE role_id = 'P8R'");
                TestDb.Exec("DELETE FROM t_sys_oper_roles WHERE oper_id = 'P8OP'");
            }
        }
    }
}
