// The member (Vip) reports through the program's handler: each report answers its rows and totals,
// and the stored-value reports return what their SQL computes from data the test makes; the member list
// decodes each balance (a member without stored value shows 0).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Vip
{
    /// <summary>
    /// Shares the web collection, but takes no VipSeed: the stored-value checks insert and remove
    /// their own rows.
    /// </summary>
    [Collection("web")]
    public class VipReportTests
    {
        private readonly WebHostFixture _web;

        public VipReportTests(WebHostFixture web) { _web = web; }

        /// <summary>The reports that take the plain conditions (a period and the direct-card choice).</summary>
        public static IEnumerable<object[]> Reports()
        {
            // The names are split on spaces, so each added name becomes one more case of the
            // theory; at present there is just one.
            const string names = "RptVipInfoQuery";
            return names.Split(' ').Select(n => new object[] { n });
        }

        /// <summary>
        /// Without extra the conditions are only the year up to today and IsVipOnly 0; extra keys
        /// override or add to them.
        /// </summary>
        private static string Conditions(string extra = null)
        {
            var c = new JObject
            {
                ["beginDate"] = DateTime.Today.AddYears(-1).ToString("yyyy-MM-dd"),
                ["endDate"] = DateTime.Today.ToString("yyyy-MM-dd"),
                ["IsVipOnly"] = "0"
            };
            if (extra != null) c.Merge(JObject.Parse(extra));
            return c.ToString();
        }

        private JObject Call(string service, string method, string args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Vip/" + service + "/" + method, args, out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Unlike the procedure report class, this returns the whole answer, and callers pick
        /// result themselves.
        /// </summary>
        private JObject Query(string service, string conditions)
        {
            string args = "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null,\"time\":null}";
            return Call(service, "Query", args);
        }

        /// <summary>
        /// The total report has no paging or time fields; its answer holds a count in total and the
        /// summed values in row.
        /// </summary>
        private JObject Sum(string service, string conditions)
        {
            string args = "{\"conditions\":" + conditions + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}";
            return Call(service, "CreateReportSum", args);
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_answers_its_rows_and_totals(string report)
        {
            string service = report + "AppService";
            // Only the shape is checked: result must be an array, which may be empty.
            Assert.Equal(JTokenType.Array, Query(service, Conditions())["result"].Type);
            JToken sum = Sum(service, Conditions())["result"];
            Assert.True((int)sum["total"] >= 0);
        }

        [Fact]
        public void Balance_details_list_each_members_decoded_balance_and_total_them()
        {
            try
            {
                // Leftover VTRA rows from an earlier run that stopped early are cleared first, so
                // the card_no search finds only the two rows inserted here.
                TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id LIKE 'VTRA%'");
                // Balances are stored encrypted with AmountEncrypt: 12 for a card with status 0
                // and 30.5 for a card with status 2.
                TestDb.Exec(@"INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, residual_amt, vip_start_date)
                              VALUES ('VTRA1', 'VTRA1', N'甲', 'VT', 'VT01', '0', @a, @d), ('VTRA2', 'VTRA2', N'乙', 'VT', 'VT01', '2', @b, @d)",
                    "@a", EVMETOR.ESHOP5.Common.LockOper.AmountEncrypt(12m), "@b", EVMETOR.ESHOP5.Common.LockOper.AmountEncrypt(30.5m), "@d", DateTime.Today);
                string cond = Conditions("{\"card_no\":\"VTRA\"}");
                JArray rows = (JArray)Query("RptVipResidualAmountQueryDetailsAppService", cond)["result"];
                // The report answers VTRA2 before VTRA1 and decrypts both balances, and each
                // card's status code is shown as its label.
                Assert.Equal(new[] { 30.5m, 12m }, rows.Select(r => (decimal)r["residual_amt"]));
                Assert.Equal(new[] { "挂失", "正常" }, rows.Select(r => (string)r["card_status"]));
                JToken sum = Sum("RptVipResidualAmountQueryDetailsAppService", cond)["result"];
                Assert.Equal(2, (int)sum["total"]);
                // The sum counts 2 members, and the balance total is 12 + 30.5 = 42.5.
                Assert.Equal(42.5m, (decimal)sum["row"]["residual_amt"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id LIKE 'VTRA%'");
            }
        }

        [Fact]
        public void The_member_list_shows_each_balance_decoded_and_none_as_zero()
        {
            try
            {
                // A store of its own is added for these members and removed in finally.
                TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('VT02', N'会员测试店', '0')");
                // One member has an encrypted 123.5 and the other has a NULL balance.
                TestDb.Exec(@"INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, residual_amt, oper_date)
                              VALUES ('VTB01', 'VTB01', N'有余额', 'VT', 'VT02', '0', @r, GETDATE()), ('VTB02', 'VTB02', N'无储值', 'VT', 'VT02', '0', NULL, GETDATE())",
                    "@r", EVMETOR.ESHOP5.Common.LockOper.AmountEncrypt(123.5m));
                string cond = Conditions("{\"card_id\":\"VTB0\"}");
                JArray rows = (JArray)Query("RptVipInfoQueryAppService", cond)["result"];
                // residual_amt1 is compared as text: 123.5 for the first member and 0 for the NULL
                // one, after ordering by card_id.
                Assert.Equal(new[] { "123.5", "0" }, rows.OrderBy(r => (string)r["card_id"]).Select(r => (string)r["residual_amt1"]));
                // The NULL balance adds nothing, so the total stays 123.5.
                Assert.Equal("123.5", (string)Sum("RptVipInfoQueryAppService", cond)["result"]["row"]["residual_amt1"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id IN ('VTB01', 'VTB02'); DELETE FROM t_bd_branch_info WHERE branch_no = 'VT02'");
            }
        }

        [Fact]
        public void The_member_list_shows_a_member_with_two_tags_once_and_finds_it_by_either_tag()
        {
            try
            {
                TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('VTG1', N'标签测试店', '0')");
                TestDb.Exec(@"INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no, card_status, residual_amt, oper_date)
                              VALUES ('VTGC1', 'VTGC1', N'双标签', 'VT', 'VTG1', '0', @r, GETDATE())", "@r", EVMETOR.ESHOP5.Common.LockOper.AmountEncrypt(40m));
                // The one member gets two tags, which gives two tag rows for the same card.
                TestDb.Exec(@"INSERT INTO t_bd_vip_tag (tag_id, tag_name) VALUES ('VTGT1', N'爱运动'), ('VTGT2', N'爱读书');
                              INSERT INTO t_rm_vip_info_tag (card_id, tag_id) VALUES ('VTGC1', 'VTGT1'), ('VTGC1', 'VTGT2')");
                JArray rows = (JArray)Query("RptVipInfoQueryAppService", Conditions("{\"card_id\":\"VTGC\"}"))["result"];
                // Even with two tag rows the member is listed once, and is counted once in the sum
                // with its 40, not 80.
                Assert.Equal("VTGC1", (string)rows.Single()["card_id"]);
                JToken sum = Sum("RptVipInfoQueryAppService", Conditions("{\"card_id\":\"VTGC\"}"))["result"];
                Assert.Equal(1, (int)sum["total"]);
                Assert.Equal("40", (string)sum["row"]["residual_amt1"]);
                // Filtering by either of the tags finds the same single member.
                foreach (string tag in new[] { "VTGT1", "VTGT2" })
                    Assert.Equal("VTGC1", (string)((JArray)Query("RptVipInfoQueryAppService", Conditions("{\"card_id\":\"VTGC\",\"tag_id\":\"" + tag + "\"}"))["result"]).Single()["card_id"]);
            }
            finally
            {
                // Tag links are deleted before the tags, the member and the store.
                TestDb.Exec(@"DELETE FROM t_rm_vip_info_tag WHERE card_id = 'VTGC1'; DELETE FROM t_bd_vip_tag WHERE tag_id IN ('VTGT1', 'VTGT2');
                              DELETE FROM t_rm_vip_info WHERE card_id = 'VTGC1'; DELETE FROM t_bd_branch_info WHERE branch_no = 'VTG1'");
            }
        }

        [Fact]
        public void Privilege_card_consumption_lists_the_consumption_of_the_card()
        {
            // Appends up to eight digits from the clock ticks, so a run is unlikely to meet a card
            // left by another run.
            string card = "VT" + DateTime.Now.Ticks % 100000000;
            try
            {
                TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES (@b, N'会员测试店', '0')", "@b", "VT01");
                TestDb.Exec("INSERT INTO t_rm_vip_type (type_id, type_name) VALUES (@t, N'特权卡')", "@t", "VT");
                TestDb.Exec("INSERT INTO t_rm_vip_info (card_id, card_no, vip_name, card_type, branch_no) VALUES (@c, @c, N'张三', 'VT', 'VT01')", "@c", card);
                // Three rows dated yesterday at 9:00. Flows 1 and 2 carry specsav_flag 1, with
                // 12.5 at db_flag 1 and 3 at db_flag -1. Flow 3 has specsav_flag 0 and is expected
                // to be left out.
                TestDb.Exec(@"INSERT INTO t_rm_vip_savelist (flow_no, card_id, branch_no, oper_type, oper_id, ope_date, consum_amt, db_flag, specsav_flag, memo)
                              VALUES (@f1, @c, 'VT01', '5', '1001', @d, 12.5, 1, '1', 'a'), (@f2, @c, 'VT01', '4', '1001', @d, 3, -1, '1', 'b'),
                                     (@f3, @c, 'VT01', '5', '1001', @d, 7, 1, '0', 'not privilege')",
                    "@f1", card + "1", "@f2", card + "2", "@f3", card + "3", "@c", card, "@d", DateTime.Today.AddDays(-1).AddHours(9));
                string cond = Conditions("{\"card_id\":\"" + card + "\"}");
                JArray rows = (JArray)Query("RptSpecSaveComsumQueryAppService", cond)["result"];
                // Ordering by flow_no puts flow 1 before flow 2, and the db_flag -1 row shows as
                // -3.
                Assert.Equal(new[] { 12.5m, -3m }, rows.OrderBy(r => (string)r["flow_no"]).Select(r => (decimal)r["consum_amt"]));
                Assert.All(rows, r => Assert.Equal("张三", (string)r["vip_name"]));
                // card_type shows the type's name from t_rm_vip_type, not the VT code.
                Assert.Equal("特权卡", (string)rows[0]["card_type"]);
                JToken sum = Sum("RptSpecSaveComsumQueryAppService", cond)["result"];
                Assert.Equal(2, (int)sum["total"]);
                // Two rows are counted, and the total is 12.5 - 3 = 9.5.
                Assert.Equal(9.5m, (decimal)sum["row"]["consum_amt"]);
            }
            finally
            {
                // Savings rows and the member go first, then the type and the store that were
                // inserted.
                TestDb.Exec("DELETE FROM t_rm_vip_savelist WHERE card_id = @c", "@c", card);
                TestDb.Exec("DELETE FROM t_rm_vip_info WHERE card_id = @c", "@c", card);
                TestDb.Exec("DELETE FROM t_rm_vip_type WHERE type_id = 'VT'");
                TestDb.Exec("DELETE FROM t_bd_branch_info WHERE branch_no = 'VT01'");
            }
        }
    }
}
