// The wholesale sheets (Wsm) through the program's handler: sales out (SO, seasonal UO), customer returns (RI,
// seasonal UI), customer orders (SS, seasonal US) and fresh-milk orders (MM), on the store 9T01 the test makes.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Wsm
{
    /// <summary>
    /// The store 9T01 and its customer 9TC1, the milk 9TI001 (wholesale price 4.5, sale price 5, cost 3, 100 in
    /// stock), the yoghurt 9TI002 and the gift box 9TB01 (a bundle of two milks and one yoghurt), all priced at the
    /// store; codes start with 9T.
    /// </summary>
    public sealed class WsmSheetRows : IDisposable
    {
        /// <summary>
        /// Runs Dispose first to clear 9T rows an earlier stopped run may have left. It then
        /// inserts the store, its stock room 9T0101, the customer, the three items, the box's
        /// components, the store prices and the stock.
        /// </summary>
        public WsmSheetRows()
        {
            Dispose();
            // The box 9TB01 has combine_sta 1 and splits into 2 milks and 1 yoghurt, and the
            // milk's purchase_spec is 12. The stock room names 9T01 as its apply_branch_no, and
            // the customer has both a phone and a mobile.
            TestDb.Exec(@"
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, address, branch_tel) VALUES ('9T01', N'批发仓', '0', N'仓库路1号', '0571-1');
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, apply_branch_no) VALUES ('9T0101', N'批发仓一库', '0', '9T01');
INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, sup_addr, sup_tel, mobile) VALUES ('9TC1', N'客户一', 'C', N'客户路2号', '0571-2', '13900000001');
INSERT INTO t_bd_item_cls (item_clsno, item_clsname) VALUES ('9T', N'乳品');
INSERT INTO t_bd_item_brand (item_brand, item_brandname) VALUES ('9TB', N'牧场');
INSERT INTO t_bd_item_info (item_no, item_name, item_subno, price, sale_price, base_price, status, combine_sta, item_clsno, item_brand, unit_no, purchase_spec, sale_tax, purchase_tax)
VALUES ('9TI001', N'牛奶', '9TI001', 3, 5, 4.5, '1', '0', '9T', '9TB', N'瓶', 12, 0.13, 0.13),
       ('9TI002', N'酸奶', '9TI002', 1, 2, 1.5, '1', '0', '9T', '9TB', N'瓶', 1, 0.13, 0.13),
       ('9TB01', N'礼盒', '9TB01', 7, 12, 10, '1', '1', '9T', '9TB', N'盒', 1, 0.13, 0.13);
INSERT INTO t_bd_item_combsplit (comb_item_no, item_no, item_qty) VALUES ('9TB01', '9TI001', 2), ('9TB01', '9TI002', 1);
INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, base_price, sale_flag)
VALUES ('9T01', '9TI001', 3, 5, 4.5, '0'), ('9T01', '9TI002', 1, 2, 1.5, '0'), ('9T01', '9TB01', 7, 12, 10, '0');
INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('9T01', '9TI001', 100, 3), ('9T01', '9TI002', 50, 1);");
        }

        public void Dispose()
        {
            // Order matters here. The origin, extension and line deletes find their rows through
            // the 9T01 sheet heads, and the extension delete also goes through the lines, so heads
            // and lines must still exist when they run. Every sheet any test made at 9T01 is
            // removed here.
            TestDb.Exec(@"
DELETE FROM t_wm_sheet_detail_origin WHERE sheet_no IN (SELECT sheet_no FROM t_wm_sheet_master WHERE branch_no = '9T01');
DELETE FROM t_wm_sheet_detail_extension WHERE flow_id IN (SELECT flow_id FROM t_wm_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_wm_sheet_master WHERE branch_no = '9T01'));
DELETE FROM t_wm_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_wm_sheet_master WHERE branch_no = '9T01');
DELETE FROM t_wm_sheet_master WHERE branch_no = '9T01';
DELETE FROM t_rm_vip_reserve_milk_plan WHERE branch_no = '9T01';
DELETE FROM t_im_branch_stock WHERE branch_no = '9T01';
DELETE FROM t_pc_branch_price WHERE branch_no = '9T01';
DELETE FROM t_bd_item_combsplit WHERE comb_item_no = '9TB01';
DELETE FROM t_bd_item_info WHERE item_no IN ('9TI001', '9TI002', '9TB01');
DELETE FROM t_bd_item_brand WHERE item_brand = '9TB';
DELETE FROM t_bd_item_cls WHERE item_clsno = '9T';
DELETE FROM t_bd_supcust_info WHERE supcust_no = '9TC1';
DELETE FROM t_bd_branch_info WHERE branch_no IN ('9T01', '9T0101');");
        }
    }

    /// <summary>
    /// Tests save sheets at store 9T01 and leave most of them. These sheets accumulate across the
    /// class and are removed only when WsmSheetRows is disposed.
    /// </summary>
    [Collection("web")]
    public class WsmSheetTests : IClassFixture<WsmSheetRows>
    {
        private const string Branch = "9T01";
        private readonly WebHostFixture _web;

        /// <summary>
        /// The fixture is requested only so xUnit creates it; the tests use the Branch constant and
        /// the 9T codes directly.
        /// </summary>
        public WsmSheetTests(WebHostFixture web, WsmSheetRows rows) { _web = web; }

        /// <summary>The sheet service, the kind its sheets are stored as, and whether they are the seasonal variant.</summary>
        public static IEnumerable<object[]> Sheets()
        {
            // UO, UI and US save under SO, RI and SS. They differ only by the SeasonalOrder flag,
            // which is 1 for them and 0 for the plain services.
            yield return new object[] { "SO", "SO", "0" };
            yield return new object[] { "UO", "SO", "1" };
            yield return new object[] { "RI", "RI", "0" };
            yield return new object[] { "UI", "RI", "1" };
            yield return new object[] { "SS", "SS", "0" };
            yield return new object[] { "US", "SS", "1" };
        }

        [Theory]
        [MemberData(nameof(Sheets))]
        public void Sheet_is_saved_read_back_changed_approved_once_and_deleted(string service, string trans, string seasonal)
        {
            // Saves a new sheet (no number) with one line of 10 milks at 4.5. sheet_amt must be
            // 45, and the number starts with the stored kind and the store, such as SO9T01 for UO.
            JObject saved = Call(service, "SaveSheet", Save(Master(null), new JArray(Line(0, "9TI001", 10, 4.5m)), null, null));
            string sheetNo = (string)saved["result"]["sheet_no"];
            Assert.StartsWith(trans + Branch, sheetNo);
            Assert.Equal(45m, (decimal)saved["result"]["sheet_amt"]);
            // SeasonalOrder is read from the stored head, so a UO sheet is an SO row with the flag
            // set to 1.
            DataRow head = TestDb.Table("SELECT trans_no, supcust_no, approve_flag, SeasonalOrder FROM t_wm_sheet_master WHERE sheet_no = @n", "@n", sheetNo).Rows[0];
            Assert.Equal(trans, head["trans_no"]);
            Assert.Equal("9TC1", head["supcust_no"]);
            Assert.Equal(seasonal, head["SeasonalOrder"]);

            JArray read = (JArray)Call(service, "GetDetails", new JObject
            {
                ["dicParams"] = new JObject(), ["sheetNo"] = sheetNo, ["branchNo"] = Branch, ["pageIndex"] = 1, ["pageSize"] = 20,
                ["sort"] = null, ["asc"] = true
            })["result"];
            JToken line = Assert.Single(read);
            Assert.Equal("9TI001", (string)line["item_no"]);
            Assert.Equal(10m, (decimal)line["real_qty"]);
            // The line's flow_id is read back because the change and the approval below must name
            // the existing line.
            decimal flowId = (decimal)line["flow_id"];

            // The same line with quantity 12 is sent both as the sheet's lines and as the updated
            // lines; err must come back empty and the stored real_qty becomes 12.
            JObject changed = Line(flowId, "9TI001", 12, 4.5m);
            Assert.Equal("", (string)Call(service, "SaveSheet", Save(Master(sheetNo), new JArray(changed), null, new JArray(changed)))["out"]["err"]);
            Assert.Equal(12m, Convert.ToDecimal(TestDb.Scalar("SELECT real_qty FROM t_wm_sheet_detail WHERE flow_id = @f", "@f", flowId)));

            JObject approved = Call(service, "ApproveSheet", Approve(Master(sheetNo), new JArray(changed)));
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.True((bool)approved["result"]["isApproved"]);
            head = TestDb.Table("SELECT approve_flag, confirm_man FROM t_wm_sheet_master WHERE sheet_no = @n", "@n", sheetNo).Rows[0];
            Assert.Equal("1", head["approve_flag"]);
            Assert.Equal("1001", head["confirm_man"]);
            // The lines as entered are kept beside the sheet, at the cost of the day.
            DataRow origin = TestDb.Table("SELECT real_qty, cost_price FROM t_wm_sheet_detail_origin WHERE sheet_no = @n", "@n", sheetNo).Rows[0];
            Assert.Equal(12m, Convert.ToDecimal(origin["real_qty"]));
            Assert.Equal(3m, Convert.ToDecimal(origin["cost_price"]));

            // A second approval of the same sheet is refused: result is null and out.err carries
            // the refusal text.
            JObject again = Call(service, "ApproveSheet", Approve(Master(sheetNo), new JArray(changed)));
            Assert.Equal(JTokenType.Null, again["result"].Type);
            Assert.Equal("单据已审核，不能重复审核！", (string)again["out"]["err"]);

            // Deletion is tried on a fresh, unapproved sheet; the approved one stays until the
            // fixture is disposed.
            string second = (string)Call(service, "SaveSheet", Save(Master(null), new JArray(Line(0, "9TI002", 1, 1.5m)), null, null))["result"]["sheet_no"];
            JObject deleted = Call(service, "DeleteSheet", new JObject { ["sheetNo"] = second, ["operId"] = "1001", ["branchNo"] = Branch, ["err"] = "" });
            Assert.True((bool)deleted["result"], (string)deleted["out"]["err"]);
            // Counts are taken straight from the tables, so they prove the head and lines are
            // gone, not only hidden from the service.
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_wm_sheet_master WHERE sheet_no = @n", "@n", second)));
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_wm_sheet_detail WHERE sheet_no = @n", "@n", second)));
        }

        [Fact]
        public void Order_looks_the_item_up_at_the_wholesale_price_of_the_store()
        {
            // An exact lookup of the milk at the store gives result 1 with the item in
            // out.itemDTO. The item is priced from the store's prices (4.5 wholesale, 5 sale) and
            // carries the store stock of 100.
            JObject found = Call("SS", "GetItems", new JObject
            {
                ["stockNo"] = Branch, ["queryParams"] = new JObject { ["itemNo"] = "9TI001", ["isItemExactMatch"] = true, ["branchNo"] = Branch, ["supplyNo"] = "" },
                ["curOperId"] = "1001", ["curBranchNo"] = Branch, ["msg"] = ""
            });
            Assert.Equal(1, (int)found["result"]);
            JToken item = found["out"]["itemDTO"];
            Assert.Equal(4.5m, (decimal)item["valid_price"]);
            Assert.Equal(5m, (decimal)item["sale_price"]);
            Assert.Equal(100m, (decimal)item["stock_qty"]);
            // 0.375 is the wholesale price 4.5 over the milk's purchase_spec of 12.
            Assert.Equal(0.375m, (decimal)item["com_price"]);
            Assert.Equal("乳品", (string)item["item_clsname"]);
        }

        /// <summary>The stock room 9T0101 applies through the store 9T01, which has no applicant branch itself.</summary>
        [Theory]
        [InlineData("SS")]
        [InlineData("US")]
        public void Branch_picker_names_the_applicant_branch_of_a_stock_room(string service)
        {
            // The query 9T0101 must match only the stock room; the applicant names come from its
            // store.
            JToken room = Assert.Single((JArray)Call(service, "QueryBranches", new JObject
            {
                ["loginBranchNo"] = Branch, ["loginTradeType"] = "0", ["isArea"] = false, ["areaNo"] = "", ["clsNo"] = "", ["contrainTradeTypes"] = null,
                ["filterTradeTypes"] = null, ["query"] = "9T0101", ["pageIndex"] = null, ["pageSize"] = null, ["currentOperId"] = "1001"
            })["result"]);
            Assert.Equal("9T01", (string)room["apply_branch_no"]);
            Assert.Equal("批发仓", (string)room["apply_branch_name"]);
        }

        /// <summary>
        /// With vague search on, an exact lookup of a code no item has retries as a part of the code: the retry keeps to
        /// the sheet's kind of goods (the yoghurt is seasonal, the milk not).
        /// </summary>
        [Theory]
        [InlineData("SS", "9TI001")]
        [InlineData("US", "9TI002")]
        [InlineData("UI", "9TI002")]
        [InlineData("UO", "9TI002")]
        public void Exact_lookup_retried_as_part_of_a_code_keeps_to_seasonal_or_other_goods(string service, string expected)
        {
            // Marks the yoghurt seasonal and switches vague search on through the settings
            // service. The finally sets both back to 0, whatever they were before.
            TestDb.Exec("UPDATE t_bd_item_info SET SeasonalGoods = '1' WHERE item_no = '9TI002'");
            Setting("exact_or_vague", "1");
            try
            {
                // 9TI00 is no item's code but part of both codes, so the exact lookup is retried
                // as a part. SS keeps to plain goods and finds the milk; the seasonal services
                // find the yoghurt.
                JObject found = Call(service, "GetItems", new JObject
                {
                    ["stockNo"] = Branch, ["queryParams"] = new JObject { ["itemNo"] = "9TI00", ["isItemExactMatch"] = true, ["branchNo"] = Branch, ["supplyNo"] = "" },
                    ["curOperId"] = "1001", ["curBranchNo"] = Branch, ["msg"] = ""
                });
                Assert.Equal(1, (int)found["result"]);
                Assert.Equal(expected, (string)found["out"]["itemDTO"]["item_no"]);
            }
            finally
            {
                Setting("exact_or_vague", "0");
                TestDb.Exec("UPDATE t_bd_item_info SET SeasonalGoods = '0' WHERE item_no = '9TI002'");
            }
        }

        [Fact]
        public void Approved_sale_sends_a_gift_box_out_as_its_components_at_their_share_of_the_amount()
        {
            JObject box = Line(0, "9TB01", 3, 10m);
            // Three boxes at 10 give an amount of 30. The box line's flow_id is fetched from the
            // table because approval needs the saved line.
            string sheetNo = (string)Call("SO", "SaveSheet", Save(Master(null), new JArray(box), null, null))["result"]["sheet_no"];
            box["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_wm_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
            Assert.Equal("", (string)Call("SO", "ApproveSheet", Approve(Master(sheetNo), new JArray(box)))["out"]["err"]);

            // 3 boxes for 30: six milks worth 5 each and three yoghurts worth 2 share it 30:6.
            DataTable lines = TestDb.Table("SELECT item_no, real_qty, sub_amt, cost_price FROM t_wm_sheet_detail WHERE sheet_no = @n ORDER BY item_no", "@n", sheetNo);
            // Approval replaces the box line by its parts: 6 milks and 3 yoghurts. Their sale
            // values, 6 × 5 = 30 and 3 × 2 = 6, split the 30 into 30 × 30 / 36 = 25 and 30 × 6 /
            // 36 = 5. The milk carries its cost of 3, and the origin table keeps the box line.
            Assert.Equal(new[] { "9TI001", "9TI002" }, lines.Rows.Cast<DataRow>().Select(r => (string)r["item_no"]));
            Assert.Equal(6m, Convert.ToDecimal(lines.Rows[0]["real_qty"]));
            Assert.Equal(25m, Convert.ToDecimal(lines.Rows[0]["sub_amt"]));
            Assert.Equal(3m, Convert.ToDecimal(lines.Rows[0]["cost_price"]));
            Assert.Equal(3m, Convert.ToDecimal(lines.Rows[1]["real_qty"]));
            Assert.Equal(5m, Convert.ToDecimal(lines.Rows[1]["sub_amt"]));
            Assert.Equal("9TB01", TestDb.Scalar("SELECT item_no FROM t_wm_sheet_detail_origin WHERE sheet_no = @n", "@n", sheetNo));
        }

        [Fact]
        public void Sale_lines_are_read_back_with_the_ratio_of_price_to_sale_price_and_0_without_a_sale_price()
        {
            // The milk line has sale_price 0 and reads back 0. The yoghurt's 1.5 over 2 reads back
            // 0.75, formatted without trailing zeros.
            JObject free = Line(0, "9TI001", 2, 4.5m);
            free["sale_price"] = 0;
            JObject priced = Line(0, "9TI002", 1, 1.5m);
            priced["sale_price"] = 2;
            string sheetNo = (string)Call("SO", "SaveSheet", Save(Master(null), new JArray(free, priced), null, null))["result"]["sheet_no"];
            JArray read = (JArray)Call("SO", "GetDetails", new JObject
            {
                ["dicParams"] = new JObject(), ["sheetNo"] = sheetNo, ["branchNo"] = Branch, ["pageIndex"] = 1, ["pageSize"] = 20, ["sort"] = null, ["asc"] = true
            })["result"];
            Assert.Equal(new[] { "9TI001:0", "9TI002:0.75" }, read.Select(l => (string)l["item_no"] + ":" + ((decimal)l["retail_price"]).ToString("0.##")).OrderBy(l => l));
        }

        [Theory]
        [InlineData("RI")]
        [InlineData("UI")]
        public void Approved_return_is_listed_for_a_caller_of_no_sheet_type(string service)
        {
            JObject line = Line(0, "9TI001", 2, 4.5m);
            // The return is saved and approved, then listed with no sheet type and an empty trade
            // type, searched by its own number.
            string sheetNo = (string)Call(service, "SaveSheet", Save(Master(null), new JArray(line), null, null))["result"]["sheet_no"];
            line["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_wm_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
            Assert.Equal("", (string)Call(service, "ApproveSheet", Approve(Master(sheetNo), new JArray(line)))["out"]["err"]);
            JObject listed = Call(service, "QuerySheetNoList", new JObject
            {
                ["sheetType"] = null, ["tradeType"] = "", ["query"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 20
            });
            Assert.Equal(sheetNo, (string)Assert.Single((JArray)listed["result"])["sheet_no"]);
        }

        [Fact]
        public void Printed_sale_names_the_customer_and_warehouse_addresses()
        {
            // This sheet number is never saved. The print text is built from the master and line
            // sent, and the customer code 9TC1 must bring in the fixture's sup_addr and mobile,
            // not its fixed phone.
            JObject master = Master("SO9T01PRINT");
            master["cust_name"] = "客户一";
            master["branch_name"] = "批发仓";
            string text = (string)Call("SO", "CreateBluetoothPrintContent", new JObject { ["master"] = master, ["details"] = new JArray(Line(1, "9TI001", 2, 4.5m)) })["result"];
            Assert.Contains("客户地址:客户路2号", text);
            Assert.Contains("客户电话:13900000001", text);
        }

        [Fact]
        public void Sale_lines_are_imported_from_a_text_file_and_unknown_codes_are_listed()
        {
            string file = Path.Combine(Path.GetTempPath(), "wsm-import-" + Guid.NewGuid().ToString("N") + ".txt");
            // A tab-separated file with a header holds one line of the milk and one of the unknown
            // code 9TX999; each column maps to the field of its own name.
            File.WriteAllText(file, "item_no\treal_qty\tvalid_price\n9TI001\t4\t4.5\n9TX999\t1\t1\n");
            try
            {
                JObject imported = Call("SO", "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(Map("item_no"), Map("real_qty"), Map("valid_price")),
                    ["stockNo"] = Branch, ["dicQueryParams"] = new JObject { ["branchNo"] = Branch }, ["currentOperId"] = "1001",
                    ["currentBranchNo"] = Branch, ["serverMapPath"] = null
                });
                JToken line = Assert.Single((JArray)imported["result"]);
                Assert.Equal("9TI001", (string)line["item_no"]);
                // Only the milk becomes a line, with sub_amt 4 × 4.5 = 18. The unknown code is
                // left out and listed in out.lstInvalidItemNo.
                Assert.Equal(18m, (decimal)line["sub_amt"]);
                Assert.Equal(new[] { "9TX999" }, imported["out"]["lstInvalidItemNo"].Select(t => (string)t));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Approved_milk_order_adds_the_planned_quantity_to_the_plan()
        {
            // A milk plan for card 9TV1 with 2 already delivered. Its id is read back as the
            // largest id at 9T01, where this is the only plan any test makes.
            TestDb.Exec("INSERT INTO t_rm_vip_reserve_milk_plan (branch_no, card_id, item_no, plan_qty, real_qty, plan_state, sheet_flag) VALUES ('9T01', '9TV1', '9TI001', 3, 2, '0', '1')");
            int plan = Convert.ToInt32(TestDb.Scalar("SELECT MAX(id) FROM t_rm_vip_reserve_milk_plan WHERE branch_no = '9T01'"));
            JObject line = Line(0, "9TI001", 3, 4.5m);
            line["plan_id"] = plan;
            string sheetNo = (string)Call("MM", "SaveSheet", Save(Master(null), new JArray(line), null, null))["result"]["sheet_no"];
            // The milk order service numbers its sheets MM followed by the store.
            Assert.StartsWith("MM" + Branch, sheetNo);
            line["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_wm_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
            Assert.Equal("", (string)Call("MM", "ApproveSheet", Approve(Master(sheetNo), new JArray(line)))["out"]["err"]);
            // Approving the MM sheet with plan_id on its line adds the 3 to the plan: 2 + 3 = 5.
            Assert.Equal(5m, Convert.ToDecimal(TestDb.Scalar("SELECT real_qty FROM t_rm_vip_reserve_milk_plan WHERE id = @p", "@p", plan)));

            // A line whose plan is paused is not delivered.
            TestDb.Exec("UPDATE t_rm_vip_reserve_milk_plan SET plan_state = '1' WHERE id = @p", "@p", plan);
            // flow_id is reset to 0 so the same line object saves as a new line on a new sheet,
            // now tied to the paused plan.
            line["flow_id"] = 0;
            string paused = (string)Call("MM", "SaveSheet", Save(Master(null), new JArray(line), null, null))["result"]["sheet_no"];
            line["flow_id"] = Convert.ToDecimal(TestDb.Scalar("SELECT flow_id FROM t_wm_sheet_detail WHERE sheet_no = @n", "@n", paused));
            JObject refused = Call("MM", "ApproveSheet", Approve(Master(paused), new JArray(line)));
            Assert.Equal(JTokenType.Null, refused["result"].Type);
            // The refusal text embeds the plan's id, and the result is null.
            Assert.Equal("第1行订奶计划[" + plan + "]已暂停或退订，不能送货！", (string)refused["out"]["err"]);
        }

        [Fact]
        public void Seasonal_sale_offers_no_store_outside_the_chosen_area()
        {
            // The store is put in area class 9TA, then stores are asked for in area 9TB. The list
            // must be empty and the total 0.
            TestDb.Exec("UPDATE t_bd_branch_info SET branch_clsno = '9TA' WHERE branch_no = @b", "@b", Branch);
            JObject found = Call("UO", "MoQueryBranches", new JObject
            {
                ["isArea"] = true, ["areaNo"] = "9TB", ["queryParams"] = new JObject { ["query"] = "", ["loginBranchNo"] = "0000" },
                ["pageIndex"] = 1, ["pageSize"] = 20
            });
            Assert.Empty((JArray)found["result"]);
            Assert.Equal(0, (int)found["out"]["total"]);
        }

        [Fact]
        public void Sale_counts_an_open_line_without_gift_quantity_as_pending()
        {
            // Clears this store's SO sheets left by earlier tests so only the open sheet counts,
            // and turns on the two settings. The finally removes the settings but not the open
            // sheet, which goes with the fixture.
            TestDb.Exec(@"DELETE FROM t_wm_sheet_detail WHERE sheet_no IN (SELECT sheet_no FROM t_wm_sheet_master WHERE branch_no = '9T01' AND trans_no = 'SO');
DELETE FROM t_wm_sheet_master WHERE branch_no = '9T01' AND trans_no = 'SO';
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('so_display_presale', '1'), ('ss_prompt_pre_stock_zero', '1');
INSERT INTO t_wm_sheet_master (sheet_no, branch_no, trans_no, order_status, approve_flag) VALUES ('SO9T01OPEN', '9T01', 'SO', '0', '0');
INSERT INTO t_wm_sheet_detail (sheet_no, item_no, real_qty, send_qty) VALUES ('SO9T01OPEN', '9TI001', 3, NULL), ('SO9T01OPEN', '9TI001', 2, 1);");
            try
            {
                var items = new JArray("9TI001");
                // 6 is real_qty plus send_qty over both lines with the NULL counting as 0: 3 + 0 +
                // 2 + 1. The seasonal and plain sale services must agree on pre-stock.
                Assert.Equal(6m, (decimal)Call("UO", "GetPresellItems", new JObject { ["branchNo"] = Branch, ["itemnos"] = items })["result"][0]["presell_qty"]);
                Assert.Equal(6m, (decimal)Call("UO", "GetPreStockItems", new JObject { ["sheet_no"] = "", ["branchNo"] = Branch, ["itemnos"] = items })["result"][0]["preStock_Qty"]);
                Assert.Equal(6m, (decimal)Call("SO", "GetPreStockItems", new JObject { ["sheet_no"] = "", ["branchNo"] = Branch, ["itemnos"] = items })["result"][0]["preStock_Qty"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('so_display_presale', 'ss_prompt_pre_stock_zero')");
            }
        }

        /// <summary>With ss_auto_calc_price on, a line amount off price × quantity is set back to the product.</summary>
        [Theory]
        [InlineData("RI")]
        [InlineData("UO")]
        public void Line_amount_off_the_price_is_stored_as_price_times_quantity(string service)
        {
            // Turns on ss_auto_calc_price; finally deletes that row again.
            TestDb.Exec("INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('ss_auto_calc_price', '1')");
            try
            {
                JObject line = Line(0, "9TI001", 10, 4.5m);
                // 46 disagrees with 10 × 4.5, so the stored amount must come back as 45.
                line["sub_amt"] = 46;
                string sheetNo = (string)Call(service, "SaveSheet", Save(Master(null), new JArray(line), null, null))["result"]["sheet_no"];
                Assert.Equal(45m, Convert.ToDecimal(TestDb.Scalar("SELECT sub_amt FROM t_wm_sheet_detail WHERE sheet_no = @n", "@n", sheetNo)));
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'ss_auto_calc_price'");
            }
        }

        /// <summary>
        /// Writes one setting through the VAS setting service; only the HTTP status is checked.
        /// </summary>
        private void Setting(string id, string value)
        {
            string answer;
            Assert.Equal(HttpStatusCode.OK, _web.Post("api/Vas/VASSettingAppService/SaveSetting", new JObject { ["dic"] = new JObject { [id] = value } }.ToString(), out answer));
        }

        private static JObject Map(string column)
        {
            // Maps a file column to the line field of the same name.
            return new JObject { ["source"] = column, ["dest"] = column };
        }

        /// <summary>
        /// Builds the sheet head: null for a new sheet or the number of a saved one, with the
        /// store, customer 9TC1 and operator 1001 in every role.
        /// </summary>
        private static JObject Master(string sheetNo)
        {
            return new JObject
            {
                ["sheet_no"] = sheetNo, ["branch_no"] = Branch, ["cust_no"] = "9TC1", ["sale_man"] = "1001", ["order_man"] = "1001",
                ["pay_way"] = "1", ["oper_id"] = "1001", ["oper_date"] = "2024-05-06 10:00:00", ["valid_date"] = "2030-01-01"
            };
        }

        /// <summary>
        /// Same shape as the line in WsmSheetExportTests, but the flow_id is given: 0 for a new
        /// line, or the saved one for a change or approval.
        /// </summary>
        private static JObject Line(decimal flowId, string item, decimal qty, decimal price)
        {
            return new JObject
            {
                ["flow_id"] = flowId, ["item_no"] = item, ["real_qty"] = qty, ["send_qty"] = 0, ["order_qty"] = 0, ["large_qty"] = 0,
                ["valid_price"] = price, ["sub_amt"] = price * qty, ["orgi_price"] = price, ["sale_price"] = price, ["tax"] = 0.13m,
                ["cost_price"] = item == "9TI002" ? 1m : 3m
            };
        }

        /// <summary>
        /// deletedDetDTOs is always null, since no test here deletes a single line.
        /// </summary>
        private static JObject Save(JObject master, JArray lines, JArray added, JArray updated)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = added, ["deletedDetDTOs"] = null, ["updatedDetDTOs"] = updated,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Branch, ["branchName"] = "批发仓", ["err"] = ""
            };
        }

        /// <summary>
        /// Approval sends only the head and lines with the operator and store, without the added,
        /// deleted and updated lists.
        /// </summary>
        private static JObject Approve(JObject master, JArray lines)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = Branch,
                ["branchName"] = "批发仓", ["err"] = ""
            };
        }

        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            // Calls as operator 1001 at store 9T01. A non-OK status or an error field fails the
            // test with the service, method and answer text.
            HttpStatusCode status = _web.Post("api/Wsm/" + service + "AppService/" + method, args.ToString(), out answer, "1001", Branch);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            JObject result = JObject.Parse(answer);
            Assert.True(result["error"] == null, service + "." + method + ": " + answer);
            return result;
        }
    }
}
