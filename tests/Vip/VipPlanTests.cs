// The member marketing plans through the program's handler, on the store and member type of VipSeed: each plan
// is saved with its lines, approved (then it cannot be deleted), stopped, and deleted where a stopped plan may
// go; the stored-value plan is approved through its status, listed and exported; the plans of one shape share one
// data-driven test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>
    /// Same shared web host and seed arrangement as the other Vip test class.
    /// </summary>
    [Collection("web")]
    public class VipPlanTests : IClassFixture<VipSeed>
    {
        private readonly WebHostFixture _web;

        public VipPlanTests(WebHostFixture web, VipSeed seed) { _web = web; }

        /// <summary>
        /// Unlike the other class's Call, the module is a parameter, because the baby plan service
        /// lives under Vip.BabyMarketingPlan while the rest are under Vip.
        /// </summary>
        private JObject Call(string module, string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/" + module + "/" + service + "/" + method, args.ToString(), out answer, "1001", "VR01");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Writes the operator fields onto the object and returns it; the plan services read their
        /// payload from "data" beside these.
        /// </summary>
        private static JObject Oper(JObject args)
        {
            args["operId"] = "1001"; args["operName"] = "管理员"; args["branchNo"] = "VR01"; args["branchName"] = "会员一店"; args["error"] = "";
            return args;
        }

        /// <summary>Module, service, master table, the plan to save ({name} its name), whether an approved plan is kept from deletion, whether a stopped plan may be deleted.</summary>
        public static IEnumerable<object[]> Plans()
        {
            // A JSON fragment with {begin} and {end} placeholders that each test replaces with
            // today and one month later; every plan uses member type VQ.
            const string dates = "\"begin_date\":\"{begin}\",\"end_date\":\"{end}\",\"vip_type\":\"VQ\"";
            // Seven plans; only JDPlanAppService and PJPlanAppService are checked for refusing
            // deletion once approved, and only PJPlanAppService keeps its plan after it is
            // stopped. A false first flag means the check is skipped, not that deletion is
            // allowed.
            return new[]
            {
                new object[] { "Vip.BabyMarketingPlan", "BSPlanAppService", "t_vip_bs_plan_master",
                    "{\"plan_name\":\"{name}\"," + dates + ",\"cal_type\":0,\"DetailsForTime\":[{\"time_guid\":\"g1\",\"birth_days\":30,\"birth_range_begin\":1,\"birth_range_end\":60}],\"DetailsForCert\":[{\"time_guid\":\"g1\",\"cert_code\":\"VC1\",\"send_num\":1,\"pre_day\":3}]}", false, true },
                new object[] { "Vip", "JDPlanAppService", "t_vip_jd_plan_master",
                    "{\"plan_name\":\"{name}\"," + dates + ",\"branch_no\":\"VR01\",\"DetailsForCert\":[{\"cert_code\":\"VC1\",\"send_num\":1,\"pre_day\":3}]}", true, true },
                new object[] { "Vip", "CompleteMaterialPlanAppService", "t_vip_ws_plan_master",
                    "{\"plan_name\":\"{name}\"," + dates + ",\"send_type\":\"1\",\"send_amt\":5,\"chk_cert\":\"1\",\"detail\":[{\"cert_code\":\"VC1\",\"send_num\":1}],\"projects\":[{\"project_no\":\"mobile\"}],\"stored\":[]}", false, true },
                new object[] { "Vip", "PJPlanAppService", "t_vip_pj_plan_master",
                    "{\"plan_name\":\"{name}\"," + dates + ",\"chk_cert\":\"1\",\"detail\":[{\"cert_code\":\"VC1\",\"send_num\":1}]}", true, false },
                new object[] { "Vip", "VipBdMarketingAppService", "t_vip_bd_plan_master",
                    "{\"plan_name\":\"{name}\"," + dates + ",\"chk_cert\":\"1\",\"detail\":[{\"cert_code\":\"VC1\",\"send_num\":1}]}", false, true },
                new object[] { "Vip", "VipFenxiaoTichengAppService", "t_vip_fa_plan_master",
                    "{\"plan_name\":\"{name}\"," + dates + ",\"push_type\":\"1\",\"push_way\":\"1\",\"detail\":[{\"code_no\":\"VI001\",\"push_amt\":5}]}", false, true },
                new object[] { "Vip", "VipRepurchaseMarketingAppService", "t_vip_repurchase_plan_master",
                    "{\"plan_name\":\"{name}\"," + dates + ",\"purchase_num\":2,\"chk_cert\":\"1\",\"detail\":[{\"cert_code\":\"VC1\",\"send_num\":1}],\"jcdetail\":[]}", false, true },
            };
        }

        /// <summary>
        /// Each row runs the same path: Insert, approve, optionally try to delete, stop, then
        /// delete with the expected outcome.
        /// </summary>
        [Theory]
        [MemberData(nameof(Plans))]
        public void A_plan_is_saved_approved_stopped_and_deleted_by_its_rules(string module, string service, string table, string plan, bool approvedKept, bool stoppedMayGo)
        {
            // The eight-digit tick suffix makes the name unique so the plan can be found in its
            // master table.
            string name = "方案" + DateTime.Now.Ticks % 100000000;
            // The plan text is filled in here: {name} with the fresh name, {begin} with today and
            // {end} with today plus one month, all as yyyy-MM-dd.
            string json = plan.Replace("{name}", name).Replace("{begin}", DateTime.Today.ToString("yyyy-MM-dd"))
                .Replace("{end}", DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"));
            // Left null until the plan is found, so the finally block deletes nothing when Insert
            // failed.
            string planNo = null;
            try
            {
                JObject saved = Call(module, service, "Insert", Oper(new JObject { ["data"] = JObject.Parse(json) }));
                // A saved plan comes back as an object; the full response is the failure message
                // otherwise.
                Assert.True(saved["result"].Type == JTokenType.Object, saved.ToString());
                planNo = (string)TestDb.Scalar("SELECT plan_no FROM " + table + " WHERE plan_name = @n", "@n", name);
                // A new plan must start unapproved, flag "0"; approval sets "1" and stopping "2".
                Assert.Equal("0", Flag(table, planNo));

                var key = new JObject { ["plan_no"] = planNo };
                Assert.True((bool)Call(module, service, "ApproveSheet", Oper(new JObject { ["data"] = key }))["result"]);
                Assert.Equal("1", Flag(table, planNo));
                // An approved plan that is kept must refuse deletion with result false and the
                // refusal text in out.error.
                if (approvedKept)
                {
                    JObject refused = Call(module, service, "Delete", Oper(new JObject { ["data"] = key }));
                    Assert.False((bool)refused["result"]);
                    Assert.Contains("不允许删除", (string)refused["out"]["error"]);
                }

                Assert.True((bool)Call(module, service, "StopSheet", Oper(new JObject { ["data"] = key }))["result"]);
                Assert.Equal("2", Flag(table, planNo));
                // After stopping, the Delete result must match the row's flag, and the row count
                // below confirms it: 0 rows if deleted, 1 if kept.
                Assert.Equal(stoppedMayGo, (bool)Call(module, service, "Delete", Oper(new JObject { ["data"] = key }))["result"]);
                Assert.Equal(stoppedMayGo ? 0 : 1, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM " + table + " WHERE plan_no = @p", "@p", planNo)));
            }
            finally
            {
                // Only the master row is removed here, by plan_no.
                if (planNo != null) TestDb.Exec("DELETE FROM " + table + " WHERE plan_no = @p", "@p", planNo);
            }
        }

        /// <summary>The plans of Plans() whose edit is refused once approved: module, service, master table, the plan to save, its line tables.</summary>
        public static IEnumerable<object[]> EditedPlans()
        {
            // Maps each service whose edit is tested to its line tables, which the finally block
            // empties before the master.
            var lines = new Dictionary<string, string[]>
            {
                ["BSPlanAppService"] = new[] { "t_vip_bs_plan_time", "t_vip_bs_plan_cert" },
                ["JDPlanAppService"] = new[] { "t_vip_jd_plan_cert" },
                ["PJPlanAppService"] = new[] { "t_vip_pj_plan_cert" },
            };
            // Keeps the rows of Plans() whose service is in the map, in their order there (BS, JD,
            // PJ), and appends the line tables as a fifth argument.
            return Plans().Where(p => lines.ContainsKey((string)p[1])).Select(p => new object[] { p[0], p[1], p[2], p[3], lines[(string)p[1]] });
        }

        /// <summary>
        /// A plan can be modified while new without being approved by it, and once approved a
        /// Modify is refused and leaves the stored row as it was.
        /// </summary>
        [Theory]
        [MemberData(nameof(EditedPlans))]
        public void A_plan_stays_new_when_edited_and_is_not_edited_once_approved(string module, string service, string table, string plan, string[] lineTables)
        {
            string name = "改方案" + DateTime.Now.Ticks % 100000000;
            string json = plan.Replace("{name}", name).Replace("{begin}", DateTime.Today.ToString("yyyy-MM-dd"))
                .Replace("{end}", DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"));
            string planNo = null;
            try
            {
                // Insert's result is not checked here; a failed save shows up when planNo is read
                // or Modify fails.
                Call(module, service, "Insert", Oper(new JObject { ["data"] = JObject.Parse(json) }));
                planNo = (string)TestDb.Scalar("SELECT plan_no FROM " + table + " WHERE plan_name = @n", "@n", name);
                // The edit is the same plan with its lines, plus the plan_no that identifies it
                // and a new memo.
                JObject edit = JObject.Parse(json);
                edit["plan_no"] = planNo;
                edit["plan_memo"] = "改";
                JObject edited = Call(module, service, "Modify", Oper(new JObject { ["data"] = edit }));
                Assert.True(edited["result"].Type == JTokenType.Object, edited.ToString());
                // The successful edit must not change the approval flag.
                Assert.Equal("0", Flag(table, planNo));

                var key = new JObject { ["plan_no"] = planNo };
                Assert.True((bool)Call(module, service, "ApproveSheet", Oper(new JObject { ["data"] = key }))["result"]);
                // The same edit object is sent again after approval, only with another memo.
                edit["plan_memo"] = "审核后改";
                JObject refused = Call(module, service, "Modify", Oper(new JObject { ["data"] = edit }));
                // A refused Modify returns a null result with the refusal text in out.error.
                Assert.Equal(JTokenType.Null, refused["result"].Type);
                Assert.Contains("不允许修改", (string)refused["out"]["error"]);
                Assert.Equal("1", Flag(table, planNo));
                // confirm_man must still be 1001, the operator Oper supplied for ApproveSheet;
                // Trim removes column padding.
                Assert.Equal("1001", Convert.ToString(TestDb.Scalar("SELECT confirm_man FROM " + table + " WHERE plan_no = @p", "@p", planNo)).Trim());
                // The memo keeps the value from the edit made before approval.
                Assert.Equal("改", Convert.ToString(TestDb.Scalar("SELECT plan_memo FROM " + table + " WHERE plan_no = @p", "@p", planNo)));
            }
            finally
            {
                if (planNo != null)
                {
                    // Line tables go first, the master table last.
                    foreach (string t in lineTables.Concat(new[] { table }))
                        TestDb.Exec("DELETE FROM " + t + " WHERE plan_no = @p", "@p", planNo);
                }
            }
        }

        /// <summary>
        /// The baby plan, saved with empty time and coupon lines, must refuse deletion once
        /// approved and keep its approved flag.
        /// </summary>
        [Fact]
        public void An_approved_baby_plan_is_kept_from_deletion()
        {
            string name = "母婴方案" + DateTime.Now.Ticks % 100000000;
            string planNo = null;
            try
            {
                Call("Vip.BabyMarketingPlan", "BSPlanAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["plan_name"] = name, ["begin_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["end_date"] = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"),
                        ["vip_type"] = "VQ", ["cal_type"] = 0, ["DetailsForTime"] = new JArray(), ["DetailsForCert"] = new JArray()
                    }
                }));
                planNo = (string)TestDb.Scalar("SELECT plan_no FROM t_vip_bs_plan_master WHERE plan_name = @n", "@n", name);
                var key = new JObject { ["plan_no"] = planNo };
                Assert.True((bool)Call("Vip.BabyMarketingPlan", "BSPlanAppService", "ApproveSheet", Oper(new JObject { ["data"] = key }))["result"]);

                JObject refused = Call("Vip.BabyMarketingPlan", "BSPlanAppService", "Delete", Oper(new JObject { ["data"] = key }));
                Assert.False((bool)refused["result"]);
                Assert.Contains("不允许删除", (string)refused["out"]["error"]);
                Assert.Equal("1", Flag("t_vip_bs_plan_master", planNo));
            }
            finally
            {
                if (planNo != null) TestDb.Exec("DELETE FROM t_vip_bs_plan_master WHERE plan_no = @p", "@p", planNo);
            }
        }

        /// <summary>
        /// The coupon use plan service takes a different request shape: the payload in "master" or
        /// "dtos" beside the query parameters, operator, branch and error slot.
        /// </summary>
        [Fact]
        public void An_approved_coupon_use_plan_is_not_edited()
        {
            string name = "券改" + DateTime.Now.Ticks % 100000000;
            // One args object is reused for each call, with its payload key swapped between calls.
            var args = new JObject { ["dicQueryParams"] = new JObject(), ["currentOperId"] = "1001", ["currentBranchNo"] = "VR01", ["error"] = "" };
            string planNo = null;
            try
            {
                var master = new JObject
                {
                    ["plan_name"] = name, ["begin_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["end_date"] = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"),
                    ["vip_type"] = "VQ", ["usedcert_num"] = 1, ["branchs"] = new JArray(new JObject { ["branch_no"] = "VR01" }),
                    ["send_certs"] = new JArray(new JObject { ["cert_code"] = "VC1", ["send_num"] = 1 }),
                    ["statistics_certs"] = new JArray(new JObject { ["cert_code"] = "VC2" })
                };
                args["master"] = master;
                // This service returns the new plan_no in its result, so no table lookup is
                // needed.
                planNo = (string)Call("Vip", "LsPlanAppService", "Insert", args)["result"]["plan_no"];
                // Approve reads the plans from "dtos"; "master" is taken off first so only the
                // payload that call expects is sent.
                args.Remove("master");
                args["dtos"] = new JArray(new JObject { ["plan_no"] = planNo });
                Assert.True((bool)Call("Vip", "LsPlanAppService", "Approve", args)["result"]);
                args.Remove("dtos");

                // The same master, now carrying the plan_no and a changed name, is sent as the
                // edit.
                master["plan_no"] = planNo;
                master["plan_name"] = name + "改";
                args["master"] = master;
                args.Remove("currentOperId");
                JObject refused = Call("Vip", "LsPlanAppService", "Modify", args);
                Assert.Equal(JTokenType.Null, refused["result"].Type);
                Assert.Contains("不能修改", (string)refused["out"]["error"]);
                // The stored name must still be the original one, proving the refused Modify wrote
                // nothing.
                Assert.Equal(name, Convert.ToString(TestDb.Scalar("SELECT plan_name FROM t_vip_ls_plan_master WHERE plan_no = @p", "@p", planNo)));
            }
            finally
            {
                if (planNo != null)
                {
                    foreach (string t in new[] { "t_vip_ls_plan_branch", "t_vip_ls_send_cert", "t_vip_ls_statistics_cert", "t_vip_ls_plan_master" })
                        TestDb.Exec("DELETE FROM " + t + " WHERE plan_no = @p", "@p", planNo);
                }
            }
        }

        /// <summary>
        /// A complete-material plan's coupon list is read back with the coupon type shown as text.
        /// </summary>
        [Fact]
        public void A_complete_material_plan_lists_its_coupons()
        {
            string name = "完善资料" + DateTime.Now.Ticks % 100000000;
            string planNo = null;
            try
            {
                // Both statements run in one Exec: any leftover VYC1 is removed and then a type
                // "0" coupon worth 10 is inserted, so the list shows a known type.
                TestDb.Exec("DELETE FROM t_rm_giftcert_baseinfo WHERE cert_code = 'VYC1'; INSERT INTO t_rm_giftcert_baseinfo (cert_code, cert_type, cert_amt) VALUES ('VYC1', '0', 10)");
                Call("Vip", "CompleteMaterialPlanAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["plan_name"] = name, ["begin_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["end_date"] = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"),
                        ["vip_type"] = "VQ", ["send_type"] = "1", ["send_amt"] = 5, ["chk_cert"] = "1",
                        ["detail"] = new JArray(new JObject { ["cert_code"] = "VYC1", ["send_num"] = 2 }), ["projects"] = new JArray(new JObject { ["project_no"] = "mobile" }), ["stored"] = new JArray()
                    }
                }));
                planNo = (string)TestDb.Scalar("SELECT plan_no FROM t_vip_ws_plan_master WHERE plan_name = @n", "@n", name);

                // The list is paged: page 1 with 20 rows per page.
                JObject listed = Call("Vip", "CompleteMaterialPlanAppService", "LoadCodeDetail", new JObject { ["planNo"] = planNo, ["pageIndex"] = 1, ["pageSize"] = 20 });
                JToken coupon = ((JArray)listed["result"]).Single();
                // The stored type "0" is expected to come back as its display text.
                Assert.Equal("代金券", (string)coupon["cert_type"]);
                Assert.Equal(2, (int)coupon["send_num"]);
                // out.total counts every coupon of the plan, here only VYC1.
                Assert.Equal(1, (int)listed["out"]["total"]);
            }
            finally
            {
                if (planNo != null)
                {
                    foreach (string t in new[] { "t_vip_ws_plan_cert", "t_vip_ws_plan_project", "t_vip_ws_plan_stored", "t_vip_ws_plan_master" })
                        TestDb.Exec("DELETE FROM " + t + " WHERE plan_no = @p", "@p", planNo);
                }
                // The coupon is removed outside the planNo check because it was inserted before
                // the plan.
                TestDb.Exec("DELETE FROM t_rm_giftcert_baseinfo WHERE cert_code = 'VYC1'");
            }
        }

        /// <summary>
        /// Reads a plan's approve_flag; Convert.ToString turns a null or DBNull into an empty
        /// string, and Trim lets a padded value compare equal to "0", "1" or "2".
        /// </summary>
        private static string Flag(string table, string planNo)
        {
            return Convert.ToString(TestDb.Scalar("SELECT approve_flag FROM " + table + " WHERE plan_no = @p", "@p", planNo)).Trim();
        }

        /// <summary>
        /// A coupon use plan that has been approved and stopped must then refuse deletion.
        /// </summary>
        [Fact]
        public void A_coupon_use_plan_is_approved_and_stopped_and_then_kept()
        {
            string name = "券营销" + DateTime.Now.Ticks % 100000000;
            var args = new JObject { ["dicQueryParams"] = new JObject(), ["currentOperId"] = "1001", ["currentBranchNo"] = "VR01", ["error"] = "" };
            string planNo = null;
            try
            {
                args["master"] = new JObject
                {
                    ["plan_name"] = name, ["begin_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["end_date"] = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"),
                    ["vip_type"] = "VQ", ["usedcert_num"] = 1, ["branchs"] = new JArray(new JObject { ["branch_no"] = "VR01" }),
                    ["send_certs"] = new JArray(new JObject { ["cert_code"] = "VC1", ["send_num"] = 1 }),
                    ["statistics_certs"] = new JArray(new JObject { ["cert_code"] = "VC2" })
                };
                JObject saved = Call("Vip", "LsPlanAppService", "Insert", args);
                planNo = (string)saved["result"]["plan_no"];
                // The saved response is the failure message when no plan_no came back.
                Assert.False(string.IsNullOrEmpty(planNo), saved.ToString());
                args.Remove("master");
                args["dtos"] = new JArray(new JObject { ["plan_no"] = planNo });
                Assert.True((bool)Call("Vip", "LsPlanAppService", "Approve", args)["result"]);
                // Stop reads the same "dtos" list as Approve.
                Assert.True((bool)Call("Vip", "LsPlanAppService", "Stop", args)["result"]);
                Assert.Equal("2", Flag("t_vip_ls_plan_master", planNo));
                // Delete gets its own request carrying only the plan list, the query parameters
                // and the error slot.
                JObject refused = Call("Vip", "LsPlanAppService", "Delete", new JObject { ["dtos"] = args["dtos"], ["dicQueryParams"] = new JObject(), ["error"] = "" });
                Assert.False((bool)refused["result"]);
            }
            finally
            {
                if (planNo != null)
                {
                    foreach (string t in new[] { "t_vip_ls_plan_branch", "t_vip_ls_send_cert", "t_vip_ls_statistics_cert", "t_vip_ls_plan_master" })
                        TestDb.Exec("DELETE FROM " + t + " WHERE plan_no = @p", "@p", planNo);
                }
            }
        }

        /// <summary>
        /// A stored-value plan giving 10 on a 100 top-up is saved, approved through its status,
        /// refused deletion, found for its store and exported.
        /// </summary>
        [Fact]
        public void A_stored_value_plan_is_saved_approved_found_for_its_store_and_exported()
        {
            string name = "充值送" + DateTime.Now.Ticks % 100000000;
            string planNo = null;
            try
            {
                JObject saved = Call("Vip", "VipSavePlanAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject
                    {
                        ["plan_name"] = name, ["begin_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["end_date"] = DateTime.Today.AddMonths(1).ToString("yyyy-MM-dd"),
                        ["vip_type"] = "VQ", ["branch_no"] = "VR01", ["save_amt"] = new JArray(new JObject { ["save_amt"] = 100, ["send_amt"] = 10 })
                    }
                }));
                // Insert's result carries the new plan_no.
                planNo = (string)saved["result"]["plan_no"];
                // QueryAmtByNo returns the plan's top-up tiers; one tier was saved.
                JArray amounts = (JArray)Call("Vip", "VipSavePlanAppService", "QueryAmtByNo", new JObject { ["plan_no"] = planNo })["result"];
                Assert.Equal(10m, (decimal)amounts.Single()["send_amt"]);
                // Approval goes through UpdateSheetStatus with approve_flag "1" instead of an
                // ApproveSheet call.
                Assert.True((bool)Call("Vip", "VipSavePlanAppService", "UpdateSheetStatus", new JObject
                {
                    ["plan_no"] = planNo, ["approve_flag"] = "1", ["oper_id"] = "1001", ["msg"] = ""
                })["result"]);
                Assert.Equal("1", Flag("t_rm_vipsave_plan", planNo));
                // approved, it is kept even when the row sent along still reads 未审核
                Assert.False((bool)Call("Vip", "VipSavePlanAppService", "Delete", Oper(new JObject { ["data"] = new JObject { ["plan_no"] = planNo, ["approve_flag"] = "未审核" } }))["result"]);
                // GetPlanByBranchNo returns plan numbers as plain strings, so each element is cast
                // straight to string.
                Assert.Contains(planNo, ((JArray)Call("Vip", "VipSavePlanAppService", "GetPlanByBranchNo", new JObject { ["branch_no"] = "VR01" })["result"]).Select(p => (string)p));
                // The export has no filter expressions and a single plan_no column; reportName is
                // expected to begin the file name.
                JObject export = Call("Vip", "VipSavePlanAppService", "Export", new JObject
                {
                    ["exps"] = new JArray(), ["orderBy"] = null, ["asc"] = null, ["filePath"] = "", ["error"] = "",
                    ["columns"] = new JArray(new JObject { ["field"] = "plan_no", ["title"] = "方案", ["orderIndex"] = 1 }),
                    ["conditions"] = new JObject { ["reportName"] = "储值方案" }
                });
                Assert.True((bool)export["result"], export.ToString());
                // The returned path lies under ExportFiles and starts with the report name.
                Assert.StartsWith("ExportFiles/储值方案", (string)export["out"]["filePath"]);
            }
            finally
            {
                if (planNo != null)
                {
                    // Tier and branch rows go before the plan row.
                    foreach (string t in new[] { "t_rm_vipsave_sendamt", "t_rm_vipsave_branch", "t_rm_vipsave_plan" })
                        TestDb.Exec("DELETE FROM " + t + " WHERE plan_no = @p", "@p", planNo);
                }
            }
        }
    }
}
