// Member archives and settings through the program's handler, on the data of VipSeed: member labels kept, put
// on members and exported; package types kept and exported; the member type of online sign-ups per store; baby
// stages kept, read and deleted; the new-member, birthday and referral rewards of a card type; members handed to
// a salesman and the hand-over reported; a reserved-milk plan refused for a member outside any area, then kept,
// read, counted and reported.
using System;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>
    /// Uses the shared "web" collection. VipSeed's rows exist for the whole class and are deleted
    /// after its last test.
    /// </summary>
    [Collection("web")]
    public class VipSettingsTests : IClassFixture<VipSeed>
    {
        /// <summary>
        /// Every request goes through this web host.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// VipSeed is taken only so that xUnit writes its rows first.
        /// </summary>
        public VipSettingsTests(WebHostFixture web, VipSeed seed) { _web = web; }

        /// <summary>
        /// Logs in as operator 1001 at store VR01 and returns the whole reply. Callers read
        /// "result" or "out" themselves.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // The request body is the indented JSON of args.
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args.ToString(), out answer, "1001", "VR01");
            // The failure message names the service and method, followed by the reply body.
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Adds the operator and store fields the handlers expect, plus an empty output slot. The
        /// slot is named "error" by default; the allocation save passes "err" instead.
        /// </summary>
        private static JObject Oper(JObject args, string error = "error")
        {
            // The operator, store and store name match the login in Call and the seed's VR01.
            args["operId"] = "1001"; args["operName"] = "管理员"; args["branchNo"] = "VR01"; args["branchName"] = "会员一店"; args[error] = "";
            return args;
        }

        /// <summary>
        /// Exports a single column under the report name and checks that a file path came back.
        /// </summary>
        private JObject Export(string service, string field, string name)
        {
            JObject export = Call(service, "Export", new JObject
            {
                ["exps"] = new JArray(), ["orderBy"] = null, ["asc"] = null, ["filePath"] = "", ["error"] = "",
                ["columns"] = new JArray(new JObject { ["field"] = field, ["title"] = "编码", ["orderIndex"] = 1 }),
                ["conditions"] = new JObject { ["reportName"] = name }
            });
            // The reply is shown if the export reports failure.
            Assert.True((bool)export["result"], export.ToString());
            // The returned path must start with ExportFiles/ followed by the report name.
            Assert.StartsWith("ExportFiles/" + name, (string)export["out"]["filePath"]);
            return export;
        }

        /// <summary>
        /// Everything the test writes is removed in the finally block.
        /// </summary>
        [Fact]
        public void Labels_are_kept_put_on_members_and_exported()
        {
            try
            {
                // A successful insert returns the stored label with its tag_id.
                Assert.Equal("VL1", (string)Call("VipLabelAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject { ["tag_id"] = "VL1", ["tag_name"] = "高端" }
                }))["result"]["tag_id"]);
                // The label must be listed by its name.
                Assert.Contains(((JArray)Call("VipLabelAppService", "GetAllVipLabel", new JObject())["result"]), t => (string)t["tag_name"] == "高端");
                // VLX is never inserted, so assigning it must be refused.
                JObject unknown = Call("VipLabelAppService", "ChangeVipLabels", new JObject
                {
                    ["operId"] = "1001", ["vips"] = new JArray("VC001"), ["labels"] = new JArray("VLX"), ["message"] = ""
                });
                // An unknown label gives a result of false.
                Assert.False((bool)unknown["result"]);
                // This assigns the new label to two seed members.
                Assert.True((bool)Call("VipLabelAppService", "ChangeVipLabels", new JObject
                {
                    ["operId"] = "1001", ["vips"] = new JArray("VC001", "VC002"), ["labels"] = new JArray("VL1"), ["message"] = ""
                })["result"]);
                // One link row per member is expected, which makes 2.
                Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_vip_info_tag WHERE tag_id = 'VL1'")));
                // The export runs after the label exists.
                Export("VipLabelAppService", "tag_id", "会员标签");
            }
            finally
            {
                // Member links are deleted before the label itself.
                TestDb.Exec("DELETE FROM t_rm_vip_info_tag WHERE tag_id = 'VL1'");
                TestDb.Exec("DELETE FROM t_bd_vip_tag WHERE tag_id = 'VL1'");
            }
        }

        [Fact]
        public void Package_types_are_kept_and_exported()
        {
            try
            {
                // Only the code and name are sent; the type is set by the handler.
                Call("PackageTypeAppService", "Insert", Oper(new JObject { ["data"] = new JObject { ["code_id"] = "VP1", ["code_name"] = "礼盒" } }));
                // The stored row must carry type_no PK.
                Assert.Equal("PK", (string)TestDb.Scalar("SELECT type_no FROM t_bd_base_code WHERE code_id = 'VP1'"));
                // The export is checked only for a path, not for content.
                Export("PackageTypeAppService", "code_id", "包装类型");
            }
            finally
            {
                // The deletion is limited to type PK so that other base codes with the same
                // code_id stay.
                TestDb.Exec("DELETE FROM t_bd_base_code WHERE code_id = 'VP1' AND type_no = 'PK'");
            }
        }

        [Fact]
        public void Online_sign_ups_of_a_store_get_their_member_type()
        {
            try
            {
                // Member type VQ is assigned to store VR01 through branchNoList.
                Call("OLVipInitMemberTypeAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject { ["type_id"] = "VQ", ["branchNoList"] = new JArray("VR01") }
                }));
                // A single page of 100 rows is enough to include VR01.
                JArray list = (JArray)Call("OLVipInitMemberTypeAppService", "LoadData", new JObject
                {
                    ["whereExpressions"] = new JArray(), ["pageIndex"] = 1, ["pageSize"] = 100, ["orderBy"] = null, ["asc"] = null
                })["result"];
                // Single() fails if VR01 has no row or more than one.
                JToken row = list.Single(r => (string)r["branch_no"] == "VR01");
                // Both names are joined from the seed's type and store.
                Assert.Equal("金卡", (string)row["type_name"]);
                Assert.Equal("会员一店", (string)row["branch_name"]);
            }
            finally
            {
                // Removes whatever type was assigned to VR01.
                TestDb.Exec("DELETE FROM t_vip_init_member_type WHERE branch_no = 'VR01'");
            }
        }

        [Fact]
        public void A_baby_stage_is_kept_read_and_deleted()
        {
            // One args object is reused across the calls. Each step swaps out the keys of the
            // previous one.
            var args = new JObject { ["dicQueryParams"] = new JObject(), ["error"] = "" };
            try
            {
                // The stage covers days 181 to 365 and is not a pregnancy stage.
                args["sectionSet"] = new JObject
                {
                    ["section_id"] = "VS9", ["section_name"] = "6-12月", ["preg_type"] = "0", ["time_type"] = "D", ["section_start"] = "181", ["section_end"] = "365"
                };
                // The insert returns the stored stage with its id.
                Assert.Equal("VS9", (string)Call("VipBabySectionSetAppService", "Insert", args)["result"]["section_id"]);
                // sectionSet must be removed so the read sees only section_id.
                args.Remove("sectionSet");
                args["section_id"] = "VS9";
                // The stored end value is read back as the string "365".
                Assert.Equal("365", (string)Call("VipBabySectionSetAppService", "QueryById", args)["result"]["section_end"]);
                // Delete takes the key inside the sectionSet array instead of section_id.
                args.Remove("section_id");
                args["sectionSet"] = new JArray(new JObject { ["section_id"] = "VS9" });
                // The delete must succeed.
                Assert.True((bool)Call("VipBabySectionSetAppService", "Delete", args)["result"]);
                // The row must be gone from the table.
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_vip_baby_section_set WHERE section_id = 'VS9'")));
            }
            finally
            {
                // This runs whether or not the Delete above succeeded.
                TestDb.Exec("DELETE FROM t_vip_baby_section_set WHERE section_id = 'VS9'");
            }
        }

        /// <summary>
        /// Saves card type VQ's reward settings and reads them back.
        /// </summary>
        [Fact]
        public void The_rewards_of_a_card_type_are_kept_and_read_back()
        {
            try
            {
                // Only the new-member points reward is switched on, at 50. The gift lists are sent
                // empty.
                JObject saved = Call("VipMarketingInfoAppService", "SaveNormalSett", new JObject
                {
                    ["dto"] = new JObject
                    {
                        ["card_type"] = "VQ", ["New_chk_acc"] = "1", ["New_acc_num"] = 50, ["New_chk_giftcert"] = "0",
                        ["New_gift_type"] = new JArray(), ["Birth_gift_type"] = new JArray(), ["Recom_gift_type"] = new JArray()
                    },
                    ["CurrentOperId"] = "1001", ["error"] = ""
                });
                // The reply is shown if the save is refused.
                Assert.True((bool)saved["result"], saved.ToString());
                // The settings are read back by card type.
                JToken read = Call("VipMarketingInfoAppService", "QueryNormalSett", new JObject { ["sId"] = "VQ" })["result"];
                Assert.Equal(50m, (decimal)read["New_acc_num"]);
                // The switch comes back as the string "1".
                Assert.Equal("1", (string)read["New_chk_acc"]);
            }
            finally
            {
                // Removes the settings saved for VQ.
                TestDb.Exec("DELETE FROM t_vip_normal_marketingset WHERE card_type = 'VQ'");
            }
        }

        /// <summary>
        /// Hands over VC003 and finds the hand-over in the report.
        /// </summary>
        [Fact]
        public void Members_handed_to_a_salesman_are_reported()
        {
            // The finally block removes the hand-over rows.
            try
            {
                // VC003 is seeded without a salesman, so old_sale_id is sent empty.
                JObject saved = Call("VipAllocationAppService", "Save", Oper(new JObject
                {
                    ["data"] = new JArray(new JObject { ["card_id"] = "VC003", ["old_sale_id"] = "", ["new_sale_id"] = "VS01" })
                }, "err"));
                // The reply is shown if the save fails.
                Assert.True((bool)saved["result"], saved.ToString());
                // The window is today only, with the member's card number as filter.
                JArray rows = (JArray)Call("VipAllocationQueryAppService", "Query", new JObject
                {
                    ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true,
                    ["conditions"] = new JObject { ["beginDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["endDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["card_no"] = "VC003" },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
                })["result"];
                // Single() requires exactly one matching hand-over.
                JToken row = rows.Single();
                Assert.Equal("导购甲", (string)row["new_oper_name"]);
                // Both names are joined from the seed's VS01 and VC003.
                Assert.Equal("王三", (string)row["vip_name"]);
            }
            finally
            {
                // Removes the hand-over rows written for VC003.
                TestDb.Exec("DELETE FROM t_vip_allocation_flow WHERE card_id = 'VC003'");
            }
        }

        /// <summary>
        /// The plan is refused while VR01 has no area, then accepted once an area is set.
        /// </summary>
        [Fact]
        public void A_reserved_milk_plan_is_kept_for_a_member_of_an_area_and_reported()
        {
            // The plan runs from tomorrow to day 30, delivering 1 of 5 units every 6 days at 100,
            // for a total of 500.
            var plan = new JObject
            {
                ["CardId"] = "VC001", ["BranchNo"] = "VR01", ["ItemNo"] = "VI001", ["SaleId"] = "VS01",
                ["BeginDate"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), ["EndDate"] = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"),
                ["DeliveryType"] = "1", ["IntervalDays"] = 6, ["DeliveryOnceQuantity"] = 1, ["ItemQuantity"] = 5, ["UnitPrice"] = 100, ["TotalPrice"] = 500,
                ["NotDeliveryWeek"] = new JArray(), ["DeliveryTime"] = new JArray()
            };
            // The finally block undoes the plan, the area link and the area.
            try
            {
                // VR01 starts with no area, so the insert must fail.
                JObject refused = Call("ReserveMilkAppService", "Insert", Oper(new JObject { ["data"] = plan }));
                // The refusal text is returned in out.error.
                Assert.Equal("该会员无效不存在或没有关联区域！", (string)refused["out"]["error"]);

                // An area is created and store VR01 is put in it.
                TestDb.Exec("INSERT INTO t_bd_branch_area (branch_clsno, branch_clsname) VALUES ('VA', N'会员片区')");
                TestDb.Exec("UPDATE t_bd_branch_info SET branch_clsno = 'VA' WHERE branch_no = 'VR01'");
                // The same plan is inserted again, now with an area.
                JObject saved = Call("ReserveMilkAppService", "Insert", Oper(new JObject { ["data"] = plan }));
                // The new plan's Id is used for the read-back.
                int id = (int)saved["result"]["Id"];
                // The read-back total must equal the 500 that was sent.
                Assert.Equal(500m, (decimal)Call("ReserveMilkAppService", "QueryEntity", new JObject { ["planId"] = id })["result"]["TotalPrice"]);
                // The expected 5 matches both five units at one per delivery and every sixth day
                // from tomorrow to day 30: days 1, 7, 13, 19 and 25.
                Assert.Equal(5, (int)Call("ReserveMilkAppService", "GetTotalDeliveryDays", new JObject { ["data"] = plan })["result"]["DeliveryDays"]);
                // The report window, from today to 60 days ahead, covers the whole plan.
                JArray rows = (JArray)Call("RptReserveMilkAppService", "Query", new JObject
                {
                    ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true,
                    ["conditions"] = new JObject { ["beginDate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["endDate"] = DateTime.Today.AddDays(60).ToString("yyyy-MM-dd"), ["card_id"] = "VC001" },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
                })["result"];
                // Single() requires one row, named after the seed item VI001.
                Assert.Equal("一段奶粉", (string)rows.Single()["ItemName"]);
            }
            finally
            {
                // Child rows are deleted before their plans.
                TestDb.Exec("DELETE FROM t_rm_vip_notdelivery_week WHERE plan_id IN (SELECT id FROM t_rm_vip_reserve_milk_plan WHERE card_id = 'VC001')");
                TestDb.Exec("DELETE FROM t_rm_vip_delivery_time WHERE plan_id IN (SELECT id FROM t_rm_vip_reserve_milk_plan WHERE card_id = 'VC001')");
                TestDb.Exec("DELETE FROM t_rm_vip_reserve_milk_plan WHERE card_id = 'VC001'");
                // The store is unlinked before its area is deleted.
                TestDb.Exec("UPDATE t_bd_branch_info SET branch_clsno = NULL WHERE branch_no = 'VR01'");
                TestDb.Exec("DELETE FROM t_bd_branch_area WHERE branch_clsno = 'VA'");
            }
        }

        /// <summary>
        /// Writes a plan with two no-delivery weekdays and one delivery time directly in the
        /// tables, then deletes it through the service.
        /// </summary>
        [Fact]
        public void A_reserved_milk_plan_is_deleted_with_its_weekdays_and_times()
        {
            // The finally block removes the rows if the delete fails.
            try
            {
                // VYM1 is not a seed member; it only marks this test's plan.
                TestDb.Exec(@"INSERT INTO t_rm_vip_reserve_milk_plan (card_id, item_no, branch_no, unit_price, total_price, item_quantity, left_quantity, used_quantity, begin_date, end_date, plan_state)
                              VALUES ('VYM1', 'VI001', 'VR01', 100, 300, 3, 3, 0, @t, DATEADD(day, 30, @t), '0')", "@t", DateTime.Today);
                // The generated id links the child rows.
                int id = Convert.ToInt32(TestDb.Scalar("SELECT id FROM t_rm_vip_reserve_milk_plan WHERE card_id = 'VYM1'"));
                // Two weekday rows and one time row are written for the plan.
                TestDb.Exec(@"INSERT INTO t_rm_vip_notdelivery_week (plan_id, notdelivery_week) VALUES (@id, '6'), (@id, '7');
                              INSERT INTO t_rm_vip_delivery_time (plan_id, delivery_time) VALUES (@id, DATEADD(day, 1, @t))", "@id", id, "@t", DateTime.Today);

                // The delete sends only the plan's Id.
                Assert.True((bool)Call("ReserveMilkAppService", "Delete", new JObject { ["data"] = new JObject { ["Id"] = id } })["result"]);
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_rm_vip_reserve_milk_plan WHERE id = @id", "@id", id)));
                // Counts left in both child tables are added, so 0 means both were emptied.
                Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT (SELECT COUNT(1) FROM t_rm_vip_notdelivery_week WHERE plan_id = @id) + (SELECT COUNT(1) FROM t_rm_vip_delivery_time WHERE plan_id = @id)", "@id", id)));
            }
            finally
            {
                // Children are deleted before the plan because they are found through it.
                TestDb.Exec("DELETE FROM t_rm_vip_notdelivery_week WHERE plan_id IN (SELECT id FROM t_rm_vip_reserve_milk_plan WHERE card_id = 'VYM1')");
                TestDb.Exec("DELETE FROM t_rm_vip_delivery_time WHERE plan_id IN (SELECT id FROM t_rm_vip_reserve_milk_plan WHERE card_id = 'VYM1')");
                TestDb.Exec("DELETE FROM t_rm_vip_reserve_milk_plan WHERE card_id = 'VYM1'");
            }
        }
    }
}
