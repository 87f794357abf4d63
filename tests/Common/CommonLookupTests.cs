/*
 * Checks the shared lookups of CommonAppService through the web host fixture, one test per lookup
 * group. Each test first deletes and then inserts its own rows, keyed with test prefixes such as
 * T4, TS or T5, through TestDb.Exec, so a rerun starts from the same data. It then calls the
 * service and asserts on the JSON reply. Tests that change system settings or shared tables remove
 * their rows again in finally blocks. Api.Cleanup runs in Dispose after every test, since xUnit
 * makes and disposes a new instance of the class for each test.
 */
using System.Linq;
using EVMETOR.ESHOP5.Tests.Adm;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Common
{
    /// <summary>The shared lookups (CommonAppService), one test per lookup group.</summary>
    [Collection("web")]
    public class CommonLookupTests : System.IDisposable
    {
        /// <summary>
        /// Shared by every class in the "web" collection and handed in by xUnit. xUnit does not run
        /// tests of one collection in parallel, so the deletes and inserts of different tests do
        /// not interleave.
        /// </summary>
        private readonly WebHostFixture _web;

        public CommonLookupTests(WebHostFixture web) { _web = web; }

        /// <summary>
        /// Returns only the "result" member of the reply. Tests that need out parameters such as
        /// supDTO, msg or total call Api.Call directly and read "out" instead.
        /// </summary>
        private JToken Call(string method, object args)
        {
            return Api.Call(_web, "Common/CommonAppService/" + method, args)["result"];
        }

        [Fact]
        public void BranchesAreFoundByNumberOrName()
        {
            TestDb.Exec(@"DELETE FROM t_bd_branch_info WHERE branch_no LIKE 'T4%';
                INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno) VALUES ('T401', N'测试北店', '01');
                INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno) VALUES ('T40101', N'测试北店仓', '01');");
            // Both inserted names contain "测试北", yet Single() below demands exactly one row, T401,
            // so the lookup must leave the second branch out.
            var found = (JArray)Call("QueryBranchs", new { query = "测试北", pageIndex = 1, pageSize = 10, total = 0 });
            Assert.Equal("T401", (string)found.Single()["id"]);
        }

        /// <summary>A stock room applies through its store, which has no applicant branch of its own.</summary>
        [Fact]
        public void StockRoomByIdNamesItsApplicantStore()
        {
            // T40101 names T401 in apply_branch_no, and T401 has none of its own.
            TestDb.Exec(@"DELETE FROM t_bd_branch_info WHERE branch_no LIKE 'T4%';
                INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno) VALUES ('T401', N'测试北店', '01');
                INSERT INTO t_bd_branch_info (branch_no, branch_name, branch_clsno, apply_branch_no) VALUES ('T40101', N'测试北店仓', '01', 'T401');");
            // The result is a one-element array. The expected apply_branch_name is T401's name,
            // taken through T40101's apply_branch_no.
            var room = Call("QueryBranchById", new { id = "T40101", loginTradeType = "0", tradeType = "", filterTradeType = "", clsNo = "", branchNo = "0000",
                isArea = false, areaNo = "", currentOperId = "1001" }).Single();
            Assert.Equal("测试北店", (string)room["apply_branch_name"]);
        }

        [Fact]
        public void OperatorsAndCashiersAreListed()
        {
            // The operator name is stored with a trailing space.
            TestDb.Exec(@"DELETE FROM t_sys_operator WHERE oper_id LIKE 'T93%';
                INSERT INTO t_sys_operator (oper_id, oper_name, oper_pw, branch_no, oper_status, cashier_flag) VALUES ('T931', N'收银甲 ', 'x', '0000', '0', '1');");
            var opers = (JArray)Call("QueryOpers", new { query = "T931", operType = "", pageIndex = 1, pageSize = 10, total = 0 });
            // The expected name has no trailing space, so the lookup trims it.
            Assert.Equal("收银甲", (string)opers.Single()["name"]);
        }

        [Fact]
        public void SupplierIsFoundWithItsTermsAndAFrozenOneIsRefused()
        {
            // TS02 differs from TS01 in order_flag '1', check_out_flag '1' and the missing
            // check_out_day, and the test expects it to be refused.
            TestDb.Exec(@"DELETE FROM t_bd_supcust_info WHERE supcust_no LIKE 'TS%';
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, pay_flag, check_out_flag, check_out_day, sale_way, order_flag, branch_grant)
                    VALUES ('TS01', N'甲供应商', 'S', '0', '2', 30, 'A', '0', '0000');
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, pay_flag, check_out_flag, sale_way, order_flag, branch_grant)
                    VALUES ('TS02', N'冻结供应商', 'S', '0', '1', 'A', '1', '0000');");
            var one = Api.Call(_web, "Common/CommonAppService/QuerySupplyById",
                new { id = "TS01", currentBranchNo = "0000", supDTO = (object)null, msg = "", conditions = new { OperId = "1001", IsSupVisible = "true" } });
            // A result of 1 means the supplier was found, and its fields arrive in the out
            // parameter supDTO, including check_out_day 30 from the insert.
            Assert.Equal(1, (int)one["result"]);
            Assert.Equal("甲供应商", (string)one["out"]["supDTO"]["name"]);
            Assert.Equal(30, (int)one["out"]["supDTO"]["check_out_day"]);
            var frozen = Api.Call(_web, "Common/CommonAppService/QuerySupplyById",
                new { id = "TS02", currentBranchNo = "0000", supDTO = (object)null, msg = "", conditions = new { OperId = "1001" } });
            // A refusal gives result 0 together with a non-empty message in out.msg.
            Assert.Equal(0, (int)frozen["result"]);
            Assert.NotEqual("", (string)frozen["out"]["msg"]);
        }

        [Fact]
        public void ItemClassesAndBrandsAreListedAsTreeNodes()
        {
            TestDb.Exec(@"DELETE FROM t_bd_item_cls WHERE item_clsno LIKE 'T5%'; DELETE FROM t_bd_item_brand WHERE item_brand LIKE 'T5%';
                INSERT INTO t_bd_item_cls (item_clsno, item_clsname, cls_parent, cls_no, cls_name) VALUES ('T5', N'测试大类', '', '07', N'大类');
                INSERT INTO t_bd_item_cls (item_clsno, item_clsname, cls_parent, cls_no, cls_name) VALUES ('T501', N'测试小类', 'T5', '03', N'小类');
                INSERT INTO t_bd_item_brand (item_brand, item_brandname, brand_parent, brand_code, brand_name) VALUES ('T51', N'测试品牌', '', 'T51', N'测试品牌');");
            // With clsType "5" and no paging, the top class T5 is listed but its child T501, whose
            // cls_parent is T5, is not.
            var brandCls = (JArray)Call("QueryItemClass", new { clsType = "5", query = "", pageIndex = (int?)null, pageSize = (int?)null, total = 0 });
            Assert.Contains(brandCls, c => (string)c["id"] == "T5");
            Assert.DoesNotContain(brandCls, c => (string)c["id"] == "T501");
            var brands = (JArray)Call("QueryItemBrands", new { query = "T51", pageIndex = 1, pageSize = 10, total = 0 });
            // The brand's display name is built as "[" + code + "]" + name.
            Assert.Equal("[T51]测试品牌", (string)brands.Single()["name"]);
        }

        [Fact]
        public void MemberCardGivesTheCustomerWithBalanceAndPoints()
        {
            TestDb.Exec(@"DELETE FROM t_rm_vip_info WHERE card_id = 'TV01';
                INSERT INTO t_rm_vip_info (card_id, vip_code, vip_name, deposit_amt, consume_amt, present_intg, freeze_intg) VALUES ('TV01', 'TV01', N'会员甲', 500, 120, 200, 50);");
            var cust = Call("QueryCustomerByVipcardId", new { vipCardId = "TV01" });
            // 380 is deposit_amt 500 less consume_amt 120.
            Assert.Equal(380m, (decimal)cust["balance_amt"]);
            // 250 is present_intg 200 plus freeze_intg 50.
            Assert.Equal(250m, (decimal)cust["point_qty"]);
            // An unknown card number gives a JSON null result, not an error.
            Assert.Equal(JTokenType.Null, Call("QueryCustomerByVipcardId", new { vipCardId = "NONE" }).Type);
        }

        [Fact]
        public void PaymentWaysAndBaseCodesAreListed()
        {
            // CZP is inserted exactly like TP1, so its absence in the assertion below comes from
            // the lookup excluding that pay_way. The base code 'D' is likewise expected to be left
            // out.
            TestDb.Exec(@"DELETE FROM t_bd_payment_info WHERE pay_way IN ('TP1', 'CZP'); DELETE FROM t_bd_base_code WHERE type_no = 'TT';
                INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag, rate) VALUES ('TP1', N'测试卡', '2', 1);
                INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag, rate) VALUES ('CZP', N'储值', '2', 1);
                INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('TT', '1', N'一');
                INSERT INTO t_bd_base_code (type_no, code_id, code_name) VALUES ('TT', 'D', N'不列');");
            var ways = (JArray)Call("QueryPayWay", new { query = "", pageIndex = 1, pageSize = 100, total = 0 });
            Assert.Contains(ways, w => (string)w["pay_way"] == "TP1");
            Assert.DoesNotContain(ways, w => (string)w["pay_way"] == "CZP");
            var codes = (JArray)Call("QueryBaseCodeByTypeNo", new { typeno = "TT" });
            // The list starts with an "ALL" entry that is not in the table, followed by the stored
            // codes.
            Assert.Equal(new[] { "ALL", "1" }, codes.Select(c => (string)c["id"]).ToArray());
        }

        [Fact]
        public void StockCheckSheetsOfStoresAreOffered()
        {
            // TCK2 differs from TCK1 only in approve_flag '1', and only TCK1 is expected to be
            // offered.
            TestDb.Exec(@"DELETE FROM t_im_check_init WHERE sheet_no LIKE 'TCK%'; DELETE FROM t_bd_branch_info WHERE branch_no = 'T601';
                INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('T601', N'盘点店', '5');
                INSERT INTO t_im_check_init (sheet_no, branch_no, approve_flag, oper_range, check_cls) VALUES ('TCK1', 'T601', '0', '1', '');
                INSERT INTO t_im_check_init (sheet_no, branch_no, approve_flag, oper_range, check_cls) VALUES ('TCK2', 'T601', '1', '1', '');");
            var sheets = (JArray)Call("QueryCheckNos", new { branchNo = "T601", query = "", pageIndex = 1, pageSize = 10, total = 0 });
            Assert.Equal("TCK1", (string)sheets.Single()["sheet_no"]);
            // branch_name is not in t_im_check_init, so it comes from the branch row T601 inserted
            // here.
            Assert.Equal("盘点店", (string)sheets.Single()["branch_name"]);
        }

        [Fact]
        public void ValueAddedServicesStayOffWithoutTheirLicence()
        {
            // Removing both licence rows is the state under test, so nothing is restored
            // afterwards.
            TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id IN ('vafunc_26', 'vafunc_27')");
            Assert.False((bool)Call("WapRegisterService", new { }));
            Assert.False((bool)Call("MapRegisterService", new { }));
        }

        [Fact]
        public void TransactionTypesAreNamedForDisplay()
        {
            // TZ2 has is_oil '0', so with isOil true it is expected to be missing from the list.
            TestDb.Exec(@"DELETE FROM t_bd_trans_typ WHERE trans_no IN ('TZ1', 'TZ2');
                INSERT INTO t_bd_trans_typ (trans_no, trans_name, is_oil, seq_no, deliver_place) VALUES ('TZ1', N'直调收货单', '1', '1', 'bound');
                INSERT INTO t_bd_trans_typ (trans_no, trans_name, is_oil, seq_no) VALUES ('TZ2', N'普通', '0', '2');");
            var types = (JArray)Call("GetTransTypes", new { isOil = true, currentBranchNo = "0000" });
            var t = types.Single(x => (string)x["id"] == "TZ1");
            // The stored name 直调收货单 is expected back as 直调入库单, so the lookup renames this type for
            // display.
            Assert.Equal("直调入库单", (string)t["name"]);
            Assert.Equal("bound", (string)t["deliverPlace"]);
            Assert.DoesNotContain(types, x => (string)x["id"] == "TZ2");
        }

        [Fact]
        public void PagedLookupsGiveTheWholeCountAndTheAskedPage()
        {
            // Both branches match "测试北", and both pay ways match "测试" with pay_flag '2'.
            TestDb.Exec(@"DELETE FROM t_bd_branch_info WHERE branch_no LIKE 'T4%'; DELETE FROM t_bd_payment_info WHERE pay_way IN ('TP1', 'TVP');
                INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('T401', N'测试北店', '0');
                INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type) VALUES ('T40101', N'测试北店仓', '2');
                INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag, rate) VALUES ('TP1', N'测试卡', '2', 1);
                INSERT INTO t_bd_payment_info (pay_way, pay_name, pay_flag, rate) VALUES ('TVP', N'测试券', '2', 1);");
            var branches = Api.Call(_web, "Common/CommonAppService/QueryBranchesNew", new { query = "测试北", pageIndex = 1, pageSize = 1, total = 0 });
            // With pageSize 1 the reported total is still 2, so the count covers all matches and
            // not just the page.
            Assert.Equal(2, (int)branches["out"]["total"]);
            var ways = (JArray)Call("QueryPayWayWithType", new { query = "测试", payFlag = "2", jkFlag = "", pageIndex = 2, pageSize = 1, total = 0 });
            // Page 2 of size 1 is expected to be TVP, which sorts after TP1.
            Assert.Equal("TVP", (string)ways.Single()["pay_way"]);
            // An unknown branch gives an object whose id is null, not a null result.
            Assert.Equal(JTokenType.Null, Call("QueryBranchAreasByBranchId", new { branchNo = "NONE" })["id"].Type);
        }

        [Fact]
        public void SupplierWithoutSaleWayIsSkippedAndAHiddenNameStaysMasked()
        {
            // T401 has isSupVisible '0'. TS02 has no sale_way, while TS01 has sale_way 'A'.
            TestDb.Exec(@"DELETE FROM t_bd_supcust_info WHERE supcust_no LIKE 'TS%'; DELETE FROM t_bd_branch_info WHERE branch_no = 'T401';
                INSERT INTO t_bd_branch_info (branch_no, branch_name, isSupVisible) VALUES ('T401', N'测试北店', '0');
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, pay_flag, sale_way, order_flag) VALUES ('TS01', N'甲供应商', 'S', '1', 'A', '0');
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, pay_flag, order_flag) VALUES ('TS02', N'乙供应商', 'S', '1', '0');");
            // The id "TS0" matches both suppliers as a prefix, and saleWay "A" is expected to keep
            // only TS01.
            var paying = Api.Call(_web, "Common/CommonAppService/QueryBalanceSupplyById",
                new { id = "TS0", saleWay = "A", balanceFlag = "ALL", currentBranchNo = "0000", supDTO = (object)null, msg = "" });
            Assert.Equal("TS01", (string)paying["out"]["supDTO"]["id"]);
            var hidden = Api.Call(_web, "Common/CommonAppService/QueryPurchaseSupplyById",
                new { id = "TS01", currentBranchNo = "T401", supDTO = (object)null, msg = "", conditions = new { OperId = "1001" } });
            // Looked up from branch T401, whose isSupVisible is '0', the supplier name comes back
            // as "****".
            Assert.Equal("****", (string)hidden["out"]["supDTO"]["name"]);
        }

        [Fact]
        public void CustomerWithoutOwningBranchIsCheckedNotAnError()
        {
            // adm_customer_type is set to '3' for the first call and '2' for the second. The
            // finally block removes it so the setting does not stay behind.
            TestDb.Exec(@"DELETE FROM t_bd_supcust_info WHERE supcust_no = 'TDS1'; DELETE FROM t_sys_system WHERE sys_var_id = 'adm_customer_type';
                INSERT INTO t_bd_supcust_info (supcust_no, sup_name, supcust_flag, pay_flag, order_flag) VALUES ('TDS1', N'散客', 'C', '0', '0');
                INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('adm_customer_type', '3');");
            try
            {
                // In an area lookup, customer TDS1 is expected to be found with result 1.
                var inArea = Api.Call(_web, "Common/CommonAppService/QueryCustomerById",
                    new { id = "TDS1", operId = "T931", loginBranch = "T401", isArea = true, b_branch = "T401", areaNo = "01", custDTO = (object)null, msg = "" });
                Assert.Equal(1, (int)inArea["result"]);
                TestDb.Exec("UPDATE t_sys_system SET sys_var_value = '2' WHERE sys_var_id = 'adm_customer_type'");
                // With the setting at '2', the same customer is expected to be refused with result
                // 0, a normal answer rather than an error.
                var atStore = Api.Call(_web, "Common/CommonAppService/QueryBalanceCustomerById",
                    new { id = "TDS1", loginBranch = "T401", balanceFlag = "ALL", currentOperId = "T931", currentBranchTradeType = "0", isArea = false, areaNo = "", custDTO = (object)null, msg = "" });
                Assert.Equal(0, (int)atStore["result"]);
            }
            finally { TestDb.Exec("DELETE FROM t_sys_system WHERE sys_var_id = 'adm_customer_type'"); }
        }

        [Fact]
        public void PromotionSheetWithoutMemberTypeGivesItsPrice()
        {
            // The same delete text runs before the inserts and again in finally, so the sheet
            // never outlives the test.
            const string clear = "DELETE FROM t_dm_sheet_master WHERE sheet_no = 'TDM1'; DELETE FROM t_dm_sheet_branch WHERE sheet_no = 'TDM1'; DELETE FROM t_dm_sheet_detail WHERE sheet_no = 'TDM1';";
            // The sheet runs from yesterday to tomorrow, so it is current when the test runs. Its
            // branch row 'ALL' is what lets it apply to T701, which has no row of its own.
            TestDb.Exec(clear + @"
                INSERT INTO t_dm_sheet_master (sheet_no, trans_no, approve_flag, start_date, end_date) VALUES ('TDM1', 'DM', '1', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()));
                INSERT INTO t_dm_sheet_branch (sheet_no, branch_no) VALUES ('TDM1', 'ALL');
                INSERT INTO t_dm_sheet_detail (sheet_no, item_no, spec_saleprice) VALUES ('TDM1', 'TW01', 7.5);");
            try { Assert.Equal(7.5m, (decimal)Call("GetDMPrice", new { branchNo = "T701", itemNo = "TW01" })); }
            finally { TestDb.Exec(clear); }
        }

        [Fact]
        public void ItemAndProjectListsKeepWhatTheFilterAsks()
        {
            const string clear = "DELETE FROM t_vip_ws_plan_items WHERE project_no IN ('T901', 'T902');";
            // Both item names contain "状态", so only the sale_flag "1" filter separates TX01 from
            // TE01.
            TestDb.Exec(clear + @" DELETE FROM t_bd_item_info WHERE item_no IN ('TE01', 'TX01');
                INSERT INTO t_bd_item_info (item_no, item_name, sale_flag) VALUES ('TE01', N'状态甲', '0');
                INSERT INTO t_bd_item_info (item_no, item_name, sale_flag) VALUES ('TX01', N'状态乙', '1');
                INSERT INTO t_vip_ws_plan_items (project_no, project_name) VALUES ('T901', N'洗车');
                INSERT INTO t_vip_ws_plan_items (project_no, project_name) VALUES ('T902', N'保养');");
            try
            {
                // The filter values go inside dicQueryParams, and itemNo here matches item names.
                var items = (JArray)Call("LoadSelectItems", new { dicQueryParams = new { itemNo = "状态", sale_flag = "1" }, currentOperId = "1001", currentBranchNo = "0000", pageIndex = 1, pageSize = 10, total = 0 });
                Assert.Equal("TX01", (string)items.Single()["item_no"]);
                // The keyword matches project names, so only T901 (洗车) is expected.
                var projects = (JArray)Call("QueryCompleteItems", new { keyword = "洗车", pageIndex = 1, pageSize = 10, total = 0 });
                Assert.Equal("T901", (string)projects.Single()["id"]);
            }
            finally { TestDb.Exec(clear); }
        }

        /// <summary>The daily summary SMS setting (flag/time/mobile[/...]) keeps its send time with three fields or none.</summary>
        [Fact]
        public void TheDailySummarySettingKeepsItsSendTime()
        {
            try
            {
                // The stored value is flag/time/mobile separated by '/', here three fields.
                TestDb.Exec("DELETE FROM mess_t_sys_system WHERE sys_var_id = 'daysum'; INSERT INTO mess_t_sys_system (sys_var_id, sys_var_value) VALUES ('daysum', '1/08:00:00/13900000000')");
                var setting = Call("QueryAutoMessSetting", new { });
                // The time is read from the second field and the mobile number from the third.
                Assert.Equal("08:00:00", (string)setting["txtdtpTime"]);
                Assert.Equal("13900000000", (string)setting["txtMoblie"]);
                TestDb.Exec("DELETE FROM mess_t_sys_system WHERE sys_var_id = 'daysum'");
                // With no daysum row at all, the send time falls back to 23:59:59.
                Assert.Equal("23:59:59", (string)Call("QueryAutoMessSetting", new { })["txtdtpTime"]);
            }
            finally { TestDb.Exec("DELETE FROM mess_t_sys_system WHERE sys_var_id = 'daysum'"); }
        }

        /// <summary>
        /// Runs after every test, so whatever Api.Call set up for the test is released.
        /// </summary>
        public void Dispose() { Api.Cleanup(); }
    }
}
