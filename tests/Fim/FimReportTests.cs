// The supplier-settlement (Fim) reports through the program's handler: consignment batches, their deliveries and
// suspended deliveries, joint-operation sales, rebate shares and the purchase rebates (返佣) of one store on
// 6 May 2019, made by the test with codes starting 9F. Each report answers the rows and totals its SQL computes.
using System;
using System.Collections.Generic;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Fim
{
    /// <summary>
    /// Builds the store, supplier, item and report rows once per test class. It calls Dispose
    /// first, so rows left by an interrupted run do not cause duplicate inserts.
    /// </summary>
    public sealed class FimReportRows : IDisposable
    {
        /// <summary>
        /// The one day of every inserted row; the conditions below run from its start to 23:59:59.
        /// </summary>
        public const string Day = "2019-05-06";

        public FimReportRows()
        {
            Dispose();
            // Every dated row uses @d, 10:00 on Day, so each falls inside the single-day range the
            // reports are asked for.
            TestDb.Exec(@"
INSERT INTO t_bd_branch_area (branch_clsno, branch_clsname) VALUES ('9F', N'结算区');
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, branch_clsno) VALUES ('9F01', N'结算店', '0', '9F');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES ('9FS1', N'代销供应商', 'S');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('9F', N'代销类');
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, item_clsno, main_supcust, purchase_spec, purchase_tax, sale_tax)
VALUES ('9FI001', N'代销品', '9FI001', 3, 5, '9F', '9FS1', 1, 0.13, 0.13);
INSERT INTO t_im_batch (flow_id, batch_no, branch_no, item_no, supcust_no, trans_no, oper_date, in_qty, in_price, settle_qty, out_qty, out_amt, sale_qty, sale_amt, dx_qty, al_qty)
VALUES (980001, '9FB1', '9F01', '9FI001', '9FS1', 'PI', @d, 10, 2.5, 4, 6, 30, 6, 30, 5, 2);
INSERT INTO t_im_batch_out (batch_no, in_branch_no, item_no, supcust_no, trans_no, voucher_no, oper_date, out_qty, out_amt)
VALUES ('9FB1', '9F01', '9FI001', '9FS1', 'SO', '9FSO1', @d, 4, 20);
INSERT INTO t_im_batch_suspend (branch_no, item_no, trans_no, voucher_no, oper_date, out_qty, out_amt)
VALUES ('9F01', '9FI001', 'SO', '9FSO2', @d, 2, 9);
INSERT INTO t_im_flow (branch_no, item_no, trans_no, db_no, oper_date, real_qty, sheet_amt, sup_ly_rate, sale_way, voucher_no)
VALUES ('9F01', '9FI001', 'SO', '-', @d, 3, 60, 0.2, 'A', '9FSO3'), ('9F01', '9FI001', 'RI', '+', @d, 1, 20, 0.2, 'A', '9FRI1');
INSERT INTO t_da_rebate_flow (branch_no, flow_no, flowoper_date, sale_amt, profit_amt, bigreg_amt, reg_amt, branch_amt)
VALUES ('9F01', '9FR1', @d, 100, 30, 5, 3, 2);
INSERT INTO t_fm_rebate_master (sheet_no, scheme_name, branch_no, approve_flag) VALUES ('9FGF1', N'返佣方案', '9F01', '1');
INSERT INTO t_fm_rebate_flow (flow_id, branch_no, item_no, im_sheet_no, sheet_amt, rebate_rate, rebate_amt, gf_sheet_no, gf_type_no, flow_status, oper_date)
VALUES (980001, '9F01', '9FI001', '9FPI1', 200, 5, 10, '9FGF1', '1', '1', @d);",
                "@d", new DateTime(2019, 5, 6, 10, 0, 0));
        }

        /// <summary>
        /// Removes the rows in the reverse of the order they were inserted, keyed by the 9F codes,
        /// so it also works when some rows are missing.
        /// </summary>
        public void Dispose()
        {
            TestDb.Exec(@"
DELETE FROM t_fm_rebate_flow WHERE branch_no = '9F01';
DELETE FROM t_fm_rebate_master WHERE sheet_no = '9FGF1';
DELETE FROM t_da_rebate_flow WHERE branch_no = '9F01';
DELETE FROM t_im_flow WHERE branch_no = '9F01';
DELETE FROM t_im_batch_suspend WHERE branch_no = '9F01';
DELETE FROM t_im_batch_out WHERE in_branch_no = '9F01';
DELETE FROM t_im_batch WHERE branch_no = '9F01';
DELETE FROM t_bd_item_info WHERE item_no = '9FI001';
DELETE FROM t_bd_item_cls WHERE item_clsno = '9F';
DELETE FROM t_bd_supcust_info WHERE supcust_no = '9FS1';
DELETE FROM t_bd_branch_info WHERE branch_no = '9F01';
DELETE FROM t_bd_branch_area WHERE branch_clsno = '9F';");
        }
    }

    [Collection("web")]
    public class FimReportTests : IClassFixture<FimReportRows>
    {
        private readonly WebHostFixture _web;

        public FimReportTests(WebHostFixture web, FimReportRows rows) { _web = web; }

        /// <summary>Report, the rows it answers for the store 9F01, and a total with the value the SQL gives.</summary>
        public static IEnumerable<object[]> Reports()
        {
            // The 10 equals the batch's settle_qty 4 times its in_price 2.5.
            yield return new object[] { "RptConsignmentQueryBatchBalance", 1, "settle_amt", 10m };
            yield return new object[] { "RptConsignmentQueryBatchInvoicing", 1, "avg_profit_amt", 15m };
            // The 3 equals the batch's dx_qty 5 minus its al_qty 2.
            yield return new object[] { "RptConsignmentQueryBatchInvoicing", 1, "dx_unsettle_qty", 3m };
            yield return new object[] { "RptConsignmentQueryBatchDelivery", 1, "cost_amt", 12m };
            // The 9 is the out_amt of the one suspended delivery row.
            yield return new object[] { "RptConsignmentQuerySuspendData", 1, "out_amt", 9m };
            // The 8 equals the sale flow 60 × 0.2 minus the return flow 20 × 0.2.
            yield return new object[] { "RptJointSale", 1, "rate_amt", 8m };
            // The 10 equals the rebate flow's bigreg_amt 5 + reg_amt 3 + branch_amt 2.
            yield return new object[] { "RptRebateQueryDetail", 1, "all_amt", 10m };
            yield return new object[] { "RptRebateQuerySummary", 1, "profit_amt", 20m };
            yield return new object[] { "GFSheetReportDetail", 1, "rebate_amt", 10m };
            // The 200 is the sheet_amt of the one purchase rebate flow row.
            yield return new object[] { "GFSheetReportSummary", 1, "sheet_amt", 200m };
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_answers_the_rows_and_totals_of_the_store(string report, int rows, string total, decimal value)
        {
            // The end date carries 23:59:59 so the rows stamped 10:00 on Day fall inside the
            // range.
            var conditions = new JObject { ["beginDate"] = FimReportRows.Day, ["endDate"] = FimReportRows.Day + " 23:59:59", ["branch_no"] = "9F01" };
            JArray found = (JArray)Query(report, conditions);
            Assert.Equal(rows, found.Count);
            // The sum is asked with the same conditions, so its total row count has to match the
            // rows Query answered.
            JToken sum = Call(report, "CreateReportSum", new JObject
            {
                ["conditions"] = conditions, ["currentOperId"] = "1001", ["currentBranchNo"] = "0000",
                ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false, ["currentAreaNo"] = null
            })["result"];
            Assert.Equal(rows, (int)sum["total"]);
            Assert.Equal(value, (decimal)sum["row"][total]);
        }

        [Theory]
        [InlineData("RptRebateQueryDetail")]
        [InlineData("RptRebateQuerySummary")]
        public void Rebate_report_without_a_begin_date_answers_the_rows_of_the_store(string report)
        {
            // A null begin date with only an end date still finds the one row of the store.
            Assert.Single((JArray)Query(report, new JObject { ["beginDate"] = null, ["endDate"] = FimReportRows.Day + " 23:59:59", ["branch_no"] = "9F01" }));
        }

        [Fact]
        public void Delivery_reports_answer_a_delivery_of_no_quantity()
        {
            // Two deliveries of zero quantity and zero amount are added on the same day under
            // their own voucher numbers.
            TestDb.Exec(@"INSERT INTO t_im_batch_out (batch_no, in_branch_no, item_no, supcust_no, trans_no, voucher_no, oper_date, out_qty, out_amt)
                          VALUES ('9FB1', '9F01', '9FI001', '9FS1', 'SO', '9FSO4', @d, 0, 0);
                          INSERT INTO t_im_batch_suspend (branch_no, item_no, trans_no, voucher_no, oper_date, out_qty, out_amt)
                          VALUES ('9F01', '9FI001', 'SO', '9FSO5', @d, 0, 0);", "@d", new DateTime(2019, 5, 6, 10, 0, 0));
            try
            {
                var conditions = new JObject { ["beginDate"] = FimReportRows.Day, ["endDate"] = FimReportRows.Day + " 23:59:59", ["branch_no"] = "9F01" };
                // Two rows now come back from each report, so deliveries of no quantity are listed
                // alongside the fixture's rows rather than dropped.
                Assert.Equal(2, ((JArray)Query("RptConsignmentQueryBatchDelivery", conditions)).Count);
                Assert.Equal(2, ((JArray)Query("RptConsignmentQuerySuspendData", conditions)).Count);
            }
            finally
            {
                // Deletes by the two new voucher numbers only, leaving the fixture's rows for the
                // other tests.
                TestDb.Exec("DELETE FROM t_im_batch_out WHERE voucher_no = '9FSO4'; DELETE FROM t_im_batch_suspend WHERE voucher_no = '9FSO5';");
            }
        }

        [Fact]
        public void Purchase_rebate_line_names_its_rate_type_and_status()
        {
            // Filtered by the rebate sheet number with no dates; the first row carries display
            // names resolved from the stored codes.
            JToken row = Query("GFSheetReportDetail", new JObject { ["branch_no"] = "9F01", ["gfSheetNo"] = "9FGF1" })[0];
            // The stored rebate_rate 5 is shown as a percentage.
            Assert.Equal("5%", (string)row["rebate_rate_name"]);
            Assert.Equal("单品", (string)row["gf_type_name"]);
            Assert.Equal("是", (string)row["flow_status_name"]);
            Assert.Equal("代销品", (string)row["item_name"]);
        }

        private JToken Query(string report, JObject conditions)
        {
            // Asks for rows 1 to 50 with no sort, which is enough for the one or two rows these
            // tests expect.
            return Call(report, "Query", new JObject
            {
                ["beginPosition"] = 1, ["endPosition"] = 50, ["sort"] = null, ["asc"] = true, ["conditions"] = conditions,
                ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0",
                ["isAreaLogin"] = false, ["currentAreaNo"] = null, ["time"] = null
            })["result"];
        }

        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // The route appends AppService to the report name, and the calls are made as operator
            // 1001 on branch 0000.
            HttpStatusCode status = _web.Post("api/Fim/" + service + "AppService/" + method, args.ToString(), out answer, "1001", "0000");
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            JObject result = JObject.Parse(answer);
            // Unlike the status check, this also fails when the answer carries an error field
            // despite an OK status.
            Assert.True(result["error"] == null, service + "." + method + ": " + answer);
            return result;
        }
    }
}
