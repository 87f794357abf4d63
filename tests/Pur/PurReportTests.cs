using System.Collections.Generic;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Pur
{
    /// <summary>
    /// The purchasing, referral-commission and pricing reports, run as the screens run them: the totals
    /// (CreateReportSum) and the first page (Query) of each report over PurData, filtered to its days and store,
    /// as the administrator at the head office. One case per report: the number of rows and, where the report
    /// totals, one total its query computes from the data.
    /// </summary>
    [Collection("web")]
    public class PurReportTests : System.IDisposable
    {
        private const string Conditions = "{\"beginDate\":\"2019-04-01\",\"endDate\":\"2019-04-02\",\"branch_no\":\"PU\",\"status\":\"\",\"resourceFrom\":\"news\"}";

        private readonly WebHostFixture _web;

        public PurReportTests(WebHostFixture web)
        {
            _web = web;
            PurData.Make();
        }

        public void Dispose()
        {
            PurData.Remove();
        }

        public static IEnumerable<object[]> Reports()
        {
            // approved purchase 90 less return 10 at the purchase price
            yield return R("Pur", "RptPurchaseItemQueryItemAppService", 2, "sub_amt", 80);
            yield return R("Pur", "RptPurchaseItemQueryBigClassAppService", 1, "sub_amt", 80);
            yield return R("Pur", "RptPurchaseItemQueryBranchAppService", 1, "sub_amt", 80);
            yield return R("Pur", "RptPurchaseItemQueryBrandAppService", 1, "sub_amt", 80);
            yield return R("Pur", "RptPurchaseItemQueryClassAppService", 1, "sub_amt", 80);
            yield return R("Pur", "RptPurchaseDayQueryItemAppService", 2, "sub_amt", 80);
            yield return R("Pur", "RptPurchaseROItemQuerySupplyAppService", 1, "return_amt", -10);
            yield return R("Pur", "RptHistoricalPriceAppService", 2, null, 0);
            // the order: 10 ordered at 5, 8 come; overdue, so awaiting approval
            yield return R("Pur", "RptArrivalRateAppService", 1, "order_amt", 50);
            yield return R("Pur", "RptArrivalRateBrandAppService", 1, "order_amt", 50);
            yield return R("Pur", "PurValideAppService", 1, null, 0);
            // the referral commission
            yield return R("Pur", "RptVipFenxiaoTichengQueryTichengAppService", 1, "deduct_amt", 1.6m);
            yield return R("Pur", "RptVipFenxiaoTichengQueryBrandTichengAppService", 1, "deduct_amt", 1.6m);
            yield return R("Pur", "RptVipFenxiaoTichengQueryClsTichengAppService", 1, "deduct_amt", 1.6m);
            yield return R("Pur", "RptVipFenxiaoTichengQueryItemTichengAppService", 1, "deduct_amt", 1.6m);
            yield return R("Pur", "RptVipFenxiaoTichengQueryItemTichengDetailAppService", 1, "deduct_amt", 1.6m);
            // the gift certificates and the payment by one
            yield return R("Prc", "CustRptGiftPayAppService", 1, "pay_amount", 20);
            yield return R("Prc", "RptGiftCertificateQueryAllAppService", 2, "gift_money", 50);
            yield return R("Prc", "RptGiftCertificateQueryByNumAppService", 1, "gift_money", 20);
            yield return R("Prc", "RptGiftCertificateQueryVipAppService", 2, "gift_money", 50);
            // the promotion sheet and plan, and what sold under them (3 for 20 and 1 given away)
            yield return R("Prc", "RptDMSheetSaleAppService", 1, "sale_qty", 4);
            yield return R("Prc", "RptPromotionPlanQueryAppService", 1, null, 0);
            yield return R("Prc", "RptPromotionPlanBranchQueryAppService", 1, null, 0);
            yield return R("Prc", "RptPromotionSumQuerySummaryAppService", 1, "send_amt", 8);
            // the direct-delivery markup
            yield return R("Prc", "RptPDeliveryQueryAppService", 1, "sheet_amt", 30);
            yield return R("Prc", "RptPDeliveryQuerySumAppService", 1, "scheme_settle_amt", 25);
        }

        private static object[] R(string module, string service, int rows, string field, decimal value)
        {
            return new object[] { module, service, rows, field, value };
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void ReportTotalsAndPageCountItsRows(string module, string service, int rows, string field, decimal value)
        {
            const string who = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null";
            JObject sum = (JObject)Call(module, service, "CreateReportSum", "{\"conditions\":" + Conditions + who + "}");
            Assert.Equal(rows, (int)sum["total"]);
            if (field != null) Assert.Equal(value, (decimal)sum["row"][field]);
            JToken page = Call(module, service, "Query", "{\"beginPosition\":1,\"endPosition\":50,\"sort\":null,\"asc\":true,\"conditions\":" + Conditions
                + who + ",\"time\":\"" + (string)sum["time"] + "\"}");
            Assert.Equal(rows, page.Count());
        }

        /// <summary>The promotion sheet's sales are those of its days (1 to 30 April): a sale of its item in March is not counted.</summary>
        [Fact]
        public void PromotionSheetSaleCountsTheSalesOfItsDaysOnly()
        {
            TestDb.Exec(@"INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, oper_date, oper_id, sale_price, sale_qnty, sale_money, source_price, sell_way)
VALUES ('PUF9', 1, 'PU01', 'PUI1', '2019-03-15 10:00:00', '1001', 8, 5, 40, 8, 'A');");
            JObject sum = (JObject)Call("Prc", "RptDMSheetSaleAppService", "CreateReportSum", "{\"conditions\":" + Conditions
                + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":null}");
            Assert.Equal(4m, (decimal)sum["row"]["sale_qty"]);
            Assert.Equal(20m, (decimal)sum["row"]["sale_amt"]);
        }

        /// <summary>The purchase approval list is offered to the operators whose roles grant its menu (2201) only.</summary>
        [Fact]
        public void PurchaseApprovalListNeedsThePurchaseMenu()
        {
            TestDb.Exec(@"DELETE FROM t_sys_menu WHERE menu_id = '2201'; DELETE FROM t_sys_role_grant WHERE role_id = 'PUR1'; DELETE FROM t_sys_oper_roles WHERE oper_id IN ('PUO1', 'PUO2');
INSERT INTO t_sys_menu (menu_id, menu_name, branch_flag, menu_order) VALUES ('2201', N'采购订单', '1111', 1);
INSERT INTO t_sys_role_grant (role_id, menu_id, grant0) VALUES ('PUR1', '2201', '1');
INSERT INTO t_sys_oper_roles (oper_id, role_id) VALUES ('PUO1', 'PUR1');");
            try
            {
                Assert.True((bool)Call("Pur", "PurValideAppService", "HasPoGrant", "{\"operId\":\"PUO1\",\"tradeType\":\"0\"}"));
                Assert.False((bool)Call("Pur", "PurValideAppService", "HasPoGrant", "{\"operId\":\"PUO2\",\"tradeType\":\"0\"}"));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_menu WHERE menu_id = '2201'; DELETE FROM t_sys_role_grant WHERE role_id = 'PUR1'; DELETE FROM t_sys_oper_roles WHERE oper_id = 'PUO1';");
            }
        }

        private JToken Call(string module, string service, string method, string json)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/" + module + "/" + service + "/" + method, json, out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer)["result"];
        }
    }
}
