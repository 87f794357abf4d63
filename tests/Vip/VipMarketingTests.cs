// Member marketing through the program's handler, on the data of VipSeed: a member group picked by what its
// members bought is counted, tagged, texted through the SMS gateway stand-in and shared out to a salesman; a
// salesman's commission rule is kept, the month computed and the commission reported; a salesman's target is
// kept and the target report reads it; a coupon bag is kept with its coupons and stores and deleted.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>
    /// The "web" collection supplies the shared WebHostFixture through the constructor and keeps
    /// these tests from running in parallel with other classes in that collection; IClassFixture
    /// makes xUnit build VipSeed once for this class before its first test, so the seeded store
    /// VR01, members VC001 and VC002, salesman VS01 and their sales exist.
    /// </summary>
    [Collection("web")]
    public class VipMarketingTests : IClassFixture<VipSeed>
    {
        /// <summary>
        /// The only state kept per test; every request goes through this fixture's Post.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// The seed argument is taken only so xUnit creates it; nothing here reads it afterwards.
        /// </summary>
        public VipMarketingTests(WebHostFixture web, VipSeed seed) { _web = web; }

        /// <summary>
        /// Every call to the Vip module goes through here: it posts the JSON body to
        /// api/Vip/{service}/{method}, fails the test with the service, method and response body
        /// unless the status is 200, and parses the body as an object, so the caller can read its
        /// "result" and "out" members.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // The trailing 1001 and VR01 match the operator and branch that Oper writes into the
            // body.
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args.ToString(), out answer, "1001", "VR01");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Writes the operator fields onto the given object and returns that same object, so it can
        /// wrap an initializer inline; "error" starts empty so the handler has a slot to fill.
        /// </summary>
        private static JObject Oper(JObject args)
        {
            args["operId"] = "1001"; args["operName"] = "管理员"; args["branchNo"] = "VR01"; args["branchName"] = "会员一店"; args["error"] = "";
            return args;
        }

        /// <summary>
        /// Deleting first and then inserting turns this into an upsert: a value left by an earlier
        /// run or another test is replaced rather than doubled.
        /// </summary>
        private static void Setting(string id, string value)
        {
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = @id", "@id", id);
            TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES (@id, @v)", "@id", id, "@v", value);
        }

        [Fact]
        public void A_member_group_is_counted_tagged_texted_and_shared_out()
        {
            // Ticks modulo 100000000 keeps the last eight digits, so ticks ending in
            // 12345678901234 give the suffix 78901234; the name is then fresh per run and the
            // group can be looked up by it.
            string name = "奶粉会员" + DateTime.Now.Ticks % 100000000;
            // Starting at 0 lets the finally block run its group_no deletes even when Insert
            // failed before a flow_id was read.
            decimal group = 0;
            // These four settings select the SMS supplier and its credentials and point
            // link_net_ref at the local listener whose received messages are read back after
            // SendSMS.
            Setting("mess_supplier", "吉信通");
            Setting("link_net_user", "eshop");
            Setting("link_net_pass", "secret");
            Setting("link_net_ref", "http://127.0.0.1:18091/jxt?");
            // The tag must exist before PasteLabel can attach it to members; the finally block
            // removes it again.
            TestDb.Exec("INSERT INTO t_bd_vip_tag (tag_id, tag_name) VALUES ('VT1', N'奶粉客')");
            try
            {
                // The members who bought milk powder (class V101): VC001 and VC002 of VipSeed.
                Call("VipMarketingGroupAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["master"] = new JObject { ["group_name"] = name, ["group_type"] = "1" },
                        ["details"] = new JArray(new JObject { ["item_no"] = "0021", ["value_list"] = "V101" })
                    }
                }));
                // The group is found through its unique name because Insert's response is not
                // read; Convert.ToDecimal turns a missing row (null) into 0.
                group = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_vip_marketing_group_master WHERE group_name = @n", "@n", name));
                // This request is the common part of every group call; each later call deep-copies
                // it so that fields added for one call do not reach the next.
                var request = new JObject
                {
                    ["group_no"] = group, ["login_branch_no"] = "VR01", ["is_area_login"] = false, ["current_branch_trade_type"] = "3",
                    ["is_vip_only"] = false, ["sale_flag"] = "0", ["sale_id"] = "", ["oper_id"] = "1001"
                };
                // Recalculate fills t_vip_marketing_group_vip for the group; the detail picks
                // members by class V101, which in the seed matches VC001 and VC002, hence a count
                // of 2.
                Assert.True((bool)Call("VipMarketingGroupAppService", "Recalculate", new JObject { ["request"] = request })["result"]);
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT vip_count FROM t_vip_marketing_group_vip WHERE group_no = @g", "@g", group)));

                // A deep copy keeps "labels" out of the shared request.
                var tagging = (JObject)request.DeepClone();
                tagging["labels"] = new JArray(new JObject { ["tag_id"] = "VT1" });
                Assert.True((bool)Call("VipMarketingGroupAppService", "PasteLabel", new JObject { ["request"] = tagging })["result"]);
                // The count is over the whole tag, not the group, and still expects 2 because VT1
                // was created only for this test.
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_vip_info_tag WHERE tag_id = 'VT1'")));

                var sms = (JObject)request.DeepClone();
                // The test expects #cust to be replaced by each member's name and the loan text to
                // be appended in square brackets, which is the exact content checked on the
                // received message.
                sms["title"] = "促销"; sms["content"] = "#cust您好，奶粉特惠"; sms["loan"] = "会员一店";
                JObject sent = Call("VipMarketingGroupAppService", "SendSMS", new JObject { ["request"] = sms, ["msg"] = "" });
                Assert.True((bool)sent["result"], sent.ToString());
                // Blocking on .Result is acceptable in a synchronous xUnit test; the listener
                // returns every message it has received as a JSON array.
                string messages = new HttpClient().GetStringAsync("http://127.0.0.1:18091/stub/messages").Result;
                // Only the message to 13900000002 is checked, with both the mobile and the fully
                // expanded content.
                Assert.Contains(JArray.Parse(messages), m => (string)m["Mobile"] == "13900000002" && (string)m["Content"] == "李二您好，奶粉特惠[会员一店]");

                // A second salesman is needed so that allocation visibly moves the members away
                // from VS01.
                TestDb.Exec("INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no) VALUES ('VS02', N'导购乙', 'VR01')");
                var allocation = (JObject)request.DeepClone();
                allocation["new_sale_id"] = new JArray("VS02");
                // new_sale_id is a list; with one entry all group members go to VS02.
                Assert.True((bool)Call("VipMarketingGroupAppService", "AllocationSaleman", new JObject { ["request"] = allocation })["result"]);
                // Both members of the group must now carry VS02.
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_vip_info WHERE sale_id = 'VS02' AND card_id IN ('VC001','VC002')")));

                // named in English and pointed at a class that no longer exists, the group keeps its name and still opens
                Call("VipMarketingGroupAppService", "Modify", Oper(new JObject { ["data"] = new JObject {
                    ["master"] = new JObject { ["flow_id"] = group, ["group_name"] = name, ["english_name"] = "Milk", ["group_type"] = "1" },
                    ["details"] = new JArray(new JObject { ["item_no"] = "0021", ["value_list"] = "VNONE" }) } }));
                // The group is reopened by flow_id after the Modify, so the check reads what was
                // stored, not what was sent.
                JToken opened = Call("VipMarketingGroupAppService", "QueryEntity", new JObject { ["lstWhere"] = new JObject { ["flow_id"] = group } })["result"];
                Assert.Equal("Milk", (string)opened["master"]["english_name"]);
            }
            finally
            {
                // Members go back to VS01, the salesman whose sales the commission and target
                // tests read.
                TestDb.Exec("UPDATE t_rm_vip_info SET sale_id = 'VS01' WHERE card_id IN ('VC001','VC002')");
                TestDb.Exec("DELETE FROM t_rm_saleman WHERE sale_id = 'VS02'");
                TestDb.Exec("DELETE FROM t_rm_vip_info_tag WHERE tag_id = 'VT1'");
                TestDb.Exec("DELETE FROM t_bd_vip_tag WHERE tag_id = 'VT1'");
                // Removes the message log rows written for both members' mobiles.
                TestDb.Exec("DELETE FROM t_ms_mess_flow WHERE mobile IN ('13900000001','13900000002')");
                // Detail and member rows go before the master row; the master is matched by name
                // because group may still be 0.
                TestDb.Exec("DELETE FROM t_vip_marketing_group_detail WHERE group_no = @g", "@g", group);
                TestDb.Exec("DELETE FROM t_vip_marketing_group_vip WHERE group_no = @g", "@g", group);
                TestDb.Exec("DELETE FROM t_vip_marketing_group_master WHERE group_name = @n", "@n", name);
                // Clearing the settings leaves later tests with no SMS supplier configured.
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('mess_supplier', 'link_net_user', 'link_net_pass', 'link_net_ref')");
            }
        }

        /// <summary>
        /// Commission is computed for the month that holds the day 13 days back, where the seed
        /// places VS01's sales.
        /// </summary>
        [Fact]
        public void A_salesman_commission_is_computed_for_the_month_and_reported()
        {
            // The month follows that earlier day, not today: on the 5th of a month, 13 days back
            // lies in the previous month, and that month is the one used.
            string month = DateTime.Today.AddDays(-13).ToString("yyyy-MM");
            // The deduct type is inserted directly so the plan and the report can refer to V020
            // and show its name.
            TestDb.Exec("INSERT INTO t_vip_saleman_deduct_type (deduct_no, deduct_name, deduct_way) VALUES ('V020', N'销售提成', '2')");
            try
            {
                // One ladder step from 0 to 100000 at rate 50; the month's sales are expected to
                // fall in that range.
                JObject saved = Call("SaleManPlanAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["sale_id"] = "VS01", ["flag"] = "S",
                        ["deduct_master"] = new JArray(new JObject { ["sale_id"] = "VS01", ["deduct_no"] = "V020", ["deduct_way"] = "2", ["ladder_flag"] = "1", ["saleplan_flag"] = "0" }),
                        ["deduct_detail"] = new JArray(new JObject { ["sale_id"] = "VS01", ["deduct_no"] = "V020", ["start_goal"] = "0", ["end_goal"] = "100000", ["deduct_rate"] = 50, ["flag"] = "S" })
                    }
                }));
                // A successful Insert returns the saved object; anything else (null, false) fails
                // with the full response.
                Assert.True(saved["result"].Type == JTokenType.Object, saved.ToString());
                // Compute is given a day, not a month; the report is then read for the month that
                // contains it.
                JObject computed = Call("SaleManPlanComputeAppService", "Compute", new JObject
                {
                    ["date"] = DateTime.Today.AddDays(-13).ToString("yyyy-MM-dd"), ["branch"] = "VR01", ["saleId"] = "VS01", ["operId"] = "1001", ["message"] = ""
                });
                // The response body is the failure message so a handler error text is visible.
                Assert.True((bool)computed["result"], computed.ToString());
                // The report is paged from row 1 to 50 and filtered to the month and VS01.
                JArray rows = (JArray)Call("RptSaleManDeductDetailAppService", "Query", new JObject
                {
                    ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true,
                    ["conditions"] = new JObject { ["date"] = month, ["sale_id"] = "VS01" },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
                })["result"];
                // Single fails if V020 appears more than once or not at all.
                JToken row = rows.Single(r => (string)r["deduct_no"] == "V020");
                // CONVERT with style 120 yields yyyy-MM-dd hh:mi:ss, so varchar(7) keeps yyyy-MM,
                // the same form as month; the expected sum comes from the sales table instead of a
                // constant.
                decimal sold = Convert.ToDecimal(TestDb.Scalar("SELECT SUM(sale_money) FROM t_rm_saleflow WHERE sale_man = 'VS01' AND CONVERT(varchar(7), oper_date, 120) = @m", "@m", month));
                Assert.Equal(sold, (decimal)row["current_sum"]);
                // The test expects the commission amount to equal the deduct_rate of 50 from the
                // single ladder step.
                Assert.Equal(50m, (decimal)row["deduct_amt"]);
                Assert.Equal("销售提成", (string)row["deduct_name"]);
            }
            finally
            {
                // Rows go from computed results through detail, set and plan, and the deduct type
                // last, since the others refer to V020.
                TestDb.Exec("DELETE FROM t_vip_saleman_deduct_result WHERE sale_id = 'VS01'");
                TestDb.Exec("DELETE FROM t_vip_saleman_deduct_detail WHERE sale_id = 'VS01'");
                TestDb.Exec("DELETE FROM t_vip_saleman_deduct_set WHERE sale_id = 'VS01'");
                TestDb.Exec("DELETE FROM t_vip_saleman_plan WHERE sale_id = 'VS01'");
                TestDb.Exec("DELETE FROM t_vip_saleman_deduct_type WHERE deduct_no = 'V020'");
            }
        }

        /// <summary>
        /// A brand target of 500 for VS01 is saved for the week of the day 13 days back and read
        /// back beside the seed's sales.
        /// </summary>
        [Fact]
        public void A_salesman_target_is_kept_and_reported_against_the_sales()
        {
            // The date is formatted as a day; with time_type "w" it names the week the target
            // covers.
            string week = DateTime.Today.AddDays(-13).ToString("yyyy-MM-dd");
            try
            {
                JObject saved = Call("VipSaleManSalePlanAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["plan_type"] = "B", ["branch_no"] = "VR01", ["branch_name"] = "会员一店", ["time_type"] = "w", ["plan_time"] = week,
                        ["total_money"] = 500, ["total_profit"] = 100, ["sale_id"] = "VS01", ["sale_name"] = "导购甲", ["project_no"] = "VB1", ["project_name"] = "甲品牌"
                    }
                }));
                Assert.True(saved["result"].Type == JTokenType.Object, saved.ToString());
                // The report range runs from 20 days back to today, so it contains the plan's
                // week.
                JArray rows = (JArray)Call("RptVipSaleManSalePlanAnalysisBrandAppService", "Query", new JObject
                {
                    ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true,
                    ["conditions"] = new JObject
                    {
                        ["beginDate"] = DateTime.Today.AddDays(-20).ToString("yyyy-MM-dd"), ["endDate"] = DateTime.Today.ToString("yyyy-MM-dd"),
                        ["timeType"] = "w", ["branchNo"] = "VR01", ["saleId"] = "VS01", ["brandNo"] = "VB1"
                    },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
                })["result"];
                // Exactly one row is expected for this branch, salesman and brand.
                JToken target = rows.Single();
                Assert.Equal(500m, (decimal)target["total_money"]);
                // 300 is the seed's VB1 sales for VS01 in that week; the rate is 300 / 500 = 0.6.
                Assert.Equal(300m, (decimal)target["complete_money"]);
                Assert.Equal(0.6m, (decimal)target["complete_money_rate"]);
            }
            finally
            {
                // Only the brand target is removed, matched by salesman and plan_type.
                TestDb.Exec("DELETE FROM t_vip_saleman_target WHERE sale_id = 'VS01' AND plan_type = 'B'");
            }
        }

        /// <summary>
        /// A coupon bag holding two VC1 coupons and usable at VR01 is saved, its stores read back,
        /// and then deleted.
        /// </summary>
        [Fact]
        public void A_coupon_bag_is_kept_with_its_coupons_and_stores_and_deleted()
        {
            try
            {
                JObject saved = Call("VipCertBagAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["certbags_id"] = "VCB1", ["certbags_name"] = "新人券包", ["certbags_price"] = 20, ["status"] = "1",
                        ["detail"] = new JArray(new JObject { ["cert_code"] = "VC1", ["cert_num"] = 2 }),
                        ["branchdetail"] = new JArray(new JObject { ["use_branch_no"] = "VR01" })
                    }
                }));
                Assert.True(saved["result"].Type == JTokenType.Object, saved.ToString());
                // The detail row must carry the quantity 2 given in the request.
                Assert.Equal(2m, Convert.ToDecimal(TestDb.Scalar("SELECT cert_num FROM t_vip_certbags_set_detail WHERE certbags_id = 'VCB1' AND cert_code = 'VC1'")));
                // LoadCertUseBranch reads the stores saved from "branchdetail".
                JArray stores = (JArray)Call("VipCertBagAppService", "LoadCertUseBranch", new JObject { ["certbags_id"] = "VCB1" })["result"];
                Assert.Equal("VR01", (string)stores.Single()["use_branch_no"]);
                Assert.True((bool)Call("VipCertBagAppService", "Delete", Oper(new JObject { ["data"] = new JObject { ["certbags_id"] = "VCB1" } }))["result"]);
                // After Delete the master row must be gone.
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_vip_certbags_set WHERE certbags_id = 'VCB1'")));
            }
            finally
            {
                // The cleanup covers every table the bag writes, in case an assertion stopped the
                // test before Delete.
                TestDb.Exec("DELETE FROM t_vip_certbags_usebranch WHERE certbags_id = 'VCB1'");
                TestDb.Exec("DELETE FROM t_vip_certbags_set_detail WHERE certbags_id = 'VCB1'");
                TestDb.Exec("DELETE FROM t_vip_certbags_set WHERE certbags_id = 'VCB1'");
            }
        }
    }
}
