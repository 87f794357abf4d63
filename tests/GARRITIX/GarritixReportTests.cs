// The distribution reports (src/GARRITIX): each is asked through the program's handler for May 2011 and
// answers the rows and totals its SQL makes of the seeded distribution data (GarritixSeed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, never in parallel. Several tests
    /// here write settings rows and extra sheets into the shared database and delete them in
    /// finally blocks, so they must not overlap the print and sheet-job classes. The GarritixSeed
    /// fixture is built once and shared by every test of the class.
    /// </summary>
    [Collection("web")]
    public class GarritixReportTests : IClassFixture<GarritixSeed>
    {
        /// <summary>
        /// Holds JSON members without their braces, so callers can append more conditions such as
        /// branch_clsno before wrapping the whole in "{...}". Every report case asks for this one
        /// month.
        /// </summary>
        private const string May = "\"beginDate\":\"2011-05-01\",\"endDate\":\"2011-05-31\"";

        /// <summary>
        /// The shared host; every call goes through its Post to the program's handler.
        /// </summary>
        private readonly WebHostFixture _web;

        public GarritixReportTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>
        /// Report, conditions, expectations: rows=N (rows of the page), total=N (count of CreateReportSum),
        /// i.field=value (row i), sum.field=value (totals row); numbers compare as numbers.
        /// </summary>
        public static IEnumerable<object[]> Reports()
        {
            // Most reports are asked by store class: the same month plus branch_clsno G9.
            string g9 = May + ",\"branch_clsno\":\"G9\"";
            return new List<object[]>
            {
                R("RptDOSheetTraceStateAppService", May + ",\"sheet_no\":\"DOG9\"", "rows=1; 0.sheet_no=DOG9000001; 0.real_qty_total=32; 0.sheet_amt=200; 0.order_status=待处理"),
                R("RptDeliveryProfitBrandAppService", May + ",\"branch_no\":\"G9\"", "rows=2; 0.branch_no=G901; 0.mo_qty=12; 0.mo_costamt=96; 0.mo_costprofit=24; 0.mo_costrate=0.2; 1.mi_qty=12; 1.mi_amt=120"),
                R("RptDeliveryProfitClassAppService", May + ",\"branch_no\":\"G9\"", "rows=2; 0.item_clsno=G90101; 0.mo_costprofit=24; 1.branch_no=G902; 1.mi_amt=120"),
                R("RptDirectDeliveryQueryBigClsAppService", g9, "rows=1; 0.item_clsno=G9; 0.mo_qty=32; 0.mi_qty=12; 0.mo_amt=200; 0.mi_amt=120"),
                R("RptDirectDeliveryQueryDayAppService", g9, "rows=2; 0.work_date=2011-05-10; 0.mo_qty=32; 1.mi_qty=12; 1.mi_amt=120"),
                R("RptDirectDeliveryQueryItemAppService", g9, "rows=2; total=2; 0.item_no=G900001; 0.mo_qty=12; 0.mi_qty=12; 0.mosale_total=144; 1.mo_amt=80; sum.mo_amt=200; sum.mi_amt=120"),
                R("RptDirectDeliveryQueryItemBranchAppService", g9, "rows=2; 0.d_branch_no=G902; 0.mo_sale_amt=144; 1.item_no=G900002; 1.mo_qty=20"),
                R("RptDirectDeliveryQuerySheetHoriAppService", g9, "rows=1; 0.sheet_no=DOG9000001; 0.voucher_no=DIG9000001; 0.order_status=收货; 0.mo_qty=32; 0.mo_amt=200; 0.mi_qty=12; 0.mi_amt=120"),
                R("RptDirectDeliverySummaryAppService", g9 + ",\"settlement_tax\":\"0.5\"", "rows=2; 0.item_no=G900001; 0.settlement_amt=60; 0.mi_qty=12; 1.mo_amt=80; 1.settlement_amt=40"),
                R("RptDirectDeliverySummaryAppService", g9, "rows=2; 0.item_no=G900001; 0.settlement_amt=0; 1.mo_amt=80; sum.settlement_amt=0"),
                R("RptPickerCommissionAppService", May + ",\"branch_no\":\"G901\",\"Commission\":\"0.5\"", "rows=1; 0.oper_name=九九拣货员; 0.pick_qty=300; 0.commission_amount=1.5"),
                R("RptReplenishTraceAppService", May + ",\"branch_no_to\":\"G902\"", "rows=2; 0.sheet_no=DYG9000001; 0.order_status=部分发货; 0.in_flag=部分收货; 0.num1=6; 0.ce_qty=18; 0.real_rat=0.25; 0.stock_qty=100; 1.sheet_no=APG9000001; 1.ce_qty=3"),
                R("RptReplenishTraceDOAppService", May + ",\"branch_no\":\"G9\"", "rows=3; 0.branch_no=G901; 0.item_no=G900001; 0.stock_qty=100; 2.branch_no=G902; 2.stock_qty=20"),
                R("RptReplenishTraceShortAppService", May + ",\"branch_no_to\":\"G902\"", "rows=1; 0.item_no=G900001; 0.refused_qty=6; 0.ce_qty=18; 0.stock_qty=100"),
                R("RptReplenishTraceStateAppService", May + ",\"branch_no_to\":\"G902\"", "rows=2; 0.sheet_no=DYG9000001; 0.in_flag=部分收货; 1.sheet_no=APG9000001; 1.order_status=待处理"),
                R("RptReplenishTraceStoreBranchItemAppService", g9, "rows=2; 0.item_no=G900001; 0.real_qty=24; 0.sub_amt=240; 0.stock_qty=100; 0.y_stock_qty=20; 1.trans_no=AP; 1.real_qty=5"),
                R("RptReplenishTraceStoreItemWithSubSumAppService", g9, "rows=2; 0.trans_no=DY; 0.sub_amt=240; 1.item_no=G900002; 1.sub_amt=20"),
                R("RptPickingQueryAppService", May + ",\"branch_no\":\"G902\"", "rows=3; total=3; 2.voucher_no=DYG9000001; 2.real_qty=24; 2.branch_name=九九一店; sum.real_qty=56; sum.large_qty=8"),
                R("RptReplenishTraceSumAppService", g9, "rows=2; 0.item_no=G900001; 0.real_qty=24; 0.real_amt=240; 0.large_qty=4; 1.real_qty=5; 1.large_qty=0.5"),
                R("RptTrySaleQueryItemSummaryNotIncludeBranchAppService", May + ",\"branch_no\":\"G902\"", "rows=1; 0.item_no=G900001; 0.sale_qty=2; 0.ret_qty=1; 0.sum_qty=1; 0.sum_amt=12"),
                R("RptTrySummarizeItemAppService", g9, "rows=1; 0.item_no=G900001; 0.mo_qty=3; 0.mi_qty=2; 0.mo_amt=30; 0.mi_sale_amt=24"),
                R("RptTrySummarizeItemBranchAppService", g9, "rows=1; 0.branch_no=G901; 0.d_branch_no=G902; 0.mo_qty=3; 0.mi_amt=20"),
            };
        }

        /// <summary>
        /// Wraps the conditions in braces so each theory case carries a whole JSON object. For
        /// example, R(s, g9, e) gives { s, "{" + g9 + "}", e }.
        /// </summary>
        private static object[] R(string service, string conditions, string expected)
        {
            return new object[] { service, "{" + conditions + "}", expected };
        }

        [Theory]
        [MemberData(nameof(Reports))]
        public void A_report_answers_the_rows_and_totals_of_the_seeded_distribution(string service, string conditions, string expected)
        {
            // Login nests the conditions beside the operator and branch fields. This one args
            // object is then extended and trimmed in place for each later call.
            var args = Login(JObject.Parse(conditions));
            // The sum is asked before the paging keys are added, so CreateReportSum sees only the
            // login fields and the conditions. Its result holds total and the totals row.
            JObject sumAnswer = Call(service, "CreateReportSum", args);
            // Positions 1 to 100 take every seeded report whole in one page, so rows=N counts all
            // its rows.
            args["beginPosition"] = 1;
            args["endPosition"] = 100;
            args["sort"] = null;
            args["asc"] = true;
            args["time"] = null;
            JArray rows = (JArray)Call(service, "Query", args)["result"];
            var sum = (JObject)sumAnswer["result"];

            // Each expectation is "key=value", split on ';' and trimmed. For example, "rows=2;
            // 0.item_no=G900001" gives the keys rows and 0.item_no.
            foreach (string part in expected.Split(';').Select(p => p.Trim()))
            {
                // Only the first '=' splits, so the value may itself contain '='.
                int eq = part.IndexOf('=');
                string key = part.Substring(0, eq), want = part.Substring(eq + 1);
                // rows checks the length of the page, total checks the sum answer's count, and
                // sum.x checks field x of the sum's row.
                if (key == "rows") Same(want, rows.Count, service + " rows");
                else if (key == "total") Same(want, sum["total"], service + " total");
                else if (key.StartsWith("sum.")) Same(want, sum["row"][key.Substring(4)], service + " " + key);
                else
                {
                    // Other keys are "index.field": "1.mi_amt" reads mi_amt of rows[1]. An index
                    // past the page throws and so fails the case.
                    int dot = key.IndexOf('.');
                    Same(want, rows[int.Parse(key.Substring(0, dot))][key.Substring(dot + 1)], service + " " + key);
                }
            }

            // A grouped report pages the same rows with a subtotal row (level 1) after each group.
            args.Remove("beginPosition");
            args.Remove("endPosition");
            // The grouped form of Query is asked with pageIndex and pageSize and a null mapping,
            // in place of positions.
            args["mapping"] = null;
            args["pageIndex"] = 1;
            args["pageSize"] = 100;
            string answer;
            // A report whose Query answers anything but OK to this form is not checked as grouped.
            // One that answers OK must give back the flat rows plus at least one subtotal row.
            if (_web.Post("api/GARRITIX/" + service + "/Query", args.ToString(), out answer) == HttpStatusCode.OK)
            {
                JArray grouped = (JArray)JObject.Parse(answer)["result"];
                // Rows whose level is not 1, including rows with no level at all, must number
                // exactly as many as the flat page.
                Assert.Equal(rows.Count, grouped.Count(r => (int?)r["level"] != 1));
                Assert.True(grouped.Any(r => (int?)r["level"] == 1), service + " has no subtotal row");
            }
        }

        [Fact]
        public void The_requisitions_in_force_are_totalled_by_sheet()
        {
            // Calls the theory body directly, so this report gets the same sum, page and grouped
            // checks as the listed cases.
            A_report_answers_the_rows_and_totals_of_the_seeded_distribution("RptReplenishTraceSumSheetAppService",
                "{" + May + ",\"branch_clsno\":\"G9\"}", "rows=2; 0.sheet_no=APG9000001; 0.valid_date=1900-01-01 00:00:00; 1.sheet_no=DYG9000001; 1.real_qty=24; 1.stock_qty=20");
        }

        /// <summary>The requisition print list pivots each store's asked quantity and boxes into its own columns.</summary>
        [Fact]
        public void The_requisition_list_has_a_column_per_store()
        {
            // This report takes its conditions beside a whereCondition object, not beside the
            // Login fields.
            var args = new JObject
            {
                ["conditions"] = JObject.Parse("{" + May + ",\"branch_clsno\":\"G9\"}"),
                ["whereCondition"] = new JObject { ["currentOperId"] = "1001", ["loginBranchNo"] = "0000", ["loginTradeType"] = "0", ["isArea"] = false, ["areaNo"] = "" }
            };
            // As in the theory, the dynamic sum is asked before the paging keys are added.
            JObject sum = (JObject)Call("RptBranchDYAppService", "CreateReportDynamicSum", args)["result"];
            args["beginPosition"] = 1;
            args["endPosition"] = 100;
            args["sort"] = null;
            args["asc"] = true;
            args["time"] = null;
            JArray rows = (JArray)Call("RptBranchDYAppService", "QueryDynamic", args)["result"];
            // A single item row comes back. Each store gets its own columns named dynamic plus
            // branch and dynamic_box plus branch: store G902's holds 24 and 4 boxes, while G901's
            // column is null.
            Assert.Single(rows);
            Assert.Equal("G900001", (string)rows[0]["item_no"]);
            Assert.Equal(24m, (decimal)rows[0]["dynamicG902"]);
            Assert.Equal(4m, (decimal)rows[0]["dynamic_boxG902"]);
            Assert.Equal(JTokenType.Null, rows[0]["dynamicG901"].Type);
            // The sum counts the single row and totals the store quantities into dynamic_total:
            // 24, from G902 alone.
            Assert.Equal(1, (int)sum["total"]);
            Assert.Equal(24m, (decimal)sum["row"]["dynamic_total"]);
        }

        /// <summary>The sheets a picking list may take: the approved distribution-out sheets of the centre in May not picked yet.</summary>
        [Fact]
        public void The_sheets_to_pick_are_listed()
        {
            var args = new JObject
            {
                ["data"] = new JObject { ["query"] = "G9", ["sheetType"] = "ALL", ["startDate"] = "2011-05-01", ["endDate"] = "2011-05-31", ["branches"] = "G901" },
                ["pageIndex"] = 1,
                ["pageSize"] = 10,
                ["total"] = 0
            };
            // Single fails the test if more or fewer than one sheet is listed.
            JToken sheet = ((JArray)Call("RptPickingQueryAppService", "QueryFruitPickingSheetNoList", args)["result"]).Single();
            Assert.Equal("DOG9000001", (string)sheet["sheet_no"]);
            Assert.Equal("九九拣货员", (string)sheet["oper_name"]);
        }

        /// <summary>
        /// Wraps report conditions in the login fields: operator 1001 at branch 0000, not an area
        /// login.
        /// </summary>
        private static JObject Login(JObject conditions)
        {
            return new JObject
            {
                ["conditions"] = conditions,
                ["currentOperId"] = "1001",
                ["currentBranchNo"] = "0000",
                ["currentBranchTradeType"] = "0",
                ["isAreaLogin"] = false,
                ["currentAreaNo"] = ""
            };
        }

        /// <summary>
        /// Posts to the GARRITIX report route. On any status but OK it fails with the service, the
        /// method and the answer body, so a failed case shows the server's message.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            string answer;
            HttpStatusCode status = _web.Post("api/GARRITIX/" + service + "/" + method, args.ToString(), out answer);
            Assert.True(status == HttpStatusCode.OK, service + "." + method + ": " + answer);
            return JObject.Parse(answer);
        }

        /// <summary>
        /// Compares expected text with a JToken or a plain value. Date tokens are shown as
        /// yyyy-MM-dd, numeric tokens are compared as decimals, and anything else is compared as
        /// invariant text.
        /// </summary>
        internal static void Same(string want, object got, string what)
        {
            // A plain value such as rows.Count is wrapped in a JValue. A null, such as a field the
            // row lacks, becomes a null JValue whose text is "".
            JToken token = got as JToken ?? new JValue(got);
            string text = token.Type == JTokenType.Date
                ? ((DateTime)token).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
            decimal a;
            // Numbers compare by value, with the difference rounded to 6 places. So want "0.2"
            // matches 0.20000001, and "24" matches 24.0. A want that is not a number, set against
            // a numeric token, falls through to the text comparison.
            if ((token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                && decimal.TryParse(want, NumberStyles.Number, CultureInfo.InvariantCulture, out a))
                Assert.True(Math.Round(a - token.Value<decimal>(), 6) == 0, what + ": expected " + want + ", got " + text);
            else
                Assert.True(want == text, what + ": expected " + want + ", got " + text);
        }

        /// <summary>A DO received by two DI sheets gives one row per DI; its own quantity and amount count once in the totals.</summary>
        [Fact]
        public void A_DO_received_twice_counts_once_in_the_trace_totals()
        {
            // Adds a second DI naming DOG9000001 as its voucher, so the DO now has two receipts.
            TestDb.Exec("INSERT INTO t_im_sheet_master (sheet_no, trans_no, branch_no, d_branch_no, approve_flag, work_date, oper_date, oper_id, sheet_amt, branch_flag, db_no, voucher_no) " +
                        "VALUES ('DIG9000002', 'DI', 'G901', 'G902', '1', '2011-05-12', '2011-05-12 09:00:00', 'G901', 0, 'G902', '+', 'DOG9000001')");
            try
            {
                var args = Login(JObject.Parse("{" + May + ",\"sheet_no\":\"DOG9\"}"));
                var sum = (JObject)Call("RptDOSheetTraceStateAppService", "CreateReportSum", args)["result"];
                // There are now two rows, one per DI. Yet the DO's own amount and quantity stay
                // 200 and 32, as in the single-row theory case, and do not double to 400 and 64.
                Same("2", sum["total"], "total");
                Same("200", sum["row"]["sheet_amt"], "sheet_amt");
                Same("32", sum["row"]["real_qty_total"], "real_qty_total");
            }
            finally
            {
                // Removed in finally so the other report cases keep seeing one receipt of the DO.
                TestDb.Exec("DELETE FROM t_im_sheet_master WHERE sheet_no = 'DIG9000002'");
            }
        }

        /// <summary>The requisition print list of a store class without stores is empty.</summary>
        [Fact]
        public void The_requisition_list_of_a_class_without_stores_is_empty()
        {
            // Class G8 has no stores, so there is nothing to pivot and no row comes back. The
            // positions are set at once because no sum is asked first.
            var args = new JObject
            {
                ["conditions"] = JObject.Parse("{" + May + ",\"branch_clsno\":\"G8\"}"),
                ["whereCondition"] = new JObject { ["currentOperId"] = "1001", ["loginBranchNo"] = "0000", ["loginTradeType"] = "0", ["isArea"] = false, ["areaNo"] = "" },
                ["beginPosition"] = 1, ["endPosition"] = 100, ["sort"] = null, ["asc"] = true, ["time"] = null
            };
            Assert.Empty((JArray)Call("RptBranchDYAppService", "QueryDynamic", args)["result"]);
        }

        /// <summary>
        /// The delivery profit grids show the transfer-out cost only to an operator with the purchase price right: one with the
        /// sale price right alone gets the two amounts without it, one with both gets all three.
        /// </summary>
        [Theory]
        [InlineData("RptDeliveryProfitBrand")]
        [InlineData("RptDeliveryProfitClass")]
        [InlineData("RptDeliveryProfitItem")]
        public void Delivery_profit_grids_show_the_transfer_out_cost_only_with_the_purchase_price_right(string grid)
        {
            // Inserts two clerks whose price_grant strings differ only in the first character.
            // Also adds a shared item_no column setting for the grid, with operId '' and the grid
            // flag passed as @f.
            TestDb.Exec(@"INSERT INTO t_sys_operator (oper_id, oper_name, branch_no, price_grant, stock_flag, sup_grant_flag, oper_status)
  VALUES ('G9S1', 'Sale clerk', 'G901', '01000', '0', '0', '1'), ('G9S2', 'Cost clerk', 'G901', '11000', '0', '0', '1');
INSERT INTO t_sys_grid_column_setting (flag, operId, field, title, width, orderIndex) VALUES (@f, '', 'item_no', N'商品编码', 80, 1)", "@f", grid);
            try
            {
                // Loads the grid's columns for one operator and returns their field names in
                // order.
                Func<string, string[]> fields = oper =>
                {
                    string answer;
                    Assert.Equal(HttpStatusCode.OK, _web.Post("api/Application/GridCommonAppService/LoadGridColumns",
                        new JObject { ["gridFlag"] = grid, ["sheetType"] = "", ["operId"] = oper }.ToString(), out answer));
                    return JObject.Parse(answer)["result"].Select(c => (string)c["field"]).ToArray();
                };
                // The sale clerk gets item_no and the two amounts. The cost clerk gets mo_costamt
                // as well, placed before them.
                Assert.Equal(new[] { "item_no", "mo_amt", "mi_amt" }, fields("G9S1"));
                Assert.Equal(new[] { "item_no", "mo_costamt", "mo_amt", "mi_amt" }, fields("G9S2"));
            }
            finally
            {
                // Deletes both clerks and the shared setting row, so later grid loads are not
                // affected.
                TestDb.Exec("DELETE FROM t_sys_operator WHERE oper_id IN ('G9S1', 'G9S2'); DELETE FROM t_sys_grid_column_setting WHERE flag = @f AND operId = ''", "@f", grid);
            }
        }

        /// <summary>With price data rights on, the picker granted only the brand G8 sees neither the requisition nor the transfer of the G9B items.</summary>
        [Theory]
        [InlineData("RptReplenishTraceStoreBranchItemAppService")]
        [InlineData("RptReplenishTraceStoreItemWithSubSumAppService")]
        public void The_store_replenish_trace_keeps_to_the_operators_brands(string service)
        {
            // Run before the inserts, so a leftover row cannot clash, and again in finally.
            const string clean = "DELETE FROM t_sys_system WHERE sys_var_id = 'price_data_grant'; DELETE FROM t_sys_oper_data_grant WHERE oper_id = 'G901';";
            // Turns price data rights on and grants operator G901 only data_no G8 of data_type 1.
            TestDb.Exec(clean + "INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('price_data_grant', '1');"
                + "INSERT INTO t_sys_oper_data_grant (oper_id, data_type, data_no, data_grant) VALUES ('G901', '1', 'G8', '1');");
            try
            {
                var args = Login(JObject.Parse("{" + May + ",\"branch_clsno\":\"G9\"}"));
                // The query runs as G901, the operator limited to G8.
                args["currentOperId"] = "G901";
                args["beginPosition"] = 1;
                args["endPosition"] = 100;
                args["sort"] = null;
                args["asc"] = true;
                args["time"] = null;
                // The seeded G9 requisitions and transfers fall outside that grant, so nothing is
                // listed.
                Assert.Empty((JArray)Call(service, "Query", args)["result"]);
            }
            finally
            {
                TestDb.Exec(clean);
            }
        }

        /// <summary>Two June transfer-out lines of the biscuit at 10 make one row whose transfer price is 10, not the sum of the lines' prices.</summary>
        [Fact]
        public void A_trial_transfer_row_shows_its_price_once_however_many_lines_it_has()
        {
            // Adds a TO sheet dated outside the seeded month. It has two lines of G900001 at
            // valid_price 10, with quantities 1 and 2.
            TestDb.Exec(@"INSERT INTO t_im_sheet_master (sheet_no, trans_no, branch_no, d_branch_no, approve_flag, work_date, oper_date, branch_flag, db_no)
  VALUES ('TOG9000601', 'TO', 'G901', 'G902', '1', '2011-06-12', '2011-06-12 09:00:00', 'G901', '-');
INSERT INTO t_im_sheet_detail (sheet_no, item_no, real_qty, valid_price, price, sale_price, sub_amt, tax)
  VALUES ('TOG9000601', 'G900001', 1, 10, 8, 12, 10, 0), ('TOG9000601', 'G900001', 2, 10, 8, 12, 20, 0);");
            try
            {
                // A one-month range that holds only this sheet, so the seeded sheets do not mix
                // in.
                const string june = "{\"beginDate\":\"2011-06-01\",\"endDate\":\"2011-06-30\",\"branch_clsno\":\"G9\"}";
                // 1 + 2 gives mo_qty 3. mo_sale_price must stay 10, not 20, which adding the two
                // lines' prices would give.
                A_report_answers_the_rows_and_totals_of_the_seeded_distribution("RptTrySummarizeItemAppService", june, "rows=1; 0.mo_qty=3; 0.mo_sale_price=10");
                A_report_answers_the_rows_and_totals_of_the_seeded_distribution("RptTrySummarizeItemBranchAppService", june, "rows=1; 0.mo_qty=3; 0.mo_sale_price=10");
            }
            finally
            {
                // Details are deleted before their master.
                TestDb.Exec("DELETE FROM t_im_sheet_detail WHERE sheet_no = 'TOG9000601'; DELETE FROM t_im_sheet_master WHERE sheet_no = 'TOG9000601'");
            }
        }
    }
}
