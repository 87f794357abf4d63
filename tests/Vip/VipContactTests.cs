// The member contact jobs through the program's handler: a contact template is kept and exported, a contact
// plan (沟通计划) is saved with its members, read back, approved and stopped, and a contact log (沟通登记) of the
// plan is saved and approved; a log without a plan is refused.
using System;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    [Collection("web")]
    public class VipContactTests
    {
        private readonly WebHostFixture _web;

        public VipContactTests(WebHostFixture web) { _web = web; }

        /// <summary>
        /// Posts to api/Vip/{service}/{method} with the same 1001 and 0000 operator and branch the
        /// Oper fields carry. Any non-OK status fails the test, with the answer text in the
        /// message.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args.ToString(), out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Sets the operator and branch fields on the given object and returns that same object, so
        /// calls can wrap their arguments inline.
        /// </summary>
        private static JObject Oper(JObject args)
        {
            args["operId"] = "1001"; args["operName"] = "管理员"; args["branchNo"] = "0000"; args["branchName"] = "总部";
            return args;
        }

        [Fact]
        public void A_template_is_kept_listed_and_exported()
        {
            // The code is "VM" plus the clock's ticks modulo 100000, at most five digits. For
            // example, ticks ending in 12345 give VM12345.
            string code = "VM" + DateTime.Now.Ticks % 100000;
            try
            {
                JObject added = Call("CommunicationTemplateAppService", "Insert", Oper(new JObject
                {
                    ["data"] = new JObject { ["model_no"] = code, ["model_name"] = "回访模板", ["talk_type"] = "1", ["valid_days"] = 7, ["status"] = "1", ["talk_content"] = "您好" },
                    ["error"] = ""
                }));
                Assert.Equal(code, (string)added["result"]["model_no"]);
                // A page of 100 templates, in which the new one is then found by its code.
                JArray list = (JArray)Call("CommunicationTemplateAppService", "LoadData", new JObject
                {
                    ["whereExpressions"] = new JArray(), ["pageIndex"] = 1, ["pageSize"] = 100, ["orderBy"] = null, ["asc"] = null
                })["result"];
                Assert.Equal("回访模板", (string)list.Single(t => (string)t["model_no"] == code)["model_name"]);
                JObject export = Call("CommunicationTemplateAppService", "Export", new JObject
                {
                    ["exps"] = new JArray(), ["orderBy"] = null, ["asc"] = null, ["filePath"] = "", ["error"] = "",
                    ["columns"] = new JArray(new JObject { ["field"] = "model_no", ["title"] = "编号", ["orderIndex"] = 1 }),
                    ["conditions"] = new JObject { ["reportName"] = "沟通模板" }
                });
                Assert.True((bool)export["result"], export.ToString());
                string file = (string)export["out"]["filePath"];
                // The returned path is relative to the web folder, so it is combined with WebDir
                // before checking that the file exists.
                Assert.True(File.Exists(Path.Combine(WebDir(), file)), file);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_vip_gt_model WHERE model_no = @c", "@c", code);
            }
        }

        /// <summary>
        /// Walks up from the test's base directory until it finds a folder containing
        /// web/Web.config. If the root is reached first, GetDirectoryName returns null and
        /// Path.Combine throws.
        /// </summary>
        private static string WebDir()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "web", "Web.config"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "web");
        }

        [Fact]
        public void A_plan_is_saved_approved_and_stopped_and_its_contacts_logged()
        {
            // "VC" plus the ticks modulo 100000000 gives a card id of up to ten characters,
            // varying from run to run.
            string card = "VC" + DateTime.Now.Ticks % 100000000;
            TestDb.Exec("INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, mobile) VALUES (@c, @c, N'王五', '13900000000')", "@c", card);
            // These stay null until the service creates each sheet, so the finally block deletes
            // only sheets that were actually made.
            string planNo = null, logNo = null;
            try
            {
                var master = new JObject
                {
                    ["plan_name"] = "回访计划", ["talk_content"] = "新品到店",
                    ["begin_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["end_date"] = DateTime.Today.AddDays(7).ToString("yyyy-MM-dd")
                };
                // Saves a new plan with one member line. The plan number comes back in the result,
                // not from the request.
                JObject saved = Call("CommunicationPlanAppService", "SaveSheet", Oper(new JObject
                {
                    ["mstDTO"] = master, ["detDTOs"] = new JArray(new JObject { ["card_id"] = card, ["talk_status"] = "0" }),
                    ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null, ["err"] = ""
                }));
                Assert.True(saved["result"].Type == JTokenType.Object, saved.ToString());
                planNo = (string)saved["result"]["plan_no"];

                JObject read = Call("CommunicationPlanAppService", "GetMaster", new JObject { ["sheetNo"] = planNo });
                Assert.Equal("回访计划", (string)read["result"]["plan_name"]);
                // A freshly saved plan is not yet approved.
                Assert.False((bool)read["result"]["isApproved"]);
                JArray details = (JArray)Call("CommunicationPlanAppService", "GetDetails", new JObject
                {
                    ["sheetNo"] = planNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true
                })["result"];
                // The detail line carries the member's name from t_rm_vip_info, not just the card
                // id that was sent.
                Assert.Equal("王五", (string)details.Single()["vip_name"]);

                // Approval is sent the master and the lines exactly as GetMaster and GetDetails
                // returned them.
                JObject approved = Call("CommunicationPlanAppService", "ApproveSheet", Oper(new JObject
                {
                    ["mstDTO"] = read["result"], ["detDTOs"] = details, ["err"] = ""
                }));
                Assert.True(approved["result"].Type == JTokenType.Object, approved.ToString());
                Assert.Equal("1", (string)TestDb.Scalar("SELECT approve_flag FROM t_vip_gt_plan_master WHERE plan_no = @p", "@p", planNo));

                // The log is first sent with an empty plan_no and must be refused, with a null
                // result and the 沟通计划不能为空！ message.
                var log = new JObject { ["sale_id"] = "", ["plan_no"] = "" };
                var contact = new JArray(new JObject
                {
                    ["card_id"] = card, ["talk_date"] = DateTime.Today.ToString("yyyy-MM-dd"), ["talk_status"] = "1", ["talk_type"] = "1", ["talk_result"] = "满意"
                });
                JObject refused = Call("CommunicationRegistrationAppService", "SaveSheet", Oper(new JObject
                {
                    ["mstDTO"] = log, ["detDTOs"] = contact, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null, ["err"] = ""
                }));
                Assert.Equal(JTokenType.Null, refused["result"].Type);
                Assert.Equal("沟通计划不能为空！", (string)refused["out"]["err"]);

                // The same log object and contact lines are sent again, now tied to the approved
                // plan.
                log["plan_no"] = planNo;
                JObject logged = Call("CommunicationRegistrationAppService", "SaveSheet", Oper(new JObject
                {
                    ["mstDTO"] = log, ["detDTOs"] = contact, ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null, ["err"] = ""
                }));
                Assert.True(logged["result"].Type == JTokenType.Object, logged.ToString());
                logNo = (string)logged["result"]["sheet_no"];
                JObject logRead = Call("CommunicationRegistrationAppService", "GetMaster", new JObject { ["sheetNo"] = logNo });
                JArray logLines = (JArray)Call("CommunicationRegistrationAppService", "GetDetails", new JObject
                {
                    ["sheetNo"] = logNo, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true
                })["result"];
                Assert.Equal("满意", (string)logLines.Single()["talk_result"]);
                // Approves the log using the master and lines read back from the service.
                JObject logApproved = Call("CommunicationRegistrationAppService", "ApproveSheet", Oper(new JObject
                {
                    ["mstDTO"] = logRead["result"], ["detDTOs"] = logLines, ["err"] = ""
                }));
                Assert.True(logApproved["result"].Type == JTokenType.Object, logApproved.ToString());
                Assert.Equal("1", (string)TestDb.Scalar("SELECT approve_flag FROM t_vip_ta_flow_master WHERE sheet_no = @s", "@s", logNo));

                // Stopping takes the master that the plan's approval answered with, and it should
                // move approve_flag from 1 to 2.
                JObject stopped = Call("CommunicationPlanAppService", "StopSheet", Oper(new JObject
                {
                    ["mstDTO"] = approved["result"], ["detDTOs"] = details, ["err"] = ""
                }));
                Assert.True(stopped["result"].Type == JTokenType.Object, stopped.ToString());
                Assert.Equal("2", (string)TestDb.Scalar("SELECT approve_flag FROM t_vip_gt_plan_master WHERE plan_no = @p", "@p", planNo));
            }
            finally
            {
                // Detail rows are deleted before their master rows. Each sheet is removed only if
                // its number was obtained.
                if (logNo != null)
                {
                    TestDb.Exec("DELETE FROM t_vip_ta_flow_detail WHERE sheet_no = @s", "@s", logNo);
                    TestDb.Exec("DELETE FROM t_vip_ta_flow_master WHERE sheet_no = @s", "@s", logNo);
                }
                if (planNo != null)
                {
                    TestDb.Exec("DELETE FROM t_vip_gt_plan_detail WHERE plan_no = @p", "@p", planNo);
                    TestDb.Exec("DELETE FROM t_vip_gt_plan_master WHERE plan_no = @p", "@p", planNo);
                }
                TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id = @c", "@c", card);
            }
        }
    }
}
