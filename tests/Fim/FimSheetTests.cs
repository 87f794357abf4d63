// The supplier-settlement sheets (Fim) through the program's handler: payments, receipts, settlements, charges,
// rebates and price differences of the store 9U01 and the supplier 9US1 the test makes; the consignment write-off
// and settlement over batches; rebate plans; the payables of a head branch's stores; and the export of a sheet list.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Fim
{
    /// <summary>The head branch 9U00 with its store 9U01 (and 9U02 of another head), the supplier 9US1 and the item 9UI001.</summary>
    public sealed class FimSheetRows : IDisposable
    {
        /// <summary>
        /// Runs Dispose before inserting so that rows with these fixed numbers, left by a run that
        /// stopped before its own cleanup, are removed first. The fixture then builds the branch
        /// tree the tests rely on: 9U01 under the head 9U00, and 9U02 under 0000 rather than 9U00.
        /// It also adds the supplier 9US1 with flag S and the item 9UI001, whose price is 3 and
        /// sale price 5.
        /// </summary>
        public FimSheetRows()
        {
            Dispose();
            TestDb.Exec(@"
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, branch_header) VALUES ('9U00', N'结算总店', '0', '0000'),
    ('9U01', N'结算分店', '0', '9U00'), ('9U02', N'他店', '0', '0000');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag) VALUES ('9US1', N'结算供应商', 'S');
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, status, combine_sta, purchase_spec)
VALUES ('9UI001', N'代销品', '9UI001', 3, 5, '1', '0', 1);");
        }

        /// <summary>
        /// Deletes every row the tests leave behind. Sheet heads are found by operator 9U1, which
        /// Master puts on every head, and the other rows by supplier, item or branch number. Each
        /// detail table is cleared before its head table because the detail rows are picked through
        /// a subquery on the head's sheet numbers, which would find nothing once the heads are
        /// gone. The DZ detail rows are removed through t_fm_recpay_ly_master. Batch breakpoints go
        /// before t_im_flow for the same reason, and the item, supplier and branches go last.
        /// </summary>
        public void Dispose()
        {
            TestDb.Exec(@"
DELETE FROM t_fm_recpay_detail WHERE sheet_no IN (SELECT sheet_no FROM t_fm_recpay_master WHERE oper_id = '9U1' UNION SELECT sheet_no FROM t_fm_recpay_gx_master WHERE oper_id = '9U1');
DELETE FROM t_fm_recpay_master WHERE oper_id = '9U1';
DELETE FROM t_fm_recpay_gx_master WHERE oper_id = '9U1';
DELETE FROM t_fm_recpay_ly_detail WHERE sheet_no IN (SELECT sheet_no FROM t_fm_recpay_ly_master WHERE oper_id = '9U1');
DELETE FROM t_fm_recpay_dz_detail WHERE sheet_no IN (SELECT sheet_no FROM t_fm_recpay_ly_master WHERE oper_id = '9U1');
DELETE FROM t_fm_recpay_ly_master WHERE oper_id = '9U1';
DELETE FROM t_fm_charge_detail WHERE sheet_no IN (SELECT sheet_no FROM t_fm_charge_master WHERE oper_id = '9U1');
DELETE FROM t_fm_charge_master WHERE oper_id = '9U1';
DELETE FROM t_fm_recpay_ft_detail WHERE sheet_no IN (SELECT sheet_no FROM t_fm_recpay_ft_master WHERE oper_id = '9U1');
DELETE FROM t_fm_recpay_ft_master WHERE oper_id = '9U1';
DELETE FROM t_fm_rebate_detail WHERE sheet_no IN (SELECT sheet_no FROM t_fm_rebate_master WHERE oper_id = '9U1');
DELETE FROM t_fm_rebate_master WHERE oper_id = '9U1';
DELETE FROM t_kb_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_kb_sheet_master WHERE oper_id = '9U1');
DELETE FROM t_kb_sheet_master WHERE oper_id = '9U1';
DELETE FROM t_rm_rebate_detail WHERE rebate_no IN (SELECT rebate_no FROM t_rm_rebate_master WHERE oper_id = '9U1');
DELETE FROM t_rm_rebate_branch WHERE rebate_no IN (SELECT rebate_no FROM t_rm_rebate_master WHERE oper_id = '9U1');
DELETE FROM t_rm_rebate_master WHERE oper_id = '9U1';
DELETE FROM t_fm_recpay_flow WHERE supcust_no = '9US1';
DELETE FROM t_im_batch_out WHERE item_no = '9UI001';
DELETE FROM t_im_batch_suspend WHERE item_no = '9UI001';
DELETE FROM t_im_batch WHERE item_no = '9UI001';
DELETE FROM t_sys_batch_breakpoint WHERE flow_id IN (SELECT flow_id FROM t_im_flow WHERE item_no = '9UI001');
DELETE FROM t_im_flow WHERE item_no = '9UI001';
DELETE FROM t_bd_item_info WHERE item_no = '9UI001';
DELETE FROM t_bd_supcust_info WHERE supcust_no = '9US1';
DELETE FROM t_bd_branch_info WHERE branch_no IN ('9U00', '9U01', '9U02');");
        }
    }

    /// <summary>
    /// Shares the web host of the "web" collection. FimSheetRows is built once for the whole class,
    /// so every test sees the same base rows. Tests that add rows outside Dispose's reach, or that
    /// could disturb later tests, remove them in a finally block.
    /// </summary>
    [Collection("web")]
    public class FimSheetTests : IClassFixture<FimSheetRows>
    {
        /// <summary>
        /// Every sheet is posted as store 9U01, so stored sheet numbers are expected to begin with
        /// the sheet code followed by 9U01, as in CP9U01.
        /// </summary>
        private const string Branch = "9U01";
        private readonly WebHostFixture _web;

        public FimSheetTests(WebHostFixture web, FimSheetRows rows) { _web = web; }

        /// <summary>The sheet service, its own head fields, one line, and the head and line tables.</summary>
        public static IEnumerable<object[]> Sheets()
        {
            // A payment line that settles purchase voucher PI9U0001 for 20, selected through
            // chr_selected 1. The CP, DP, RP, ZP and RV rows below share it.
            const string payLine = "{\"voucher_no\":\"PI9U0001\",\"sheet_amt\":20,\"sheet_amt_native\":20,\"other_amt\":0,\"discount\":1,\"chr_selected\":\"1\"}";
            const string supplier = "{\"sup_no\":\"9US1\",\"pay_way\":\"RMB\"}";
            // A line for the DX and LY sheets with sale amount 10 at rate 0.1, giving
            // sup_ly_amount 1 and ac_amount 9 (10 − 1).
            const string lyLine = "{\"branch_no\":\"9U01\",\"item_no\":\"9UI001\",\"sale_qty\":2,\"sale_amount\":10,\"sup_ly_rate\":0.1,\"sup_ly_amount\":1,\"tax\":0.13,\"ac_amount\":9}";
            const string lyHead = "{\"sup_no\":\"9US1\",\"start_date\":\"2024-05-01\",\"end_date\":\"2024-05-31\"}";
            const string chargeLine = "{\"charge_no\":\"01\",\"sub_amt\":15,\"remark\":\"r\"}";
            const string shareLine = "{\"flow_no\":\"9UF1\",\"giftcert_no\":\"9UG1\",\"card_id\":\"9UC1\",\"preferential_amt\":10,\"share_type\":\"1\",\"share_rate\":0.5,\"share_amt\":5,\"chr_selected\":\"1\"}";
            // Each row holds the service name, the head's own fields merged into Master, one line,
            // the head table whose approve_flag is checked, and the line table whose rows are
            // counted. CP and DP heads go to t_fm_recpay_gx_master while RP, ZP, RV and TE go to
            // t_fm_recpay_master, but all of them use t_fm_recpay_detail. For that reason Dispose
            // finds those details through both head tables.
            yield return new object[] { "CP", supplier, payLine, "t_fm_recpay_gx_master", "t_fm_recpay_detail" };
            yield return new object[] { "DP", supplier, payLine, "t_fm_recpay_gx_master", "t_fm_recpay_detail" };
            yield return new object[] { "RP", supplier, payLine, "t_fm_recpay_master", "t_fm_recpay_detail" };
            yield return new object[] { "ZP", supplier, payLine, "t_fm_recpay_master", "t_fm_recpay_detail" };
            // RV names the same supplier number through VipId instead of sup_no.
            yield return new object[] { "RV", "{\"VipId\":\"9US1\",\"pay_way\":\"RMB\"}", payLine, "t_fm_recpay_master", "t_fm_recpay_detail" };
            // The TE head and line both carry reception_no 9UR1, and the line carries extract_amt
            // 2 beside sheet_amt 20.
            yield return new object[] { "TE", "{\"agency_no\":\"9UA1\",\"reception_no\":\"9UR1\",\"pay_way\":\"RMB\"}",
                "{\"record_no\":\"9UREC1\",\"reception_no\":\"9UR1\",\"sheet_amt\":20,\"extract_amt\":2,\"already_amt\":0,\"other_amt\":0,\"discount\":1,\"chr_selected\":\"1\"}",
                "t_fm_recpay_master", "t_fm_recpay_detail" };
            yield return new object[] { "DX", lyHead, lyLine, "t_fm_recpay_ly_master", "t_fm_recpay_ly_detail" };
            yield return new object[] { "LY", lyHead, lyLine, "t_fm_recpay_ly_master", "t_fm_recpay_ly_detail" };
            // FG and HB share the charge tables and the same line of charge 01 for 15.
            yield return new object[] { "FG", "{\"sup_no\":\"9US1\",\"inout_flag\":1}", chargeLine, "t_fm_charge_master", "t_fm_charge_detail" };
            yield return new object[] { "HB", "{\"sup_no\":\"9US1\",\"inout_flag\":1}", chargeLine, "t_fm_charge_master", "t_fm_charge_detail" };
            // The FB head carries only a pay way, while FS adds the supplier. Both use the share
            // line: preferential 10 at rate 0.5, giving share_amt 5.
            yield return new object[] { "FB", "{\"pay_way\":\"RMB\"}", shareLine, "t_fm_recpay_ft_master", "t_fm_recpay_ft_detail" };
            yield return new object[] { "FS", supplier, shareLine, "t_fm_recpay_ft_master", "t_fm_recpay_ft_detail" };
            // The GF head has its own date range and scheme name, and its line gives the item a
            // rebate_rate of 5.
            yield return new object[] { "GF", "{\"scheme_name\":\"返佣\",\"begin_date\":\"2024-05-01\",\"end_date\":\"2024-05-31\",\"inout_flag\":1,\"pay_way\":\"RMB\"}",
                "{\"type_no\":\"1\",\"item_no\":\"9UI001\",\"rebate_rate\":5}", "t_fm_rebate_master", "t_fm_rebate_detail" };
            // The KB head names the supplier through supcust_no and the purchase voucher. Its line
            // has 2 units repriced from 3 to 2.5, so kb_amt is 1 (2 × 0.5).
            yield return new object[] { "KB", "{\"supcust_no\":\"9US1\",\"voucher_no\":\"PI9U0001\"}",
                "{\"item_no\":\"9UI001\",\"kb_qty\":2,\"old_price\":3,\"new_price\":2.5,\"kb_amt\":1}", "t_kb_sheet_master", "t_kb_sheet_detail" };
        }

        /// <summary>
        /// Saves a new sheet, reads back the line's stored flow_id, then approves it. Approval is
        /// checked in the head table through approve_flag 1 and confirm_man. confirm_man must equal
        /// operId 1001, sent with the call, and not the head's oper_id 9U1.
        /// </summary>
        [Theory]
        [MemberData(nameof(Sheets))]
        public void Sheet_is_saved_with_its_line_and_approved(string sheet, string head, string lineJson, string headTable, string lineTable)
        {
            JObject master = Master(null, head);
            JObject line = JObject.Parse(lineJson);
            // A flow_id of 0 is sent for a line that has not been stored yet.
            line["flow_id"] = 0;
            JObject saved = Call(sheet, "SaveSheet", Save(master, line));
            // Call has already failed the test on an HTTP or top-level error, so an empty err here
            // means the service itself accepted the sheet.
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith(sheet + Branch, sheetNo);
            // Exactly one stored line shows that the single line in detDTOs was written once.
            DataTable lines = TestDb.Table("SELECT flow_id FROM " + lineTable + " WHERE sheet_no = @n", "@n", sheetNo);
            Assert.Equal(1, lines.Rows.Count);

            // Approval refers to the stored line, so the flow_id given by the database replaces
            // the 0 used on save.
            line["flow_id"] = Convert.ToDecimal(lines.Rows[0]["flow_id"]);
            JObject approved = Call(sheet, "ApproveSheet", Approve(Master(sheetNo, head), line));
            // A failed approval leaves result null. The err text then serves as the assertion
            // message.
            Assert.True(approved["result"].Type != JTokenType.Null, (string)approved["out"]["err"]);
            DataRow stored = TestDb.Table("SELECT approve_flag, confirm_man FROM " + headTable + " WHERE sheet_no = @n", "@n", sheetNo).Rows[0];
            Assert.Equal("1", stored["approve_flag"]);
            Assert.Equal("1001", stored["confirm_man"]);
        }

        /// <summary>
        /// Saves a sheet, then sends the same line again with its stored flow_id and the given
        /// amount field set to 30, both in detDTOs and in updatedDetDTOs. Exactly one stored line
        /// with 30 must remain. A second row would mean the edit was added as a new line instead of
        /// replacing the first one.
        /// </summary>
        [Theory]
        [InlineData("DP", "sheet_amt")]
        [InlineData("RP", "sheet_amt")]
        [InlineData("ZP", "sheet_amt")]
        [InlineData("TE", "sheet_amt")]
        [InlineData("FB", "share_amt")]
        [InlineData("FS", "share_amt")]
        [InlineData("DX", "sale_amount")]
        [InlineData("LY", "sale_amount")]
        public void Edited_line_is_kept_with_its_new_amount(string sheet, string amount)
        {
            // Reuses the head (index 1), the line (index 2) and the line table (index 4) of the
            // matching Sheets row.
            object[] row = Sheets().First(r => (string)r[0] == sheet);
            string head = (string)row[1], lineTable = (string)row[4];
            JObject line = JObject.Parse((string)row[2]);
            line["flow_id"] = 0;
            string sheetNo = (string)Call(sheet, "SaveSheet", Save(Master(null, head), line))["result"]["sheet_no"];
            line["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM " + lineTable + " WHERE sheet_no = @n", "@n", sheetNo));
            // For DP, for example, sheet_amt changes from 20 to 30, and for FB share_amt changes
            // from 5 to 30.
            line[amount] = 30;
            JObject edit = Save(Master(sheetNo, head), line);
            edit["updatedDetDTOs"] = new JArray(line.DeepClone());
            Assert.Equal("", (string)Call(sheet, "SaveSheet", edit)["out"]["err"]);
            DataRow stored = Assert.Single(TestDb.Table("SELECT " + amount + " FROM " + lineTable + " WHERE sheet_no = @n", "@n", sheetNo).Rows.Cast<DataRow>());
            Assert.Equal(30m, Convert.ToDecimal(stored[amount]));
        }

        /// <summary>
        /// Asks each service to delete a sheet number that was never stored, built from the sheet
        /// code, the branch and GONE. The answer must be false, with a message that quotes that
        /// number. DZ is included here although Sheets has no DZ row.
        /// </summary>
        [Theory]
        [InlineData("HB")]
        [InlineData("FG")]
        [InlineData("DP")]
        [InlineData("RP")]
        [InlineData("ZP")]
        [InlineData("RV")]
        [InlineData("TE")]
        [InlineData("DX")]
        [InlineData("DZ")]
        [InlineData("FB")]
        [InlineData("FS")]
        [InlineData("KB")]
        public void Deleting_a_sheet_no_longer_stored_answers_why(string sheet)
        {
            // For HB, for example, the number sent is HB9U01GONE.
            JObject deleted = Call(sheet, "DeleteSheet", new JObject { ["sheetNo"] = sheet + Branch + "GONE", ["operId"] = "1001", ["branchNo"] = Branch, ["err"] = "" });
            Assert.False((bool)deleted["result"]);
            Assert.Equal("单据【" + sheet + Branch + "GONE】不存在！", (string)deleted["out"]["err"]);
        }

        /// <summary>
        /// Batch 9UB2 took in 10 units and has 2 out on consignment (dx_qty 2, al_qty 0) through
        /// the delivery 9USO7. A DZ sheet settles cur_qty 2 against that delivery. After approval,
        /// the delivery's al_qty must be 2 and its paid_flag 1. A second sheet for the same
        /// delivery must then be refused on approval with the service's message.
        /// </summary>
        [Fact]
        public void Consignment_settlement_records_what_is_settled_on_the_delivery_it_settles()
        {
            TestDb.Exec(@"INSERT INTO t_im_batch (flow_id, batch_no, branch_no, item_no, supcust_no, trans_no, sale_way, oper_date, in_qty, in_price, settle_qty, out_qty, dx_qty, al_qty)
                          VALUES (990001, '9UB2', '9U01', '9UI001', '9US1', 'PI', 'B', '2024-05-01', 10, 3, 8, 2, 2, 0);
                          INSERT INTO t_im_batch_out (batch_no, in_branch_no, item_no, supcust_no, trans_no, voucher_no, oper_date, out_qty, out_amt, dx_qty, al_qty, paid_flag, sale_way)
                          VALUES ('9UB2', '9U01', '9UI001', '9US1', 'SO', '9USO7', '2024-05-06', 2, 10, 2, 0, '0', 'B');");
            // The delivery's flow_id is given by the database, so it is read back and put into the
            // line as out_flow_no.
            decimal delivery = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_im_batch_out WHERE batch_no = '9UB2'"));
            const string head = "{\"sup_no\":\"9US1\",\"start_date\":\"2024-05-01\",\"end_date\":\"2024-05-31\"}";
            var line = new JObject
            {
                ["flow_id"] = 0, ["branch_no"] = Branch, ["item_no"] = "9UI001", ["out_qty"] = 2, ["out_amt"] = 10, ["settle_price"] = 3,
                ["dx_qty"] = 2, ["al_qty"] = 0, ["cur_qty"] = 2, ["out_flow_no"] = delivery, ["out_voucher_no"] = "9USO7", ["in_batch_no"] = "9UB2"
            };
            string sheetNo = (string)Call("DZ", "SaveSheet", Save(Master(null, head), line))["result"]["sheet_no"];
            // DZ lines are stored in t_fm_recpay_dz_detail, not in the LY detail table.
            line["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_fm_recpay_dz_detail WHERE sheet_no = @n", "@n", sheetNo));
            JObject approved = Call("DZ", "ApproveSheet", Approve(Master(sheetNo, head), line));
            Assert.Equal("", (string)approved["out"]["err"]);
            DataRow settled = TestDb.Table("SELECT al_qty, paid_flag FROM t_im_batch_out WHERE flow_id = @f", "@f", delivery).Rows[0];
            Assert.Equal(2m, Convert.ToDecimal(settled["al_qty"]));
            // paid_flag 1 follows once al_qty, now 2, equals the delivery's dx_qty of 2.
            Assert.Equal("1", settled["paid_flag"]);

            // A delivery that is settled already is not settled again.
            string again = (string)Call("DZ", "SaveSheet", Save(Master(null, head), (JObject)line.DeepClone()))["result"]["sheet_no"];
            line["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_fm_recpay_dz_detail WHERE sheet_no = @n", "@n", again));
            // The second approval's err must equal this exact message for the delivery that has
            // already been settled.
            Assert.Equal("反写出库表代销已结数量失败！无法找到原单出库存流水。", (string)Call("DZ", "ApproveSheet", Approve(Master(again, head), line))["out"]["err"]);
        }

        /// <summary>
        /// The delivery from batch 9UB3 has 4 units on consignment, and only cur_qty 2 of them is
        /// settled. On the batch row, al_qty must be 2 and paid_flag 2, unlike the full settlement
        /// above, which is checked on the delivery row with flag 1.
        /// </summary>
        [Fact]
        public void Part_settlement_is_counted_on_the_batch_and_marks_it_part_settled()
        {
            TestDb.Exec(@"INSERT INTO t_im_batch (flow_id, batch_no, branch_no, item_no, supcust_no, trans_no, sale_way, oper_date, in_qty, in_price, settle_qty, out_qty, dx_qty, al_qty, paid_flag)
                          VALUES (990003, '9UB3', '9U01', '9UI001', '9US1', 'PI', 'B', '2024-05-01', 10, 3, 6, 4, 4, 0, '0');
                          INSERT INTO t_im_batch_out (batch_no, in_branch_no, item_no, supcust_no, trans_no, voucher_no, oper_date, out_qty, out_amt, dx_qty, al_qty, paid_flag, sale_way)
                          VALUES ('9UB3', '9U01', '9UI001', '9US1', 'SO', '9USO8', '2024-05-06', 4, 20, 4, 0, '0', 'B');");
            decimal delivery = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_im_batch_out WHERE batch_no = '9UB3'"));
            const string head = "{\"sup_no\":\"9US1\",\"start_date\":\"2024-05-01\",\"end_date\":\"2024-05-31\"}";
            var line = new JObject
            {
                ["flow_id"] = 0, ["branch_no"] = Branch, ["item_no"] = "9UI001", ["out_qty"] = 4, ["out_amt"] = 20, ["settle_price"] = 3,
                ["dx_qty"] = 4, ["al_qty"] = 0, ["cur_qty"] = 2, ["out_flow_no"] = delivery, ["out_voucher_no"] = "9USO8", ["in_batch_no"] = "9UB3"
            };
            // The finally block removes batch 9UB3 and its delivery whether or not the asserts
            // pass, so later tests in the class do not meet them.
            try
            {
                string sheetNo = (string)Call("DZ", "SaveSheet", Save(Master(null, head), line))["result"]["sheet_no"];
                line["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_fm_recpay_dz_detail WHERE sheet_no = @n", "@n", sheetNo));
                Assert.Equal("", (string)Call("DZ", "ApproveSheet", Approve(Master(sheetNo, head), line))["out"]["err"]);
                DataRow batch = TestDb.Table("SELECT al_qty, paid_flag FROM t_im_batch WHERE batch_no = '9UB3'").Rows[0];
                Assert.Equal(2m, Convert.ToDecimal(batch["al_qty"]));
                Assert.Equal("2", batch["paid_flag"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_im_batch_out WHERE batch_no = '9UB3'; DELETE FROM t_im_batch WHERE batch_no = '9UB3';");
            }
        }

        /// <summary>
        /// Batch 9UB1 holds 10 units at in price 3, with nothing sold yet. Three unbatched flows of
        /// sale_way A follow: a sale of 4, a return of 1 and a sale of 8. WriteOff must draw them
        /// from the batch and park what the batch cannot cover, marking every flow as batched.
        /// </summary>
        [Fact]
        public void Write_off_takes_sales_and_returns_from_the_consignment_batches_and_parks_the_rest()
        {
            TestDb.Exec(@"INSERT INTO t_im_batch (flow_id, batch_no, branch_no, item_no, supcust_no, trans_no, sale_way, oper_date, in_qty, in_price, settle_qty, out_qty, out_amt, sale_qty, sale_amt, dx_qty, al_qty, ro_qty)
                          VALUES (990002, '9UB1', '9U01', '9UI001', '9US1', 'PI', 'B', '2024-05-01', 10, 3, 10, 0, 0, 0, 0, 0, 0, 0);
                          INSERT INTO t_im_flow (branch_no, item_no, trans_no, db_no, oper_date, real_qty, sale_price, price, voucher_no, sale_way)
                          VALUES ('9U01', '9UI001', 'SO', '-', '2024-05-06', 4, 5, 3, '9USO1', 'A'), ('9U01', '9UI001', 'RI', '+', '2024-05-07', 1, 5, 3, '9URI1', 'A'),
                                 ('9U01', '9UI001', 'SO', '-', '2024-05-08', 8, 5, 3, '9USO2', 'A');");
            // Starts from flowId 0. An empty msg in out means the write-off reported no problem.
            JObject done = Call("DZGuide", "WriteOff", new JObject { ["flowId"] = 0, ["limit"] = 0, ["operID"] = "1001", ["branchNo"] = Branch, ["msg"] = "" });
            Assert.Equal("", (string)done["out"]["msg"]);
            // The returned flow_id must be the highest flow_id among the 9USO sales, which is the
            // 9USO2 flow inserted last.
            Assert.Equal(Convert.ToDecimal(TestDb.Scalar("SELECT MAX(flow_id) FROM t_im_flow WHERE voucher_no LIKE '9USO%'")), (decimal)done["result"]["flow_id"]);

            // 4 sold, 1 back, 8 sold of which 7 are left in the batch: the batch is sold out and 1 waits for the next batch.
            DataRow batch = TestDb.Table("SELECT settle_qty, sale_qty, sale_amt, dx_qty FROM t_im_batch WHERE batch_no = '9UB1'").Rows[0];
            Assert.Equal(0m, Convert.ToDecimal(batch["settle_qty"]));
            Assert.Equal(10m, Convert.ToDecimal(batch["sale_qty"]));
            Assert.Equal(50m, Convert.ToDecimal(batch["sale_amt"]));
            Assert.Equal(10m, Convert.ToDecimal(batch["dx_qty"]));
            // One out row per flow in flow_id order: 4 for the first sale, −1 for the return and 7
            // for the part of 9USO2 the batch could cover.
            Assert.Equal(new[] { 4m, -1m, 7m }, TestDb.Table("SELECT out_qty FROM t_im_batch_out WHERE batch_no = '9UB1' ORDER BY flow_id").Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["out_qty"])));
            // The 1 unit of 9USO2 that the batch could not cover is kept in t_im_batch_suspend
            // under that voucher.
            DataRow parked = TestDb.Table("SELECT voucher_no, out_qty, out_amt FROM t_im_batch_suspend WHERE item_no = '9UI001'").Rows[0];
            Assert.Equal("9USO2", parked["voucher_no"]);
            Assert.Equal(1m, Convert.ToDecimal(parked["out_qty"]));
            // All three source flows must end with batch_flag 1, including 9USO2, whose last unit
            // was parked.
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_im_flow WHERE voucher_no IN ('9USO1', '9URI1', '9USO2') AND ISNULL(batch_flag, '0') <> '1'")));
        }

        /// <summary>
        /// Rebate plans are keyed by rebate_no instead of sheet_no. Saving must return a number
        /// that starts with RB9U01 and store branch_flag as a t_rm_rebate_branch row. Approving
        /// must set approve_flag 1. StopRebatePlan must then set approve_flag 2 and record stop_man
        /// 1001.
        /// </summary>
        [Fact]
        public void Rebate_plan_is_kept_under_its_plan_number_approved_and_stopped()
        {
            var head = new JObject
            {
                ["rebate_name"] = "门店返利", ["rebate_type"] = "1", ["begin_date"] = "2024-05-01", ["end_date"] = "2024-05-31",
                ["branch_flag"] = Branch, ["oper_id"] = "9U1", ["oper_date"] = "2024-05-06 10:00:00"
            };
            // A store-type line (obj_type 1) for 9U01, with three rates.
            var line = new JObject { ["flow_id"] = 0, ["obj_type"] = "1", ["obj_no"] = Branch, ["bigReg_rate"] = 0.1m, ["reg_rate"] = 0.05m, ["branch_rate"] = 0.02m, ["chr_selected"] = "1" };
            JObject saved = Call("RebatePlan", "SaveSheet", Save(head, line));
            string plan = (string)saved["result"]["rebate_no"];
            Assert.StartsWith("RB" + Branch, plan);
            Assert.Equal(Branch, TestDb.Scalar("SELECT branch_no FROM t_rm_rebate_branch WHERE rebate_no = @r", "@r", plan));
            line["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_rm_rebate_detail WHERE rebate_no = @r", "@r", plan));
            // Approval is sent with the plan number under both rebate_no and sheet_no.
            head["rebate_no"] = plan;
            head["sheet_no"] = plan;
            Assert.Equal("", (string)Call("RebatePlan", "ApproveSheet", Approve(head, line))["out"]["err"]);
            Assert.Equal("1", TestDb.Scalar("SELECT approve_flag FROM t_rm_rebate_master WHERE rebate_no = @r", "@r", plan));

            // Stopping takes a list of plan numbers and the operator, and returns true on success.
            Assert.True((bool)Call("RebatePlan", "StopRebatePlan", new JObject { ["rebateList"] = new JArray(plan), ["currOperId"] = "1001" })["result"]);
            DataRow stopped = TestDb.Table("SELECT approve_flag, stop_man FROM t_rm_rebate_master WHERE rebate_no = @r", "@r", plan).Rows[0];
            Assert.Equal("2", stopped["approve_flag"]);
            Assert.Equal("1001", stopped["stop_man"]);
        }

        /// <summary>
        /// Three payables of supplier 9US1: 9UPI1 at 9U01 with 60 open (100 − 40), 9UPI2 at 9U02
        /// with 50 open, and 9UPI3 at 9U01 fully paid (30 − 30). With branch ALL under head 9U00,
        /// only 9UPI1 is expected. 9U02 belongs to head 0000, and 9UPI3 has nothing left to pay.
        /// </summary>
        [Fact]
        public void Payment_of_all_stores_lists_the_open_payables_of_the_head_branch_and_its_stores()
        {
            TestDb.Exec(@"INSERT INTO t_fm_recpay_flow (supcust_no, branch_no, trans_no, voucher_no, should_amt, already_amt, already_amt2, check_flag, oper_date, pay_type)
                          VALUES ('9US1', '9U01', 'PI', '9UPI1', 100, 40, 0, '0', '2024-05-06', 1), ('9US1', '9U02', 'PI', '9UPI2', 50, 0, 0, '0', '2024-05-06', 1),
                                 ('9US1', '9U01', 'PI', '9UPI3', 30, 30, 0, '0', '2024-05-06', 1);");
            // The sheet number DP9U01X is not stored.
            JObject listed = Call("DP", "ReSetDPDTOBySheetNo", new JObject
            {
                ["sheetNo"] = "DP9U01X", ["supcustNo"] = "9US1", ["branch_no"] = "ALL", ["branchHeaderNo"] = "9U00", ["currentBranch"] = Branch,
                ["currentTradeType"] = "0", ["msg"] = "", ["beginDate"] = "2024-05-01", ["endDate"] = "2024-05-31"
            });
            JToken payable = Assert.Single((JArray)listed["result"]);
            Assert.Equal("9UPI1", (string)payable["voucher_no"]);
            Assert.Equal(60m, (decimal)payable["not_amt"]);
            // The branch name comes from t_bd_branch_info for 9U01.
            Assert.Equal("结算分店", (string)payable["branch_name"]);
        }

        /// <summary>
        /// The query 9U0 matches the three fixture branches. All of them have trade_type 0, so
        /// filtering out types 8 and 6 removes none. With page size 2, two rows are returned, while
        /// out.total still counts all 3.
        /// </summary>
        [Theory]
        [InlineData("TE")]
        [InlineData("RebatePlan")]
        [InlineData("HB")]
        [InlineData("RP")]
        public void Branch_picker_counts_all_matching_branches_when_only_trade_types_are_filtered_out(string sheet)
        {
            JObject listed = Call(sheet, "QueryBranches", new JObject
            {
                ["loginBranchNo"] = "0000", ["loginTradeType"] = "0", ["isArea"] = false, ["areaNo"] = "", ["clsNo"] = "", ["contrainTradeTypes"] = null,
                ["filterTradeTypes"] = "8|6", ["query"] = "9U0", ["pageIndex"] = 1, ["pageSize"] = 2, ["currentOperId"] = "1001"
            });
            Assert.Equal(2, ((JArray)listed["result"]).Count);
            Assert.Equal(3, (int)listed["out"]["total"]);
        }

        /// <summary>
        /// The branch report is queried through two argument shapes: one with status, the other
        /// with chainStoreType and currentOperId. A store login of 9U01 searching for 9U01 with
        /// isRptQuery 1 must find exactly that store.
        /// </summary>
        [Theory]
        [InlineData("chainStoreType")]
        [InlineData("status")]
        public void Rebate_plan_branch_report_keeps_the_search_text_of_a_store_login(string overload)
        {
            var args = new JObject
            {
                ["loginBranchNo"] = Branch, ["loginTradeType"] = "0", ["isArea"] = false, ["areaNo"] = "", ["clsNo"] = "", ["contrainTradeTypes"] = null,
                ["filterTradeTypes"] = null, ["query"] = Branch, ["pageIndex"] = null, ["pageSize"] = null, ["isRptQuery"] = "1", ["queryType"] = ""
            };
            // The two shapes differ only in these fields. The shared fields are set above.
            if (overload == "status") args["status"] = "";
            else { args["chainStoreType"] = "0"; args["currentOperId"] = "1001"; }
            JToken found = Assert.Single((JArray)Call("RebatePlan", "QueryBranches", args)["result"]);
            Assert.Equal(Branch, (string)found["id"]);
        }

        /// <summary>
        /// A lookup by id 9U0 with no trade type, from login branch 0000, must return the three
        /// fixture branches 9U00, 9U01 and 9U02.
        /// </summary>
        [Theory]
        [InlineData("RebatePlan")]
        [InlineData("RP")]
        public void Branch_lookup_by_number_without_a_trade_type_lists_the_branches(string sheet)
        {
            JObject found = Call(sheet, "QueryBranchById", new JObject
            {
                ["id"] = "9U0", ["loginTradeType"] = "0", ["tradeType"] = null, ["filterTradeType"] = null, ["clsNo"] = "", ["branchNo"] = "0000",
                ["isArea"] = false, ["areaNo"] = "", ["currentOperId"] = "1001"
            });
            Assert.Equal(3, ((JArray)found["result"]).Count);
        }

        /// <summary>
        /// Purchase sheet PI9U0001 is approved, with 20 units at valid price 3.5, and store 9U01
        /// holds 6 units with avg_cost 3. The item's own price is also 3. Searching by voucher with
        /// kb_type 0 gives a price balance of 0.5 (3.5 − 3), kb_qty 6 from stock and kb_amt 3 (6 ×
        /// 0.5). Searching by date range with kb_type 1 takes kb_qty 20 from the purchase. Once a
        /// branch price of 3.5 is set, no line is left.
        /// </summary>
        [Fact]
        public void Price_difference_guide_lists_the_purchased_items_whose_price_has_changed()
        {
            // The guide's procedure, as KBGuideAppService.QueryGuideItemData runs it.
            TestDb.Exec(@"INSERT INTO t_pm_sheet_master (sheet_no, trans_no, approve_flag, branch_no, supcust_no, work_date, oper_id) VALUES ('PI9U0001', 'PI', '1', '9U01', '9US1', '2024-05-02', '9U1');
                          INSERT INTO t_pm_sheet_detail (sheet_no, item_no, real_qty, valid_price) VALUES ('PI9U0001', '9UI001', 20, 3.5);
                          INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('9U01', '9UI001', 6, 3);");
            // These rows are in tables that Dispose does not clear, so the finally block removes
            // them.
            try
            {
                const string search = "EXEC pr_kbItem_searchData @voucher_no = @v, @begin_date = @b, @end_date = @e, @kb_type = @t, @kbStock0 = @z";
                // The voucher search leaves the date range aside and returns the first row of the
                // result.
                DataRow byStock = TestDb.Table(search, "@v", "PI9U0001", "@b", new DateTime(1900, 1, 1), "@e", new DateTime(1900, 1, 1), "@t", 0, "@z", 1).Rows[0];
                Assert.Equal("9UI001", byStock["item_no"]);
                Assert.Equal(0.5m, Convert.ToDecimal(byStock["price_balance"]));
                Assert.Equal(6m, Convert.ToDecimal(byStock["kb_qty"]));
                Assert.Equal(3m, Convert.ToDecimal(byStock["kb_amt"]));
                // With an empty voucher, the search runs over the date range instead.
                DataRow byPurchase = TestDb.Table(search, "@v", "", "@b", new DateTime(2024, 5, 1), "@e", new DateTime(2024, 5, 31), "@t", 1, "@z", 1).Rows[0];
                Assert.Equal(20m, Convert.ToDecimal(byPurchase["kb_qty"]));
                // No lines once the branch pays what was paid.
                TestDb.Exec("INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price) VALUES ('9U01', '9UI001', 3.5, 5)");
                Assert.Equal(0, TestDb.Table(search, "@v", "PI9U0001", "@b", new DateTime(1900, 1, 1), "@e", new DateTime(1900, 1, 1), "@t", 0, "@z", 1).Rows.Count);
            }
            finally
            {
                TestDb.Exec(@"DELETE FROM t_pc_branch_price WHERE item_no = '9UI001'; DELETE FROM t_im_branch_stock WHERE item_no = '9UI001';
                              DELETE FROM t_pm_sheet_detail WHERE sheet_no = 'PI9U0001'; DELETE FROM t_pm_sheet_master WHERE sheet_no = 'PI9U0001';");
            }
        }

        /// <summary>
        /// CreateExcel turns the posted rows into a file. It returns a relative path under
        /// ExportFiles that begins with the grid name and an underscore. The test finds the web
        /// root, checks that the file exists, then deletes it.
        /// </summary>
        [Fact]
        public void Sheet_list_is_exported_to_an_excel_file_under_the_export_folder()
        {
            JObject exported = Call("CP", "CreateExcel", new JObject
            {
                ["dt"] = new JArray(new JObject { ["sheet_no"] = "CP9U01T", ["sheet_amt"] = 20.5m }),
                ["conditions"] = new JObject { ["queryGridName"] = "供应商付款" }
            });
            string path = (string)exported["result"];
            Assert.StartsWith("ExportFiles/供应商付款_", path);
            string webDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(webDir, "web", "Web.config"))) webDir = Path.GetDirectoryName(webDir.TrimEnd('/'));
            string file = Path.Combine(webDir, "web", path);
            Assert.True(File.Exists(file), file);
            File.Delete(file);
        }

        /// <summary>
        /// Builds a head for branch 9U01 with operator 9U1, the operator Dispose cleans up by.
        /// Merge then adds the sheet's own fields from head and overwrites any default with the
        /// same name. A null sheetNo asks for a new sheet.
        /// </summary>
        private static JObject Master(string sheetNo, string head)
        {
            var master = new JObject { ["sheet_no"] = sheetNo, ["branch_no"] = Branch, ["oper_id"] = "9U1", ["oper_date"] = "2024-05-06 10:00:00", ["memo"] = "t" };
            master.Merge(JObject.Parse(head));
            return master;
        }

        /// <summary>
        /// Wraps a head and one line as a save request. With the change lists left null, the line
        /// is sent only in detDTOs, and callers that edit fill updatedDetDTOs themselves. operId
        /// 1001 is the acting user, while the head's oper_id stays 9U1.
        /// </summary>
        private static JObject Save(JObject master, JObject line)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = new JArray(line), ["addedDetDTOs"] = null, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = null,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Branch, ["branchName"] = "结算分店", ["err"] = ""
            };
        }

        /// <summary>
        /// Approval carries the head and its line without the change lists of a save.
        /// </summary>
        private static JObject Approve(JObject master, JObject line)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = new JArray(line), ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Branch,
                ["branchName"] = "结算分店", ["err"] = ""
            };
        }

        /// <summary>
        /// Posts the arguments to api/Fim/{type}/{method} as user 1001 at branch 9U01. The test
        /// fails unless the answer is HTTP 200 with no top-level error field. Callers read the
        /// parsed body's result and out.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            // The FG service maps to the type name FGAppSerivce, spelled as it stands. Every other
            // code gets AppService appended, as in DPAppService.
            string type = service == "FG" ? "FGAppSerivce" : service + "AppService";
            string answer;
            HttpStatusCode status = _web.Post("api/Fim/" + type + "/" + method, args.ToString(), out answer, "1001", Branch);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            JObject result = JObject.Parse(answer);
            Assert.True(result["error"] == null, service + "." + method + ": " + answer);
            return result;
        }
    }
}
