// Member SMS through the program's handler: the message goes to the gateway named by the settings
// (the gateway stand-in of stubs/Servers) with each member's name put in, and is logged.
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
    /// Joining the "web" collection is how xUnit passes this class the shared WebHostFixture. It
    /// also keeps these tests from running alongside the other classes of that collection, which
    /// matters because they rewrite the gateway settings that every send reads.
    /// </summary>
    [Collection("web")]
    public class VipSmsTests
    {
        private readonly WebHostFixture _web;

        public VipSmsTests(WebHostFixture web) { _web = web; }

        /// <summary>
        /// Deleting before inserting makes this an upsert: however many rows the id had, it ends
        /// with exactly one, holding the new value.
        /// </summary>
        private static void Setting(string id, string value)
        {
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = @id", "@id", id);
            TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES (@id, @v)", "@id", id, "@v", value);
        }

        [Fact]
        public void Send_puts_the_member_name_in_and_the_gateway_gets_the_message()
        {
            // Ticks modulo 100000000 give up to eight digits, so runs get different keys. The
            // mobile is "139" plus such a number zero-padded to eight digits, so it always has
            // eleven characters; a remainder of 42 gives 13900000042.
            string card = "VS" + DateTime.Now.Ticks % 100000000;
            string mobile = "139" + (DateTime.Now.Ticks % 100000000).ToString("D8");
            Setting("mess_supplier", "吉信通");
            Setting("link_net_user", "eshop");
            Setting("link_net_pass", "secret");
            Setting("link_net_ref", "http://127.0.0.1:18091/jxt?");
            TestDb.Exec("INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, mobile) VALUES (@c, @c, N'李四', @m)", "@c", card, "@m", mobile);
            try
            {
                // The content carries what the gateway's copy is checked for: "#cust" becomes the
                // member's VipName, the full-width brackets become square ones, and the Loan value
                // is appended in square brackets.
                var info = new JObject
                {
                    ["Title"] = "生日祝福",
                    ["Content"] = "#cust您好，【会员日】到店有礼",
                    ["Loan"] = "测试店",
                    ["OperId"] = "1001",
                    ["Vips"] = new JArray(new JObject { ["CardId"] = card, ["VipName"] = "李四", ["Mobile"] = mobile })
                };
                string answer;
                // A 200 status only means the handler answered. Whether the send succeeded comes
                // from the JSON "result" flag, which is asserted next with the whole answer as the
                // failure message.
                Assert.Equal(HttpStatusCode.OK, _web.Post("api/Vip/SMSAppService/Send", new JObject { ["info"] = info }.ToString(), out answer, "1001", "0000"));
                Assert.True((bool)JObject.Parse(answer)["result"], answer);

                string messages = new HttpClient().GetStringAsync("http://127.0.0.1:18091/stub/messages").Result;
                // Single finds this test's message by its unique mobile, so messages from other
                // tests don't interfere. It fails if the member got nothing or got more than one
                // message.
                JToken sent = JArray.Parse(messages).Single(m => (string)m["Mobile"] == mobile);
                Assert.Equal("李四您好，[会员日]到店有礼[测试店]", (string)sent["Content"]);
                // The log row's region reads "1" for a member the gateway reached; for an
                // unreachable mobile the next test expects "0".
                Assert.Equal("1", (string)TestDb.Scalar("SELECT region FROM t_ms_mess_flow WHERE mobile = @m", "@m", mobile));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_ms_mess_flow WHERE mobile = @m", "@m", mobile);
                TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id = @c", "@c", card);
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('mess_supplier', 'link_net_user', 'link_net_pass', 'link_net_ref')");
            }
        }

        /// <summary>Sets the gateway through the settings service, which also drops the web host's cached values; "" clears them.</summary>
        private void Gateway(string supplier, string link)
        {
            var dic = new JObject { ["mess_supplier"] = supplier, ["link_net_user"] = supplier, ["link_net_pass"] = supplier, ["link_net_ref"] = link };
            string answer;
            Assert.Equal(HttpStatusCode.OK, _web.Post("api/Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = dic }.ToString(), out answer, "1001", "0000"));
            // The rows are removed only after the service has taken the blank values, so a cleared
            // gateway leaves no rows at all for these four ids.
            if (supplier == "") TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('mess_supplier', 'link_net_user', 'link_net_pass', 'link_net_ref')");
        }

        /// <summary>
        /// Points the gateway at the given supplier and endpoint path, then posts one message with
        /// no Loan and no "#cust". Only the HTTP status is asserted; the caller reads the result
        /// flag.
        /// </summary>
        private JObject Send(string supplier, string path, params JObject[] vips)
        {
            Gateway(supplier, "http://127.0.0.1:18091/" + path + "?");
            var info = new JObject { ["Title"] = "通知", ["Content"] = "到店有礼", ["OperId"] = "1001", ["Vips"] = new JArray(vips) };
            string answer;
            Assert.Equal(HttpStatusCode.OK, _web.Post("api/Vip/SMSAppService/Send", new JObject { ["info"] = info }.ToString(), out answer, "1001", "0000"));
            return JObject.Parse(answer);
        }

        [Fact]
        public void Send_goes_past_a_member_without_mobile_and_logs_each_member_by_its_own_result()
        {
            string card = "VS" + DateTime.Now.Ticks % 100000000;
            try
            {
                // A has no mobile, B a five-digit one and C an eleven-digit one. The overall
                // result is false, yet C is still logged with region "1", so one failure does not
                // stop the later members.
                JObject answer = Send("吉信通", "jxt", new JObject { ["CardId"] = card + "A", ["VipName"] = "甲" },
                    new JObject { ["CardId"] = card + "B", ["VipName"] = "乙", ["Mobile"] = "12345" },
                    new JObject { ["CardId"] = card + "C", ["VipName"] = "丙", ["Mobile"] = "13912345678" });
                Assert.False((bool)answer["result"], answer.ToString());
                Assert.Equal("0", (string)TestDb.Scalar("SELECT region FROM t_ms_mess_flow WHERE card_id = @c", "@c", card + "B"));
                Assert.Equal("1", (string)TestDb.Scalar("SELECT region FROM t_ms_mess_flow WHERE card_id = @c", "@c", card + "C"));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_ms_mess_flow WHERE card_id LIKE @c", "@c", card + "%");
                Gateway("", "");
            }
        }

        [Fact]
        public void Send_through_kuaiyitong_answers_false_when_a_member_is_not_reached()
        {
            try
            {
                JObject answer = Send("快易通", "kyt", new JObject { ["CardId"] = "VSK1", ["VipName"] = "乙", ["Mobile"] = "12345" });
                Assert.False((bool)answer["result"], answer.ToString());
            }
            finally { Gateway("", ""); }
        }
    }
}
