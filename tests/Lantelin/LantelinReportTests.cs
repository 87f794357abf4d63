// The back-room reports through the program's handler: each of the 32 reports runs its query on the sheets
// this test writes for store TL02 (one approved sheet of each kind with one line of 3 breads at 4, sold at 8; a
// stock count of 3 breads; a sale of 2 breads for 16) and shows the row and the totals its SQL computes; one
// report is exported to an Excel file under the site's ExportFiles.
using System;
using System.Collections.Generic;
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Rtm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Lantelin
{
    /// <summary>
    /// xUnit builds a new instance for every test case. The constructor therefore seeds the data
    /// and Dispose drops it once per case.
    /// </summary>
    [Collection("web")]
    public class LantelinReportTests : IDisposable
    {
        /// <summary>
        /// Six approved sheets, TLRMB, TLRMC, TLRME, TLRRE, TLRMI and TLRMK, each with sheet_amt 12
        /// and one line of 3 TLR01 at cost 4 (3 × 4 = 12) and sale price 8 (3 × 8 = 24). There is
        /// also stock count TLRDC with sheet_amt 24 and one line counting 3 of a stock of 5, and
        /// sale TLRF1 of 2 at 8 = 16, paid 16.
        /// </summary>
        private const string Sheets = @"
INSERT INTO t_ms_sheet_master (sheet_no, trans_no, branch_no, d_branch_no, comb_item_no, com_item_qty, approve_flag, oper_id, confirm_man, order_man, oper_date, work_date, sheet_amt, memo)
SELECT 'TLR' + t, t, 'TL02', 'TL02', 'TLR01', 1, '1', 'TLO1', 'TLO1', 'TLO1', GETDATE(), GETDATE(), 12, N'报表'
FROM (SELECT 'MB' AS t UNION ALL SELECT 'MC' UNION ALL SELECT 'ME' UNION ALL SELECT 'RE' UNION ALL SELECT 'MI' UNION ALL SELECT 'MK') x;
INSERT INTO t_ms_sheet_detail (sheet_no, item_no, real_qty, valid_price, sale_price, sub_amt, orgi_price, row_id, branch_no)
SELECT sheet_no, 'TLR01', 3, 4, 8, 12, 4, 1, 'TL02' FROM t_ms_sheet_master WHERE sheet_no LIKE 'TLR%';
INSERT INTO t_im_check_master (sheet_no, trans_no, branch_no, approve_flag, oper_id, confirm_man, oper_date, work_date, sheet_amt, check_no, memo)
VALUES ('TLRDC', 'DC', 'TL02', '1', 'TLO1', 'TLO1', GETDATE(), GETDATE(), 24, 'TLRCK', N'报表');
INSERT INTO t_im_check_detail (sheet_no, item_no, real_qty, stock_qty, in_price, sale_price, row_id) VALUES ('TLRDC', 'TLR01', 3, 5, 4, 8, 1);
INSERT INTO t_rm_saleflow (flow_no, flow_id, branch_no, item_no, sell_way, sale_qnty, sale_price, sale_money, source_price, in_price, oper_date, oper_id, suit_flag)
VALUES ('TLRF1', 1, 'TL02', 'TLR01', 'A', 2, 8, 16, 8, 4, GETDATE(), 'TLO1', 'N');
INSERT INTO t_rm_payflow (flow_no, flow_id, branch_no, pay_way, pay_amount, sale_amount, sell_way, oper_date, oper_id, coin_rate)
VALUES ('TLRF1', 1, 'TL02', 'RMB', 16, 16, 'A', GETDATE(), 'TLO1', 1);";

        /// <summary>
        /// Each of the 32 rows gives the service, a column of the single row it answers, and the
        /// expected value as text. Amounts are compared without trailing zeros.
        /// </summary>
        public static IEnumerable<object[]> Reports()
        {
            // service, column of the first row, value expected there
            yield return new object[] { "MBRptQueryByBillAppService", "sheet_saleamt", "24" };
            // 12 is the line's cost, 3 × valid_price 4. The 24 in other rows is its sale value, 3
            // × sale_price 8.
            yield return new object[] { "MBRptQueryByClassAppService", "mrin_money", "12" };
            yield return new object[] { "MBRptQueryByDetailAppService", "sale_money", "24" };
            yield return new object[] { "MBRptQueryByItemAppService", "mrin_money", "12" };
            // 面包师 is the name of operator TLO1, who is order_man on every seeded sheet.
            yield return new object[] { "MBRptQueryByOperAppService", "order_name", "面包师" };
            // 吐司 is the name of item TLR01, the combined item of every seeded sheet.
            yield return new object[] { "MCRptQueryByBillAppService", "comb_item_name", "吐司" };
            yield return new object[] { "MCRptQueryByClassAppService", "mrin_money", "12" };
            yield return new object[] { "MCRptQueryByDetailAppService", "sub_amt", "12" };
            yield return new object[] { "MCRptQueryByItemAppService", "mrin_money", "12" };
            yield return new object[] { "MCRptQueryByOperAppService", "order_name", "面包师" };
            yield return new object[] { "MIRptQueryByBillAppService", "dc_amt", "12" };
            yield return new object[] { "MIRptQueryByDetailAppService", "sale_amt", "24" };
            yield return new object[] { "MIRptQueryByItemAppService", "dc_amt", "12" };
            yield return new object[] { "MIRptQueryByOperAppService", "sale_amt", "24" };
            yield return new object[] { "MKRptQueryByBillAppService", "sheet_saleamt", "24" };
            yield return new object[] { "MKRptQueryByClassAppService", "mrin_money", "12" };
            yield return new object[] { "MKRptQueryByDetailAppService", "sale_money", "24" };
            yield return new object[] { "MKRptQueryByItemAppService", "mrin_money", "12" };
            yield return new object[] { "LliaoOutRptQueryByBillAppService", "sheet_saleamt", "24" };
            yield return new object[] { "LliaoOutRptQueryByClassAppService", "msale_money", "24" };
            yield return new object[] { "LliaoOutRptQueryByDetailAppService", "valid_money", "12" };
            yield return new object[] { "LliaoOutRptQueryByItemAppService", "sale_money", "24" };
            yield return new object[] { "LliaoOutRptQueryByOperAppService", "sheet_amt", "12" };
            // 3 is the quantity of the single seeded line.
            yield return new object[] { "LliaoBackRptQueryByBillAppService", "sheet_qty", "3" };
            // The class name comes from the seeded class TLRC.
            yield return new object[] { "LliaoBackRptQueryByClassAppService", "item_clsname", "面包类" };
            yield return new object[] { "LliaoBackRptQueryByDetailAppService", "sale_money", "24" };
            yield return new object[] { "LliaoBackRptQueryByItemAppService", "real_qty", "3" };
            yield return new object[] { "LliaoBackRptQueryByOperAppService", "sheet_saleamt", "24" };
            // 12 matches the counted 3 at in_price 4, not the check master's sheet_amt of 24.
            yield return new object[] { "DCRptQueryByClsAppService", "check_amt", "12" };
            yield return new object[] { "DCRptQueryByDetailAppService", "check_qty", "3" };
            // 16 is the sale flow TLRF1, 2 at 8.
            yield return new object[] { "STRptQueryByDetailAppService", "sale_money", "16" };
            yield return new object[] { "STRptQueryBySumAppService", "sale_amt", "16" };
        }

        private readonly WebHostFixture _web;

        /// <summary>
        /// Items runs Drop first, and Drop also deletes every TLR sheet. The sheets must therefore
        /// be written after Items, or they would be removed again.
        /// </summary>
        public LantelinReportTests(WebHostFixture web)
        {
            _web = web;
            LantelinSeed.Items();
            TestDb.Exec(Sheets);
        }

        /// <summary>
        /// Removes the seed and every TLR sheet, including lines that single tests added.
        /// </summary>
        public void Dispose()
        {
            LantelinSeed.Drop();
        }

        /// <summary>
        /// The paged form (positions 1 to 50, a sort and a time) is used for Query. The unpaged
        /// form carries only the conditions and the login fields and is used for CreateReportSum
        /// and the sums.
        /// </summary>
        private static object Args(bool paged)
        {
            var conditions = new { branch_no = "TL02" };
            if (!paged)
                return new { conditions, currentOperId = "1001", currentBranchNo = "0000", currentBranchTradeType = "0", isAreaLogin = false, currentAreaNo = "" };
            return new
            {
                beginPosition = 1, endPosition = 50, sort = "", asc = true, conditions,
                currentOperId = "1001", currentBranchNo = "0000", currentBranchTradeType = "0", isAreaLogin = false, currentAreaNo = "", time = DateTime.Now
            };
        }

        /// <summary>
        /// Query must answer exactly one row. CreateReportSum must report a total of 1 for the same
        /// conditions.
        /// </summary>
        [Theory]
        [MemberData(nameof(Reports))]
        public void Report_shows_the_row_and_totals_its_query_computes(string service, string column, string expected)
        {
            var rows = (JArray)Api.Call(_web, "Lantelin/" + service + "/Query", Args(true))["result"];
            Assert.Single(rows);
            JToken value = rows[0][column];
            // A Float token is turned into a decimal and printed with "0.####", so 24.0 compares
            // as "24". Any other token is compared as its string.
            Assert.Equal(expected, value.Type == JTokenType.Float ? ((decimal)value).ToString("0.####") : (string)value);

            JToken sum = Api.Call(_web, "Lantelin/" + service + "/CreateReportSum", Args(false))["result"];
            Assert.Equal(1, (int)sum["total"]);
        }

        [Theory]
        [InlineData("MBRptQueryByDetailAppService", "TLRMB")]
        [InlineData("MKRptQueryByDetailAppService", "TLRMK")]
        [InlineData("LliaoOutRptQueryByDetailAppService", "TLRME")]
        [InlineData("LliaoBackRptQueryByDetailAppService", "TLRRE")]
        public void Detail_report_lists_a_line_of_no_quantity_beside_the_others(string service, string sheetNo)
        {
            // Adds a second line of quantity 0 and amount 0 (row_id 2) to the given sheet. The
            // detail report must list it beside the seeded line, giving 2 rows.
            TestDb.Exec("INSERT INTO t_ms_sheet_detail (sheet_no, item_no, real_qty, valid_price, sale_price, sub_amt, orgi_price, row_id, branch_no) VALUES (@n, 'TLR01', 0, 4, 8, 0, 4, 2, 'TL02')", "@n", sheetNo);
            var rows = (JArray)Api.Call(_web, "Lantelin/" + service + "/Query", Args(true))["result"];
            Assert.Equal(2, rows.Count);
        }

        [Fact]
        public void Processing_by_operator_sums_each_line_s_amount()
        {
            // Adds 1 unit at cost 6 and sale price 10 to TLRMI. The expected sums are qty 3 + 1 =
            // 4, dc_amt 12 + 6 = 18 and sale_amt 3 × 8 + 1 × 10 = 34, still in one operator row.
            TestDb.Exec("INSERT INTO t_ms_sheet_detail (sheet_no, item_no, real_qty, valid_price, sale_price, sub_amt, orgi_price, row_id, branch_no) VALUES ('TLRMI', 'TLR01', 1, 6, 10, 6, 6, 2, 'TL02')");
            var rows = (JArray)Api.Call(_web, "Lantelin/MIRptQueryByOperAppService/Query", Args(true))["result"];
            JToken row = Assert.Single(rows);
            Assert.Equal(4m, (decimal)row["real_qty"]);
            Assert.Equal(18m, (decimal)row["dc_amt"]);
            Assert.Equal(34m, (decimal)row["sale_amt"]);
        }

        [Fact]
        public void Assembly_detail_totals_count_a_sheet_s_combined_quantity_once()
        {
            // TLRMC gets a second line, so the detail totals count 2 rows. com_item_qty stays at
            // the master's 1 instead of being added once per line, which would give 2.
            TestDb.Exec("INSERT INTO t_ms_sheet_detail (sheet_no, item_no, real_qty, valid_price, sale_price, sub_amt, orgi_price, row_id, branch_no) VALUES ('TLRMC', 'TLR01', 1, 6, 10, 6, 6, 2, 'TL02')");
            JToken sum = Api.Call(_web, "Lantelin/MCRptQueryByDetailAppService/CreateReportSum", Args(false))["result"];
            Assert.Equal(2, (int)sum["total"]);
            Assert.Equal(1m, (decimal)sum["row"]["com_item_qty"]);
        }

        [Fact]
        public void Bakery_receipts_are_exported_to_an_Excel_file_under_ExportFiles()
        {
            // Each export column names a field of the report row, the title used as the sheet's
            // header, and its position.
            var columns = new JArray
            {
                new JObject { ["field"] = "sheet_no", ["title"] = "单号", ["orderIndex"] = 1 },
                new JObject { ["field"] = "sheet_saleamt", ["title"] = "销售金额", ["orderIndex"] = 2 }
            };
            // filePath and error go in empty, and the answer returns them under out.
            var args = new JObject
            {
                ["sort"] = null, ["asc"] = true, ["sum"] = null, ["columns"] = columns,
                ["conditions"] = new JObject { ["branch_no"] = "TL02", ["reportName"] = "现烤入库" },
                ["currentOperId"] = "1001", ["currentBranchNo"] = "0000", ["currentBranchTradeType"] = "0", ["isAreaLogin"] = false,
                ["currentAreaNo"] = "", ["filePath"] = "", ["error"] = ""
            };
            JObject answer = Api.Call(_web, "Lantelin/MBRptQueryByBillAppService/Export", args);
            Assert.True((bool)answer["result"], (string)answer["out"]["error"]);
            // out.filePath is resolved against the site folder by RtmReportEntryTests.SiteFile.
            // The read sheet's columns are named by the titles given above, 单号 and 销售金额.
            DataTable sheet = ExcelHelper.GetDataTable(RtmReportEntryTests.SiteFile((string)answer["out"]["filePath"]), true);
            Assert.Equal("TLRMB", Convert.ToString(sheet.Rows[0]["单号"]));
            // The exported sale amount is TLRMB's 3 × 8 = 24.
            Assert.Equal(24m, Convert.ToDecimal(sheet.Rows[0]["销售金额"]));
        }
    }
}
