// The back-room sheets of store TL01 through the program's handler: in-store bakery receipt (MB),
// assembly (MC), processing (MI), stock adjustment (MK), tally out (ME, LliaoOut) and slow-seller return (RE,
// LliaoBack). Each looks an item up, is saved, read back, changed, approved, and then kept from deletion, while
// an unapproved sheet is deleted; bundled and auto-processed items on a sheet become their components; and
// each imports its lines from a file the test writes, listing the unknown codes in a file under ExportFiles.
using System;
using System.Data;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Rtm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Lantelin
{
    /// <summary>
    /// The tests share the web fixture of the "web" collection, and xUnit runs a collection's tests
    /// one at a time. That matters here because every test rewrites the same TL-keyed database
    /// rows.
    /// </summary>
    [Collection("web")]
    public class BackRoomSheetTests : IDisposable
    {
        /// <summary>
        /// This is the running web host that each Api.Call goes through.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// xUnit builds a new instance for each test. Items first calls Drop, so every test starts
        /// from freshly written seed rows, even if an earlier run left some behind.
        /// </summary>
        public BackRoomSheetTests(WebHostFixture web)
        {
            _web = web;
            LantelinSeed.Items();
        }

        /// <summary>
        /// Dispose runs after each test. It deletes the seed rows and every sheet of store TL01, so
        /// sheets saved by one case never show up in another.
        /// </summary>
        public void Dispose()
        {
            LantelinSeed.Drop();
        }

        /// <summary>
        /// Every call goes to "Lantelin/{service}/{method}" and hands Api.Call operator 1001 and
        /// store TL01.
        /// </summary>
        private JObject Call(string service, string method, JObject args)
        {
            return Api.Call(_web, "Lantelin/" + service + "/" + method, args, "1001", LantelinSeed.Store);
        }

        /// <summary>
        /// With no sheet number the master has no sheet_no key, so SaveSheet stores a new sheet.
        /// Passing a number points the save at that stored sheet. Both spellings of the component
        /// quantity key are set; JObject keys are case-sensitive, so they are two separate fields.
        /// </summary>
        private static JObject Master(string sheetNo = null)
        {
            var master = new JObject
            {
                ["branch_no"] = LantelinSeed.Store, ["order_man"] = "TLO1", ["memo"] = "早班", ["bom_branch_no"] = LantelinSeed.Store,
                ["bom_item_no"] = "TLR01", ["Com_item_qty"] = 1, ["com_item_qty"] = 1
            };
            if (sheetNo != null)
                master["sheet_no"] = sheetNo;
            return master;
        }

        /// <summary>
        /// sub_amt is derived as qty × price, so Line("TLR01", 5, 4, 8) carries sub_amt 20. flowId
        /// 0 marks a new line; a stored line must carry the flow_id the database gave it.
        /// </summary>
        private static JObject Line(string item, decimal qty, decimal price, decimal salePrice, decimal flowId = 0)
        {
            return new JObject
            {
                ["flow_id"] = flowId, ["item_no"] = item, ["real_qty"] = qty, ["price"] = price, ["valid_price"] = price,
                ["sale_price"] = salePrice, ["sub_amt"] = qty * price
            };
        }

        /// <summary>
        /// The added, deleted and updated arrays stay null unless a caller passes them. A changed
        /// sheet sends its full line list in detDTOs and its new or changed lines in these arrays.
        /// </summary>
        private static JObject Save(JObject master, JArray lines, JArray added = null, JArray deleted = null, JArray updated = null)
        {
            return new JObject
            {
                ["mstDTO"] = master, ["detDTOs"] = lines, ["addedDetDTOs"] = added, ["deletedDetDTOs"] = deleted, ["updatedDetDTOs"] = updated,
                ["operId"] = "1001", ["operName"] = "admin", ["branchNo"] = LantelinSeed.Store, ["branchName"] = "后厨店", ["err"] = ""
            };
        }

        /// <summary>
        /// Rows come back sorted by item_no, which lets the assertions compare item lists in a
        /// fixed order.
        /// </summary>
        private static DataTable Stored(string sheetNo)
        {
            return TestDb.Table("SELECT item_no, real_qty, valid_price, sub_amt FROM t_ms_sheet_detail WHERE sheet_no = @n ORDER BY item_no", "@n", sheetNo);
        }

        /// <summary>
        /// Rows[0] throws if the sheet has no master row, so this is only used on sheet numbers
        /// that were saved.
        /// </summary>
        private static DataRow StoredMaster(string sheetNo)
        {
            return TestDb.Table("SELECT trans_no, approve_flag, confirm_man, sheet_amt FROM t_ms_sheet_master WHERE sheet_no = @n", "@n", sheetNo).Rows[0];
        }

        /// <summary>
        /// Each case pairs a service with the trans_no it should stamp on its sheets and put in
        /// front of their numbers.
        /// </summary>
        [Theory]
        [InlineData("MBAppService", "MB")]
        [InlineData("MCAppService", "MC")]
        [InlineData("MIAppService", "MI")]
        [InlineData("MKAppService", "MK")]
        [InlineData("LliaoOutAppService", "ME")]
        [InlineData("LliaoBackAppService", "RE")]
        public void Sheet_is_saved_read_back_changed_approved_and_then_kept(string service, string transNo)
        {
            // This is an exact-match lookup of TLR01 in store TL01's stock, with no item-type
            // filter.
            JObject found = Call(service, "GetItems", new JObject
            {
                ["stockNo"] = LantelinSeed.Store,
                ["queryParams"] = new JObject { ["itemNo"] = "TLR01", ["isItemExactMatch"] = true, ["branchNo"] = LantelinSeed.Store,
                    ["filterItemNoType"] = "", ["requirePlace"] = "", ["discount"] = "", ["popPageSizeSet"] = 200 },
                ["curOperId"] = "1001", ["curBranchNo"] = LantelinSeed.Store, ["msg"] = ""
            });
            Assert.Equal(1, (int)found["result"]);
            // The price 4 comes from TLR01's item row, and the stock 20 from the seeded
            // t_im_branch_stock row of TL01.
            Assert.Equal(4m, (decimal)found["out"]["itemDTO"]["price"]);
            Assert.Equal(20m, (decimal)found["out"]["itemDTO"]["stock_qty"]);

            // The first save has no sheet number: 5 bread at price 4 and sale price 8. An empty
            // err means the save went through.
            JObject saved = Call(service, "SaveSheet", Save(Master(), new JArray(Line("TLR01", 5, 4, 8))));
            Assert.Equal("", (string)saved["out"]["err"]);
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The number starts with the trans code and then the store, for example "MBTL01…" for
            // the bakery receipt.
            Assert.StartsWith(transNo + LantelinSeed.Store, sheetNo);
            Assert.Equal(transNo, ((string)StoredMaster(sheetNo)["trans_no"]).Trim());

            // GetDetails is asked for page 1 with room for 50 lines and no sort column, so the
            // single stored line must come back.
            var lines = (JArray)Call(service, "GetDetails", new JObject { ["sheetNo"] = sheetNo, ["pageIndex"] = 1, ["pageSize"] = 50, ["sort"] = null, ["asc"] = true })["result"];
            JToken bread = lines.Single();
            Assert.Equal("吐司", (string)bread["item_name"]);
            Assert.Equal(5m, (decimal)bread["real_qty"]);
            // sale_total is the quantity times the sale price: 5 × 8 = 40.
            Assert.Equal(40m, (decimal)bread["sale_total"]);

            JObject milk = Line("TLC01", 2, 2, 3);
            // The bread line reuses the stored flow_id so it is taken as the existing line. Milk
            // keeps flow_id 0 and also goes in the added list.
            JObject breadLine = Line("TLR01", 5, 4, 8, (decimal)bread["flow_id"]);
            JObject changed = Call(service, "SaveSheet", Save(Master(sheetNo), new JArray(breadLine, milk), added: new JArray(milk)));
            Assert.Equal("", (string)changed["out"]["err"]);
            DataTable stored = Stored(sheetNo);
            // After the change the sheet holds exactly the two items, in item_no order.
            Assert.Equal(new[] { "TLC01", "TLR01" }, stored.Rows.Cast<DataRow>().Select(r => ((string)r["item_no"]).Trim()).ToArray());
            // The stored total follows the lines: 5 × 4 + 2 × 2 = 24.
            Assert.Equal(24m, Convert.ToDecimal(StoredMaster(sheetNo)["sheet_amt"]));

            // Approval sends only the bread line. The result is then checked through the stored
            // approve_flag and confirm_man rather than the answer alone.
            JObject approved = Call(service, "ApproveSheet", new JObject
            {
                ["mstDTO"] = Master(sheetNo), ["detDTOs"] = new JArray(breadLine), ["operId"] = "1001", ["operName"] = "admin",
                ["branchNo"] = LantelinSeed.Store, ["branchName"] = "后厨店", ["err"] = ""
            });
            Assert.Equal("", (string)approved["out"]["err"]);
            Assert.True((bool)approved["result"]["isApproved"]);
            DataRow master = StoredMaster(sheetNo);
            Assert.Equal("1", ((string)master["approve_flag"]).Trim());
            Assert.Equal("1001", ((string)master["confirm_man"]).Trim());

            // Deleting an approved sheet answers false and names the refusal in err. The sheet
            // rows are left in place.
            JObject kept = Call(service, "DeleteSheet", new JObject { ["sheetNo"] = sheetNo, ["operId"] = "1001", ["branchNo"] = LantelinSeed.Store, ["err"] = "" });
            Assert.False((bool)kept["result"]);
            Assert.Equal("单据已被审核，不允许删除该单据！", (string)kept["out"]["err"]);

            // A second, unapproved sheet is deleted. Both its detail rows and its master row must
            // be gone afterwards.
            string draft = (string)Call(service, "SaveSheet", Save(Master(), new JArray(Line("TLC01", 1, 2, 3))))["result"]["sheet_no"];
            JObject deleted = Call(service, "DeleteSheet", new JObject { ["sheetNo"] = draft, ["operId"] = "1001", ["branchNo"] = LantelinSeed.Store, ["err"] = "" });
            Assert.True((bool)deleted["result"], (string)deleted["out"]["err"]);
            Assert.Equal(0, Stored(draft).Rows.Count);
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_ms_sheet_master WHERE sheet_no = @n", "@n", draft)));
        }

        /// <summary>
        /// Each service's sheet lines are paged by the same GetDetails call.
        /// </summary>
        [Theory]
        [InlineData("MBAppService")]
        [InlineData("MCAppService")]
        [InlineData("MIAppService")]
        [InlineData("MKAppService")]
        [InlineData("LliaoOutAppService")]
        [InlineData("LliaoBackAppService")]
        public void Sheet_lines_are_read_back_a_page_at_a_time(string service)
        {
            // Two lines are saved so that a page size of 1 splits them over two pages.
            JObject saved = Call(service, "SaveSheet", Save(Master(), new JArray(Line("TLR01", 5, 4, 8), Line("TLC01", 2, 2, 3))));
            Assert.Equal("", (string)saved["out"]["err"]);
            // Sorted by item_no ascending, the order is TLC01 then TLR01, so page 2 of size 1
            // holds only TLR01. total still counts both lines.
            JObject page = Call(service, "GetDetails", new JObject { ["sheetNo"] = (string)saved["result"]["sheet_no"], ["pageIndex"] = 2, ["pageSize"] = 1, ["sort"] = "item_no", ["asc"] = true });
            Assert.Equal(2, (int)page["out"]["total"]);
            Assert.Equal(new[] { "TLR01" }, ((JArray)page["result"]).Select(l => ((string)l["item_no"]).Trim()).ToArray());
        }

        /// <summary>
        /// MIAppService is not among these cases.
        /// </summary>
        [Theory]
        [InlineData("MBAppService")]
        [InlineData("MCAppService")]
        [InlineData("MKAppService")]
        [InlineData("LliaoOutAppService")]
        [InlineData("LliaoBackAppService")]
        public void Changing_a_sheet_keeps_the_stored_partner_and_pay_date(string service)
        {
            // The sheet is saved first, with no partner or pay date in its master.
            JObject saved = Call(service, "SaveSheet", Save(Master(), new JArray(Line("TLR01", 5, 4, 8))));
            string sheetNo = (string)saved["result"]["sheet_no"];
            // The partner and pay date are written straight into the database. The master sent
            // next carries neither field, so the save has to keep the stored values.
            TestDb.Exec("UPDATE t_ms_sheet_master SET supcust_no = 'TLS1', pay_date = '2026-01-02' WHERE sheet_no = @n", "@n", sheetNo);
            // The bread line keeps its stored flow_id and its quantity goes from 5 to 6, so the
            // save is a change to a line and not a new line.
            JObject bread = Line("TLR01", 6, 4, 8, (decimal)TestDb.Scalar("SELECT flow_id FROM t_ms_sheet_detail WHERE sheet_no = @n", "@n", sheetNo));
            JObject changed = Call(service, "SaveSheet", Save(Master(sheetNo), new JArray(bread), updated: new JArray(bread)));
            Assert.Equal("", (string)changed["out"]["err"]);
            DataRow master = TestDb.Table("SELECT supcust_no, pay_date FROM t_ms_sheet_master WHERE sheet_no = @n", "@n", sheetNo).Rows[0];
            Assert.Equal("TLS1", Convert.ToString(master["supcust_no"]).Trim());
            Assert.Equal(new DateTime(2026, 1, 2), Convert.ToDateTime(master["pay_date"]));
        }

        /// <summary>
        /// filterItemNoType "1" is passed here. TLR01 is seeded with combine_sta '0', and it must
        /// still be found.
        /// </summary>
        [Fact]
        public void Stock_adjustment_that_forbids_bundles_finds_an_ordinary_item()
        {
            JObject found = Call("MKAppService", "GetItems", new JObject
            {
                ["stockNo"] = LantelinSeed.Store,
                ["queryParams"] = new JObject { ["itemNo"] = "TLR01", ["isItemExactMatch"] = true, ["branchNo"] = LantelinSeed.Store,
                    ["filterItemNoType"] = "1", ["requirePlace"] = "", ["discount"] = "", ["popPageSizeSet"] = 200 },
                ["curOperId"] = "1001", ["curBranchNo"] = LantelinSeed.Store, ["msg"] = ""
            });
            Assert.Equal(1, (int)found["result"]);
            Assert.Equal("TLR01", ((string)found["out"]["itemDTO"]["item_no"]).Trim());
        }

        /// <summary>
        /// Each service is paired with the sheetType its QuerySheetNoList call sends.
        /// </summary>
        [Theory]
        [InlineData("MBAppService", "AP")]
        [InlineData("MCAppService", "PI")]
        [InlineData("MIAppService", "PI")]
        [InlineData("MKAppService", "AP")]
        [InlineData("LliaoOutAppService", "PI")]
        [InlineData("LliaoBackAppService", "AP")]
        public void Sheet_number_lookup_without_search_text_lists_the_sheets(string service, string sheetType)
        {
            // The query is null and there is no trade type, so this is the lookup without search
            // text.
            JObject answer = Call(service, "QuerySheetNoList", new JObject
            {
                ["sheetType"] = sheetType, ["tradeType"] = "", ["query"] = null, ["pageIndex"] = 1, ["pageSize"] = 20
            });
            // Only the shape of the result is checked. An empty array passes as well, since the
            // test saves no sheet of its own.
            Assert.Equal(JTokenType.Array, answer["result"].Type);
        }

        /// <summary>
        /// The tally-out and slow-seller-return lookups run with a stored purchase spec of 0.
        /// </summary>
        [Theory]
        [InlineData("LliaoOutAppService")]
        [InlineData("LliaoBackAppService")]
        public void Item_whose_spec_is_stored_as_zero_is_found(string service)
        {
            // This changes TLR01's seeded row for this test only. Dispose deletes it and the next
            // test writes it again.
            TestDb.Exec("UPDATE t_bd_item_info SET purchase_spec = 0, box_conn_qty = '1' WHERE item_no = 'TLR01'");
            JObject found = Call(service, "GetItems", new JObject
            {
                ["stockNo"] = LantelinSeed.Store,
                ["queryParams"] = new JObject { ["itemNo"] = "TLR01", ["isItemExactMatch"] = true, ["branchNo"] = LantelinSeed.Store,
                    ["filterItemNoType"] = "", ["requirePlace"] = "", ["discount"] = "", ["popPageSizeSet"] = 200 },
                ["curOperId"] = "1001", ["curBranchNo"] = LantelinSeed.Store, ["msg"] = ""
            });
            Assert.Equal(1, (int)found["result"]);
            Assert.Equal("TLR01", ((string)found["out"]["itemDTO"]["item_no"]).Trim());
        }

        /// <summary>
        /// Every service saves a sheet that holds a bundle and then changes it.
        /// </summary>
        [Theory]
        [InlineData("MBAppService")]
        [InlineData("MCAppService")]
        [InlineData("MIAppService")]
        [InlineData("MKAppService")]
        [InlineData("LliaoOutAppService")]
        [InlineData("LliaoBackAppService")]
        public void Sheet_saved_with_a_bundle_can_be_changed_with_the_stamp_it_answered(string service)
        {
            // The bundle TLB01 sits on the first save next to the bread. The bread line is looked
            // up by item_no below, because the sheet may hold more than one line.
            JObject saved = Call(service, "SaveSheet", Save(Master(), new JArray(Line("TLR01", 5, 4, 8), Line("TLB01", 1, 10, 20))));
            string sheetNo = (string)saved["result"]["sheet_no"];
            JObject master = Master(sheetNo);
            // The time_stamp from the save answer is sent back in the master of the change.
            master["time_stamp"] = saved["result"]["time_stamp"];
            JObject bread = Line("TLR01", 6, 4, 8, (decimal)TestDb.Scalar("SELECT flow_id FROM t_ms_sheet_detail WHERE sheet_no = @n AND item_no = 'TLR01'", "@n", sheetNo));
            // The change only raises bread to 6. An empty err means the stamp from the answer was
            // accepted.
            JObject changed = Call(service, "SaveSheet", Save(master, new JArray(bread), updated: new JArray(bread)));
            Assert.Equal("", (string)changed["out"]["err"]);
        }

        /// <summary>A line's memo is stored with it when the lines go in through the stored procedure.</summary>
        [Theory]
        [InlineData("MCAppService")]
        [InlineData("MIAppService")]
        [InlineData("LliaoOutAppService")]
        [InlineData("LliaoBackAppService")]
        public void Line_memo_is_stored(string service)
        {
            // The memo is set on the line itself, separate from the master's memo.
            JObject line = Line("TLR01", 5, 4, 8);
            line["memo"] = "少糖";
            JObject saved = Call(service, "SaveSheet", Save(Master(), new JArray(line)));
            Assert.Equal("", (string)saved["out"]["err"]);
            Assert.Equal("少糖", TestDb.Scalar("SELECT memo FROM t_ms_sheet_detail WHERE sheet_no = @n", "@n", (string)saved["result"]["sheet_no"]));
        }

        /// <summary>
        /// The return sheet's store lookup for a report, as store TL01: the stores under TL01's header, less the
        /// closed store TL02 (both overloads of QueryBranches).
        /// </summary>
        [Fact]
        public void Report_store_lookup_leaves_out_closed_stores()
        {
            // Both stores are put under TL01's header and TL02 is closed. Drop deletes these
            // branch rows, so the changes last only for this test.
            TestDb.Exec("UPDATE t_bd_branch_info SET branch_header = 'TL01' WHERE branch_no IN ('TL01', 'TL02'); UPDATE t_bd_branch_info SET IsClose = '1' WHERE branch_no = 'TL02'");
            var args = new JObject
            {
                ["loginBranchNo"] = LantelinSeed.Store, ["loginTradeType"] = "0", ["isArea"] = false, ["areaNo"] = "", ["clsNo"] = "", ["contrainTradeTypes"] = "",
                ["filterTradeTypes"] = "", ["query"] = "", ["pageIndex"] = null, ["pageSize"] = null, ["isRptQuery"] = "1", ["queryType"] = ""
            };
            // Each argument set is a DeepClone, so adding status to one and the operator fields to
            // the other leaves the shared base unchanged. The two sets are the argument lists of
            // the two QueryBranches overloads.
            var withStatus = (JObject)args.DeepClone();
            withStatus["status"] = "";
            var withOperator = (JObject)args.DeepClone();
            withOperator["currentOperId"] = "1001";
            withOperator["chainStoreType"] = "0";
            foreach (JObject call in new[] { withStatus, withOperator })
            {
                var stores = (JArray)Call("LliaoBackAppService", "QueryBranches", call)["result"];
                // Only TL01 may come back from either call, even though TL02 shares its header.
                Assert.Equal(new[] { "TL01" }, stores.Select(b => ((string)b["id"]).Trim()).ToArray());
            }
        }

        [Fact]
        public void Bundled_and_auto_processed_items_of_a_bakery_receipt_become_their_components()
        {
            // Auto processing is turned on through the settings service. Drop does not reset this
            // setting, so the finally below turns it off again even when an assertion fails.
            Api.Call(_web, "Vas/VASSettingAppService/SaveSetting", new { dic = new JObject { ["Open_Auto_Process"] = "1" } });
            try
            {
                JObject saved = Call("MBAppService", "SaveSheet", Save(Master(),
                    new JArray(Line("TLR01", 5, 4, 8), Line("TLB01", 3, 10, 20), Line("TLP01", 2, 9, 15))));
                // The save still reports the auto-processed item in err, while the sheet is stored
                // and its number returned.
                Assert.Equal("商品【TLP01】是自动加工商品，将被转换成成分商品出库!", (string)saved["out"]["err"]);
                string sheetNo = (string)saved["result"]["sheet_no"];

                // 3 bundles hold 6 milk and 3 buns, 2 sandwiches 6 buns; priced at the components' prices.
                DataTable stored = Stored(sheetNo);
                // The 3 buns from the bundles and the 6 from the sandwiches merge into one TLC02
                // line of 9. Each sub_amt is the quantity times the component's seeded price: 6 ×
                // 2 = 12, 9 × 3 = 27, 5 × 4 = 20.
                Assert.Equal(new[] { "TLC01:6:12", "TLC02:9:27", "TLR01:5:20" }, stored.Rows.Cast<DataRow>()
                    .Select(r => ((string)r["item_no"]).Trim() + ":" + Convert.ToDecimal(r["real_qty"]).ToString("0.##") + ":" + Convert.ToDecimal(r["sub_amt"]).ToString("0.##"))
                    .ToArray());
                // The sheet total is the sum of those lines: 12 + 27 + 20 = 59.
                Assert.Equal(59m, Convert.ToDecimal(StoredMaster(sheetNo)["sheet_amt"]));
            }
            finally
            {
                Api.Call(_web, "Vas/VASSettingAppService/SaveSetting", new { dic = new JObject { ["Open_Auto_Process"] = "0" } });
            }
        }

        /// <summary>
        /// Each service imports lines for a store other than TL01.
        /// </summary>
        [Theory]
        [InlineData("MBAppService")]
        [InlineData("MCAppService")]
        [InlineData("MIAppService")]
        [InlineData("MKAppService")]
        [InlineData("LliaoOutAppService")]
        [InlineData("LliaoBackAppService")]
        public void Lines_imported_for_a_sub_store_carry_the_store_s_average_cost(string service)
        {
            // The file name carries the service, so each theory case writes its own file.
            string file = Path.Combine(Path.GetTempPath(), "tl_import_sub_" + service + ".txt");
            File.WriteAllText(file, "item_no,real_qty,price\nTLR01,7,4\n");
            // TL0101 and its TLR01 stock row (stock 5, average cost 6) are not among the rows Drop
            // removes, so the finally below deletes them itself.
            TestDb.Exec("INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('TL0101', N'后厨店仓', '0'); INSERT INTO t_im_branch_stock (branch_no, item_no, stock_qty, avg_cost) VALUES ('TL0101', 'TLR01', 5, 6)");
            try
            {
                // The header row is skipped because hasColumnHeader is true. Each column maps to
                // the field of the same name, and the stock is taken for TL0101.
                JObject answer = Call(service, "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["source"] = "item_no", ["dest"] = "item_no" },
                        new JObject { ["source"] = "real_qty", ["dest"] = "real_qty" }, new JObject { ["source"] = "price", ["dest"] = "price" }),
                    ["stockNo"] = "TL0101", ["dicQueryParams"] = new JObject { ["branchNo"] = "TL0101" },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = LantelinSeed.Store, ["serverMapPath"] = LantelinSeed.ExportDir()
                });
                // Assert.Single fails unless exactly one line comes back, and it returns that
                // line.
                JToken line = Assert.Single((JArray)answer["result"]);
                Assert.Equal(5m, (decimal)line["cost_price"]);
            }
            finally
            {
                File.Delete(file);
                TestDb.Exec("DELETE FROM t_bd_branch_info WHERE branch_no = 'TL0101'; DELETE FROM t_im_branch_stock WHERE branch_no = 'TL0101'");
            }
        }

        /// <summary>
        /// DCAppService, the count sheet, joins the six back-room services here.
        /// </summary>
        [Theory]
        [InlineData("MBAppService")]
        [InlineData("MCAppService")]
        [InlineData("MIAppService")]
        [InlineData("MKAppService")]
        [InlineData("LliaoOutAppService")]
        [InlineData("LliaoBackAppService")]
        [InlineData("DCAppService")]
        public void Lines_are_imported_from_a_file_and_unknown_codes_listed_under_ExportFiles(string service)
        {
            string file = Path.Combine(Path.GetTempPath(), "tl_import_" + service + ".txt");
            // TLR01 and TLC01 are seeded items; TLX99 is an unknown code.
            File.WriteAllText(file, "item_no,real_qty,price\nTLR01,7,4\nTLC01,3,2\nTLX99,1,1\n");
            string exportDir = LantelinSeed.ExportDir();
            try
            {
                JObject answer = Call(service, "GetImportData", new JObject
                {
                    ["filePath"] = file, ["hasColumnHeader"] = true,
                    ["columnMaps"] = new JArray(new JObject { ["source"] = "item_no", ["dest"] = "item_no" },
                        new JObject { ["source"] = "real_qty", ["dest"] = "real_qty" }, new JObject { ["source"] = "price", ["dest"] = "price" }),
                    ["stockNo"] = LantelinSeed.Store, ["dicQueryParams"] = new JObject { ["branchNo"] = LantelinSeed.Store },
                    ["currentOperId"] = "1001", ["currentBranchNo"] = LantelinSeed.Store, ["serverMapPath"] = exportDir
                });
                // The names are sorted before comparing, so the order of the result does not
                // matter, only which known lines came back and their quantities.
                Assert.Equal(new[] { "TLC01:3", "TLR01:7" }, ((JArray)answer["result"])
                    .Select(l => (string)l["item_no"] + ":" + ((decimal)l["real_qty"]).ToString("0.##")).OrderBy(s => s).ToArray());
                // The count sheet lists every line it read with its item name; the others list the unknown codes only.
                var listed = ((JArray)answer["out"]["lstInvalidItemNo"]).Select(e => e.Type == JTokenType.Object ? (string)e["item_no"] : (string)e).ToList();
                Assert.Equal(service == "DCAppService" ? new[] { "TLR01", "TLC01", "TLX99" } : new[] { "TLX99" }, listed.ToArray());
                // The text file path from the answer goes through the same SiteFile helper the
                // report entry tests use.
                RtmReportEntryTests.SiteFile((string)answer["out"]["txtFilePath"]);
            }
            finally
            {
                // Only the temporary source file is deleted; whatever was written under
                // ExportFiles stays.
                File.Delete(file);
            }
        }
    }
}
