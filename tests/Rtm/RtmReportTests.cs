// The retail reports (src/Rtm): each is asked through the program's handler for the seeded store R201 and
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
    /// <summary>
    /// As in the archive tests, WebHostFixture comes from the "web" collection and RtmSeed is built
    /// once for the class. Several tests here change settings and tables that other reports read,
    /// and the collection keeps its classes from running alongside one another.
    /// </summary>
    [Collection("web")]
    public class RtmReportTests : IClassFixture<RtmSeed>
    {
        /// <summary>
        /// Condition body without braces: the seeded store over the whole of March. R, QueryRows or
        /// the caller adds the braces.
        /// </summary>
        private const string March = "\"beginDate\":\"2011-03-01\",\"endDate\":\"2011-03-31\",\"branch_no\":\"R201\"";
        private const string April = "\"beginDate\":\"2011-04-01\",\"endDate\":\"2011-04-30\",\"branch_no\":\"R201\"";
        /// <summary>
        /// Starts with a comma so it can follow any body. It sets the store class, pay type, item,
        /// class, brand and supplier filters to empty strings.
        /// </summary>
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
            // Every row below uses the March body with the empty filters, except the last three,
            // which use April; R adds the braces.
            string m = March + Blank;
            // Many expected numbers follow from one another in the seeded data. Cashier real_amt
            // 151.5 is sale_amt 163.5 less ret_amt 12. Profit 5 is 24 sold less 19 cost. A coupon
            // of 10 shares 3 to the store and 7 to the supplier. On-account sales of 140 less 60
            // paid leave yy_amt 80. Luggage of 5 deposited less 2 picked up leaves 3. The take-out
            // row has no Blank, so its optional filter keys are absent.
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
                R("RptProfitAnalysisBranchSumAppService", m, "rows=1; 0.sale_amt=24; 0.cost_amt=19; 0.prof_amt=5"),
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
            // Kept apart from Reports and run by a theory of their own, with the same March
            // conditions and expectation syntax.
            string m = March + Blank;
            return new List<object[]>
            {
                R("RptCustomerConsumeBranchAppService", m, "rows=1; 0.oper_date=2011-03-05; 0.pos_amt=36; 0.pos_qty=1; 0.joint_rate=3; 0.conversion=1"),
                R("RptCustomerConsumeBranchTotalAppService", m, "rows=1; 0.pos_amt=36; 0.pos_qty=1; 0.vip_pos_qty=1; 0.amt_rate=1"),
                R("RptCustomerConsumeSaleManAppService", m, "rows=1; 0.sale_id=R201; 0.pos_amt=36; 0.pos_qty=1; 0.avg_price=36"),
            };
        }

        /// <summary>
        /// Runs each receipt analysis through the main theory body, including its grouped-page
        /// check.
        /// </summary>
        [Theory]
        [MemberData(nameof(ReceiptAnalyses))]
        public void A_receipt_analysis_answers_the_receipts_of_the_seeded_sales(string service, string conditions, string expected)
        {
            // Reuses the main check unchanged, so a receipt analysis must also pass the grouped
            // paging check.
            A_report_answers_the_rows_and_totals_of_the_seeded_sales(service, conditions, expected);
        }

        /// <summary>A day of till sales whose wholesale columns are empty: the store profit summary counts it.</summary>
        [Fact]
        public void Store_profit_summary_counts_a_day_without_wholesale()
        {
            // A May day summary whose so_qty and so_amt are NULL. The expected sale 20 and
            // quantity 2 come from pos_amt and pos_qty, the cost 12 from avg_cost_amt, and the
            // profit 8 is 20 less 12.
            TestDb.Exec(@"
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, branch_clsno, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, cost_price, avg_cost_amt, so_qty, so_amt)
  VALUES ('R201', 'R200001', '2011-05-05', 'R2', 2, 20, 0, 0, 0, 6, 12, NULL, NULL);");
            // The finally removes the row even when an assertion fails, so later runs find no May
            // rows.
            try
            {
                // The conditions are written with braces here because they do not go through R.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptProfitAnalysisBranchSumAppService",
                    "{\"beginDate\":\"2011-05-01\",\"endDate\":\"2011-05-31\",\"branch_no\":\"R201\"" + Blank + "}",
                    "rows=1; 0.sale_amt=20; 0.sale_qty=2; 0.cost_amt=12; 0.prof_amt=8");
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE branch_no = 'R201' AND oper_date = '2011-05-05'");
            }
        }

        /// <summary>Sets a system setting through the settings service, which also drops its cached value.</summary>
        private void Setting(string id, string value)
        {
            string answer;
            // Only the status is checked; the reply body is not read.
            Assert.Equal(HttpStatusCode.OK, _web.Post("api/Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = new JObject { [id] = value } }.ToString(), out answer));
        }

        private JArray Rows(string service, string conditions)
        {
            // Same login fields as the main theory, but one Query call over positions 1 to 1000
            // and no CreateReportSum call. The conditions must already carry their braces.
            var args = new JObject
            {
                ["conditions"] = JObject.Parse(conditions), ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0",
                ["isAreaLogin"] = false, ["currentAreaNo"] = "", ["beginPosition"] = 1, ["endPosition"] = 1000, ["sort"] = null, ["asc"] = true, ["time"] = null
            };
            // The result array of the Query answer.
            return (JArray)Call(service, "Query", args)["result"];
        }

        /// <summary>
        /// A login whose branch filter meets no franchise store: the store sales total has no store column and
        /// answers an empty page.
        /// </summary>
        [Fact]
        public void Store_sales_total_answers_an_empty_page_when_no_franchise_store_is_seen()
        {
            // Without Blank, the optional filter keys are absent. Both the page and the count from
            // the sum call must be empty.
            A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptBranchSaleTotalAppService", "{" + March + "}", "rows=0; total=0");
        }

        /// <summary>A report whose end date is a plain day counts that day's rows after midnight.</summary>
        [Theory]
        [InlineData("RptPayFlowJCAppService", "rows=1; 0.sheet_no=R2JC0001; 0.pay_amount=100")]
        [InlineData("RptPayFlowVipSumAppService", "rows=1; 0.pay_amount=100; 0.send_amount=20")]
        [InlineData("RptPayFlowCertBagAppService", "rows=1; 0.flow_no=R20100011103050004; 0.pay_amount=20")]
        public void A_plain_end_day_counts_the_whole_day(string service, string expected)
        {
            // Begin and end are the same plain day, and the rows of that day must still be
            // counted.
            A_report_answers_the_rows_and_totals_of_the_seeded_sales(service,
                "{\"beginDate\":\"2011-03-06\",\"endDate\":\"2011-03-06\",\"branch_no\":\"R201\"" + Blank + "}", expected);
        }

        /// <summary>The class sale analysis ending on the day of the sales counts them.</summary>
        [Fact]
        public void Class_sale_analysis_ending_on_the_sale_day_counts_it()
        {
            // Begin and end both fall on the sale day, and the report must answer the same sale 36
            // and net 24 as over all of March.
            A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptClassSaleAnalysisAppService",
                "{\"beginDate\":\"2011-03-05\",\"endDate\":\"2011-03-05\",\"branch_no\":\"R201\"" + Blank + "}", "rows=1; 0.sale_amt=36; 0.sum_amt=24");
        }

        /// <summary>
        /// Sales of a day that has no day summary yet: their tax rate is unknown and is taken as none, not as
        /// 100%; and a filter with a name pattern before a plain amt_rate comparison is run as given.
        /// </summary>
        [Fact]
        public void Class_sale_analysis_of_a_day_without_summary_and_with_a_name_filter()
        {
            // Deletes first so a row left by a failed run cannot double the sale. The row is a
            // December sale of 12 with no day summary.
            TestDb.Exec(@"DELETE FROM t_rm_saleflow WHERE flow_no = 'R20100011112050001';
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, source_price, sale_money, oper_id, sale_man, oper_date)
  VALUES ('R20100011112050001', 1, 'R201', 'R200001', 'A', 1, 12, 12, 12, 'R201', 'R201', '2011-12-05 10:00:00');");
            try
            {
                string december = "\"beginDate\":\"2011-12-01\",\"endDate\":\"2011-12-31\",\"branch_no\":\"R201\"" + Blank;
                // With no tax rate known, the whole 12 is untaxed and the tax is 0.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptClassSaleAnalysisAppService", "{" + december + "}",
                    "rows=1; 0.sum_amt=12; 0.not_tax_amt=12; 0.tax_amt=0");
                // The filter string goes into the conditions as written. The class row must still
                // come back when a LIKE pattern comes before the amt_rate comparison.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptClassSaleAnalysisAppService",
                    "{" + december + ",\"filter\":\"item_clsname like '%七%' and amt_rate > 0.5\"}", "rows=1; 0.item_clsno=R2");
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'R20100011112050001'");
            }
        }

        /// <summary>Trade version A: the cashier pay-way report filters by the stores' area.</summary>
        [Fact]
        public void Cashier_pay_way_report_filters_by_area_in_trade_version_A()
        {
            // Switches to trade version A; the finally sets the value to "1", whatever it held
            // before.
            Setting("TradeVersions", "A");
            try
            {
                // Adds the store class filter R2 and expects the same seven rows and 151.5 as
                // without it.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptCashierBillPayWayAppService",
                    "{" + March + ",\"branch_clsno\":\"R2\"}", "rows=7; sum.real_amt=151.5");
            }
            finally
            {
                Setting("TradeVersions", "1");
            }
        }

        /// <summary>Reports asked without their optional store or date keys, or with a key set to null.</summary>
        [Theory]
        [InlineData("RptCustomerConsumeNewAppService", "{\"beginDate\":\"2011-03-01\",\"endDate\":\"2011-03-31\"}", "branch_no", "R201")]
        [InlineData("RptPayCustomerConsumeAppService", "{\"beginDate\":\"2011-03-01\",\"endDate\":\"2011-03-31\"}", "branch_no", "R201")]
        [InlineData("RptCustomerConsumeSaleManTotalAppService", "{\"sale_man\":\"R201\"}", "sale_id", "R201")]
        [InlineData("RptCouponSharingSupSummaryAppService", "{\"beginDate\":\"2011-03-01\",\"endDate\":null,\"sup_no\":null}", "sup_no", "R2S01")]
        public void A_report_runs_without_its_optional_keys(string service, string conditions, string key, string value)
        {
            // Assert.Single with a predicate passes only when exactly one row holds the value
            // under key; other rows may also be present.
            Assert.Single(Rows(service, conditions), r => (string)r[key] == value);
        }

        /// <summary>A store whose receipts of a period are only returns: its average receipt is empty.</summary>
        [Fact]
        public void Customer_consumption_of_a_period_of_returns_only()
        {
            // A June return (sell_way B) of 12 and its payment row, with no sale in that period.
            TestDb.Exec(@"DELETE FROM t_rm_saleflow WHERE flow_no = 'R20100011106050001'; DELETE FROM t_rm_payflow WHERE flow_no = 'R20100011106050001';
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, source_price, sale_money, oper_id, sale_man, oper_date)
  VALUES ('R20100011106050001', 1, 'R201', 'R200001', 'B', 1, 12, 12, 12, 'R201', 'R201', '2011-06-05 10:00:00');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, sell_way, pay_amount, sale_amount, coin_no, coin_rate, oper_id, sale_man, oper_date, pay_flag)
  VALUES ('R20100011106050001', 1, 'R201', 'RMB', 'B', 12, 12, 'RMB', 1, 'R201', 'R201', '2011-06-05 10:00:00', '0');");
            try
            {
                JToken row = Rows("RptPayCustomerConsumeAppService", "{\"beginDate\":\"2011-06-01\",\"endDate\":\"2011-06-30\",\"branch_no\":\"R201\"}").Single();
                // No sale receipts, the return's payment counted as -12, and an average left null
                // rather than a number.
                Assert.Equal(0, (int)row["pos_qty"]);
                Assert.Equal(-12m, (decimal)row["pay_amount"]);
                Assert.Equal(JTokenType.Null, row["avg_price"].Type);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'R20100011106050001'; DELETE FROM t_rm_payflow WHERE flow_no = 'R20100011106050001'");
            }
        }

        /// <summary>The open on-account sales filtered by the number of their part payment.</summary>
        [Fact]
        public void Open_on_account_sales_are_filtered_by_payment_number()
        {
            // A March on-account sale of 50 with 20 paid under payment number R2HK0009, still
            // flagged '0'.
            TestDb.Exec(@"DELETE FROM t_rm_gzcustomer WHERE flow_no = 'R20100011103050009';
INSERT INTO t_rm_gzcustomer (flow_no, branch_no, temp_cust_no, cust_name, cust_man, cust_tel, sale_amt, pay_amt, pay_flag, oper_id, oper_date, pay_no, pay_date, pay_oper)
  VALUES ('R20100011103050009', 'R201', 'R2G01', N'七七公司', N'老王', '13700000077', 50, 20, '0', 'R201', '2011-03-06 17:00:00', 'R2HK0009', '2011-03-09 10:00:00', 'R201');");
            try
            {
                // Filtering on that payment number yields only this sale, shown as part paid with
                // its 20.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptGZQueryNotReturnAppService", "{" + March + ",\"pay_no\":\"R2HK0009\"}",
                    "rows=1; 0.flow_no=R20100011103050009; 0.pay_flag=部分回款; 0.pay_amt=20");
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_gzcustomer WHERE flow_no = 'R20100011103050009'");
            }
        }

        /// <summary>
        /// A reversed stored-value top-up (db_flag -1) and a top-up record that has no payment row: the reversal's
        /// gift is the negated difference, and the record without payment is still listed for its date.
        /// </summary>
        [Fact]
        public void Stored_value_reports_of_a_reversal_and_of_a_record_without_payment()
        {
            // September rows: a top-up paid 100 for 120, whose save record is a reversal (db_flag
            // -1) with a gift of 20; and a counted-use sheet R2JC0009 of 30 with no payment row.
            // The deletes come first so reruns start clean.
            TestDb.Exec(@"DELETE FROM t_rm_payflow WHERE flow_no = 'R201000111090500061'; DELETE FROM t_rm_vip_savelist WHERE flow_no = 'R201000111090500061';
DELETE FROM t_rm_vip_stored WHERE sheet_no = 'R2JC0009';
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, sell_way, pay_amount, sale_amount, coin_no, coin_rate, oper_id, sale_man, oper_date, card_id, card_no, pay_flag, memo)
  VALUES ('R201000111090500061', 1, 'R201', 'RMB', 'B', 100, 120, 'RMB', 1, 'R201', 'R201', '2011-09-06 13:00:00', 'R2V001', 'R2V001', '0', N'储值卡充值');
INSERT INTO t_rm_vip_savelist (flow_no, branch_no, card_id, card_no, oper_des, real_amt, consum_amt, send_amt, pay_num, oper_id, oper_date, db_flag)
  VALUES ('R201000111090500061', 'R201', 'R2V001', 'R2V001', N'储值卡反冲', 100, 120, 20, 120, 'R201', '2011-09-06 13:00:00', -1);
INSERT INTO t_rm_vip_stored (sheet_no, branch_no, card_id, cust_no, cust_name, tel_no, pay_way, tot_money, real_money, approve_flag, oper_id, sale_man, oper_date, memo)
  VALUES ('R2JC0009', 'R201', 'R2V001', 'R2V001', N'七七会员', '13900000077', 'RMB', 30, 30, '1', 'R201', 'R201', '2011-09-07 10:00:00', N'计次');");
            try
            {
                string september = "{\"beginDate\":\"2011-09-01\",\"endDate\":\"2011-09-30\",\"branch_no\":\"R201\"" + Blank + "}";
                // The gift is 120 less 100, negated by the reversal to -20.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptPayFlowVipSumAppService", september, "rows=1; 0.send_amount=-20");
                // The sheet without a payment is still listed, with its tot_money 30 as the sale
                // amount.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptPayFlowJCAppService", september, "rows=1; 0.sheet_no=R2JC0009; 0.sale_amount=30");
            }
            finally
            {
                TestDb.Exec(@"DELETE FROM t_rm_payflow WHERE flow_no = 'R201000111090500061'; DELETE FROM t_rm_vip_savelist WHERE flow_no = 'R201000111090500061';
DELETE FROM t_rm_vip_stored WHERE sheet_no = 'R2JC0009'");
            }
        }

        /// <summary>
        /// With the item rate on, a store whose tills sell under longer branch numbers of one store code: one row
        /// per store and day, its item rate over all its receipts.
        /// </summary>
        [Fact]
        public void Receipt_analysis_item_rate_of_a_store_selling_under_sub_codes()
        {
            // Three October lines under branch numbers R2010001 and R2010002, both beginning with
            // R201. Receipt 1 holds items of 12 and 5; receipt 2 holds one item of 12. One row is
            // expected: 2 receipts, amount 29, and an item rate of 3 lines over 2 receipts = 1.5.
            TestDb.Exec(@"DELETE FROM t_rm_saleflow WHERE flow_no IN ('R20100011110050001','R20100011110050002');
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, source_price, sale_money, oper_id, sale_man, oper_date)
  VALUES ('R20100011110050001', 1, 'R2010001', 'R200001', 'A', 1, 12, 12, 12, 'R201', 'R201', '2011-10-05 10:00:00'),
         ('R20100011110050001', 2, 'R2010001', 'R200002', 'A', 1, 5, 5, 5, 'R201', 'R201', '2011-10-05 10:00:00'),
         ('R20100011110050002', 1, 'R2010002', 'R200001', 'A', 1, 12, 12, 12, 'R201', 'R201', '2011-10-05 11:00:00');");
            // Turned on after the rows are written; the finally turns it off before deleting them.
            Setting("is_item_rate", "1");
            try
            {
                A_report_answers_the_rows_and_totals_of_the_seeded_sales("RptCustomerConsumeBranchAppService",
                    "{\"beginDate\":\"2011-10-01\",\"endDate\":\"2011-10-31\",\"branch_no\":\"R201\"" + Blank + "}", "rows=1; 0.pos_qty=2; 0.pos_amt=29; 0.item_rate=1.5");
            }
            finally
            {
                Setting("is_item_rate", "0");
                TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no IN ('R20100011110050001','R20100011110050002')");
            }
        }

        /// <summary>
        /// A receipt whose lines have two salesmen: the receipt's coupon payment is counted once in the POS
        /// margin reports.
        /// </summary>
        [Theory]
        [InlineData("RptProfitAnalysisPosSumNoGroupAppService")]
        [InlineData("RptProfitAnalysisPosSumAppService")]
        public void Pos_margin_counts_a_receipts_coupon_once(string service)
        {
            // November data: a second salesman R2S2, and a day summary of 2 sold for 24 at cost
            // 16. Two lines of one receipt, one per salesman, are 12 each, and one SHP payment of
            // 5 is made on that receipt. The deletes first make reruns start clean.
            TestDb.Exec(@"DELETE FROM t_im_flow WHERE voucher_no = 'R20100011111050001'; DELETE FROM t_rm_payflow WHERE flow_no = 'R20100011111050001';
DELETE FROM t_da_jxc_daysum WHERE branch_no = 'R201' AND oper_date = '2011-11-05'; DELETE FROM t_rm_saleman WHERE sale_id = 'R2S2';
INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no, sale_status) VALUES ('R2S2', N'七七二号营业员', 'R201', '0');
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, branch_clsno, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, cost_price, avg_cost_amt)
  VALUES ('R201', 'R200001', '2011-11-05', 'R2', 2, 24, 0, 0, 0, 8, 16);
INSERT INTO t_im_flow (branch_no, item_no, trans_no, voucher_no, sale_way, real_qty, sheet_amt, cost_price, price, sale_price, order_man, oper_id, oper_date, sale_date, memo, db_no)
  VALUES ('R201', 'R200001', 'PT', 'R20100011111050001', 'A', 1, 12, 8, 8, 12, 'R201', 'R201', '2011-11-05 10:00:00', '2011-11-05 10:00:00', NULL, '-'),
         ('R201', 'R200001', 'PT', 'R20100011111050001', 'A', 1, 12, 8, 8, 12, 'R2S2', 'R201', '2011-11-05 10:00:00', '2011-11-05 10:00:00', NULL, '-');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, sell_way, pay_amount, sale_amount, coin_no, coin_rate, oper_id, sale_man, oper_date, pay_flag)
  VALUES ('R20100011111050001', 1, 'R201', 'SHP', 'A', 5, 24, 'RMB', 1, 'R201', 'R201', '2011-11-05 10:00:00', '0');");
            try
            {
                // The coupon of 5 counts once, not once per salesman. Sale 24 less 5 gives
                // nolq_sale_amt 19, and 19 less cost 16 gives nolq_profit_Amt 3.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales(service,
                    "{\"beginDate\":\"2011-11-01\",\"endDate\":\"2011-11-30\",\"branch_no\":\"R201\"" + Blank + "}",
                    "rows=2; sum.sale_amt=24; sum.lq_amt=5; sum.nolq_sale_amt=19; sum.nolq_profit_Amt=3");
            }
            finally
            {
                TestDb.Exec(@"DELETE FROM t_im_flow WHERE voucher_no = 'R20100011111050001'; DELETE FROM t_rm_payflow WHERE flow_no = 'R20100011111050001';
DELETE FROM t_da_jxc_daysum WHERE branch_no = 'R201' AND oper_date = '2011-11-05'; DELETE FROM t_rm_saleman WHERE sale_id = 'R2S2'");
            }
        }

        /// <summary>
        /// With the stock amount setting on, the cost-based stock amount column of the item profit grids is shown
        /// to an operator with full rights and not to one without cost rights (R201 holds no price right).
        /// </summary>
        [Theory]
        [InlineData("RptProfitAnalysisItem")]
        [InlineData("RptProfitAnalysisItemNoGroup")]
        public void Item_profit_grid_shows_stock_amount_only_with_cost_rights(string grid)
        {
            // Replaces the grid's shared layout (empty operId) with a single item_no column,
            // passing the grid flag as @f.
            TestDb.Exec("DELETE FROM t_sys_grid_column_setting WHERE flag = @f AND operId = ''; INSERT INTO t_sys_grid_column_setting (flag, operId, field, title, width, orderIndex) VALUES (@f, '', 'item_no', N'商品编码', 80, 1)", "@f", grid);
            Setting("rptprofit_stockamt", "1");
            try
            {
                // Asks the grid's columns for one operator and returns their field names.
                Func<string, string[]> fields = oper =>
                {
                    string answer;
                    Assert.Equal(HttpStatusCode.OK, _web.Post("api/Application/GridCommonAppService/LoadGridColumns",
                        new JObject { ["gridFlag"] = grid, ["sheetType"] = "", ["operId"] = oper }.ToString(), out answer));
                    return JObject.Parse(answer)["result"].Select(c => (string)c["field"]).ToArray();
                };
                // Operator 1001 gets stock_amt added to the stored layout; R201 does not.
                Assert.Contains("stock_amt", fields("1001"));
                Assert.DoesNotContain("stock_amt", fields("R201"));
            }
            finally
            {
                // The setting is restored before the layout row is removed.
                Setting("rptprofit_stockamt", "0");
                TestDb.Exec("DELETE FROM t_sys_grid_column_setting WHERE flag = @f AND operId = ''", "@f", grid);
            }
        }

        /// <summary>
        /// Unlike March, April and July, this constant already carries its braces and the empty
        /// filters.
        /// </summary>
        private const string August = "{\"beginDate\":\"2011-08-01\",\"endDate\":\"2011-08-31\",\"branch_no\":\"R201\"" + Blank + "}";

        /// <summary>
        /// A brand of one class sold in August under two sale ways (购销 and a joint venture with no rate), each with
        /// stock of its own; the rows are written for the test and deleted after it.
        /// </summary>
        private static void TwoSaleWays(bool write)
        {
            // Always deletes first, so a call with false only clears the rows and a call with true
            // writes them fresh.
            TestDb.Exec(@"DELETE FROM t_da_jxc_daysum WHERE item_no IN ('R200011','R200012'); DELETE FROM t_im_branch_stock WHERE item_no IN ('R200011','R200012');
DELETE FROM t_bd_item_info WHERE item_no IN ('R200011','R200012'); DELETE FROM t_bd_item_brand WHERE item_brand = 'R2X';");
            if (!write) return;
            // Brand R2X has two items of class R20101: R200011 with flag A and R200012 with flag
            // C. Their stock is 10 at 5 = 50 and 5 at 6 = 30. The day rows are 2 sold for 20 at
            // cost 10, and 1 sold for 10 at cost 6, both with sup_ly_rate NULL.
            TestDb.Exec(@"INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('R2X', N'七七联营牌');
INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, item_brand, unit_no, price, sale_price, purchase_spec, main_supcust, combine_sta, sale_flag, status, item_sup_flag)
  VALUES ('R200011', N'七七购销品', 'R20101', 'R2X', N'个', 5, 10, 1, 'R2S01', '0', '0', '1', 'A'),
         ('R200012', N'七七联营品', 'R20101', 'R2X', N'个', 6, 10, 1, 'R2S01', '0', '0', '1', 'C');
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost, cost_amt) VALUES ('R201', 'R200011', 10, 5, 50), ('R201', 'R200012', 5, 6, 30);
INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, branch_clsno, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, cost_price, avg_cost_amt, item_sup_flag, sup_ly_rate)
  VALUES ('R201', 'R200011', '2011-08-05', 'R2', 2, 20, 0, 0, 0, 5, 10, 'A', NULL),
         ('R201', 'R200012', '2011-08-05', 'R2', 1, 10, 0, 0, 0, 6, 6, 'C', NULL);");
        }

        /// <summary>With the stock amount shown, each sale way row carries only its own stock, so the total counts it once.</summary>
        [Theory]
        [InlineData("RptProfitAnalysisBrandNoGroupAppService")]
        [InlineData("RptProfitAnalysisClassNoGroupAppService")]
        [InlineData("RptProfitAnalysisBrandAppService")]
        [InlineData("RptProfitAnalysisClassAppService")]
        public void Profit_analysis_counts_stock_once_over_sale_ways(string service)
        {
            // Rows are written before the setting is turned on; the finally undoes both in reverse
            // order.
            TwoSaleWays(true);
            Setting("rptprofit_stockamt", "1");
            try
            {
                // Row 0 is the 购销 way with its own stock of 50, and row 1 the other way with 30.
                // The total 80 = 50 + 30 counts each stock once.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales(service, August, "rows=2; 0.sale_way=购销; 0.stock_amt=50; 1.stock_amt=30; sum.stock_amt=80");
            }
            finally
            {
                Setting("rptprofit_stockamt", "0");
                TwoSaleWays(false);
            }
        }

        /// <summary>
        /// With the tax columns and the stock amount both switched on, the class total reports answer their totals,
        /// and the shares of profit are taken of the profit the rows show (the joint venture without rate has none).
        /// </summary>
        [Theory]
        [InlineData("RptProfitAnalysisTotalClassAppService")]
        [InlineData("RptProfitAnalysisTotalClassSumAppService")]
        [InlineData("RptProfitAnalysisTotalClassSumNoGroupAppService")]
        public void Class_total_profit_with_tax_and_stock_settings(string service)
        {
            TwoSaleWays(true);
            Setting("rptprofit_stockamt", "1");
            Setting("gross_profit_sale", "1");
            try
            {
                // Row 0 sells 20 at cost 10 for a profit of 10, which is all the shown profit, so
                // rate_profit is 1. Row 1 shows a profit of 0. The totals are so_amt 30 = 20 + 10
                // and a profit of 10.
                A_report_answers_the_rows_and_totals_of_the_seeded_sales(service, August,
                    "rows=2; 0.sale_way=购销; 0.avg_profit_amt=10; 0.rate_profit=1; 1.avg_profit_amt=0; sum.so_amt=30; sum.avg_profit_amt=10");
            }
            finally
            {
                // Settings are set back in reverse order, then the rows are cleared.
                Setting("gross_profit_sale", "0");
                Setting("rptprofit_stockamt", "0");
                TwoSaleWays(false);
            }
        }

        /// <summary>
        /// July body without braces, for QueryRows.
        /// </summary>
        private const string July = "\"beginDate\":\"2011-07-01\",\"endDate\":\"2011-07-31\",\"branch_no\":\"R201\"";

        /// <summary>The rows a report's Query answers for the conditions (a JSON object's body).</summary>
        private JArray QueryRows(string service, string conditions)
        {
            // Wraps a condition body in braces for Rows.
            return Rows(service, "{" + conditions + "}");
        }

        /// <summary>A card filter on the sales flow keeps only that card's lines: receipt 1 (biscuits and the gift candy).</summary>
        [Fact]
        public void Sale_flow_keeps_only_the_lines_of_the_filtered_card()
        {
            // Filters on card R2V001 on top of March and the empty filters.
            JArray rows = QueryRows("RptSaleFlowAppService", March + Blank + ",\"card_no\":\"R2V001\"");
            Assert.Equal(2, rows.Count);
            // Both lines must belong to the first receipt.
            Assert.All(rows, r => Assert.Equal("R20100011103050001", (string)r["flow_no"]));
        }

        /// <summary>An end date without a time part takes in the sales of that whole day (receipts of 2011-03-05 10:00 and 15:00).</summary>
        [Fact]
        public void Sale_flows_take_in_the_sales_of_the_end_day()
        {
            // A plain day in both dates. Each of the three flow reports must show that day's three
            // lines, and the service name is the failure message.
            string day = "\"beginDate\":\"2011-03-05\",\"endDate\":\"2011-03-05\",\"branch_no\":\"R201\"" + Blank;
            foreach (string service in new[] { "RptSaleFlowNoGrouptAppService", "RptSaleFlowAppService", "RptRecordSaleFlowAppService" })
                Assert.True(QueryRows(service, day).Count == 3, service);
        }

        /// <summary>The reception sales flow asked with an end date and no begin date.</summary>
        [Fact]
        public void Record_sale_flow_answers_without_a_begin_date()
        {
            // No beginDate key at all, only the end date and the store.
            JArray rows = QueryRows("RptRecordSaleFlowAppService", "\"endDate\":\"2011-03-31\",\"branch_no\":\"R201\"" + Blank);
            Assert.Equal(3, rows.Count);
        }

        /// <summary>The item sales per store asked with no condition at all still answers the seeded store's rows.</summary>
        [Fact]
        public void Item_sales_per_store_answer_without_conditions()
        {
            // An empty body gives "{}" as the conditions.
            JArray rows = QueryRows("RptSaleAnalysisItemBranchAppService", "");
            Assert.Contains(rows, r => (string)r["branch_no"] == "R201" && (string)r["item_no"] == "R200001");
        }

        /// <summary>An item with no tax rate sold for 50: no tax where no rate is shown, the shown 17% where one is.</summary>
        [Fact]
        public void Sales_analyses_split_no_tax_off_an_item_without_a_tax_rate()
        {
            // Item R2Q001 has a NULL sale_tax and is sold once for 50 in July. Deletes first so
            // reruns start clean.
            TestDb.Exec(@"
DELETE FROM t_bd_item_info WHERE item_no = 'R2Q001';
DELETE FROM t_rm_daysum WHERE item_no = 'R2Q001';
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, item_clsno, item_brand, unit_no, price, sale_price, purchase_spec, sale_tax, main_supcust, combine_sta, sale_flag, status)
  VALUES ('R2Q001', N'七七无税品', '77Q01', 'R20101', 'R2B', N'个', 30, 50, 1, NULL, 'R2S01', '0', '0', '1');
INSERT INTO t_rm_daysum (branch_no, item_no, item_brand, oper_date, sale_qty, sale_amt, ret_qty, ret_amt, giv_qty, giv_amt, dct_amount)
  VALUES ('R201', 'R2Q001', 'R2B', '2011-07-05', 1, 50, 0, 0, 0, 0, 0);");
            try
            {
                string m = July + Blank;
                // The big class row keeps all 50 untaxed, with a tax of 0.
                JArray rows = QueryRows("RptSaleAnalysisBigClassAppService", m);
                Assert.Equal(50m, (decimal)rows.Single()["not_tax_amt"]);
                Assert.Equal(0m, (decimal)rows.Single()["tax_amt"]);
                // The item report shows a rate of 0.17 and splits at it: 50 / 1.17 = 42.7350…,
                // which rounds to 42.735.
                rows = QueryRows("RptSaleAnalysisItemNoBranchAppService", m);
                Assert.Equal(0.17m, (decimal)rows.Single()["sale_tax"]);
                Assert.Equal(42.735m, Math.Round((decimal)rows.Single()["not_tax_amt"], 3));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_daysum WHERE item_no = 'R2Q001'; DELETE FROM t_bd_item_info WHERE item_no = 'R2Q001';");
            }
        }

        /// <summary>A class commission whose profit share (to sale_id) equals its commission (to sale_man): both count.</summary>
        [Fact]
        public void Salesman_commission_sum_counts_two_equal_shares_twice()
        {
            // A July deduction flow of type '2' with profit_amt 5 and deduct_amt 5, both credited
            // to R201.
            TestDb.Exec(@"
DELETE FROM t_da_saleman_deduct_flow WHERE flow_no = 'R2Q0711';
INSERT INTO t_da_saleman_deduct_flow (branch_no, sale_id, sale_man, item_no, flow_no, oper_date, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, cost_price, profit_amt, deduct_type, deduct_qty, deduct_amt)
  VALUES ('R201', 'R201', 'R201', 'R200001', 'R2Q0711', '2011-07-05 10:00:00', 1, 12, 0, 0, 0, 8, 5, '2', 1, 5);");
            try
            {
                // Filters on salesman R201; cls_dpfm_amt 10 is 5 + 5.
                JArray rows = QueryRows("RptSaleManPercentageSaleSumAppService", July + Blank + ",\"sale_man\":\"R201\"");
                Assert.Equal(10m, (decimal)rows.Single()["cls_dpfm_amt"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_da_saleman_deduct_flow WHERE flow_no = 'R2Q0711'");
            }
        }

        /// <summary>An approved cutting sheet whose item weighs nothing before and after: the cutting reports still answer.</summary>
        [Fact]
        public void Cutting_reports_answer_an_item_of_no_weight()
        {
            // An approved July cutting sheet (trans_no XQ) with one line whose quantities are 0.
            TestDb.Exec(@"
DELETE FROM t_im_sheet_detail WHERE sheet_no = 'R2XQ0711';
DELETE FROM t_im_sheet_master WHERE sheet_no = 'R2XQ0711';
INSERT INTO t_im_sheet_master (sheet_no, trans_no, branch_no, approve_flag, oper_id, oper_date) VALUES ('R2XQ0711', 'XQ', 'R201', '1', 'R201', '2011-07-05 08:00:00');
INSERT INTO t_im_sheet_detail (sheet_no, item_no, db_no, real_qty, order_qty, row_id) VALUES ('R2XQ0711', 'R200002', '-', 0, 0, 1);");
            try
            {
                string m = July + Blank;
                // The weight comes back as 0, and the rate comes back as 0 rather than failing.
                Assert.Equal(0m, (decimal)QueryRows("RptXianqieAppService", m).Single()["old_weight"]);
                Assert.Equal(0m, (decimal)QueryRows("RptXianqieClsAppService", m).Single()["zh_rate"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_im_sheet_detail WHERE sheet_no = 'R2XQ0711'; DELETE FROM t_im_sheet_master WHERE sheet_no = 'R2XQ0711';");
            }
        }

        /// <summary>
        /// A day paid 30 by stored-value card (no memo) and 20 by BD: the card is no actual receipt, and BD shows in its own
        /// column only, not again among the other payments.
        /// </summary>
        [Fact]
        public void Daily_payment_reports_count_card_and_BD_payments_once()
        {
            // Checks for existing SAV and BD payment ways, so only the missing ones are added, and
            // only those are removed in the finally.
            bool addSav = Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM t_bd_payment_info WHERE pay_way = 'SAV'")) == 0;
            bool addBd = Convert.ToInt32(TestDb.Scalar("SELECT COUNT(*) FROM t_bd_payment_info WHERE pay_way = 'BD'")) == 0;
            if (addSav) TestDb.Exec("INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag, rate, pay_memo, jk_flag, jf_flag) VALUES ('SAV', N'储值卡', '0', 1, N'系统默认', '0', '0')");
            if (addBd) TestDb.Exec("INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag, rate, pay_memo, jk_flag, jf_flag) VALUES ('BD', N'百度', '0', 1, N'系统默认', '0', '0')");
            // One July receipt paid 30 by SAV with no memo and 20 by BD, both on card R2V001.
            TestDb.Exec(@"
DELETE FROM t_rm_payflow WHERE flow_no = 'R2Q00011107050001';
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, sell_way, pay_amount, sale_amount, coin_no, coin_rate, oper_id, sale_man, oper_date, card_id, card_no, pay_flag, memo)
  VALUES ('R2Q00011107050001', 1, 'R201', 'SAV', 'A', 30, 30, 'RMB', 1, 'R201', 'R201', '2011-07-05 10:00:00', 'R2V001', 'R2V001', '0', NULL),
         ('R2Q00011107050001', 2, 'R201', 'BD', 'A', 20, 20, 'RMB', 1, 'R201', 'R201', '2011-07-05 10:00:00', 'R2V001', 'R2V001', '0', NULL);");
            try
            {
                string m = July + Blank;
                // The cashier total is 50 = 30 + 20 paid; actual receipts are 20, which is 50 less
                // the card's 30.
                JToken casher = QueryRows("RptSaleDailyCasherAppService", m).Single();
                Assert.Equal(50m, (decimal)casher["sum_pay_RMB"]);
                Assert.Equal(20m, (decimal)casher["sum_pay_sj"]);
                // The day report shows BD's 20 in its own column, 0 under other payments, and 20
                // as actual receipts.
                JToken day = QueryRows("RptSaleDailyDateAppService", m).Single();
                Assert.Equal(20m, (decimal)day["sale_bd"]);
                Assert.Equal(0m, (decimal)day["other_payway"]);
                Assert.Equal(20m, (decimal)day["sum_pay_sj"]);
                Assert.Equal(20m, (decimal)QueryRows("RptSaleDailyBranchAppService", m).Single()["sum_pay_sj"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_payflow WHERE flow_no = 'R2Q00011107050001'");
                if (addSav) TestDb.Exec("DELETE FROM t_bd_payment_info WHERE pay_way = 'SAV'");
                if (addBd) TestDb.Exec("DELETE FROM t_bd_payment_info WHERE pay_way = 'BD'");
            }
        }

        /// <summary>With the gross-profit layout on, the salesman commission sum splits the commission as without it: sale_rate (5%) of 1.2 to the first salesman.</summary>
        [Fact]
        public void Salesman_commission_rate_sum_splits_alike_in_the_profit_layout()
        {
            // Value before the test. It is null when the row is absent and DBNull when its value
            // is null; only another value is written back.
            object before = TestDb.Scalar("SELECT sys_var_value FROM t_sys_system WHERE sys_var_id = 'rpt_saleman_profit'");
            // Replaces any existing row with the value '1'.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'rpt_saleman_profit'; INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('rpt_saleman_profit', N'营业员毛利', '1');");
            try
            {
                // dpfm_amt1 0.06 is 5% of 1.2, and dpfm_amt2 1.14 is 1.2 less 0.06.
                JToken row = QueryRows("RptSaleManRateSumAppService", March + Blank).Single();
                Assert.Equal(1.2m, (decimal)row["dpfm_amt"]);
                Assert.Equal(0.06m, (decimal)row["dpfm_amt1"]);
                Assert.Equal(1.14m, (decimal)row["dpfm_amt2"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'rpt_saleman_profit'");
                if (before != null && before != DBNull.Value)
                    TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_name, sys_var_value) VALUES ('rpt_saleman_profit', N'营业员毛利', @v)", "@v", before);
            }
        }

        /// <summary>The class share report filtered to class R2 leaves out a March sale of an item of another class, in its rows and its total.</summary>
        [Fact]
        public void Class_share_report_leaves_out_the_sales_of_a_filtered_out_class()
        {
            // Item R2Q002 of class Q90101, sold once for 30 in March. Deletes first so reruns
            // start clean.
            TestDb.Exec(@"
DELETE FROM t_bd_item_info WHERE item_no = 'R2Q002';
DELETE FROM t_rm_daysum WHERE item_no = 'R2Q002';
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, item_clsno, item_brand, unit_no, price, sale_price, purchase_spec, sale_tax, main_supcust, combine_sta, sale_flag, status)
  VALUES ('R2Q002', N'七七他类品', '77Q02', 'Q90101', 'R2B', N'个', 20, 30, 1, 0.2, 'R2S01', '0', '0', '1');
INSERT INTO t_rm_daysum (branch_no, item_no, item_brand, oper_date, sale_qty, sale_amt, ret_qty, ret_amt, giv_qty, giv_amt, dct_amount)
  VALUES ('R201', 'R2Q002', 'R2B', '2011-03-07', 1, 30, 0, 0, 0, 0, 0);");
            try
            {
                // Class filter R2 on March without Blank. The other class's sale must show neither
                // as a row nor in the share.
                JArray rows = QueryRows("RptSaleAnalysisBigClassTotalAppService", March + ",\"item_clsno\":\"R2\"");
                Assert.Equal("R2", (string)rows.Single()["item_clsno"]);
                Assert.Equal(0.6667m, Math.Round((decimal)rows.Single()["amt_rate"], 4)); // 24 net of the class's 36 sold
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_daysum WHERE item_no = 'R2Q002'; DELETE FROM t_bd_item_info WHERE item_no = 'R2Q002';");
            }
        }

        /// <summary>The salesman bill summary asked with no condition counts only the stored-value top-up (100) as a top-up.</summary>
        [Fact]
        public void Salesman_bill_summary_without_conditions_counts_only_top_ups()
        {
            // Empty conditions; the row of salesman R201 must show 100.
            JArray rows = QueryRows("RptSaleManBillSumAppService", "");
            Assert.Equal(100m, (decimal)rows.Single(r => (string)r["sale_man"] == "R201")["sum_cz_amt"]);
        }

        /// <summary>
        /// Builds one MemberData row and puts braces around the condition body.
        /// </summary>
        private static object[] R(string service, string conditions, string expected)
        {
            return new object[] { service, "{" + conditions + "}", expected };
        }

        /// <summary>
        /// Other tests also call this with their own conditions and expectations.
        /// </summary>
        [Theory]
        [MemberData(nameof(Reports))]
        public void A_report_answers_the_rows_and_totals_of_the_seeded_sales(string service, string conditions, string expected)
        {
            // Login and scope fields shared by both calls. Paging fields are added only after the
            // sum call.
            var args = new JObject
            {
                ["conditions"] = JObject.Parse(conditions),
                ["currentOperId"] = "1001",
                ["currentBranchNo"] = "0000",
                ["currentBranchTradeType"] = "0",
                ["isAreaLogin"] = false,
                ["currentAreaNo"] = ""
            };
            // The sum answer carries "total" and a totals row under "row".
            JObject sumAnswer = Call(service, "CreateReportSum", args);
            // First page of up to 100 rows, ascending, with no sort column.
            args["beginPosition"] = 1;
            args["endPosition"] = 100;
            args["sort"] = null;
            args["asc"] = true;
            args["time"] = null;
            JArray rows = (JArray)Call(service, "Query", args)["result"];
            var sum = (JObject)sumAnswer["result"];

            // Each expectation splits at its first '=', e.g. "0.sale_amt=36" gives key 0.sale_amt
            // and want 36. "rows" and "total" compare counts, "sum.x" reads the totals row, and
            // "i.field" reads a field of row i.
            foreach (string part in expected.Split(';').Select(p => p.Trim()))
            {
                int eq = part.IndexOf('=');
                string key = part.Substring(0, eq), want = part.Substring(eq + 1);
                // rows.Count is a plain int, which Same wraps in a JValue.
                if (key == "rows") Same(want, rows.Count, service + " rows");
                else if (key == "total") Same(want, sum["total"], service + " total");
                else if (key.StartsWith("sum.")) Same(want, sum["row"][key.Substring(4)], service + " " + key);
                else
                {
                    // Splits at the first dot: "0.sale_amt" gives row 0 and field sale_amt.
                    int dot = key.IndexOf('.');
                    Same(want, rows[int.Parse(key.Substring(0, dot))][key.Substring(dot + 1)], service + " " + key);
                }
            }

            // A grouped report pages the same rows with a subtotal row (level 1) after each group.
            args.Remove("beginPosition");
            args.Remove("endPosition");
            // mapping set to null, with pageIndex and pageSize, asks for the grouped form instead
            // of positions.
            args["mapping"] = null;
            args["pageIndex"] = 1;
            args["pageSize"] = 100;
            string answer;
            // A non-OK answer skips the grouped check; only a report that answers is checked.
            if (_web.Post("api/Rtm/" + service + "/Query", args.ToString(), out answer) == HttpStatusCode.OK)
            {
                JArray grouped = (JArray)JObject.Parse(answer)["result"];
                // Rows whose level is missing or not 1 count as data rows and must match the flat
                // page. (int?) gives null for a row without a level.
                Assert.Equal(rows.Count, grouped.Count(r => (int?)r["level"] != 1));
                // A non-empty page needs at least one subtotal row.
                Assert.True(rows.Count == 0 || grouped.Any(r => (int?)r["level"] == 1), service + " has no subtotal row");
            }
        }

        /// <summary>
        /// Same route and status check as in the archive tests.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/Rtm/" + service + "/" + method, args.ToString(), out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        private static void Same(string want, object got, string what)
        {
            // got may be a JToken from an answer or a plain value such as a count.
            JToken token = got as JToken ?? new JValue(got);
            // Dates are compared as text in yyyy-MM-dd HH:mm:ss form. Other values go through
            // invariant conversion, so decimals use a dot.
            string text = token.Type == JTokenType.Date
                ? ((DateTime)token).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                : Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
            decimal a;
            // A numeric token with a numeric expectation compares by value, equal to 6 decimals,
            // so "0.5000" matches 0.5 and "1" matches 1.0. Every other case compares the text
            // exactly.
            if ((token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                && decimal.TryParse(want, NumberStyles.Number, CultureInfo.InvariantCulture, out a))
                Assert.True(Math.Round(a - token.Value<decimal>(), 6) == 0, what + ": expected " + want + ", got " + text);
            else
                Assert.True(want == text, what + ": expected " + want + ", got " + text);
        }
    }
}
