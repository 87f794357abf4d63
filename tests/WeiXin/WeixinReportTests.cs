// The WeChat-store reports through the program's handler, on rows of one store (W901) that the fixture makes:
// a sale paid through a WeChat-store order (t_order_bill_weixin.source_id = the till flow), a sale made at the
// till only, which the reports leave out, WeChat-store order lines paid and unpaid, a stored-value top-up and the
// lottery campaign list.
using System;
using System.Collections.Generic;
using System.Net;
using EVMETOR.ESHOP5.Tests.Phone;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.WeiXin
{
    /// <summary>
    /// Fixture rows for one store, W901, dated now, so a report run over today's date finds them;
    /// xUnit builds this once for WeixinReportTests and shares it through IClassFixture. The
    /// figures below are the ones the expected rows in Cases derive from.
    /// </summary>
    public class WeixinReportRows : ReportData
    {
        public WeixinReportRows()
        {
            DateTime now = DateTime.Now;
            Row("t_bd_branch_area", new { branch_clsno = "W9", branch_clsname = "W9区" });
            Row("t_bd_branch_info", new { branch_no = "W901", branch_name = "W9门店", branch_clsno = "W9", trade_type = "0", branch_header = "0000" });
            Row("t_bd_item_cls", new { item_clsno = "W9", item_clsname = "W9大类" });
            Row("t_bd_item_cls", new { item_clsno = "W901", item_clsname = "W9小类" });
            Row("t_bd_item_brand", new { item_brand = "W9", item_brandname = "W9品牌" });
            Row("t_bd_supcust_info", new { supcust_no = "W9SP", sup_name = "W9供应商", supcust_flag = "S" });
            // Cost 12 and list price 25 per unit, with sale_tax 0.25; these give the profit and
            // tax figures in Cases.
            Row("t_bd_item_info", new { item_no = "W9I1", item_subno = "W9S1", item_name = "W9商品", item_clsno = "W901", item_brand = "W9", main_supcust = "W9SP", price = 12m, sale_price = 25m, sale_tax = 0.25m, unit_no = "个", combine_sta = "0", status = "1", sale_flag = "0" });
            Row("t_pc_branch_price", new { branch_no = "W901", item_no = "W9I1", sale_flag = "0", sale_price = 25m });
            Row("t_im_branch_stock", new { branch_no = "W90101", item_no = "W9I1", stock_qty = 10m, avg_cost = 12m });
            Row("t_rm_saleman", new { sale_id = "W9SM", sale_name = "W9营业员", branch_no = "W901" });
            Row("t_sys_operator", new { oper_id = "W9OP", oper_name = "W9收银员", branch_no = "W901" });
            Row("t_rm_vip_type", new { type_id = "W9", type_name = "W9卡" });
            Row("t_rm_vip_info", new { card_id = "W9V1", card_no = "W9C1", vip_name = "W9会员", branch_no = "W901", card_type = "W9", card_status = "0" });
            Row("t_bd_payment_info", new { pay_way = "WXF", pay_name = "微信支付", pay_flag = "0", rate = 1m });
            // The WeChat-store sale W9F1 is 2 units at 20 against a list price of 25, so the list
            // value is 50, the sale 40 and pre_amt 10. At cost 12 the profit is 40 − 24 = 16 and
            // the rate 16 / 40 = 0.4; with tax 0.25, the amount without tax is 40 / 1.25 = 32 and
            // the tax is 8.
            Row("t_rm_saleflow", new { flow_no = "W9F1", flow_id = 1m, branch_no = "W901", item_no = "W9I1", card_id = "W9V1", sale_qnty = 2m, sale_money = 40m, sale_price = 20m, source_price = 25m, sell_way = "A", oper_date = now, oper_id = "W9OP", sale_man = "W9SM" });
            // W9F1 is paid 40 by WXF; the daily report is expected to show this 40 in its own row
            // under WXF's name.
            Row("t_rm_payflow", new { flow_no = "W9F1", flow_id = 1m, branch_no = "W901", card_id = "W9V1", pay_way = "WXF", pay_amount = 40m, sale_amount = 40m, sell_way = "A", oper_date = now, oper_id = "W9OP", memo = "微商城微订单" });
            Row("t_im_flow", new { voucher_no = "W9F1", trans_no = "PT", sale_way = "A", branch_no = "W901", item_no = "W9I1", real_qty = 2m, sheet_amt = 40m, cost_price = 12m, oper_date = now });
            // A till-only sale, W9F2, of 25 paid by RMB, with no WeChat-store order pointing at
            // it; no expected figure includes it.
            Row("t_rm_saleflow", new { flow_no = "W9F2", flow_id = 1m, branch_no = "W901", item_no = "W9I1", sale_qnty = 1m, sale_money = 25m, sale_price = 25m, source_price = 25m, sell_way = "A", oper_date = now, oper_id = "W9OP" });
            Row("t_rm_payflow", new { flow_no = "W9F2", flow_id = 1m, branch_no = "W901", pay_way = "RMB", pay_amount = 25m, sale_amount = 25m, sell_way = "A", oper_date = now, oper_id = "W9OP" });
            // Order W9WX1 links to W9F1 through source_id. It and W9WX2 are paid (paystatus 1), so
            // the paid-order figures are 2 + 1 = 3 units, 40 + 25 = 65 total and discount 5.
            Row("t_order_bill_weixin", new { sheet_no = "W9WX1", source_id = "W9F1", branch_no = "W901", card_id = "W9V1", item_no = "W9I1", price = 20m, real_qty = 2m, oper_date = now, paystatus = "1", pay_type = 2, IsDownload = "1" });
            Row("t_order_bill_weixin", new { sheet_no = "W9WX2", branch_no = "W901", item_no = "W9I1", price = 25m, real_qty = 1m, discount = 5m, oper_date = now, paystatus = "1", order_person = "W9顾客", mobile = "139", pick_mode = "0" });
            // W9WX3 is unpaid (paystatus 0); its 4 units must stay out of the paid totals.
            Row("t_order_bill_weixin", new { sheet_no = "W9WX3", branch_no = "W901", item_no = "W9I1", price = 25m, real_qty = 4m, oper_date = now, paystatus = "0", pick_mode = "1" });
            // A second store, W902, whose member W9V2 pays 15 by WXF at W901 in W9F3. This gives
            // the cross-store row with vip_branch_no W902, and the same 15 appears in the daily
            // report.
            Row("t_bd_branch_info", new { branch_no = "W902", branch_name = "W9二店", branch_clsno = "W9", trade_type = "0", branch_header = "0000", isviponly = "1" });
            Row("t_rm_vip_info", new { card_id = "W9V2", card_no = "W9C2", vip_name = "W9他店会员", branch_no = "W902", card_type = "W9", card_status = "0" });
            Row("t_rm_payflow", new { flow_no = "W9F3", flow_id = 1m, branch_no = "W901", card_id = "W9V2", card_no = "W9C2", pay_way = "WXF", pay_amount = 15m, sale_amount = 15m, sell_way = "A", oper_date = now, oper_id = "W9OP" });
            // Campaign 9901 runs from yesterday to tomorrow; its typeflag 1, onlineoroffline 2 and
            // useflag 0 are expected as the labels in Cases.
            Row("t_wx_lottery_draw_info", new { shopid = "W9SHOP", id = 9901L, award_name = "W9活动", typeflag = 1, fullmoney = 50m, num = 1m, onlineoroffline = 2, useflag = "0", award_id = 5L, starttime = now.AddDays(-1), endtime = now.AddDays(1) });
            // A top-up of 100 (oper_type 4), expected as the daily report's row of 100.
            Row("t_rm_vip_savelist", new { flow_no = "W9SV1", card_id = "W9V1", branch_no = "W901", ope_date = now, consum_amt = 100m, real_amt = 100m, oper_type = "4", db_flag = 1, oper_des = "储值卡充值", memo = "线上充值" });
        }
    }

    /// <summary>
    /// Runs every report in Cases against the fixture rows through POST api/&lt;service&gt;/Query.
    /// </summary>
    [Collection("web")]
    public class WeixinReportTests : IClassFixture<WeixinReportRows>
    {
        private readonly WebHostFixture _web;

        public WeixinReportTests(WebHostFixture web, WeixinReportRows rows) { _web = web; }

        /// <summary>
        /// Yields one case per report: the service path, whether it is a grouped report, its
        /// conditions and the rows expected. period holds today's dates and store W901 without
        /// braces, so a case can add more conditions.
        /// </summary>
        public static IEnumerable<object[]> Cases()
        {
            string today = ReportData.Today.ToString("yyyy-MM-dd");
            string period = "\"beginDate\":\"" + today + "\",\"endDate\":\"" + today + "\",\"branch_no\":\"W901\"";
            yield return new object[] { "WeiXin/RptProfitAnalysisWItemAppService", false, "{" + period + "}", "[{\"item_no\":\"W9I1\",\"supcust_no\":\"W9SP\",\"so_qty\":2,\"so_amt\":40,\"avg_profit_amt\":16,\"profit_rate\":0.4}]" };
            yield return new object[] { "WeiXin/RptSaleAnalysisBigClassTotalWeixinAppService", false, "{" + period + "}", "[{\"item_clsno\":\"W9\",\"sale_qty\":2,\"sale_amt\":40,\"pre_amt\":10,\"not_tax_amt\":32,\"tax_amt\":8}]" };
            yield return new object[] { "WeiXin/RptSaleAnalysisItemNoBranchWeixinAppService", false, "{" + period + "}", "[{\"item_no\":\"W9I1\",\"sale_qty\":2,\"sale_amt\":40,\"sum_amt\":40,\"pre_amt\":10}]" };
            yield return new object[] { "WeiXin/RptSaleDailyWeixinAppService", false, "{" + period + ",\"hasNoContain\":\"0\",\"containOLSHP\":\"0\"}", "[{\"sell_way\":\"销售\",\"pay_name\":\"微信支付\",\"sale_amt\":15},{\"sell_way\":\"线上商城付款\",\"pay_name\":\"微信支付\",\"sale_amt\":40},{\"sell_way\":\"线上会员卡充值\",\"sale_amt\":100}]" };
            yield return new object[] { "WeiXin/RptSaleFlowWeixinNoGroupAppService", false, "{" + period + "}", "[{\"flow_no\":\"W9F1\",\"item_no\":\"W9I1\",\"sale_qty\":2,\"sale_amt\":40,\"source_amt\":50}]" };
            yield return new object[] { "WeiXin/RptVipCrossConsumeQueryAppService", false, "{" + period + "}", "[{\"branch_no\":\"W901\",\"vip_branch_no\":\"W902\",\"card_id\":\"W9V2\",\"flow_no\":\"W9F3\",\"pay_amount\":15}]" };
            // The WeChat-store order lines that are paid (W9WX1 and W9WX2; W9WX3 is unpaid).
            string paid = "{" + period + ",\"order_state\":\"y\"}";
            yield return new object[] { "WeiXin/WOrderDetailQueryBranchAppService", false, paid, "[{\"branch_no\":\"W901\",\"branch_name\":\"W9门店\",\"item_no\":\"W9I1\",\"real_qty\":3,\"total_amt\":65,\"discount\":5}]" };
            yield return new object[] { "WeiXin/WOrderDetailQueryClassAppService", false, paid, "[{\"item_clsno\":\"W901\",\"item_clsname\":\"W9小类\",\"real_qty\":3,\"total_amt\":65,\"discount\":5}]" };
            yield return new object[] { "WeiXin/WOrderDetailQueryItemAppService", false, paid, "[{\"item_no\":\"W9I1\",\"price\":12,\"sale_price\":25,\"real_qty\":3,\"total_amt\":65,\"discount\":5}]" };
            // The lottery list takes no conditions and expects the labels for typeflag 1,
            // onlineoroffline 2 and useflag 0.
            yield return new object[] { "WeiXin/RptLotteryDrawQueryAppService", false, "{}", "[{\"id\":9901,\"strTypeFlag\":\"订单满金额\",\"strOnlineOrOffline\":\"线上消费\",\"strUseFlag\":\"下架\"}]" };
            // Grouped reports also return a subtotal row whose branch_no is the store number with
            // a suffix, repeating 2 units and 40.
            yield return new object[] { "WeiXin/RptSaleAnalysisBrandWeixinAppService", true, "{" + period + ",\"hasSum\":\"1\"}", "[{\"branch_no\":\"W901\",\"item_brand\":\"W9\",\"sale_qty\":2,\"sale_amt\":40},{\"branch_no\":\"W901小计\",\"sale_qty\":2,\"sale_amt\":40}]" };
            yield return new object[] { "WeiXin/RptSaleAnalysisClassWeixinAppService", true, "{" + period + ",\"hasSum\":\"1\"}", "[{\"branch_no\":\"W901\",\"item_clsno\":\"W901\",\"sale_qty\":2,\"sale_amt\":40},{\"branch_no\":\"W901小计\",\"sale_qty\":2,\"sale_amt\":40}]" };
            yield return new object[] { "WeiXin/RptSaleAnalysisClassWeixinNoGroupAppService", true, "{" + period + "}", "[{\"branch_no\":\"W901\",\"item_clsno\":\"W901\",\"sale_qty\":2,\"sale_amt\":40},{\"branch_no\":\"W901小计\",\"sale_qty\":2,\"sale_amt\":40}]" };
            yield return new object[] { "WeiXin/RptSaleAnalysisItemWeixinAppService", true, "{" + period + ",\"hasSum\":\"1\"}", "[{\"branch_no\":\"W901\",\"item_no\":\"W9I1\",\"sale_qty\":2,\"sale_amt\":40},{\"branch_no\":\"W901小计\",\"sale_qty\":2,\"sale_amt\":40}]" };
            yield return new object[] { "WeiXin/RptSaleAnalysisItemWeixinNoGroupAppService", true, "{" + period + "}", "[{\"branch_no\":\"W901\",\"item_no\":\"W9I1\",\"sale_qty\":2,\"sale_amt\":40},{\"branch_no\":\"W901小计\",\"sale_qty\":2,\"sale_amt\":40}]" };
            yield return new object[] { "WeiXin/RptSaleFlowWeixinAppService", true, "{" + period + "}", "[{\"flow_no\":\"W9F1\",\"sale_qty\":2,\"sale_amt\":40},{\"sell_way\":\"销售小计\",\"sale_qty\":2,\"sale_amt\":40}]" };
        }

        [Theory]
        [MemberData(nameof(Cases))]
        public void Report_returns_the_rows_its_query_computes(string service, bool grouped, string conditions, string expected)
        {
            // Grouped reports take a null mapping and null paging, the others null begin and end
            // positions; the rest of the body is the same.
            string body = (grouped ? "{\"mapping\":null,\"pageIndex\":null,\"pageSize\":null," : "{\"beginPosition\":null,\"endPosition\":null,")
                + "\"sort\":\"\",\"asc\":true,\"conditions\":" + conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\",\"time\":null}";
            string answer;
            HttpStatusCode status = _web.Post("api/" + service + "/Query", body, out answer, "1001", "0000");
            // The answer is the assertion message, so an error status shows the handler's text.
            Assert.True(status == HttpStatusCode.OK, answer);
            var rows = (JArray)JObject.Parse(answer)["result"];
            // On a mismatch, the message is the rows that did come back, on one line.
            Assert.True(ReportData.Matches(JArray.Parse(expected), rows), rows.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>A second line of the same item, quantity and price in the WeChat-store sale W9F1 counts as well.</summary>
        [Fact]
        public void Two_equal_lines_of_one_sale_both_count()
        {
            // The period is left open so that each call below can close it with or without hasSum.
            string period = "{\"beginDate\":\"" + ReportData.Today.ToString("yyyy-MM-dd") + "\",\"endDate\":\"" + ReportData.Today.ToString("yyyy-MM-dd") + "\",\"branch_no\":\"W901\"";
            // Copies W9F1's line as flow_id 2 with the same item, quantity and money, though
            // card_id and sale_man are not copied. The finally below removes it, because the
            // fixture rows are shared by the class's other tests.
            TestDb.Exec("INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sale_qnty, sale_money, sale_price, source_price, sell_way, oper_date, oper_id) SELECT flow_no, 2, branch_no, item_no, sale_qnty, sale_money, sale_price, source_price, sell_way, oper_date, oper_id FROM t_rm_saleflow WHERE flow_no = 'W9F1' AND flow_id = 1");
            try
            {
                // Both lines count, so the report shows 2 + 2 = 4 units and 40 + 40 = 80.
                Report_returns_the_rows_its_query_computes("WeiXin/RptSaleAnalysisBigClassTotalWeixinAppService", false, period + "}", "[{\"item_clsno\":\"W9\",\"sale_qty\":4,\"sale_amt\":80}]");
                Report_returns_the_rows_its_query_computes("WeiXin/RptSaleAnalysisItemNoBranchWeixinAppService", false, period + "}", "[{\"item_no\":\"W9I1\",\"sale_qty\":4,\"sale_amt\":80}]");
                Report_returns_the_rows_its_query_computes("WeiXin/RptSaleAnalysisBrandWeixinAppService", true, period + ",\"hasSum\":\"1\"}", "[{\"item_brand\":\"W9\",\"sale_qty\":4,\"sale_amt\":80},{\"branch_no\":\"W901小计\",\"sale_qty\":4}]");
                Report_returns_the_rows_its_query_computes("WeiXin/RptSaleAnalysisItemWeixinAppService", true, period + ",\"hasSum\":\"1\"}", "[{\"item_no\":\"W9I1\",\"sale_qty\":4,\"sale_amt\":80},{\"branch_no\":\"W901小计\",\"sale_qty\":4}]");
            }
            finally { TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'W9F1' AND flow_id = 2"); }
        }

        /// <summary>A type D line (given back) of the sale W9F1 lowers its list value and cost like its quantity.</summary>
        [Fact]
        public void A_type_D_line_lowers_the_list_value_and_cost()
        {
            string period = "{\"beginDate\":\"" + ReportData.Today.ToString("yyyy-MM-dd") + "\",\"endDate\":\"" + ReportData.Today.ToString("yyyy-MM-dd") + "\",\"branch_no\":\"W901\"}";
            // Adds a type D line to W9F1: 1 unit, list price 25, in_price 12, removed again in the
            // finally below.
            TestDb.Exec("INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sale_qnty, sale_money, sale_price, source_price, in_price, sell_way, oper_date, oper_id) VALUES ('W9F1', 3, 'W901', 'W9I1', 1, 20, 20, 25, 12, 'D', @d, 'W9OP')", "@d", DateTime.Now);
            try
            {
                // The D line must come out negative, in the line and in the row after it: sale_qty
                // −1, source_amt −1 × 25 = −25 and in_amt −1 × 12 = −12. The sale line and its
                // subtotal keep their 2 units.
                Report_returns_the_rows_its_query_computes("WeiXin/RptSaleFlowWeixinAppService", true, period, "[{\"flow_no\":\"W9F1\",\"sale_qty\":2,\"source_amt\":50},{\"sell_way\":\"销售小计\",\"sale_qty\":2},{\"sale_qty\":-1,\"source_amt\":-25,\"in_amt\":-12},{\"sale_qty\":-1,\"source_amt\":-25,\"in_amt\":-12}]");
            }
            finally { TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'W9F1' AND flow_id = 3"); }
        }
    }
}
