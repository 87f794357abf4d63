// The WeChat micro-store jobs through the program's handler: the lottery campaign download, the award winners
// list and the prize hand-out. Needs the SQL Server stand-in and the micro-store stand-in (bash stubs/run-servers.sh start);
// Web.config's StoresApiUrl points at it, the setting evmetor_shop_api_domain is test data.
using System;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.WeiXin
{
    /// <summary>
    /// Each test sets the system settings it needs through Setting and puts data on the micro-store
    /// server at StoreUrl through Store. It then calls a WeChat service through the handler and
    /// checks the database or the store's recorded state; finally blocks undo the settings and
    /// rows.
    /// </summary>
    [Collection("web")]
    public class MicroStoreTests
    {
        private const string StoreUrl = "http://127.0.0.1:18092/";
        private readonly WebHostFixture _web;

        public MicroStoreTests(WebHostFixture web) { _web = web; }

        /// <summary>
        /// Sends a GET when method is null, otherwise sends body with that verb. WebClient throws
        /// WebException on an error status, so a failed setup call fails the test.
        /// </summary>
        private static string Store(string path, string method = null, string body = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return method == null ? client.DownloadString(StoreUrl + path) : client.UploadString(StoreUrl + path, method, body);
        }

        private static void Setting(string id, string value)
        {
            // Deleting first lets a setting be set again without a duplicate row; a null value
            // leaves it absent.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = @id", "@id", id);
            if (value != null)
                TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES (@id, @id, @v)", "@id", id, "@v", value);
        }

        [Fact]
        public void The_shops_lottery_campaign_replaces_the_stored_one_with_its_linked_items()
        {
            try
            {
                TestDb.Exec("DELETE FROM t_wx_relevance_info WHERE shopid = 'TESTSHOP'");
                // Clears every campaign, not just this shop's, so the single row checked below can
                // only be the downloaded one.
                TestDb.Exec("DELETE FROM t_wx_lottery_draw_info");
                Setting("wx_shopid", "TESTSHOP");
                // Places campaign 8801, with one linked item, on the store for the shop named in
                // wx_shopid.
                Store("stub/awardorderinfo", "PUT", "{\"shopid\":\"TESTSHOP\",\"id\":8801,\"award_name\":\"spring\",\"typeflag\":2,"
                    + "\"starttime\":\"2026-03-01T00:00:00\",\"endtime\":\"2026-03-31T00:00:00\",\"num\":2,\"onlineoroffline\":1,\"award_id\":31,\"useflag\":true,"
                    + "\"lstProductDataDetail\":[{\"shopid\":\"TESTSHOP\",\"item_no\":\"TW-ITEM-1\",\"awardorder_id\":8801}]}");

                string answer;
                Assert.Equal(HttpStatusCode.OK, _web.Post("api/WeiXin/RptLotteryDrawQueryAppService/DownloadLotteryDraw", "{\"message\":\"\"}", out answer));
                // The raw answer is the assertion message, so a false result shows the handler's
                // error text.
                Assert.True((bool)JObject.Parse(answer)["result"], answer);

                var campaign = TestDb.Table("SELECT id, shopid, award_name, typeflag, num, award_id, useflag, starttime, endtime FROM t_wx_lottery_draw_info");
                Assert.Equal(1, campaign.Rows.Count);
                var row = campaign.Rows[0];
                Assert.Equal(8801L, Convert.ToInt64(row["id"]));
                Assert.Equal("spring", row["award_name"]);
                Assert.Equal(2, Convert.ToInt32(row["typeflag"]));
                Assert.Equal(31L, Convert.ToInt64(row["award_id"]));
                // useflag true is stored as the string 1.
                Assert.Equal("1", row["useflag"]);
                Assert.Equal(new DateTime(2026, 3, 1), Convert.ToDateTime(row["starttime"]));
                Assert.Equal("TW-ITEM-1", TestDb.Scalar("SELECT item_no FROM t_wx_relevance_info WHERE awardorder_id = 8801 AND shopid = 'TESTSHOP'"));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_wx_relevance_info WHERE shopid = 'TESTSHOP'");
                // Only this shop's campaigns are removed here, unlike in the setup.
                TestDb.Exec("DELETE FROM t_wx_lottery_draw_info WHERE shopid = 'TESTSHOP'");
                Setting("wx_shopid", null);
            }
        }

        [Fact]
        public void Downloading_the_same_campaign_again_keeps_it_and_its_one_linked_item()
        {
            try
            {
                TestDb.Exec("DELETE FROM t_wx_relevance_info WHERE shopid = 'TESTSHOP'");
                TestDb.Exec("DELETE FROM t_wx_lottery_draw_info");
                Setting("wx_shopid", "TESTSHOP");
                // Only the id, the name and the item link are given; the other campaign fields are
                // left out.
                Store("stub/awardorderinfo", "PUT", "{\"shopid\":\"TESTSHOP\",\"id\":8802,\"award_name\":\"again\","
                    + "\"lstProductDataDetail\":[{\"shopid\":\"TESTSHOP\",\"item_no\":\"TW-ITEM-2\",\"awardorder_id\":8802}]}");
                // Two downloads of the same campaign must leave one campaign and one linked item,
                // not a copy per download.
                for (int i = 0; i < 2; i++)
                {
                    string answer;
                    Assert.Equal(HttpStatusCode.OK, _web.Post("api/WeiXin/RptLotteryDrawQueryAppService/DownloadLotteryDraw", "{\"message\":\"\"}", out answer));
                    Assert.True((bool)JObject.Parse(answer)["result"], answer);
                }
                Assert.Equal(8802L, Convert.ToInt64(TestDb.Scalar("SELECT id FROM t_wx_lottery_draw_info")));
                Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(1) FROM t_wx_relevance_info WHERE awardorder_id = 8802")));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_wx_relevance_info WHERE shopid = 'TESTSHOP'");
                TestDb.Exec("DELETE FROM t_wx_lottery_draw_info WHERE shopid = 'TESTSHOP'");
                Setting("wx_shopid", null);
            }
        }

        [Fact]
        public void A_prize_is_marked_handed_out_at_the_shop()
        {
            try
            {
                Setting("evmetor_shop_api_domain", StoreUrl.TrimEnd('/'));
                // Makes a fresh order number per run: TW plus the first 10 hex digits of a new
                // GUID.
                string order = "TW" + Guid.NewGuid().ToString("N").Substring(0, 10);
                string answer;
                // The order number is sent followed by a comma, yet the store must record the bare
                // number, with the shop and cashState 1.
                Assert.Equal(HttpStatusCode.OK, _web.Post("api/WeiXin/RptOnlinePrizeAppService/savePrize",
                    "{\"shop_id\":\"TESTSHOP\",\"order_no\":\"" + order + ",\"}", out answer));
                Assert.True((bool)JObject.Parse(answer)["result"], answer);
                var state = JObject.Parse(Store("stub/state"))["winUserStates"].Single(w => (string)w["orderno"] == order);
                Assert.Equal("TESTSHOP", (string)state["shopid"]);
                Assert.Equal("1", (string)state["cashState"]);

                // An order number of a single space still answers 200, but with result false.
                Assert.Equal(HttpStatusCode.OK, _web.Post("api/WeiXin/RptOnlinePrizeAppService/savePrize", "{\"shop_id\":\"TESTSHOP\",\"order_no\":\" \"}", out answer));
                Assert.False((bool)JObject.Parse(answer)["result"]);
            }
            finally
            {
                // Removes the address setting even if an assertion failed.
                Setting("evmetor_shop_api_domain", null);
            }
        }

        [Fact]
        public void The_shops_award_winners_are_listed_with_their_store_and_shown_handed_out_once_the_prize_is()
        {
            try
            {
                // The store address goes into evmetor_shop_api_domain without its trailing slash.
                Setting("evmetor_shop_api_domain", StoreUrl.TrimEnd('/'));
                Setting("wx_shopid", "TESTSHOP");
                TestDb.Exec("DELETE FROM t_bd_branch_info WHERE branch_no = 'TW01'");
                // The winner's branchno TW01 must be resolved to this branch's name in the
                // listing.
                TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name) VALUES ('TW01', N'微店一')");
                string order = "TW" + Guid.NewGuid().ToString("N").Substring(0, 10);
                Store("stub/awardwinuser", "PUT", "{\"shopid\":\"TESTSHOP\",\"orderno\":\"" + order + "\",\"openid\":\"TW-OPEN\",\"user_name\":\"W\","
                    + "\"win_award_type\":\"3\",\"win_award_name\":\"cup\",\"branchno\":\"TW01\",\"create_date\":\"2026-03-02 10:00:00\",\"dealtype\":\"0\"}");
                // Queries all winners and picks the one with this order number; Single fails if
                // that row is missing or doubled.
                Func<JToken> winner = () =>
                {
                    string answer;
                    Assert.Equal(HttpStatusCode.OK, _web.Post("api/WeiXin/RptOnlinePrizeAppService/Query", "{\"beginPosition\":null,\"endPosition\":null,\"sort\":\"order_no\",\"asc\":true,"
                        + "\"conditions\":{},\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\"}", out answer));
                    return ((JArray)JObject.Parse(answer)["result"]).Single(r => (string)r["order_no"] == order);
                };
                JToken row = winner();
                Assert.Equal("微店一", (string)row["branch_name"]);
                // win_award_type 3 must be shown under this label.
                Assert.Equal("自定义奖品", (string)row["prize_type_str"]);
                // prize_date comes from the create_date put on the store.
                Assert.Equal(new DateTime(2026, 3, 2, 10, 0, 0), (DateTime)row["prize_date"]);
                Assert.False((bool)row["is_accept_prize"]);
                string saved;
                // The status of this call is not checked; the next query shows whether the
                // hand-out took effect.
                _web.Post("api/WeiXin/RptOnlinePrizeAppService/savePrize", "{\"shop_id\":\"TESTSHOP\",\"order_no\":\"" + order + "\"}", out saved);
                Assert.True((bool)winner()["is_accept_prize"]);
            }
            finally
            {
                Setting("evmetor_shop_api_domain", null);
                // Both settings and the branch are removed even if an assertion failed.
                Setting("wx_shopid", null);
                TestDb.Exec("DELETE FROM t_bd_branch_info WHERE branch_no = 'TW01'");
            }
        }
    }
}
