// The distribution wizards (src/GARRITIX) through the program's handler: goods division, picking,
// smart replenishment and its plan, on the seeded distribution data and the sheets the tests make.
using System;
using System.Data;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.GARRITIX
{
    /// <summary>
    /// Every test here joins the "web" collection, so xUnit runs them one after another and gives
    /// each the one WebHostFixture of that collection. The GarritixSeed class fixture is built once
    /// before the first test of the class, and the tests read the branches, items and sheets it
    /// holds under G9 codes.
    /// </summary>
    [Collection("web")]
    public class GarritixGuideTests : IClassFixture<GarritixSeed>
    {
        /// <summary>
        /// The running web host that every Garritix.Call and Garritix.ApprovedDO in this class goes
        /// through.
        /// </summary>
        private readonly WebHostFixture _web;

        /// <summary>
        /// xUnit passes the collection's shared fixture here. The seed fixture is not taken as a
        /// parameter; its data is reached through the web calls and TestDb.
        /// </summary>
        public GarritixGuideTests(WebHostFixture web)
        {
            _web = web;
        }

        /// <summary>
        /// The May requisition still asks the centre for 12 biscuits: the division gives the store 12, the user
        /// allots 10, and the division becomes a DO sheet of 10 from the centre's warehouse to the store.
        /// </summary>
        [Fact]
        public void The_division_allots_the_centre_stock_to_the_asking_store_and_makes_its_DO()
        {
            // Filter of the division query: the centre G901 as d_branch_no, the asking store G902,
            // and a May 2011 window around the requisition. isCommit and isBT are both "0" here.
            // The same object is changed and reused below for the stores' table.
            var conditions = new JObject
            {
                ["d_branch_no"] = "G901", ["branch_no"] = "G902", ["beginDate"] = "2011-05-01", ["endDate"] = "2011-05-31", ["isValid"] = false,
                ["item_no"] = "G9", ["item_clsno"] = "G9", ["isCommit"] = "0", ["isBT"] = "0", ["isCondition"] = true
            };
            // Each call names a service, a method and an argument object, and answers a JObject.
            // Its "result" holds the return value and its "out" holds out parameters such as err.
            JArray divisions = (JArray)Garritix.Call(_web, "DivisionOfGoodsGuideAppService", "Query", new JObject
            {
                ["beginPosition"] = 1, ["endPosition"] = 100, ["sort"] = null, ["asc"] = true, ["conditions"] = conditions, ["currentOperId"] = "1001",
                ["currentBranchNo"] = "G901", ["currentBranchTradeType"] = "1", ["isAreaLogin"] = false, ["currentAreaNo"] = "", ["time"] = null
            })["result"];
            // Single fails the test if the G900001 row is missing or appears twice.
            JToken division = divisions.Single(d => (string)d["item_no"] == "G900001");
            string barcode = (string)division["barcode_no"];
            // The expected barcode is FH, the centre code and the item code run together: FH +
            // G901 + G900001. It keys the store query and the division master row below.
            Assert.Equal("FHG901G900001", barcode);
            Assert.Equal(100m, (decimal)division["stock_qty"]);
            Assert.Equal("未分货", (string)division["status"]);

            // Given barcodeNo and itemNo, the query returns the stores asking for that one
            // division. Here that is only G902, asking 12 with 20 in its own stock.
            JArray stores = (JArray)Garritix.Call(_web, "DivisionOfGoodsGuideAppService", "QueryBTDetails", new JObject
            {
                ["barcodeNo"] = barcode, ["itemNo"] = "G900001", ["conditions"] = new JObject(), ["pageIndex"] = null, ["pageSize"] = null, ["sort"] = null, ["asc"] = true
            })["result"];
            JToken store = stores.Single();
            Assert.Equal("G902", (string)store["branch_no"]);
            Assert.Equal(12m, (decimal)store["bt_qty"]);
            Assert.Equal(20m, (decimal)store["dy_stock_qty"]);

            // The row goes back as the service returned it, so its keys and other columns travel
            // with the new allotment. That allotment is 10, below the 12 asked.
            store["bt_qty"] = 10;
            Assert.True((bool)Garritix.Call(_web, "DivisionOfGoodsGuideAppService", "SaveDetail", new JObject { ["detDTOs"] = new JArray(store) })["result"]);
            // Saving an allotment moves the division master's status to "1". Convert.ToString
            // makes the check the same whether the column comes back as a number or as text.
            Assert.Equal("1", Convert.ToString(TestDb.Scalar("SELECT status FROM t_im_divisionofgoods_master WHERE barcode_no = @b", "@b", barcode)));

            // The stores' columns of the division: the centre's stock, what the store asks and its allotment.
            conditions["isBT"] = "1";
            // The filter is reused with isBT now "1" and without a barcodeNo, and the answer is
            // the cross table of the stores rather than one division's store rows. isCommit stays
            // "0".
            conditions["isCommit"] = "0";
            JArray table = (JArray)Garritix.Call(_web, "DivisionOfGoodsGuideAppService", "QueryBTDetails", new JObject
            {
                ["conditions"] = conditions, ["currentOperId"] = "1001", ["currentBranchNo"] = "G901", ["currentBranchTradeType"] = "1",
                ["isAreaLogin"] = false, ["currentAreaNo"] = "", ["time"] = null
            })["result"];
            // Each column key joins a prefix, a branch code and a field with '|', so one row
            // carries columns per branch. For example, bt|G902|bt_qty is G902's allotment of 10
            // just saved.
            JToken row = table.Single(r => (string)r["item_no"] == "G900001");
            Assert.Equal(100m, (decimal)row["dc|G901|stock_qty"]);
            Assert.Equal(12m, (decimal)row["yh|G902|dy_qty"]);
            Assert.Equal(10m, (decimal)row["bt|G902|bt_qty"]);

            // master lists the divisions to turn into sheets by barcode and item. err, invalidList
            // and invalidMsg are passed empty and come back under "out", which supplies the
            // failure message below.
            JObject made = Garritix.Call(_web, "DivisionOfGoodsGuideAppService", "TransferDOSheet", new JObject
            {
                ["master"] = new JArray(new JObject { ["barcode_no"] = barcode, ["item_no"] = "G900001" }), ["operId"] = "1001", ["operName"] = "admin",
                ["loginBranchNo"] = "G901", ["loginBranchName"] = "", ["err"] = "", ["invalidList"] = new JArray(), ["invalidMsg"] = new JArray()
            });
            Assert.True((bool)made["result"], (string)made["out"]["err"]);
            // The sheet is found by the memo the division writes on its DOs. It is joined to its
            // lines so one row shows both header and quantity.
            DataTable sheet = TestDb.Table("SELECT m.sheet_no, m.trans_no, m.branch_no, m.d_branch_no, d.item_no, d.real_qty FROM t_im_sheet_master m " +
                                           "JOIN t_im_sheet_detail d ON d.sheet_no = m.sheet_no WHERE m.memo = N'-出自分货向导生成'");
            // Exactly one line is expected: one division, one store, one item.
            Assert.Equal(1, sheet.Rows.Count);
            Assert.Equal("DO", ((string)sheet.Rows[0]["trans_no"]).Trim());
            // The DO leaves from G90101, the centre's warehouse, not from the logged-in branch
            // G901.
            Assert.Equal("G90101", ((string)sheet.Rows[0]["branch_no"]).Trim());
            Assert.Equal("G902", ((string)sheet.Rows[0]["d_branch_no"]).Trim());
            // real_qty is the allotment of 10, not the 12 the store asked for.
            Assert.Equal(10m, Convert.ToDecimal(sheet.Rows[0]["real_qty"]));
        }

        /// <summary>
        /// An approved DO is offered for picking, the guide makes a picking sheet of it and offers it no more; the
        /// picking list reads its lines, writes the package of its line back to the DO when approved, exports under
        /// ExportFiles and is deleted.
        /// </summary>
        [Fact]
        public void The_picking_guide_makes_a_picking_sheet_of_a_DO_and_the_list_picks_it()
        {
            // ApprovedDO gives the number of an approved DO of 6 units. Every later check keys on
            // this number, so seeded sheets do not mix into the results.
            string doNo = Garritix.ApprovedDO(_web, 6);
            // The list query is filtered by this sheet number, type DO and status "1". It is run
            // again after the guide to see the DO drop out.
            var list = new JObject { ["data"] = new JObject { ["query"] = doNo, ["sheetType"] = "DO", ["status"] = "1" }, ["pageIndex"] = null, ["pageSize"] = null };
            Assert.Single((JArray)Garritix.Call(_web, "PickingGuideAppService", "QueryFruitPickingSheetNoList", list)["result"]);

            // allocateWay is "1" here and "2" in the sowing test; sheetList carries the one DO
            // number.
            var guide = new JObject { ["data"] = new JObject { ["allocateWay"] = "1", ["sheetList"] = doNo, ["cur_oper_id"] = "1001", ["cur_branch_no"] = "G901" } };
            JObject made = Garritix.Call(_web, "PickingGuideAppService", "GenerateJHSheet", guide);
            Assert.True((bool)made["result"], (string)made["out"]["errMsg"]);
            // The picking sheet records its DOs in voucher_list, which is how its number is found.
            // The success message must quote that number.
            string jhNo = (string)TestDb.Scalar("SELECT sheet_no FROM t_jh_sheet_master WHERE voucher_list = @v", "@v", doNo);
            Assert.Equal("生成拣货单[" + jhNo + "]成功！", (string)made["out"]["errMsg"]);
            Assert.Empty((JArray)Garritix.Call(_web, "PickingGuideAppService", "QueryFruitPickingSheetNoList", list)["result"]);
            // Generating again for the same DO is refused, and the message names the DO, so one DO
            // does not land on two picking sheets.
            JObject again = Garritix.Call(_web, "PickingGuideAppService", "GenerateJHSheet", guide);
            Assert.False((bool)again["result"]);
            Assert.Equal("单据[" + doNo + "]已生成拣货单！", (string)again["out"]["errMsg"]);

            JArray lines = (JArray)Garritix.Call(_web, "FruitPickingListAppService", "GetDetails", new JObject
            {
                ["sheetNo"] = jhNo, ["pageIndex"] = null, ["pageSize"] = null, ["sort"] = null, ["asc"] = true
            })["result"];
            JToken line = lines.Single();
            Assert.Equal(doNo, (string)line["voucher_no"]);
            Assert.Equal("G902", (string)line["d_branch_no"]);
            // org_real_qty keeps the quantity first taken from the DO alongside real_qty. Both are
            // 6 before any change.
            Assert.Equal(6m, (decimal)line["real_qty"]);
            Assert.Equal(6m, (decimal)line["org_real_qty"]);

            // The package number set on the line is what approval copies into package_list of the
            // DO.
            line["package_no"] = "P1";
            var master = new JObject { ["sheet_no"] = jhNo, ["branch_no"] = "G901", ["voucher_list"] = doNo };
            // ApproveArgs wraps master, lines and branch into the service's argument object.
            JObject approved = Garritix.Call(_web, "FruitPickingListAppService", "ApproveSheet", Garritix.ApproveArgs(master, new JArray(line), "G901"));
            // A successful approval answers an object in result; otherwise out.err gives the
            // message shown on failure.
            Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
            Assert.Equal("1", Convert.ToString(TestDb.Scalar("SELECT approve_flag FROM t_jh_sheet_master WHERE sheet_no = @n", "@n", jhNo)));
            Assert.Equal("P1", Convert.ToString(TestDb.Scalar("SELECT package_list FROM t_im_sheet_master WHERE sheet_no = @n", "@n", doNo)));

            // The export takes the rows to write and the grid name. The returned path is relative
            // to the site and starts with ExportFiles/ and that grid name.
            string file = (string)Garritix.Call(_web, "FruitPickingListAppService", "CreateExcel", new JObject
            {
                ["dt"] = new JArray(new JObject { ["item_no"] = "G900001", ["real_qty"] = 6 }), ["conditions"] = new JObject { ["queryGridName"] = "摘果式拣货单" }
            })["result"];
            Assert.StartsWith("ExportFiles/摘果式拣货单_", file);
            // SiteFile turns the returned relative path into a path on disk, so the export must
            // really exist as a file.
            Assert.True(File.Exists(Garritix.SiteFile(file)), file);

            Assert.True((bool)Garritix.Call(_web, "FruitPickingListAppService", "DeleteSheet", new JObject
            {
                ["sheetNo"] = jhNo, ["operId"] = "1001", ["branchNo"] = "G901", ["err"] = ""
            })["result"]);
            // Deletion is checked on the line table: no detail rows of the sheet may remain.
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_jh_sheet_detail WHERE sheet_no = @n", "@n", jhNo)));
        }

        /// <summary>A picking sheet made by item (播种) reads its lines and is approved through the sowing list.</summary>
        [Fact]
        public void The_sowing_list_picks_a_sheet_made_by_item()
        {
            // A fresh DO of 4 keeps this test apart from the fruit test's DO of 6.
            string doNo = Garritix.ApprovedDO(_web, 4);
            JObject made = Garritix.Call(_web, "PickingGuideAppService", "GenerateJHSheet", new JObject
            {
                ["data"] = new JObject { ["allocateWay"] = "2", ["sheetList"] = doNo, ["cur_oper_id"] = "1001", ["cur_branch_no"] = "G901" }
            });
            Assert.True((bool)made["result"], (string)made["out"]["errMsg"]);
            // allocate_way '2' is stored on the master, so this query also proves the sheet was
            // made the second way.
            string jhNo = (string)TestDb.Scalar("SELECT sheet_no FROM t_jh_sheet_master WHERE voucher_list = @v AND allocate_way = '2'", "@v", doNo);
            JToken line = ((JArray)Garritix.Call(_web, "SowingPickingListAppService", "GetDetails", new JObject
            {
                ["sheetNo"] = jhNo, ["pageIndex"] = null, ["pageSize"] = null, ["sort"] = null, ["asc"] = true
            })["result"]).Single();
            // The one line carries the whole DO quantity of 4.
            Assert.Equal(4m, (decimal)line["real_qty"]);
            var master = new JObject { ["sheet_no"] = jhNo, ["branch_no"] = "G901", ["voucher_list"] = doNo };
            JObject approved = Garritix.Call(_web, "SowingPickingListAppService", "ApproveSheet", Garritix.ApproveArgs(master, new JArray(line), "G901"));
            Assert.True(approved["result"].Type == JTokenType.Object, (string)approved["out"]["err"]);
            Assert.Equal("1", Convert.ToString(TestDb.Scalar("SELECT approve_flag FROM t_jh_sheet_master WHERE sheet_no = @n", "@n", jhNo)));
        }

        /// <summary>
        /// The store holds 20 biscuits, below its floor of 25: the replenishment proposes 10 up to its ceiling of
        /// 30, and saved in whole cases of 6 the proposal becomes a DO of 12 from the centre's warehouse.
        /// </summary>
        [Fact]
        public void The_smart_replenishment_proposes_up_to_the_store_ceiling_and_saves_a_DO_in_whole_cases()
        {
            // The proposal is for store G902 and class G9, delivered out of warehouse G90101.
            JObject proposed = Garritix.Call(_web, "AutoDeliveryAppService", "LoadCalculateItems", new JObject
            {
                ["conditions"] = new JObject
                {
                    ["apply_branch_no"] = "G90101", ["branches"] = new JArray(new JObject { ["id"] = "G902" }), ["class"] = new JArray(new JObject { ["id"] = "G9" }),
                    ["brands"] = new JArray(), ["currentBranchTradeType"] = "1", ["isAreaLogin"] = false, ["currentAreaNo"] = ""
                },
                ["currentOperId"] = "1001", ["currentBranchNo"] = "G901", ["pageIndex"] = null, ["pageSize"] = null, ["error"] = ""
            });
            JToken item = ((JArray)proposed["result"]).Single();
            Assert.Equal("G902", (string)item["branch_no"]);
            Assert.Equal(20m, (decimal)item["in_stock"]);
            // out_stock is the warehouse's 100, the same figure the division test reads as centre
            // stock. garritix_qty is the ceiling 30 less the 20 held.
            Assert.Equal(100m, (decimal)item["out_stock"]);
            Assert.Equal(10m, (decimal)item["garritix_qty"]);

            // With takeIntege true, the saved quantity goes up to whole cases. 10 units in cases
            // of 6 is about 1.67 cases, so 2 cases, or 12 units. The proposal's quantity, name and
            // unit are passed on as read.
            JObject saved = Garritix.Call(_web, "AutoDeliveryAppService", "SheetSave", new JObject
            {
                ["conditions"] = new JObject
                {
                    ["deliverytype"] = "2", ["out_branch_no"] = "G90101", ["takeIntege"] = true,
                    ["items"] = new JArray(new JObject { ["branch_no"] = "G902", ["item_no"] = "G900001", ["garritix_qty"] = item["garritix_qty"], ["item_name"] = item["item_name"], ["unit_no"] = item["unit_no"] })
                },
                ["CurrentOperId"] = "1001", ["CurrentBranchNo"] = "G901", ["error"] = ""
            });
            // This service reports success in out.flag and its message in out.error, not in
            // result.
            Assert.True((bool)saved["out"]["flag"], (string)saved["out"]["error"]);
            // result lists the sheets made; the first one carries the DO number.
            string doNo = (string)saved["result"][0]["sheet_no"];
            DataTable sheet = TestDb.Table("SELECT m.branch_no, m.d_branch_no, m.memo, d.real_qty, d.large_qty, d.sale_price FROM t_im_sheet_master m " +
                                           "JOIN t_im_sheet_detail d ON d.sheet_no = m.sheet_no WHERE m.sheet_no = @n", "@n", doNo);
            Assert.Equal("G90101", ((string)sheet.Rows[0]["branch_no"]).Trim());
            Assert.Equal("G902", ((string)sheet.Rows[0]["d_branch_no"]).Trim());
            Assert.Equal("按库存指标生成", (string)sheet.Rows[0]["memo"]);
            Assert.Equal(12m, Convert.ToDecimal(sheet.Rows[0]["real_qty"]));
            // large_qty counts cases: 12 / 6 = 2.
            Assert.Equal(2m, Convert.ToDecimal(sheet.Rows[0]["large_qty"]));
            Assert.Equal(12m, Convert.ToDecimal(sheet.Rows[0]["sale_price"]));
        }

        /// <summary>
        /// The replenishment days of a branch's classes are saved and read back, and today's settings list a class planned
        /// for today; a class without a code is refused.
        /// </summary>
        [Fact]
        public void The_replenishment_plan_keeps_the_days_of_each_class()
        {
            // Lower-cased DayOfWeek names match the plan's columns, e.g. Monday becomes monday.
            // Tomorrow is a day the row leaves at "0".
            string today = DateTime.Now.DayOfWeek.ToString().ToLowerInvariant(), tomorrow = DateTime.Now.AddDays(1).DayOfWeek.ToString().ToLowerInvariant();
            var row = new JObject { ["item_clsno"] = "G9", ["monday"] = "0", ["tuesday"] = "0", ["wednesday"] = "0", ["thursday"] = "0", ["friday"] = "0", ["saturday"] = "0", ["sunday"] = "0" };
            // Only today's column is set to "1", so the read-back can tell today from tomorrow.
            row[today] = "1";
            JObject saved = Garritix.Call(_web, "AutoDeliverySettingAppService", "SaveAutoPlans", new JObject { ["branch_no"] = "G901", ["rows"] = new JArray(row), ["data"] = new JObject(), ["err"] = "" });
            Assert.True((bool)saved["result"], (string)saved["out"]["err"]);
            JToken plan = ((JArray)Garritix.Call(_web, "AutoDeliverySettingAppService", "QueryAutoPlans", new JObject
            {
                ["conditions"] = new JObject { ["currentOperId"] = "1001", ["currentBranchNo"] = "G901", ["currentBranchTradeType"] = "0" }, ["branch_no"] = "G901", ["item_clsno"] = "G9"
            })["result"]).Single();
            // The class name comes from the seeded class G9.
            Assert.Equal("九九大类", (string)plan["item_clsname"]);
            Assert.Equal("1", (string)plan[today]);
            Assert.Equal("0", (string)plan[tomorrow]);
            // The delivery service's settings show the same class as planned for today.
            JToken setting = ((JArray)Garritix.Call(_web, "AutoDeliveryAppService", "QueryAutoDeliverySettings", new JObject { ["branch_no"] = "G901", ["CurrentOperId"] = "1001" })["result"]).Single();
            Assert.Equal("1", (string)setting[today]);

            // The same row with an empty class code is saved again and must be refused.
            row["item_clsno"] = "";
            JObject refused = Garritix.Call(_web, "AutoDeliverySettingAppService", "SaveAutoPlans", new JObject { ["branch_no"] = "G901", ["rows"] = new JArray(row), ["data"] = new JObject(), ["err"] = "" });
            Assert.False((bool)refused["result"]);
            Assert.Equal("商品类型编码不能为空！", (string)refused["out"]["err"]);
            // After the refusal the branch still has exactly one plan row, the one saved above, so
            // a refused save leaves it in place.
            Assert.Equal(1, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_im_autoplan_set WHERE branch_no = 'G901'")));
        }

        /// <summary>The division guide asked for the divisions' information (isFenHuo) lists them and makes none.</summary>
        [Fact]
        public void The_division_information_makes_no_division()
        {
            // Division masters and lines whose barcodes start with FHG9, such as FHG901G900001,
            // are removed first. The count below then sees only what this query makes.
            TestDb.Exec("DELETE FROM t_im_divisionofgoods_detail WHERE barcode_no LIKE 'FHG9%'; DELETE FROM t_im_divisionofgoods_master WHERE barcode_no LIKE 'FHG9%'");
            var conditions = new JObject
            {
                ["d_branch_no"] = "G901", ["branch_no"] = "G902", ["beginDate"] = "2011-05-01", ["endDate"] = "2011-05-31", ["isValid"] = false,
                ["item_no"] = "G9", ["item_clsno"] = "G9", ["isBT"] = "0", ["isCondition"] = true, ["isFenHuo"] = true
            };
            // isFenHuo is true, and unlike the first test's query, no isCommit is passed.
            JArray divisions = (JArray)Garritix.Call(_web, "DivisionOfGoodsGuideAppService", "Query", new JObject
            {
                ["beginPosition"] = 1, ["endPosition"] = 100, ["sort"] = null, ["asc"] = true, ["conditions"] = conditions, ["currentOperId"] = "1001",
                ["currentBranchNo"] = "G901", ["currentBranchTradeType"] = "1", ["isAreaLogin"] = false, ["currentAreaNo"] = "", ["time"] = null
            })["result"];
            // With the divisions removed, nothing is listed, and the count confirms that none was
            // created.
            Assert.Empty(divisions);
            Assert.Equal(0, Convert.ToInt32(TestDb.Scalar("SELECT COUNT(1) FROM t_im_divisionofgoods_master WHERE barcode_no LIKE 'FHG9%'")));
        }

        /// <summary>The picking list's lines are paged: page 1 of size 1 is the first line of two.</summary>
        [Fact]
        public void The_picking_list_pages_its_lines()
        {
            // A second line, G900002, is added to picking sheet JHG9000001. Its existing line,
            // G900001, sorts first by item_no.
            TestDb.Exec("INSERT INTO t_jh_sheet_detail (sheet_no, branch_no, d_branch_no, item_no, real_qty, order_qty, voucher_no) " +
                        "VALUES ('JHG9000001', 'G901', 'G902', 'G900002', 20, 20, 'DOG9000001')");
            // finally removes only the added line and leaves the sheet's earlier line as it was.
            try
            {
                JObject answer = Garritix.Call(_web, "FruitPickingListAppService", "GetDetails", new JObject
                {
                    ["sheetNo"] = "JHG9000001", ["pageIndex"] = 1, ["pageSize"] = 1, ["sort"] = "item_no", ["asc"] = true
                });
                Assert.Equal("G900001", (string)((JArray)answer["result"]).Single()["item_no"]);
                // total in "out" counts all lines of the sheet, 2, while the page holds only one.
                Assert.Equal(2, (int)answer["out"]["total"]);
            }
            finally
            {
                TestDb.Exec("DELETE FROM t_jh_sheet_detail WHERE sheet_no = 'JHG9000001' AND item_no = 'G900002'");
            }
        }

        /// <summary>The sowing list pages a picking sheet's lines: page 1 of size 1 is the first line, and total counts both.</summary>
        [Fact]
        public void The_sowing_list_pages_the_lines_of_a_sheet()
        {
            // This test makes its own master with allocate_way '2' and two lines with row_id 1 and
            // 2. Sorting by row_id therefore puts G900001 first.
            TestDb.Exec(@"INSERT INTO t_jh_sheet_master (sheet_no, trans_no, branch_no, order_man, approve_flag, work_date, oper_date, oper_id, allocate_way)
  VALUES ('JHG9000602', 'JH', 'G901', 'G901', '0', '2011-06-10', '2011-06-10 08:00:00', 'G901', '2');
INSERT INTO t_jh_sheet_detail (sheet_no, branch_no, d_branch_no, item_no, real_qty, order_qty, row_id)
  VALUES ('JHG9000602', 'G901', 'G902', 'G900001', 5, 5, 1), ('JHG9000602', 'G901', 'G902', 'G900002', 7, 7, 2);");
            try
            {
                JObject page = Garritix.Call(_web, "SowingPickingListAppService", "GetDetails", new JObject
                {
                    ["sheetNo"] = "JHG9000602", ["pageIndex"] = 1, ["pageSize"] = 1, ["sort"] = "row_id", ["asc"] = true
                });
                Assert.Equal("G900001", (string)((JArray)page["result"]).Single()["item_no"]);
                Assert.Equal(2, (int)page["out"]["total"]);
            }
            finally
            {
                // The lines are deleted before their master.
                TestDb.Exec("DELETE FROM t_jh_sheet_detail WHERE sheet_no = 'JHG9000602'; DELETE FROM t_jh_sheet_master WHERE sheet_no = 'JHG9000602'");
            }
        }

        /// <summary>Deleting a picking sheet that is no longer stored answers false and says why.</summary>
        [Theory]
        [InlineData("FruitPickingListAppService")]
        [InlineData("SowingPickingListAppService")]
        public void Deleting_a_picking_sheet_no_longer_stored_answers_why(string service)
        {
            // The same call runs against both picking lists; JHG90GONE is never stored.
            JObject deleted = Garritix.Call(_web, service, "DeleteSheet", new JObject
            {
                ["sheetNo"] = "JHG90GONE", ["operId"] = "1001", ["branchNo"] = "G901", ["err"] = ""
            });
            Assert.False((bool)deleted["result"]);
            // The message quotes the sheet number inside 【】 brackets.
            Assert.Equal("单据【JHG90GONE】不存在！", (string)deleted["out"]["err"]);
        }
    }
}
