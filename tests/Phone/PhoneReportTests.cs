// The phone reports through the program's handler (api/Phone/<Service>/Query), each on rows of one store
// (P901) that the fixture makes: one item sold today, one lying in stock, a member, a salesman, targets and
// sheets. Each case gives the report's conditions and the rows its query computes from those rows.
using System;
using System.Collections.Generic;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Phone
{
    /// <summary>
    /// A class fixture that writes the rows of store P901 once for all PhoneReportTests cases. Each
    /// Row call names a table and gives the column values of one row. Dates are taken relative to
    /// ReportData.Today, so the cases stay on the current day and month.
    /// </summary>
    public class PhoneReportRows : ReportData
    {
        public PhoneReportRows()
        {
            // today feeds the date-only columns, now the time-stamped flows, and month (yyyy-MM)
            // the targets and month sales.
            DateTime today = Today, now = DateTime.Now;
            string month = today.ToString("yyyy-MM");
            // Area P9 holds store P901 (trade type "0") and warehouse P90101 (trade type "5"). The
            // stock rows below sit at the warehouse, while sales sit at the store.
            Row("t_bd_branch_area", new { branch_clsno = "P9", branch_clsname = "P9区" });
            Row("t_bd_branch_info", new { branch_no = "P901", branch_name = "P9门店", branch_clsno = "P9", trade_type = "0", branch_header = "0000" });
            Row("t_bd_branch_info", new { branch_no = "P90101", branch_name = "P9仓", branch_clsno = "P9", trade_type = "5", branch_header = "0000" });
            Row("t_bd_item_cls", new { item_clsno = "P9", item_clsname = "P9大类" });
            Row("t_bd_item_cls", new { item_clsno = "P901", item_clsname = "P9小类" });
            Row("t_bd_item_brand", new { item_brand = "P9", item_brandname = "P9品牌" });
            Row("t_bd_supcust_info", new { supcust_no = "P9SP", sup_name = "P9供应商", supcust_flag = "S" });
            // Item P9I1 costs 6 and sells at 10. Item P9I2 below costs 4 and sells at 8. Both
            // share class P901, brand P9 and supplier P9SP, and both were built 100 days ago.
            Row("t_bd_item_info", new { item_no = "P9I1", item_stock = "1", item_subno = "P9S1", item_name = "P9商品一", item_rem = "P9SPY", item_clsno = "P901", item_brand = "P9", main_supcust = "P9SP", price = 6m, sale_price = 10m, unit_no = "个", combine_sta = "0", status = "1", sale_flag = "0", build_date = today.AddDays(-100) });
            Row("t_bd_item_info", new { item_no = "P9I2", item_stock = "1", item_subno = "P9S2", item_name = "P9商品二", item_rem = "P9SPE", item_clsno = "P901", item_brand = "P9", main_supcust = "P9SP", price = 4m, sale_price = 8m, unit_no = "个", combine_sta = "0", status = "1", sale_flag = "0", build_date = today.AddDays(-100) });
            Row("t_pc_branch_price", new { branch_no = "P901", item_no = "P9I1", sale_flag = "0", sale_price = 10m, last_pmdate = today.AddDays(-60) });
            Row("t_pc_branch_price", new { branch_no = "P901", item_no = "P9I2", sale_flag = "0", sale_price = 8m, last_pmdate = today.AddDays(-60) });
            // Warehouse stock of P9I1 is 200 at cost 6 (1200). Stock of P9I2 is 7 at cost 4 (28).
            // P9I2 has no day-sum rows, which is what the unsold-stock cases list.
            Row("t_im_branch_stock", new { branch_no = "P90101", item_no = "P9I1", stock_qty = 200m, avg_cost = 6m, cost_amt = 1200m });
            Row("t_im_branch_stock", new { branch_no = "P90101", item_no = "P9I2", stock_qty = 7m, avg_cost = 4m, cost_amt = 28m });
            // A minimum of 250 lies above the 200 in stock, so P9I1 is the row expected with the
            // flag 低于下限.
            Row("t_im_stock_target", new { branch_no = "P90101", item_no = "P9I1", min_qty = 250m, max_qty = 400m });
            // Today P9I1 sold 3 for 30, with cost 18 and profit 12 (profit rate 12 / 30 = 0.4).
            // Yesterday it sold 2 for 20, which is the base of the day report's growth rate.
            Row("t_da_jxc_daysum", new { branch_no = "P901", item_no = "P9I1", oper_date = today.ToString("yyyy-MM-dd"), pos_qty = 3m, pos_amt = 30m, pos_ret_qty = 0m, pos_ret_amt = 0m, pos_send_qty = 0m, so_qty = 0m, so_amt = 0m, pi_qty = 0m, avg_cost_amt = 18m, avg_profit_amt = 12m, cost_price = 6m, kb_amt2 = 0m });
            Row("t_da_jxc_daysum", new { branch_no = "P901", item_no = "P9I1", oper_date = today.AddDays(-1).ToString("yyyy-MM-dd"), pos_qty = 2m, pos_amt = 20m, pos_ret_qty = 0m, pos_ret_amt = 0m, pos_send_qty = 0m, so_qty = 0m, so_amt = 0m, pi_qty = 0m, avg_cost_amt = 12m, avg_profit_amt = 8m, cost_price = 6m, kb_amt2 = 0m });
            Row("t_rm_daysum", new { branch_no = "P901", item_no = "P9I1", oper_date = today.ToString("yyyy-MM-dd"), sale_qty = 3m, sale_amt = 30m, ret_qty = 0m, ret_amt = 0m, giv_qty = 0m });
            // Salesman P9SM of store P901. Today's salesman day sum gives him 2 units for 20.
            Row("t_rm_saleman", new { sale_id = "P9SM", sale_name = "P9营业员", branch_no = "P901", sale_status = "0" });
            Row("t_da_saleman_daysum", new { sale_id = "P9SM", branch_no = "P901", item_no = "P9I1", oper_date = today.ToString("yyyy-MM-dd"), pos_qty = 2m, pos_amt = 20m, pos_ret_qty = 0m, pos_ret_amt = 0m, pos_send_qty = 0m, cost_price = 6m });
            // Operator P9OP of store P901 is the cashier of the sale flow and the order_man of the
            // RI movement.
            Row("t_sys_operator", new { oper_id = "P9OP", oper_name = "P9操作员", branch_no = "P901" });
            Row("t_rm_vip_type", new { type_id = "P9", type_name = "P9卡" });
            // Card P9V1 has acc_num 50 and dec_num 10. The member query expects acc_num 40, which
            // is 50 − 10.
            Row("t_rm_vip_info", new { card_id = "P9V1", card_no = "P9C1", vip_name = "P9会员", mobile = "13900000009", vip_tel = "", branch_no = "P901", card_type = "P9", card_status = "0", residual_amt = 100m, acc_num = 50m, dec_num = 10m, sale_id = "P9SM", oper_date = today, birthday = today.AddYears(-30) });
            // One points entry of 15, of the type 消费积分, dated now.
            Row("t_rm_vip_acclist", new { card_id = "P9V1", card_no = "P9C1", branch_no = "P901", ope_date = now, acc_num = 15m, db_flag = 1, oper_type = "1", oper_des = "消费积分" });
            // A charge of 50 (db_flag 1, oper_type "4") and, a minute earlier, a use of 20
            // (db_flag -1, oper_type "5"). The charge and use report expects 50, 20 and amt_per 20
            // / 50 = 0.4.
            Row("t_rm_vip_savelist", new { flow_no = "P9SV1", card_id = "P9V1", branch_no = "P901", ope_date = now, consum_amt = 50m, oper_type = "4", db_flag = 1, oper_des = "储值卡充值", memo = "" });
            Row("t_rm_vip_savelist", new { flow_no = "P9SV2", card_id = "P9V1", branch_no = "P901", ope_date = now.AddMinutes(-1), consum_amt = 20m, oper_type = "5", db_flag = -1, oper_des = "储值卡消费", memo = "" });
            Row("t_bd_base_code", new { code_id = "P9T", type_no = "JC", code_name = "P9计次类" });
            Row("t_rm_vip_storedinfo", new { server_no = "P9SRV", server_id = "P9T", server_name = "P9项目", stored_flag = "0", branch_no = "P901" });
            // Counted-service sheet with ret_amt 60, which is today's jc_amt 60.
            Row("t_rm_vip_stored", new { sheet_no = "P9JC1", cust_no = "P9C1", cust_name = "P9会员", tel_no = "13900000009", card_id = "P9V1", server_no = "P9SRV", server_type_code = "P9T", ret_num = 5m, tot_num = 6m, ret_amt = 60m, valid_date = today.AddDays(30), approve_flag = "1", branch_no = "P901", oper_date = now, sale_man = "P9SM" });
            // Conversion sheet of 80, which is today's xmcz_amt 80.
            Row("t_rm_tend_vip_conver_master", new { sheet_no = "P9TV1", branch_no = "P901", sheet_amt = 80m, oper_date = now });
            // 25 × 2 = 50 matches today's qb_amt of 50.
            Row("t_vip_certbags_flow", new { flow_no = "P9CB1", branch_no = "P901", card_id = "P9V1", certbags_price = 25m, sale_num = 2m, oper_date = now });
            Row("t_rm_giftcert_baseinfo", new { cert_code = "P9CERT", cert_amt = 20m, cert_type = "0", validity_type = "1", limit_sendbranch = "0" });
            // Voucher P9G1 worth 20 with status "1", valid from yesterday to 30 days ahead. It is
            // the one voucher counted for the member and the one found by the voucher lookup.
            Row("t_rm_gift_certificate", new { giftcert_no = "P9G1", cert_code = "P9CERT", card_id = "P9V1", gift_type = "0", gift_money = 20m, status = "1", controlflag = "1", begin_date = today.AddDays(-1), end_date = today.AddDays(30) });
            // The member sale P9F1: 3 of P9I1 at 10 = 30, cashier P9OP, salesman P9SM, paid 30 in
            // pay way P9R.
            Row("t_rm_saleflow", new { flow_no = "P9F1", flow_id = 1m, branch_no = "P901", item_no = "P9I1", card_id = "P9V1", sale_qnty = 3m, sale_money = 30m, sale_price = 10m, source_price = 12m, cost_price = 6m, sell_way = "A", oper_date = now, oper_id = "P9OP", sale_man = "P9SM" });
            Row("t_rm_payflow", new { flow_no = "P9F1", flow_id = 1m, branch_no = "P901", card_id = "P9V1", pay_way = "P9R", pay_amount = 30m, sale_amount = 30m, sell_way = "A", oper_date = now, oper_id = "P9OP" });
            Row("t_bd_payment_info", new { pay_way = "P9R", pay_name = "P9现金", pay_flag = "0", rate = 1m });
            // This month's targets: area P9 (plan_type "1") 1000, operator P9OP (plan_type "4")
            // 500, salesman P9SM (plan_type "3") 400.
            Row("t_da_sale_target", new { code_id = "P9", year_month = month, time_type = "0", plan_type = "1", sale_amt = 1000m, profit_amt = 300m });
            Row("t_da_sale_target", new { code_id = "P9OP", year_month = month, time_type = "0", plan_type = "4", sale_amt = 500m, profit_amt = 100m });
            Row("t_da_sale_target", new { code_id = "P9SM", year_month = month, time_type = "0", plan_type = "3", sale_amt = 400m, profit_amt = 80m });
            // Month sales of 250 for area P9 and 100 for salesman P9SM. The salesman report
            // expects target_per 100 / 400 = 0.25 and un_sale_amt 400 − 100 = 300.
            Row("t_rm_month_sale", new { code = "P9", code_type = "0", oper_date = month, sale_amt = 250m });
            Row("t_rm_month_sale", new { code = "P9SM", code_type = "3", oper_date = month, sale_amt = 100m });
            // The RI movement of 40 is booked to P9OP. The operator plan reports expect sale 40
            // and finish_rate 40 / 500 = 8%.
            Row("t_im_flow", new { order_man = "P9OP", trans_no = "RI", db_no = "-", sheet_amt = 40m, profit_amt = 9m, branch_no = "P901", item_no = "P9I1", oper_date = today });
            Row("t_im_flow", new { order_man = "P9SM", trans_no = "PT", sale_way = "A", db_no = "+", sheet_amt = 30m, profit_amt = 12m, branch_no = "P901", item_no = "P9I1", oper_date = today });
            // Approved JO sheet: 2 of P9I1 at 6, which the loss report shows as real_qty 2 and
            // sub_amt 12.
            Row("t_im_sheet_master", new { sheet_no = "P9JO1", trans_no = "JO", db_no = "-", branch_no = "P901", approve_flag = "1", work_date = today, oper_date = now });
            Row("t_im_sheet_detail", new { sheet_no = "P9JO1", item_no = "P9I1", real_qty = 2m, valid_price = 6m });
            // Approved DY request: 6 at 6, which the goods-request sum shows as real_amt 36.
            Row("t_pm_sheet_master", new { sheet_no = "P9DY1", trans_no = "DY", branch_no = "P901", approve_flag = "1", order_status = "0", valid_date = today.AddDays(3), work_date = today, oper_date = now });
            Row("t_pm_sheet_detail", new { sheet_no = "P9DY1", item_no = "P9I1", real_qty = 6m, valid_price = 6m });
            // Approved wholesale SO sheet: 4 at 9 = 36, the item_number and item_amount of the
            // wholesale cases.
            Row("t_wm_sheet_master", new { sheet_no = "P9SO1", trans_no = "SO", branch_no = "P901", approve_flag = "1", oper_date = now });
            Row("t_wm_sheet_detail_origin", new { sheet_no = "P9SO1", flow_id = 1m, item_no = "P9I1", real_qty = 4m, valid_price = 9m, send_qty = 0m });
        }
    }

    /// <summary>
    /// Shares the "web" host, and every case reads the rows PhoneReportRows wrote once for the
    /// class.
    /// </summary>
    [Collection("web")]
    public class PhoneReportTests : IClassFixture<PhoneReportRows>
    {
        private readonly WebHostFixture _web;

        /// <summary>
        /// The fixture is taken only so xUnit writes the rows before the first case; it is not
        /// kept.
        /// </summary>
        public PhoneReportTests(WebHostFixture web, PhoneReportRows rows) { _web = web; }

        /// <summary>
        /// A date string the given number of days from ReportData.Today, in the yyyy-MM-dd form the
        /// conditions use.
        /// </summary>
        private static string Day(int days) { return ReportData.Today.AddDays(days).ToString("yyyy-MM-dd"); }

        /// <summary>
        /// Each case is a service path under api/, its conditions JSON, and the rows expected in
        /// the answer. ReportData.Matches decides how far the answer must agree with those rows.
        /// </summary>
        public static IEnumerable<object[]> Cases()
        {
            // period is a fragment without braces: a one-day range of today at store P901. Cases
            // wrap it in braces and may append more keys.
            string month = ReportData.Today.ToString("yyyy-MM"), today = Day(0);
            string period = "\"beginDate\":\"" + today + "\",\"endDate\":\"" + today + "\",\"branch_no\":\"P901\"";
            // Area target 1000 against the area's month sale of 250.
            yield return new object[] { "Phone/ChartItemClsTargetAnalysisAppService", "{\"target_type\":\"target_month\",\"target_category\":\"1\",\"month\":\"" + month + "\",\"itemcls_id\":\"P9\"}", "[{\"target_amt\":1000,\"sale_amt\":250}]" };
            yield return new object[] { "Phone/ChartSaleManPlanAnalysisAppService", "{\"target_type\":\"target_month\",\"target_category\":\"1\",\"month\":\"" + month + "\",\"oper_id\":\"P9OP\"}", "[{\"target_amt\":500,\"sale_amt\":40}]" };
            yield return new object[] { "Phone/ChartSellManTargetAnalysisAppService", "{\"target_type\":\"target_month\",\"target_category\":\"1\",\"month\":\"" + month + "\",\"sale_man\":\"P9SM\"}", "[{\"target_amt\":400,\"sale_amt\":100}]" };
            yield return new object[] { "Phone/MSaleManPlanAnalysisAppService", "{\"target_type\":\"target_month\",\"target_category\":\"1\",\"month\":\"" + month + "\",\"oper_id\":\"P9OP\"}", "[{\"code_id\":\"P9OP\",\"codeName\":\"P9操作员\",\"target_amt\":500,\"finish_amt\":40,\"finish_rate\":\"8%\"}]" };
            yield return new object[] { "Phone/RptSellManTargetAnalysisAppservice", "{\"target_type\":\"target_month\",\"target_category\":\"1\",\"month\":\"" + month + "\",\"sale_man\":\"P9SM\"}", "[{\"sale_man\":\"P9营业员\",\"target_amt\":400,\"sale_amt\":100,\"target_per\":0.25,\"un_sale_amt\":300}]" };
            // 30 sale and 12 profit give profit_rate 12 / 30 = 0.4. sumamt is the total over all
            // brands, here just P9.
            yield return new object[] { "Phone/ChartBrandStartSellAppService", "{" + period + "}", "[{\"brand_no\":\"P9\",\"brand_name\":\"P9品牌\",\"sale_amt\":30,\"profit_amt\":12,\"profit_rate\":0.4,\"sumamt\":30}]" };
            yield return new object[] { "Phone/ChartItemStartSellAppService", "{" + period + "}", "[{\"item_no\":\"P9I1\",\"sale_amt\":30,\"profit_amt\":12,\"profit_rate\":0.4}]" };
            yield return new object[] { "Phone/ChartSellManStartSellAppService", "{" + period + "}", "[{\"sale_id\":\"P9SM\",\"sale_name\":\"P9营业员\",\"sale_amt\":30,\"profit_amt\":12}]" };
            yield return new object[] { "Phone/MChartCashierBillAppService", "{" + period + "}", "[{\"sale_amt\":30,\"ret_amt\":0,\"send_amt\":0}]" };
            // Sale 30 and profit 12 come from today's day sum. The other amounts come from the
            // charge (50), conversion (80), voucher-bag (50) and counted-service (60) rows.
            yield return new object[] { "Phone/MChartTodaySalesAppService", "{\"branch_no\":\"P901\"}", "[{\"sale_amt\":30,\"profit_amt\":12,\"czcz_amt\":50,\"xmcz_amt\":80,\"qb_amt\":50,\"jc_amt\":60}]" };
            // Only P9I2 has stock and no sale, 7 at cost 4 (28), and the store is named through
            // the warehouse's area.
            yield return new object[] { "Phone/MRptUnsalableBranchAppService", "{\"branch_no\":\"P901\"}", "[{\"branch_name\":\"P9门店\",\"stock_qty\":7}]" };
            yield return new object[] { "Phone/MRptUnSalableStockAppService", "{\"branch_no\":\"P901\"}", "[{\"item_no\":\"P9I2\",\"stock_qty\":7,\"stock_amt\":28,\"sale_qty\":0}]" };
            yield return new object[] { "Phone/RptUnsalableAnalysisAppService", "{\"branch_no\":\"P901\",\"data_type\":\"list\"}", "[{\"item_name\":\"P9商品二\",\"stock_qty\":7,\"sale_qty\":0}]" };
            // P9I1 holds 200 in stock against 3 sold for 30 today.
            yield return new object[] { "Phone/MRptOverStockAppService", "{\"branch_no\":\"P901\"}", "[{\"item_no\":\"P9I1\",\"branch_no\":\"P901\",\"stock_qty\":200,\"sale_qty\":3,\"sale_amt\":30}]" };
            // The row is found at warehouse P90101, where the stock of 200 lies under the minimum
            // of 250.
            yield return new object[] { "Phone/MRptWarnStockAppService", "{\"branch_no\":\"P901\"}", "[{\"item_no\":\"P9I1\",\"branch_no\":\"P90101\",\"stock_qty\":200,\"min_qty\":250,\"stock_flag\":\"低于下限\"}]" };
            yield return new object[] { "Phone/MRptWarnStockGroupAppService", "{\"branch_no\":\"P901\"}", "[{\"group_count\":1,\"stock_flag\":\"低于下限\"}]" };
            // For the large class P9: stock 200 + 7 = 207 and amount 1200 + 28 = 1228.
            yield return new object[] { "Phone/RptStockQueryForClsAppService", "{\"branch_no\":\"P901\",\"clsno_type\":\"Large\"}", "[{\"item_clsname\":\"P9大类\",\"stock_qty\":207,\"stock_amt\":1228}]" };
            yield return new object[] { "Phone/MRptVipInfoQueryAppService", "{\"branch_no\":\"P901\",\"query\":\"P9\"}", "[{\"card_id\":\"P9V1\",\"acc_num\":40,\"giftcert_count\":1}]" };
            yield return new object[] { "Phone/MRVipCountQueryAppservice", "{\"branch_no\":\"P901\"}", "[{\"sheet_no\":\"P9JC1\",\"Consumer\":\"P9项目\",\"server_id\":\"P9计次类\",\"branch_name\":\"P9门店\",\"stored_flag\":\"0\"}]" };
            yield return new object[] { "Phone/MRptVipIntegralRecordAppService", "{\"card_id\":\"P9V1\",\"type\":\"week\"}", "[{\"integral\":15,\"type\":\"消费积分\"}]" };
            // The charge comes back as type 0 and the use as type 1, each with its own amount.
            yield return new object[] { "Phone/MRptVipSaveComsumAppService", "{\"card_id\":\"P9V1\",\"type\":\"week\"}", "[{\"save_amt\":50,\"type\":0},{\"save_amt\":20,\"type\":1}]" };
            yield return new object[] { "Phone/MRptSalePurAppService", "{" + period + "}", "[{\"item_no\":\"P9I1\",\"pos_qty\":3,\"stock_qty\":200,\"sup_name\":\"P9供应商\"}]" };
            // 4 of P9I1 worth 36 from wholesale sheet P9SO1.
            yield return new object[] { "Phone/MRptWholesaleItemClsQueryAppService", "{" + period + ",\"querytype\":\"rank_sum\"}", "[{\"item_no\":\"P9I1\",\"item_number\":4,\"item_amount\":36}]" };
            yield return new object[] { "Phone/RequireGoodsSumAppService", "{" + period + "}", "[{\"item_no\":\"P9I1\",\"real_qty\":6,\"real_amt\":36}]" };
            yield return new object[] { "Phone/RptBranchSaleOldAppservice", "{" + period + ",\"flag\":\"全部\"}", "[{\"branch_name\":\"P9门店\",\"sale_qty\":3,\"sale_amt\":30,\"sale_rate\":1}]" };
            // In this report item_no and item_name carry the store's code and name. The loss is
            // the JO sheet's 2 × 6 = 12.
            yield return new object[] { "Phone/RptLossQueryAppservice", "{" + period + "}", "[{\"item_no\":\"P901\",\"item_name\":\"P9门店\",\"real_qty\":2,\"sub_amt\":12}]" };
            yield return new object[] { "Phone/RptMakeProfitAnalysisAppService", "{" + period + ",\"show_type\":\"show_list\"}", "[{\"branch_name\":\"P9门店\",\"sale_amt\":30,\"profit_amt\":12,\"profit_per\":0.4}]" };
            yield return new object[] { "Phone/RptSaleAnalysisForBigClassAppservice", "{" + period + "}", "[{\"item_clsno\":\"P9\",\"sale_qty\":3,\"sale_amt\":30,\"profit_amt\":12}]" };
            yield return new object[] { "Phone/RptSaleManCreateVipAnalysisAppservice", "{" + period + "}", "[{\"branch_name\":\"P9门店\",\"vip_nums\":1}]" };
            // The salesman's day sum of 2 for 20, not the 30 of the sale flow.
            yield return new object[] { "Phone/RptSaleManPerAnalysisAppservice", "{" + period + "}", "[{\"sale_name\":\"P9营业员\",\"sale_money\":20}]" };
            yield return new object[] { "Phone/RptSaleQueryByItemAppservice", "{" + period + "}", "[{\"item_no\":\"P9I1\",\"sale_qty\":3,\"sale_amt\":30}]" };
            yield return new object[] { "Phone/RptSaleQueryByPosAppservice", "{" + period + ",\"flag\":\"全部\"}", "[{\"item_no\":\"P9I1\",\"sale_qty\":3,\"sale_amt\":30}]" };
            yield return new object[] { "Phone/RptSaleQueryByStoreAppservice", "{" + period + ",\"flag\":\"全部\"}", "[{\"item_no\":\"P9I1\",\"branch_name\":\"P9门店\",\"sale_qty\":3,\"sale_amt\":30}]" };
            // Today's 30 against yesterday's 20 gives growth (30 − 20) / 20 = 0.5.
            yield return new object[] { "Phone/RptSalesAmountOfToDayQueryAppservice", "{\"branch_no\":\"P901\",\"date\":\"" + today + "\"}", "[{\"oper_date\":\"TODAY\",\"sale_amt\":30,\"growth_rate\":0.5}]".Replace("TODAY", today) };
            yield return new object[] { "Phone/RptVipChargeConsumeAnalysisAppservice", "{" + period + "}", "[{\"oper_date\":\"TODAY\",\"charge_amt\":50,\"consume_amt\":20,\"amt_per\":0.4}]".Replace("TODAY", today) };
            yield return new object[] { "Phone/RptVipSaleRankAnalysisAppservice", "{" + period + ",\"rank_type\":\"rank_cls\"}", "[{\"code_name\":\"P9大类\",\"sale_qty\":3,\"sale_money\":30}]" };
            // Member sales list sale P9F1 of card P9C1 for 30.
            yield return new object[] { "Phone.Vip/MRptVipSaleAppService", "{" + period + "}", "[{\"card_no\":\"P9C1\",\"flow_no\":\"P9F1\",\"sale_money\":30}]" };
            yield return new object[] { "Phone.Vip/MVipInfoAppService", "{\"card_id\":\"P9V1\"}", "[{\"card_id\":\"P9V1\",\"type_name\":\"P9卡\",\"latest_consum_date\":\"TODAY\"}]".Replace("TODAY", today) };
            // Voucher P9G1 of 20, named as 代金券 and in the state 可用.
            yield return new object[] { "Phone.Vip/MMakeVipWriteAppservice", "{\"query\":\"P9G1\"}", "[{\"giftcert_no\":\"P9G1\",\"gyft_name\":\"代金券\",\"gift_money\":20,\"state_name\":\"可用\"}]" };
            // a cashier filter, no period, a parent class, no dates, a member without a baby
            yield return new object[] { "Phone/MChartCashierBillAppService", "{" + period + ",\"cashier_no\":\"P9OP\"}", "[{\"sale_amt\":30,\"ret_amt\":0,\"send_amt\":0}]" };
            // The same two rows are expected when no type is sent.
            yield return new object[] { "Phone/MRptVipSaveComsumAppService", "{\"card_id\":\"P9V1\"}", "[{\"save_amt\":50,\"type\":0},{\"save_amt\":20,\"type\":1}]" };
            yield return new object[] { "Phone/MRptVipIntegralRecordAppService", "{\"card_id\":\"P9V1\"}", "[{\"integral\":15,\"type\":\"消费积分\"}]" };
            // The parent class P9 still finds P9I1, whose class is P901.
            yield return new object[] { "Phone/MRptWarnStockGroupAppService", "{\"branch_no\":\"P901\",\"item_clsno\":\"P9\"}", "[{\"group_count\":1,\"stock_flag\":\"低于下限\"}]" };
            yield return new object[] { "Phone/MRptWarnStockAppService", "{\"branch_no\":\"P901\",\"item_clsno\":\"P9\"}", "[{\"item_no\":\"P9I1\",\"stock_qty\":200,\"stock_flag\":\"低于下限\"}]" };
            // Without beginDate and endDate the ranking still answers today's sale of 3 for 30.
            yield return new object[] { "Phone/RptVipSaleRankAnalysisAppservice", "{\"branch_no\":\"P901\",\"rank_type\":\"rank_cls\"}", "[{\"code_name\":\"P9大类\",\"sale_qty\":3,\"sale_money\":30}]" };
            // A member without baby data answers baby_sex as an empty string.
            yield return new object[] { "Phone.Vip/MVipInfoAppService", "{\"card_id\":\"P9V1\"}", "[{\"card_id\":\"P9V1\",\"baby_sex\":\"\"}]" };
            yield return new object[] { "Phone/ChartBrandStartSellAppService", "{" + period + ",\"branch_clsno\":null}", "[{\"brand_no\":\"P9\",\"sale_amt\":30}]" };
            // branch_no here is the area code P9, not a store, and the row of P9I1 is still found.
            yield return new object[] { "Phone/MRptSalePurAppService", "{\"beginDate\":\"" + today + "\",\"endDate\":\"" + today + "\",\"branch_no\":\"P9\"}", "[{\"item_no\":\"P9I1\",\"pos_qty\":3}]" };
            yield return new object[] { "Phone/MChartTodaySalesAppService", "{\"branch_no\":\"P901\"}", "[{\"sum_amt\":270}]" };
        }

        [Theory]
        [MemberData(nameof(Cases))]
        public void Report_returns_the_rows_its_query_computes(string service, string conditions, string expected)
        {
            // Every case posts the same login fields (operator 1001 at branch 0000, trade type
            // "0") around its conditions.
            string body = "{\"conditions\":" + conditions + ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}";
            string answer;
            HttpStatusCode status = _web.Post("api/" + service + "/Query", body, out answer, "1001", "0000");
            // On a status other than OK the answer body is shown as the failure message.
            Assert.True(status == HttpStatusCode.OK, answer);
            var rows = (JArray)JObject.Parse(answer)["result"];
            // On a mismatch the message shows the rows actually answered, on one line.
            Assert.True(ReportData.Matches(JArray.Parse(expected), rows), rows.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// A salesman whose month target is 0 must be listed with target 0, sale 0 and target_per
        /// 0.
        /// </summary>
        [Fact]
        public void A_salesman_whose_monthly_target_is_zero_is_listed_with_a_rate_of_his_sales()
        {
            string month = ReportData.Today.ToString("yyyy-MM");
            try
            {
                TestDb.Exec("INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no, sale_status) VALUES ('P9ZT', 'P9零目标', 'P901', '0')");
                // plan_type "3" is the salesman target type used by the fixture. The month matches
                // the one the report is asked for.
                TestDb.Exec("INSERT INTO t_da_sale_target (code_id, year_month, time_type, plan_type, sale_amt, profit_amt) VALUES ('P9ZT', @m, '0', '3', 0, 0)", "@m", month);
                string body = "{\"conditions\":{\"target_type\":\"target_month\",\"target_category\":\"1\",\"month\":\"" + month + "\",\"sale_man\":\"P9ZT\"},\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}";
                string answer;
                HttpStatusCode status = _web.Post("api/Phone/RptSellManTargetAnalysisAppservice/Query", body, out answer, "1001", "0000");
                Assert.True(status == HttpStatusCode.OK, answer);
                Assert.True(ReportData.Matches(JArray.Parse("[{\"sale_man\":\"P9零目标\",\"target_amt\":0,\"sale_amt\":0,\"target_per\":0}]"), (JArray)JObject.Parse(answer)["result"]), answer);
            }
            finally
            {
                // Runs even when an assertion fails, so the extra salesman and his target do not
                // reach other tests.
                TestDb.Exec("DELETE FROM t_da_sale_target WHERE code_id = 'P9ZT'");
                TestDb.Exec("DELETE FROM t_rm_saleman WHERE sale_id = 'P9ZT'");
            }
        }

        /// <summary>
        /// A second store row of P9I2 (3 at cost 5 at P90102) and two day rows that each sell 1 and
        /// return 1. The reports must show P9I2 once, with stock 7 + 3 = 10 and net sales 0.
        /// </summary>
        [Fact]
        public void Unsold_stock_is_counted_once_per_item_and_store_whatever_its_costs_and_days()
        {
            try
            {
                TestDb.Exec("INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost, cost_amt) VALUES ('P90102', 'P9I2', 3, 5, 15)");
                foreach (int day in new[] { 0, -1 })
                    TestDb.Exec("INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, so_qty, so_amt, pi_qty, avg_cost_amt, avg_profit_amt, cost_price, kb_amt2) VALUES ('P901', 'P9I2', @d, 1, 8, 1, 8, 0, 0, 0, 0, 0, 0, 4, 0)",
                        "@d", Day(day));
                // The login fields and the closing brace, appended after each report's conditions.
                string who = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}";
                foreach (var report in new[] {
                    new[] { "MRptUnSalableStockAppService", "{\"branch_no\":\"P901\"}", "[{\"item_no\":\"P9I2\",\"stock_qty\":10,\"sale_qty\":0}]" },
                    new[] { "MRptUnsalableBranchAppService", "{\"branch_no\":\"P901\"}", "[{\"branch_name\":\"P9门店\",\"stock_qty\":10}]" },
                    new[] { "RptUnsalableAnalysisAppService", "{\"branch_no\":\"P901\",\"data_type\":\"list\"}", "[{\"item_name\":\"P9商品二\",\"stock_qty\":10,\"sale_qty\":0}]" } })
                {
                    string answer;
                    HttpStatusCode status = _web.Post("api/Phone/" + report[0] + "/Query", "{\"conditions\":" + report[1] + who, out answer, "1001", "0000");
                    Assert.True(status == HttpStatusCode.OK, answer);
                    Assert.True(ReportData.Matches(JArray.Parse(report[2]), (JArray)JObject.Parse(answer)["result"]), report[0] + ": " + answer);
                }
            }
            finally
            {
                // Removes the day rows and the extra store stock even when a report fails.
                TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE branch_no = 'P901' AND item_no = 'P9I2'");
                TestDb.Exec("DELETE FROM t_im_branch_stock WHERE branch_no = 'P90102'");
            }
        }

        [Fact]
        public void A_day_row_without_order_sales_counts_in_the_day_total()
        {
            try
            {
                // A P9I2 row for today of 1 sold for 5 with NULL so_qty and so_amt. The day total
                // must become 30 + 5 = 35, and growth (35 − 20) / 20 = 0.75.
                TestDb.Exec("INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, so_qty, so_amt) VALUES ('P901', 'P9I2', @d, 1, 5, 0, 0, 0, NULL, NULL)", "@d", Day(0));
                string body = "{\"conditions\":{\"branch_no\":\"P901\",\"date\":\"" + Day(0) + "\"},\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}";
                string answer;
                HttpStatusCode status = _web.Post("api/Phone/RptSalesAmountOfToDayQueryAppservice/Query", body, out answer, "1001", "0000");
                Assert.True(status == HttpStatusCode.OK, answer);
                Assert.True(ReportData.Matches(JArray.Parse("[{\"oper_date\":\"" + Day(0) + "\",\"sale_amt\":35,\"growth_rate\":0.75}]"), (JArray)JObject.Parse(answer)["result"]), answer);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE branch_no = 'P901' AND item_no = 'P9I2'");
            }
        }

        [Fact]
        public void A_day_row_of_wholesale_only_counts_in_the_sales_of_the_charts()
        {
            try
            {
                // A P9I2 row for today with no counter sales (NULL pos columns) and a wholesale of
                // 2 for 16 with profit 8.
                TestDb.Exec("INSERT INTO t_da_jxc_daysum (branch_no, item_no, oper_date, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, so_qty, so_amt, avg_cost_amt, avg_profit_amt, cost_price) VALUES ('P901', 'P9I2', @d, NULL, NULL, NULL, NULL, NULL, 2, 16, 8, 8, 4)", "@d", Day(0));
                string period = "{\"beginDate\":\"" + Day(0) + "\",\"endDate\":\"" + Day(0) + "\",\"branch_no\":\"P901\"";
                string who = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}";
                // The brand chart must show 30 + 16 = 46 sold and 12 + 8 = 20 profit. The salesman
                // chart keeps P9SM at 30 while its sumamt is 46. The branch report must count 3 +
                // 2 = 5 units.
                foreach (var report in new[] {
                    new[] { "ChartBrandStartSellAppService", period + "}", "[{\"brand_no\":\"P9\",\"sale_amt\":46,\"profit_amt\":20,\"sumamt\":46}]" },
                    new[] { "ChartSellManStartSellAppService", period + "}", "[{\"sale_id\":\"P9SM\",\"sale_amt\":30,\"sumamt\":46}]" },
                    new[] { "RptBranchSaleOldAppservice", period + ",\"flag\":\"全部\"}", "[{\"branch_name\":\"P9门店\",\"sale_qty\":5,\"sale_amt\":46,\"sale_rate\":1}]" } })
                {
                    string answer;
                    HttpStatusCode status = _web.Post("api/Phone/" + report[0] + "/Query", "{\"conditions\":" + report[1] + who, out answer, "1001", "0000");
                    Assert.True(status == HttpStatusCode.OK, answer);
                    Assert.True(ReportData.Matches(JArray.Parse(report[2]), (JArray)JObject.Parse(answer)["result"]), report[0] + ": " + answer);
                }
            }
            finally
            {
                // Removes the P9I2 day row even when a report fails.
                TestDb.Exec("DELETE FROM t_da_jxc_daysum WHERE branch_no = 'P901' AND item_no = 'P9I2'");
            }
        }

        [Fact]
        public void A_parent_class_code_of_six_characters_lists_the_warned_stock_of_its_subclasses()
        {
            // The same statements clear P9I3 before the insert (in case an earlier run left it)
            // and in the finally block.
            const string rows = "DELETE FROM t_im_stock_target WHERE item_no = 'P9I3'; DELETE FROM t_im_branch_stock WHERE item_no = 'P9I3'; DELETE FROM t_bd_item_info WHERE item_no = 'P9I3';";
            try
            {
                TestDb.Exec(rows);
                // P9I3 belongs to class P9WARN01, while the query below asks for the six-character
                // P9WARN. Its stock of 2 lies under the minimum of 5.
                TestDb.Exec("INSERT INTO t_bd_item_info (item_no, item_stock, item_subno, item_name, item_clsno, item_brand, price, sale_price, unit_no, combine_sta, status) VALUES ('P9I3', '1', 'P9S3', 'P9商品三', 'P9WARN01', 'P9', 4, 8, '个', '0', '1')");
                TestDb.Exec("INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost, cost_amt) VALUES ('P90101', 'P9I3', 2, 4, 8)");
                TestDb.Exec("INSERT INTO t_im_stock_target (branch_no, item_no, min_qty, max_qty) VALUES ('P90101', 'P9I3', 5, 10)");
                string who = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}";
                string conditions = "{\"branch_no\":\"P901\",\"item_clsno\":\"P9WARN\"}";
                foreach (var report in new[] {
                    new[] { "MRptWarnStockAppService", "[{\"item_no\":\"P9I3\",\"stock_qty\":2,\"min_qty\":5,\"stock_flag\":\"低于下限\"}]" },
                    new[] { "MRptWarnStockGroupAppService", "[{\"group_count\":1,\"stock_flag\":\"低于下限\"}]" } })
                {
                    string answer;
                    HttpStatusCode status = _web.Post("api/Phone/" + report[0] + "/Query", "{\"conditions\":" + conditions + who, out answer, "1001", "0000");
                    Assert.True(status == HttpStatusCode.OK, answer);
                    Assert.True(ReportData.Matches(JArray.Parse(report[1]), (JArray)JObject.Parse(answer)["result"]), report[0] + ": " + answer);
                }
            }
            finally
            {
                TestDb.Exec(rows);
            }
        }

        [Fact]
        public void A_salesman_with_a_code_of_seven_characters_is_found_by_his_whole_code()
        {
            string month = ReportData.Today.ToString("yyyy-MM");
            // Clears the rows of salesman P9LONG1 before the inserts and again in the finally
            // block.
            const string rows = "DELETE FROM t_da_saleman_daysum WHERE sale_id = 'P9LONG1'; DELETE FROM t_rm_month_sale WHERE code = 'P9LONG1'; DELETE FROM t_da_sale_target WHERE code_id = 'P9LONG1'; DELETE FROM t_rm_saleman WHERE sale_id = 'P9LONG1';";
            try
            {
                TestDb.Exec(rows);
                TestDb.Exec("INSERT INTO t_rm_saleman (sale_id, sale_name, branch_no, sale_status) VALUES ('P9LONG1', 'P9长码', 'P901', '0')");
                // Target 100, month sale 40 and a day sale of 15 for P9LONG1. The reports must
                // find him by the whole seven-character code.
                TestDb.Exec("INSERT INTO t_da_sale_target (code_id, year_month, time_type, plan_type, sale_amt, profit_amt) VALUES ('P9LONG1', @m, '0', '3', 100, 30)", "@m", month);
                TestDb.Exec("INSERT INTO t_rm_month_sale (code, code_type, oper_date, sale_amt) VALUES ('P9LONG1', '3', @m, 40)", "@m", month);
                TestDb.Exec("INSERT INTO t_da_saleman_daysum (sale_id, branch_no, item_no, oper_date, pos_qty, pos_amt, pos_ret_qty, pos_ret_amt, pos_send_qty, cost_price) VALUES ('P9LONG1', 'P901', 'P9I1', @d, 1, 15, 0, 0, 0, 6)", "@d", Day(0));
                string target = "{\"target_type\":\"target_month\",\"target_category\":\"1\",\"month\":\"" + month + "\",\"sale_man\":\"P9LONG1\"}";
                string who = ",\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}";
                foreach (var report in new[] {
                    new[] { "RptSellManTargetAnalysisAppservice", target, "[{\"sale_man\":\"P9长码\",\"target_amt\":100,\"sale_amt\":40}]" },
                    new[] { "ChartSellManTargetAnalysisAppService", target, "[{\"target_amt\":100,\"sale_amt\":40}]" },
                    new[] { "RptSaleManPerAnalysisAppservice", "{\"beginDate\":\"" + Day(0) + "\",\"endDate\":\"" + Day(0) + "\",\"sale_man\":\"P9LONG1\"}", "[{\"sale_name\":\"P9长码\",\"sale_money\":15}]" } })
                {
                    string answer;
                    HttpStatusCode status = _web.Post("api/Phone/" + report[0] + "/Query", "{\"conditions\":" + report[1] + who, out answer, "1001", "0000");
                    Assert.True(status == HttpStatusCode.OK, answer);
                    Assert.True(ReportData.Matches(JArray.Parse(report[2]), (JArray)JObject.Parse(answer)["result"]), report[0] + ": " + answer);
                }
            }
            finally
            {
                TestDb.Exec(rows);
            }
        }

        [Fact]
        public void A_member_sale_detail_gives_the_unit_price_of_an_item_sold_on_two_lines()
        {
            try
            {
                // Two lines of the same sale P9F2, each 1 at 10. The detail must merge them into
                // number 2, amount 20 and unit price 20 / 2 = 10.
                foreach (int line in new[] { 1, 2 })
                    TestDb.Exec("INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, card_id, sale_qnty, sale_money, sale_price, source_price, sell_way, oper_date, oper_id, sale_man) VALUES ('P9F2', @l, 'P901', 'P9I1', 'P9V1', 1, 10, 10, 12, 'A', @d, 'P9OP', 'P9SM')",
                        "@l", line, "@d", DateTime.Now);
                string answer;
                Assert.Equal(HttpStatusCode.OK, _web.Post("api/Phone.Vip/MRptVipSaleAppService/GetVipSaleDetail", "{\"conditions\":{\"flow_no\":\"P9F2\"}}", out answer, "1001", "0000"));
                Assert.True(ReportData.Matches(JArray.Parse("[{\"item_name\":\"P9商品一\",\"number\":2,\"item_amount\":20,\"item_price\":10}]"), (JArray)JObject.Parse(answer)["result"]), answer);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'P9F2'");
            }
        }

        [Fact]
        public void A_member_sale_detail_subtracts_the_amount_of_a_line_sold_the_way_d()
        {
            try
            {
                // Sale P9F3 has 3 sold the way "A" (sale_money 3 × 10 = 30) and 1 the way "D"
                // (10). The detail must show number 3 − 1 = 2 and amount 30 − 10 = 20.
                foreach (var line in new[] { new object[] { 1, 3, "A" }, new object[] { 2, 1, "D" } })
                    TestDb.Exec("INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, card_id, sale_qnty, sale_money, sale_price, source_price, sell_way, oper_date, oper_id, sale_man) VALUES ('P9F3', @l, 'P901', 'P9I1', 'P9V1', @q, @q * 10, 10, 12, @w, @d, 'P9OP', 'P9SM')",
                        "@l", line[0], "@q", line[1], "@w", line[2], "@d", DateTime.Now);
                string answer;
                Assert.Equal(HttpStatusCode.OK, _web.Post("api/Phone.Vip/MRptVipSaleAppService/GetVipSaleDetail", "{\"conditions\":{\"flow_no\":\"P9F3\"}}", out answer, "1001", "0000"));
                Assert.True(ReportData.Matches(JArray.Parse("[{\"item_name\":\"P9商品一\",\"number\":2,\"item_amount\":20}]"), (JArray)JObject.Parse(answer)["result"]), answer);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_rm_saleflow WHERE flow_no = 'P9F3'");
            }
        }

        [Fact]
        public void An_item_in_another_parameter_set_than_0001_is_listed_in_the_item_sales()
        {
            // Deletes the parameter sets of pro_type P9 and their detail rows, before the inserts
            // and in the finally block.
            const string rows = "DELETE FROM t_bd_parampro_detail WHERE pro_id IN (SELECT pro_id FROM t_bd_paramset_master WHERE pro_type = 'P9'); DELETE FROM t_bd_paramset_master WHERE pro_type = 'P9';";
            try
            {
                TestDb.Exec(rows);
                // Two sets of pro_type P9 are written, 0001 and P9PS.
                TestDb.Exec("INSERT INTO t_bd_paramset_master (creationtime, flag, pro_type, setting_no) VALUES (@d, '1', 'P9', '0001'); INSERT INTO t_bd_paramset_master (creationtime, flag, pro_type, setting_no) VALUES (@d, '1', 'P9', 'P9PS')", "@d", DateTime.Now);
                // P9I1 is placed only in set P9PS, yet the item sales chart must still list its
                // 30.
                TestDb.Exec("INSERT INTO t_bd_parampro_detail (pro_id, item_no, rev1) SELECT pro_id, 'P9I1', '' FROM t_bd_paramset_master WHERE pro_type = 'P9' AND setting_no = 'P9PS'");
                string body = "{\"conditions\":{\"beginDate\":\"" + Day(0) + "\",\"endDate\":\"" + Day(0) + "\",\"branch_no\":\"P901\"},\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"currentBranchTradeType\":\"0\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}";
                string answer;
                HttpStatusCode status = _web.Post("api/Phone/ChartItemStartSellAppService/Query", body, out answer, "1001", "0000");
                Assert.True(status == HttpStatusCode.OK, answer);
                Assert.True(ReportData.Matches(JArray.Parse("[{\"item_no\":\"P9I1\",\"sale_amt\":30,\"sumamt\":30}]"), (JArray)JObject.Parse(answer)["result"]), answer);
            }
            finally
            {
                TestDb.Exec(rows);
            }
        }

        [Fact]
        public void Detail_lists_give_the_lines_of_one_member_sale_and_of_the_wholesale_sheets()
        {
            string answer;
            // Member sale P9F1 has one line of 3 of P9I1 for 30.
            Assert.Equal(HttpStatusCode.OK, _web.Post("api/Phone.Vip/MRptVipSaleAppService/GetVipSaleDetail", "{\"conditions\":{\"flow_no\":\"P9F1\"}}", out answer, "1001", "0000"));
            Assert.True(ReportData.Matches(JArray.Parse("[{\"item_name\":\"P9商品一\",\"number\":3,\"item_amount\":30}]"), (JArray)JObject.Parse(answer)["result"]), answer);
            string today = Day(0);
            Assert.Equal(HttpStatusCode.OK, _web.Post("api/Phone/MRptWholesaleItemClsQueryAppService/QueryWsmDetail",
                "{\"conditions\":{\"beginDate\":\"" + today + "\",\"endDate\":\"" + today + "\",\"branch_no\":\"P901\",\"query\":\"P9I1\"},\"currentOperId\":\"1001\",\"currentBranchNo\":\"0000\",\"isAreaLogin\":false,\"currentAreaNo\":\"\"}", out answer, "1001", "0000"));
            // In the wholesale detail item_no carries the sheet number P9SO1, with its 4 units
            // worth 36.
            Assert.True(ReportData.Matches(JArray.Parse("[{\"item_no\":\"P9SO1\",\"item_number\":4,\"item_amount\":36}]"), (JArray)JObject.Parse(answer)["result"]), answer);
        }
    }
}
