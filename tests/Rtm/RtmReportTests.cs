// The retail reports (src/Rtm, J1): each is asked through the program's handler for the seeded store R201 and
// answers the rows and totals its SQL makes of that data (RtmSeed). A grouped report is also asked for its
// grouped pages, which add a subtotal row after each group.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Rtm
{
    [Collection("web")]
    public class RtmReportTests : IClassFixture<RtmSeed>
    {
        private const string March = "\"beginDate\":\"2011-03-01\",\"endDate\":\"2011-03-31\",\"branch_no\":\"R201\"";
        private const string April = "\"beginDate\":\"2011-04-01\",\"endDate\":\"2011-04-30\",\"branch_no\":\"R201\"";
        private const string Blank = ",\"branch_clsno\":\"\",\"paytype\":\"\",\"item_no\":\"\",\"item_clsno\":\"\",\"item_brand\":\"\",\"supcust_no\":\"\"";

        private readonly WebHostFixture _web;

        public RtmReportTests(WebHostFixture web, RtmSeed data)
        {
            _web = web;
        }

        /// <summary>
        /// Report, conditions, expectations: rows=N (rows of the page), total=N (count of CreateReportSum),
        /// i.field=value (row i), sum.field=value (totals row); numbers compare as numbers.
        /// </summary>
        public static IEnumerable<object[]> Reports()
        {
            string m = March + Blank;
            return new List<object[]>
            {
                R("GZCustomerInfoAppService", m, "rows=1; 0.cust_no=R2G01; 0.cust_name=七七公司"),
                R("RptBrandSaleAnalysisBrandClassAppService", m, "rows=1; 0.item_clsno=R20101; 0.sum_qty=3; 0.sum_amt=24; sum.pre_amt=9"),
                R("RptBrandSaleAnalysisBrandClassLAppService", m, "rows=1; 0.item_clsno=R2; 0.item_clsname=七七大类; sum.giv_amt=5"),
                R("RptBrandSaleAnalysisBrandClassMAppService", m, "rows=1; 0.item_clsno=R201; 0.ret_amt=12; sum.sum_amt=24"),
                R("RptBrandSaleAnalysisBrandClassSAppService", m, "rows=1; 0.item_clsno=R20101; 0.sale_qty=3; sum.sale_amt=36"),
                R("RptBrandSaleAnalysisClassBrandAppService", m, "rows=1; 0.item_brand=R2B; 0.item_brandname=七七牌; sum.sum_amt=24"),
                R("RptCashierBillCasherSumAppService", m, "rows=7; total=7; sum.real_amt=151.5; sum.sale_amt=163.5; sum.ret_amt=12"),
                R("RptCashierBillPayWayAppService", m, "rows=7; sum.real_amt=151.5; sum.rmb_amt=151.5"),
                R("RptCashierBillSaleManSumAppService", m, "rows=7; sum.real_amt=151.5; sum.ret_amt=12"),
                R("RptCashierDiscountSumAppService", m, "rows=1; 0.oper_name=七七收银员; 0.sum_qty=3; 0.source_amt=35; 0.real_amt=24; 0.pre_amt=11; 0.give_amt=5"),
                R("RptClassSaleAnalysisAppService", m, "rows=1; 0.item_clsno=R2; 0.sale_amt=36; 0.sum_amt=24; 0.amt_rate=1"),
                R("RptCouponSharingBranchSummaryAppService", m, "rows=1; 0.use_count=1; 0.use_amt=10; 0.share_amt=3"),
                R("RptCouponSharingDetailAppService", m, "rows=1; 0.cert_type=代金券; 0.branch_share_amt=3; 0.sup_share_amt=7; 0.sale_man=七七营业员"),
                R("RptCouponSharingSupSummaryAppService", m, "rows=1; 0.sup_no=R2S01; 0.share_amt=7"),
                R("RptCustomerConsumeNewAppService", m, "rows=1; 0.sale_amount=35; 0.pay_amount=25.5; 0.pos_qty=1; 0.avg_price=25.5"),
                R("RptCustomerConsumePOSAppService", m, "rows=1; 0.pos_id=0001; 0.pos_desc=一号机; 0.pos_amt=36; 0.pos_qty=1; 0.vip_pos_qty=1"),
                R("RptCustomerConsumeSaleManTotalAppService", m, "rows=1; 0.sale_id=R201; 0.pos_amt=36; 0.pos_qty=1; 0.joint_rate=3; 0.amt_rate=1"),
                R("RptDibsDetailAppService", m, "rows=2; 0.pay_way=存入; 0.pay_amount=1.5"),
                R("RptDibsSummaryAppService", m, "rows=1; 0.pay_amount=1.5; 0.already_amount=6"),
                R("RptGZQueryNotReturnAppService", m, "rows=1; 0.flow_no=R20100011103050007; 0.sale_amt=80; 0.pay_flag=未回款"),
                R("RptGZQueryReturnAppService", m, "rows=1; 0.pay_no=R2HK0001; 0.pay_amt=60"),
                R("RptGZQueryReturnFlowAppService", m, "rows=1; 0.pay_amount=60; 0.pay_name=人民币"),
                R("RptGZQuerySumAppService", m, "rows=1; 0.sale_amt=140; 0.pay_amt=60; 0.yy_amt=80"),
                R("RptJKRecordJKDetailAppService", m, "rows=1; 0.sheet_no=R2JK0001; 0.payin_amount=100"),
                R("RptJKRecordJKPayWayDetailAppService", m, "rows=1; 0.pay_name=人民币; sum.payin_amount=100"),
                R("RptLuggageQueryDetailAppService", m, "rows=2; 0.flow_no=R2LG0001; 0.sell_way=寄存; 0.limit_qty=5"),
                R("RptLuggageQueryQtyAppService", m, "rows=1; 0.limit_qty=3; 0.last_pick_date=2011-03-06 11:00:00"),
                R("RptLuggageQueryQtySumAppService", m, "rows=1; 0.deposit_qty=5; 0.pickup_qty=2; 0.depi_qty=3; 0.deposit_price=60; 0.depositcost_price=40"),
                R("RptOrderQueryAmountSumAppService", m, "rows=1; 0.cust_name=七七订货人; 0.order_amt=50; 0.is_tot=未结"),
                R("RptPayCustomerConsumeAppService", m, "rows=1; 0.sale_amount=35; 0.pay_amount=25.5; 0.pos_qty=1"),
                R("RptPayFlowCertBagAppService", m, "rows=1; 0.flow_no=R20100011103050004; 0.pay_amount=20"),
                R("RptPayFlowGiftAppService", m, "rows=1; 0.rdm_no=RR2; 0.pay_amount=20"),
                R("RptPayFlowJCAppService", m, "rows=1; 0.sheet_no=R2JC0001; 0.pay_amount=100; 0.sale_amount=120"),
                R("RptPayFlowVipSumAppService", m, "rows=1; 0.pay_amount=100; 0.sale_amount=120; 0.send_amount=20"),
                R("RptPosOperateSumAppService", m, "rows=2; 0.oper_type=删除商品; 0.num=2; 0.price=17; sum.price=20"),
                R("RptProfitAnalysisBranchAppService", m, "rows=1; 0.so_qty=3; 0.so_amt=24; 0.avg_cost_amt=19; 0.avg_profit_amt=5"),
                R("RptProfitAnalysisBranchNoGroupAppService", m, "rows=1; 0.avg_profit_amt=5; sum.so_amt=24"),
                R("RptProfitAnalysisBranchSumAppService", m, "rows=1; 0.sale_amt=24; 0.cost_amt=19; 0.prof_amt=11"),
                R("RptProfitAnalysisBrandAppService", m, "rows=1; 0.item_brand=R2B; 0.avg_profit_amt=5"),
                R("RptProfitAnalysisBrandNoGroupAppService", m, "rows=1; 0.item_brand=R2B; sum.avg_cost_amt=19"),
                R("RptProfitAnalysisClassAppService", m, "rows=1; 0.item_clsno=R20101; 0.avg_profit_amt=5"),
                R("RptProfitAnalysisClassNoGroupAppService", m, "rows=1; 0.item_clsno=R20101; sum.so_qty=3"),
                R("RptProfitAnalysisItemAppService", m, "rows=2; 0.item_no=R200001; 0.so_qty=2; 0.avg_cost_amt=16; 0.avg_profit_amt=8"),
                R("RptProfitAnalysisItemNoGroupAppService", m, "rows=2; 0.item_no=R200001; 0.avg_sale_price=12"),
                R("RptProfitAnalysisPosSumAppService", m, "rows=2; 0.sale_amt=36; 0.cost_amt=24; sum.sale_amt=24; sum.profit_Amt=8"),
                R("RptProfitAnalysisPosSumNoGroupAppService", m, "rows=2; sum.cost_amt=16; sum.profit_Amt=8"),
                R("RptProfitAnalysisTotalClassAppService", m, "rows=1; 0.item_clsno=R2; 0.rate_soamt=1; 0.avg_profit_amt=5"),
                R("RptProfitAnalysisTotalClassNoGroupAppService", m, "rows=1; 0.item_clsno=R2; sum.avg_profit_amt=5"),
                R("RptProfitAnalysisTotalClassSumAppService", m, "rows=1; 0.item_clsname=七七大类; 0.so_amt=24"),
                R("RptProfitAnalysisTotalClassSumNoGroupAppService", m, "rows=1; 0.item_clsno=R2; sum.avg_cost_amt=19"),
                R("RptRecordSaleFlowAppService", m, "rows=3; 0.flow_no=R20100011103050001; 0.sale_amt=36; 0.discount_amt=9"),
                R("RptRecordSaleFlowNoGrouptAppService", m, "rows=3; 0.source_amt=45; 0.vip_name=七七会员"),
                R("RptSaleAnalysisBigClassAppService", m, "rows=1; 0.item_clsno=R2; 0.not_tax_amt=20; 0.tax_amt=4"),
                R("RptSaleAnalysisBigClassGroupAppService", m, "rows=1; 0.item_clsno=R2; 0.sum_amt=24"),
                R("RptSaleAnalysisBigClassTotalAppService", m, "rows=1; 0.item_clsno=R2; 0.sum_amt=24"),
                R("RptSaleAnalysisBranchAppService", m, "rows=2; 0.item_no=R200001; 0.sum_qty=2; sum.giv_amt=5"),
                R("RptSaleAnalysisClassNoGroupAppService", m, "rows=1; 0.item_clsno=R20101; 0.sum_amt=24"),
                R("RptSaleAnalysisItemBranchAppService", m, "rows=2; 0.oper_date=2011-03-05; 0.sum_amt=24"),
                R("RptSaleAnalysisItemNoBranchAppService", m, "rows=2; 0.item_no=R200001; 0.large_qty=2; 0.sale_flag=正常"),
                R("RptSaleAnalysisItemNoGroupAppService", m, "rows=2; 0.item_no=R200001; 0.sup_name=七七供应商; sum.sum_amt=24"),
                R("RptSaleAnalysisMidClassAppService", m, "rows=1; 0.item_clsno=R201; 0.item_clsname=七七中类"),
                R("RptSaleAnalysisMidClassGroupAppService", m, "rows=1; 0.item_clsno=R201; 0.sum_qty=3"),
                R("RptSaleAnalysisSmallClassAppService", m, "rows=1; 0.item_clsno=R20101; 0.pre_amt=9"),
                R("RptSaleAnalysisSmallClassGroupAppService", m, "rows=1; 0.item_clsno=R20101; 0.ret_qty=1"),
                R("RptSaleBaseFlagItemBadSnAppService", m, "rows=1; 0.item_sn=R2SN0001; 0.exceptionID=重复销售2个"),
                R("RptSaleDailyBranchAppService", m, "rows=1; 0.sale_cash_RMB=175.5; 0.other_payway=26; sum.sum_pay_RMB=201.5; sum.sum_pay_sj=195.5"),
                R("RptSaleDailyCasherAppService", m, "rows=1; 0.oper_id=R201; 0.sale_cash_RMB=175.5; 0.sum_pay_RMB=201.5"),
                R("RptSaleDailyDateAppService", m, "rows=2; 0.oper_date=2011-03-05; 0.sale_cash_RMB=25.5"),
                R("RptSaleDailyDateCasherAppService", m, "rows=2; 0.oper_date=2011-03-05; 0.sum_pay_RMB=25.5"),
                R("RptSaleFlowAppService", m, "rows=3; 0.item_no=R200001; 0.sale_qty=3; 0.source_amt=45"),
                R("RptSaleFlowHisAppService", "\"beginDate\":\"2010-02-01\",\"endDate\":\"2010-02-28\",\"branch_no\":\"R201\"", "rows=1; 0.flow_no=R20100011002010001; 0.sale_amt=22"),
                R("RptSaleFlowNoGrouptAppService", m, "rows=3; 0.sale_price=12; sum.sale_qty=3"),
                R("RptSaleItemBranchStockAppService", m, "rows=2; 0.main_supcust=R2S01; 0.sum_amt=24"),
                R("RptSaleManBillSumAppService", m, "rows=1; 0.sale_money=36; 0.ret_money=12; 0.all_money=24; 0.sum_cz_amt=100"),
                R("RptSaleManPercentageBrandSumAppService", m, "rows=1; 0.item_brand=R2B; 0.sale_money=24; 0.deduct_amt=1.2"),
                R("RptSaleManPercentageClassSumAppService", m, "rows=1; 0.item_clsno=R20101; 0.deduct_amt=1.2"),
                R("RptSaleManPercentageItemDetailAppService", m, "rows=2; 0.item_no=R200001; 0.deduct_amt=1.2"),
                R("RptSaleManPercentageLargeSumAppService", m, "rows=1; 0.item_clsno=R2; 0.deduct_amt=1.2"),
                R("RptSaleManPercentageSaleSumAppService", m, "rows=1; 0.sale_id=R201; 0.item_dpfm_amt=9.2"),
                R("RptSaleManPercentageSumAppService", m, "rows=1; 0.sale_money=24; 0.deduct_amt=1.2"),
                R("RptSaleManPercentageVipAppService", m, "rows=1; 0.sale_money=24; 0.send_qty=1"),
                R("RptSaleManRateDetailAppService", m, "rows=2; 0.flow_no=R20100011103050001; 0.dpfm_amt=1.8; 0.dpfm_rate1=0.05"),
                R("RptSaleManRateQueryAppService", m, "rows=2; 0.item_no=R200001; 0.avg_profit_amt=8"),
                R("RptSaleManRateSumAppService", m, "rows=1; 0.dpfm_amt=1.2; 0.dpfm_amt1=0.06"),
                R("RptSaleManSaleBrandAppService", m, "rows=1; 0.pp_name=七七牌; 0.qnty=4; 0.amount=48"),
                R("RptSaleManSaleDetailAppService", m, "rows=1; 0.item_no=R200001; 0.qnty=4"),
                R("RptSalemanCommissionsBrandAppService", m, "rows=1; 0.item_brand=R2B; 0.sale_money=24"),
                R("RptSalemanCommissionsBrandSumAppService", m, "rows=1; 0.sale_qty=2; 0.sale_money=24"),
                R("RptSalemanCommissionsClassAppService", m, "rows=1; 0.item_clsno=R20101; 0.sale_money=24"),
                R("RptSalemanCommissionsItemSumAppService", m, "rows=1; 0.sale_qty=2; 0.sale_money=24"),
                R("RptSalemanProfitAppService", m, "rows=1; 0.sale_id=R201; 0.sale_qty=2; 0.sale_amt=24"),
                R("RptSettleSharingBranchDetailAppService", m, "rows=1; 0.giftcert_no=R2C000001; 0.share_amt=3"),
                R("RptSettleSharingBranchSummaryAppService", m, "rows=1; 0.share_type=按比率; 0.share_amt=3"),
                R("RptSettleSharingSupplyDetailAppService", m, "rows=1; 0.sup_no=R2S01; 0.share_amt=7"),
                R("RptSettleSharingSupplySummaryAppService", m, "rows=1; 0.sup_name=七七供应商; 0.share_amt=7"),
                R("RptXianqieAppService", m, "rows=1; 0.old_weight=10; 0.new_weight=9.5; 0.zh_rate=0.95"),
                R("RptXianqieClsAppService", m, "rows=1; 0.item_clsno=R20101; 0.zh_rate=0.95"),
                R("RptProfitAnalysisConvertGoodsAppService", April + Blank, "rows=1; 0.comb_item_no=R200009; 0.proportion=0.5000; 0.sale_qty=5; 0.sale_cost_amt=50; 0.sale_profit_amt=34"),
                R("RptSOrderSaleFlowAppService", April, "rows=1; 0.voucher_no=R2WX0001; 0.paystatus=已支付; 0.delivery_mode=已验货"),
                R("RptTakeOutQueryAppService", April, "rows=2; total=2; sum.sale_qty=3; sum.sale_amt=29"),
            };
        }

        /// <summary>
        /// The receipt analyses that count the visitors of a store and day in a subquery of a grouped query.
        /// </summary>
        public static IEnumerable<object[]> ReceiptAnalyses()
        {
            string m = March + Blank;
            return new List<object[]>
            {
                R("RptCustomerConsumeBranchAppService", m, "rows=1; 0.oper_date=2011-03-05; 0.pos_amt=36; 0.pos_qty=1; 0.joint_rate=3; 0.conversion=1"),
                R("RptCustomerConsumeBranchTotalAppService", m, "rows=1; 0.pos_amt=36; 0.pos_qty=1; 0.vip_pos_qty=1; 0.amt_rate=1"),
                R("RptCustomerConsumeSaleManAppService", m, "rows=1; 0.sale_id=R201; 0.pos_amt=36; 0.pos_qty=1; 0.avg_price=36"),
            };
        }

        [Theory]
        [MemberData(nameof(ReceiptAnalyses))]
        public void A_receipt_analysis_answers_the_receipts_of_the_seeded_sales(string service, string conditions, string expected)
        {
            A_report_answers_the_rows_and_totals_of_the_seeded_sales(service, conditions, expected);
        }

        /// <summary>A day of till sales whose wholesale columns are empty: the store profit summary counts it.</summary>
        [Fact]
        public void Store_profit_summary_counts_a_day_without_wholesale()
        {
            TestDb.Exec(@"
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, branch_clsno, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, cost_price, avg_cost_amt, so_qty, so_amt)
  VALUES ('R201', 'R200001', '2011-05-05', 'R2', 2, 20, 0, 0, 0, 6, 12, NULL, NULL);");
            try
            {
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptProfitAnalysisBranchSumAppService",
                    "{\"beginDate\":\"2011-05-01\",\"endDate\":\"2011-05-31\",\"branch_no\":\"R201\"" + Blank + "}",
                    "rows=1; 0.sale_amt=20; 0.sale_qty=2; 0.cost_amt=12; 0.prof_amt=8");
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE branch_no = 'R201' AND oper_date = '2011-05-05'");
            }
        }

        private static object[] R(string service, string conditions, string expected)
        {
            return new object[] { service, "{" + conditions + "}", expected };
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void A_report_answers_the_rows_and_totals_of_the_seeded_sales(string service, string conditions, string expected)
        {
            var args = new JObject
            {
                ["conditions"] = JObject.Parse(conditions),
                ["currentOperId"] = "1001",
                ["currentBranchNo"] = "0000",
                ["currentBranchTradeType"] = "0",
                ["isAreaLogin"] = false,
                ["currentAreaNo"] = ""
            };
            JObject sumAnswer = Call(service, "CreateReportSum", args);
            args["beginPosition"] = 1;
            args["endPosition"] = 100;
            args["sort"] = null;
            args["asc"] = true;
            args["time"] = null;
            JArray rows = (JArray)Call(service, "Query", args)["result"];
            var sum = (JObject)sumAnswer["result"];

            foreach (string part in expected.Split(';').Select(p => p.Trim()))
            {
                int eq = part.IndexOf('=');
                string key = part.Substring(0, eq), want = part.Substring(eq + 1);
                if (key == "rows") Same(want, rows.Count, service + " rows");
                else if (key == "total") Same(want, sum["total"], service + " total");
                else if (key.StartsWith("sum.")) Same(want, sum["row"][key.Substring(4)], service + " " + key);
                else
                {
                    int dot = key.IndexOf('.');
                    Same(want, rows[int.Parse(key.Substring(0, dot))][key.Substring(dot + 1)], service + " " + key);
                }
            }

            // A grouped report pages the same rows with a subtotal row (level 1) after each group.
            args.Remove("beginPosition");
            args.Remove("endPosition");
            args["mapping"] = null;
            args["pageIndex"] = 1;
            args["pageSize"] = 100;
            string answer;
            if (_web.Post("api/Rtm/" + service + "/Query", args.ToString(), out answer) == HttpStatusCode.OK)
            {
                JArray grouped = (JArray)JObject.Parse(answer)["result"];
                Assert.Equal(rows.Count, grouped.Count(r => (int?)r["level"] != 1));
                Assert.True(rows.Count == 0 || grouped.Any(r => (int?)r["level"] == 1), service + " has no subtotal row");
            }
        }

        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Rtm/" + service + "/" + method, args.ToString(), out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        private static void Same(string want, object got, string what)
        {
            JToken token = got as JToken ?? new JValue(got);
            string text = token.Type == JTokenType.Date
                ? ((DateTime)token).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
            decimal a;
            if ((token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                && decimal.TryParse(want, NumberStyles.Number, CultureInfo.InvariantCulture, out a))
                Assert.True(Math.Round(a - token.Value<decimal>(), 6) == 0, what + ": expected " + want + ", got " + text);
            else
                Assert.True(want == text, what + ": expected " + want + ", got " + text);
        }
    }
}
