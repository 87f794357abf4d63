// The shared SMS send (CommonAppService.SendMessageByJxt) through the program's handler: the supplier setting picks
// the gateway protocol, the message goes to the gateway stand-in of stubs/Servers with the signature appended, and an
// unknown supplier is refused.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Common
{
    /// <summary>
    /// Tests sending an SMS through the shared message service against the local gateway at port
    /// 18091, whose stub records every message it receives.
    /// </summary>
    [Collection("web")]
    public class CommonSmsTests
    {
        private readonly WebHostFixture _web;

        public CommonSmsTests(WebHostFixture web) { _web = web; }

        /// <summary>
        /// Replaces the five SMS settings. The gateway address is the local stub with the given
        /// path and a trailing '?'. Clear runs first so rows from another test don't add
        /// duplicates.
        /// </summary>
        private static void Settings(string supplier, string path)
        {
            Clear();
            TestDb.Exec(@"INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('mess_supplier', @s), ('link_net_ref', @r),
                ('link_net_user', 'shop'), ('link_net_pass', 'secret'), ('link_net_messname', N'一号店')", "@s", supplier, "@r", "http://127.0.0.1:18091/" + path + "?");
        }

        /// <summary>
        /// Posts as operator 1001 at branch 0000. The HTTP status must be 200 even when the send is
        /// refused, and the parsed body is returned.
        /// </summary>
        private JObject Send(string content, string tel)
        {
            string answer;
            Assert.Equal(HttpStatusCode.OK, _web.Post("api/Common/CommonAppService/SendMessageByJxt",
                new JObject { ["content"] = content, ["tel"] = tel }.ToString(), out answer, "1001", "0000"));
            return JObject.Parse(answer);
        }

        [Theory]
        [InlineData("吉信通", "jxt", "周末会员日【到店有礼】[一号店]")]
        [InlineData("久宁短信", "jn", "周末会员日[到店有礼]【一号店】")]
        public void The_supplier_setting_picks_the_gateway_that_gets_the_signed_message(string supplier, string path, string received)
        {
            // The last 8 digits of the clock ticks give each run its own phone number, so the
            // message can be found among those already recorded by the stub.
            string tel = "137" + (DateTime.Now.Ticks % 100000000).ToString("D8");
            try
            {
                Settings(supplier, path);
                JObject answer = Send("周末会员日【到店有礼】", tel);
                Assert.True((bool)answer["result"], answer.ToString());
                Assert.Equal("短信发送成功！", (string)answer["out"]["errorMessage"]);
                // Takes the newest recorded message for this number from the stub's list.
                JToken sent = JArray.Parse(new HttpClient().GetStringAsync("http://127.0.0.1:18091/stub/messages").Result)
                    .Last(m => (string)m["Mobile"] == tel);
                // For jxt the text is sent as written, with the signature appended as [一号店]. For
                // jn the text's 【】 become [] and the signature is appended as 【一号店】.
                Assert.Equal(received, (string)sent["Content"]);
            }
            finally { Clear(); }
        }

        [Fact]
        public void A_supplier_without_an_interface_is_refused()
        {
            try
            {
                // A supplier name with no matching gateway is expected to be refused with the
                // interface-not-found message.
                Settings("别家短信", "jxt");
                JObject refused = Send("周末会员日", "13700000000");
                Assert.False((bool)refused["result"]);
                Assert.Equal("未找到对应短信接口", (string)refused["out"]["errorMessage"]);
            }
            finally { Clear(); }
        }

        private static void Clear()
        {
            // Removes the five SMS settings so they don't leak into other tests.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('mess_supplier', 'link_net_ref', 'link_net_user', 'link_net_pass', 'link_net_messname')");
        }
    }
}
