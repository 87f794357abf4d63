/*
 * Runs one theory over many base-data report services. Each case seeds its rows, calls the
 * service's Query endpoint and compares one column of the first row returned. Paging and operator
 * arguments are the same in every case; only the conditions differ. Most cases start from the
 * Items script and add their own rows. The two supplier cases share a separate script. Numeric
 * columns that arrive as JSON floats are formatted before being compared with the expected
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Bas
{
    /// <summary>The base-data reports: each runs its query on rows it makes and shows them.</summary>
    [Collection("web")]
    public class BasReportTests : System.IDisposable
    {
        /// <summary>
        /// Deletes before inserting, so every case can run it again. The branch sale price 12
        /// differs from the item's 10, so the first case shows which one the report reads.
        /// </summary>
        private const string Items = @"DELETE FROM t_bd_item_info WHERE item_no LIKE 'TR%'; DELETE FROM t_pc_branch_price WHERE item_no LIKE 'TR%';
            DELETE FROM t_bd_branch_info WHERE branch_no = 'T801'; DELETE FROM t_bd_item_cls WHERE item_clsno = 'TRC'; DELETE FROM t_bd_item_brand WHERE item_brand = 'TRB';
            INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno) VALUES ('T801', N'报表店', 'TRA');
            INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('TRC', N'报表类');
            INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('TRB', N'报表牌');
            INSERT INTO t_bd_item_info (item_no, item_name, item_subno, item_clsno, item_brand, unit_no, price, sale_price, measure_flag, combine_sta, stock_type, status, sale_flag)
                VALUES ('TR01', N'报表商品', 'S01', 'TRC', 'TRB', N'个', 6, 10, '0', '0', 'B', '1', '0');
            INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, sale_flag, supcust_no) VALUES ('T801', 'TR01', 6, 12, '0', 'TRS');";

        /// <summary>
        /// Each setup is a SQL string, often Items plus more statements, so most cases rerun the
        /// whole item setup first.
        /// </summary>
        public static IEnumerable<object[]> Reports()
        {
            // service, rows to make, conditions, column to read from the first row, value expected there
            yield return new object[] { "RptItemQueryAppService", Items, new { branch_no = "T801", item_no = "TR01" }, "sale_price", "12" };
            // The branch item query must return the item name for T801 and TR01.
            yield return new object[] { "RptBranchItemQueryAppService", Items, new { branch_no = "T801", item_no = "TR01" }, "item_name", "报表商品" };
            // The licence row links TR01 to T801, and the report returns its file name.
            yield return new object[] { "RptItemLicenceAppService", Items + @" DELETE FROM t_bd_licence_info WHERE item_no = 'TR01';
                INSERT INTO t_bd_licence_info (sheet_no, item_no, item_barcode, branch_no, licence) VALUES ('TL1', 'TR01', '690001', 'T801', 'lic.jpg');",
                new { item_no = "TR01" }, "licence", "lic.jpg" };
            // The flow records TR00 renamed to TR01 with type 1. The filter TR0 finds it, and the
            // row shows the current item's name.
            yield return new object[] { "RptItemNoUpdateLogsItemAppService", Items + @" DELETE FROM t_bd_item_update_flow WHERE old_itemno = 'TR00';
                INSERT INTO t_bd_item_update_flow (old_itemno, new_itemno, oper_date, oper_id, type, flag) VALUES ('TR00', 'TR01', GETDATE(), '1001', '1', '1');",
                new { item_no = "TR0" }, "item_name", "报表商品" };
            // This case uses type 2 and no item rows; the filter TRS reaches the new code TRS1.
            yield return new object[] { "RptItemNoUpdateLogsSupplyCustomerAppService", @"DELETE FROM t_bd_item_update_flow WHERE old_itemno = 'TRS0';
                DELETE FROM t_bd_supcust_info WHERE supcust_no = 'TRS1';
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES ('TRS1', N'改号供应商', 'S');
                INSERT INTO t_bd_item_update_flow (old_itemno, new_itemno, oper_date, oper_id, type, flag) VALUES ('TRS0', 'TRS1', GETDATE(), '1001', '2', '1');",
                new { item_no = "TRS" }, "new_itemno", "TRS1" };
            // Expected in_amt 12 is sale_qnty 2 times in_price 6, against a sale_money of 24.
            yield return new object[] { "RptAItemSaleQueryAppService", Items + @" DELETE FROM t_rm_saleflow WHERE flow_no = 'TRF1';
                INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, sale_money, source_price, source_amt, in_price, oper_date)
                    VALUES ('TRF1', 1, 'T801', 'TR01', 'A', 2, 12, 24, 12, 24, 6, GETDATE());",
                new { sheet_no = "TRF1" }, "in_amt", "12" };
            // The approved sheet (approve_flag 1) lowers TR01 at T801 from 12 to 11, and the
            // report shows 11 as sale_price.
            yield return new object[] { "RptPriceChangeQueryAppService", Items + @" DELETE FROM t_pc_price_flow_master WHERE sheet_no = 'TRPX1'; DELETE FROM t_pc_price_flow_detail WHERE sheet_no = 'TRPX1';
                INSERT INTO t_pc_price_flow_master (sheet_no, trans_no, branch_no, branch_list, approve_flag, oper_date) VALUES ('TRPX1', 'PX', 'T801', 'T801', '1', GETDATE());
                INSERT INTO t_pc_price_flow_detail (sheet_no, item_no, old_price1, new_price1) VALUES ('TRPX1', 'TR01', 12, 11);",
                new { item_no = "TR01", branch_no = "T801" }, "sale_price", "11" };
            // The stock target links TR01 to shelf TRP1, whose name the report shows.
            yield return new object[] { "RptItemPlaceQueryAppService", Items + @" DELETE FROM t_im_stock_target WHERE item_no = 'TR01'; DELETE FROM t_bd_item_place WHERE place_no = 'TRP1';
                INSERT INTO t_bd_item_place (branch_no, place_no, place_name) VALUES ('T801', 'TRP1', N'一号货架');
                INSERT INTO t_im_stock_target (branch_no, item_no, place_no, min_qty, max_qty) VALUES ('T801', 'TR01', 'TRP1', 1, 9);",
                new { item_no = "TR01" }, "place_name", "一号货架" };
            // TR06 has no delete of its own; the TR% delete at the head of Items removes it. Its
            // class TRC gives the expected class name.
            yield return new object[] { "PeiFangYCJCAppService", Items + @" INSERT INTO t_bd_item_info (item_no, item_name, item_clsno, unit_no, sale_price, combine_sta) VALUES ('TR06', N'配方面包', 'TRC', N'个', 8, '6');",
                new { item_no = "TR06" }, "item_clsname", "报表类" };
            // Two flow rows, 15 and 5, for the same technician sum to 20. Both dates are today,
            // the day the rows are stamped with GETDATE.
            yield return new object[] { "RptTechnicianDeductSumAppService", Items + @" DELETE FROM t_rm_technician_flow WHERE technician_no = 'TRT1'; DELETE FROM t_rm_vip_stored WHERE sheet_no = 'TRV1';
                DELETE FROM t_bd_technician_info WHERE technician_no = 'TRT1'; DELETE FROM t_bd_technician_grade WHERE grade_no = 'TRG';
                INSERT INTO t_bd_technician_grade (grade_no, grade_name) VALUES ('TRG', N'高级');
                INSERT INTO t_bd_technician_info (technician_no, technician_name, branch_no, grade) VALUES ('TRT1', N'钱技师', 'T801', 'TRG');
                INSERT INTO t_rm_vip_stored (sheet_no, server_no, branch_no, oper_date) VALUES ('TRV1', 'SV1', 'T801', GETDATE());
                INSERT INTO t_rm_technician_flow (sheet_no, server_no, technician_no, deduct_amt, oper_date) VALUES ('TRV1', 'SV1', 'TRT1', 15, GETDATE());
                INSERT INTO t_rm_technician_flow (sheet_no, server_no, technician_no, deduct_amt, oper_date) VALUES ('TRV1', 'SV1', 'TRT1', 5, GETDATE());",
                new { technician_no = "TRT1", beginDate = DateTime.Now.ToString("yyyy-MM-dd"), endDate = DateTime.Now.ToString("yyyy-MM-dd") }, "deduct_amt", "20" };
            // The flow row's oper_date is NULL and the service's branch is ALL. The service name
            // is reached through server_no TRSV2 on the stored row.
            yield return new object[] { "RptTechnicianDeductDetailAppService", Items + @" DELETE FROM t_rm_technician_flow WHERE technician_no = 'TRT2'; DELETE FROM t_rm_vip_stored WHERE sheet_no = 'TRV2';
                DELETE FROM t_bd_technician_info WHERE technician_no = 'TRT2'; DELETE FROM t_rm_vip_storedinfo WHERE server_no = 'TRSV2';
                INSERT INTO t_bd_technician_info (technician_no, technician_name, branch_no) VALUES ('TRT2', N'孙技师', 'T801');
                INSERT INTO t_rm_vip_storedinfo (server_no, branch_no, server_name) VALUES ('TRSV2', 'ALL', N'足疗');
                INSERT INTO t_rm_vip_stored (sheet_no, server_no, branch_no, cust_no, cust_name, oper_date) VALUES ('TRV2', 'TRSV2', 'T801', 'TRC1', N'客户甲', GETDATE());
                INSERT INTO t_rm_technician_flow (sheet_no, server_no, technician_no, deduct_amt, oper_date) VALUES ('TRV2', 'TRSV2', 'TRT2', 15, NULL);",
                new { technician_no = "TRT2", beginDate = DateTime.Now.ToString("yyyy-MM-dd"), endDate = DateTime.Now.ToString("yyyy-MM-dd") }, "server_name", "足疗" };
            // TRN1 has a purchase sheet dated a minute earlier and an item link; TRN2 has neither.
            // Both supplier reports expect TRN2 in the first row.
            const string suppliers = @"DELETE FROM t_bd_supcust_info WHERE supcust_no LIKE 'TRN%'; DELETE FROM t_pm_sheet_master WHERE sheet_no = 'TRNPO1'; DELETE FROM t_bd_supcust_item WHERE supcust_no LIKE 'TRN%';
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, sale_way, check_out_flag, check_out_day) VALUES ('TRN1', N'有业务供应商', 'S', 'A', '1', 0), ('TRN2', N'无业务供应商', 'S', 'B', '2', 30);
                INSERT INTO t_pm_sheet_master (sheet_no, trans_no, supcust_no, oper_date) VALUES ('TRNPO1', 'PO', 'TRN1', DATEADD(minute, -1, GETDATE()));
                INSERT INTO t_bd_supcust_item (supcust_no, item_no, Branch_no) VALUES ('TRN1', 'TR01', '0000');";
            // Filters on the TRN prefix over today's date range.
            yield return new object[] { "RptItemNoBusinessAppService", suppliers, new { supcust_no = "TRN", beginDate = DateTime.Now.ToString("yyyy-MM-dd"), endDate = DateTime.Now.ToString("yyyy-MM-dd") }, "supcust_no", "TRN2" };
            yield return new object[] { "RptItemNoSupcustAppService", suppliers, new { supcust_no = "TRN" }, "supcust_no", "TRN2" };
            // The expected S01 is the item_subno written by Items.
            yield return new object[] { "RptBatchImportPicAppService", Items, new { item_no = "TR01" }, "item_subno", "S01" };
        }

        private readonly WebHostFixture _web;

        public BasReportTests(WebHostFixture web) { _web = web; }

        [Theory]
        [MemberData(nameof(Reports))]
        public void ReportShowsTheRowsOfItsQuery(string service, string setup, object conditions, string column, string expected)
        {
            TestDb.Exec(setup);
            // The position window 1 to 50 and the head-office operator are the same in every case;
            // only conditions vary.
            var rows = (JArray)Api.Call(_web, "Bas/" + service + "/Query", new
            {
                beginPosition = 1, endPosition = 50, sort = "", asc = true, conditions,
                currentOperId = "1001", currentBranchNo = "0000", currentBranchTradeType = "0", isAreaLogin = false, currentAreaNo = "", time = DateTime.Now
            })["result"];
            // Fails here if the query found nothing, so the read below has a first row.
            Assert.NotEmpty(rows);
            // A float such as 12.0 is turned into a decimal and formatted with 0.#### to give 12,
            // which matches the expected string. Other tokens are read as strings.
            string actual = rows[0][column].Type == JTokenType.Float ? ((decimal)rows[0][column]).ToString("0.####") : (string)rows[0][column];
            Assert.Equal(expected, actual);
        }

        /// <summary>
        /// Runs after every case of the theory.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
