/*
 * Tests the approval setup and approval centre services over HTTP. The first test saves a document
 * type's approval settings and one step with two approvers, then reads them back through several
 * service methods. The second test seeds a two-step flow for an 8000 purchase sheet. It checks
 * each approver's amount limit, saves the last step's decision, and reads the sheet's resulting
 * approve flag. xUnit builds a new instance for each test, so the constructor resets the approval
 * rows before every test and Dispose calls Api.Cleanup after it.
 */
using System.Linq;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Adm
{
    /// <summary>
    /// Classes in the same xUnit collection share the WebHostFixture and are not run in parallel
    /// with each other. This matters because they all write to the same database.
    /// </summary>
    [Collection("web")]
    public class AuditTests : System.IDisposable
    {
        private readonly WebHostFixture _web;

        public AuditTests(WebHostFixture web)
        {
            _web = web;
            // Approval rows are removed by the 'T%' pattern before the two approver operators are
            // inserted, so every test starts from the same rows. TradeVersions is added only when
            // missing, and Cleanup does not remove it.
            TestDb.Exec(@"DELETE FROM t_au_project_master WHERE sheet_id LIKE 'T%'; DELETE FROM t_au_project_detail WHERE sheet_id LIKE 'T%';
                DELETE FROM t_au_project_operlist WHERE sheet_id LIKE 'T%'; DELETE FROM t_au_sheet_auditflow WHERE sheet_id LIKE 'T%';
                DELETE FROM t_pm_sheet_master WHERE sheet_no = 'TPO0001';
                DELETE FROM t_sys_operator WHERE oper_id IN ('T921', 'T922');
                INSERT INTO t_sys_operator (oper_id, oper_name, oper_pw, branch_no, oper_status, audit_flag) VALUES ('T921', N'审批甲', 'x', '0000', '0', '1');
                INSERT INTO t_sys_operator (oper_id, oper_name, oper_pw, branch_no, oper_status, audit_flag) VALUES ('T922', N'审批乙', 'x', '0000', '0', '1');
                IF NOT EXISTS (SELECT 1 FROM t_sys_system WHERE sys_var_id = 'TradeVersions') INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('TradeVersions', '1');");
        }

        [Fact]
        public void ApprovalSettingsOfADocumentTypeAreSavedWithTheirStepsAndApprovers()
        {
            // The field names match the approval master columns; TPO is the test document type
            // used throughout.
            var master = new { sheet_id = "TPO", trans_type = "P", sheet_name = "测试采购单", is_audited = "1", max_cnt = 2, real_cnt = 1, is_amt = "1", amt_type = "0", table_name = "t_pm_sheet_master" };
            // The entity travels under data, next to the operator fields and an error slot. The
            // answer's result echoes the saved record.
            var inserted = Api.Call(_web, "Adm/AuditBaseSetAppService/Insert", new { data = master, operId = "1001", operName = "admin", branchNo = "0000", branchName = "", error = "" });
            Assert.Equal("TPO", (string)inserted["result"]["sheet_id"]);
            // Paging and ordering are sent as explicit nulls. Single() fails if the query "TPO"
            // matches more than one row.
            var listed = (JArray)Api.Call(_web, "Adm/AuditBaseSetAppService/LoadData", new { query = "TPO", pageIndex = (int?)null, pageSize = (int?)null, orderBy = (object)null, asc = (bool?)null })["result"];
            Assert.Equal("测试采购单", (string)listed.Single()["sheet_name"]);

            // The step row is inserted directly with an empty memo, so ModifyAuditNode has an
            // existing step to change. The later reads expect the node's memo "主管".
            TestDb.Exec("INSERT INTO t_au_project_detail (sheet_id, au_id, is_pointed, memo) VALUES ('TPO', 1, '0', '')");
            var node = new { sheet_id = "TPO", au_id = 1, is_pointed = "1", memo = "主管" };
            // The two approvers have limits of 5000 and 0. The second test relies on the same pair
            // of values.
            var opers = new[] { new { sheet_id = "TPO", au_id = 1, oper_id = "T921", check_amt = 5000m }, new { sheet_id = "TPO", au_id = 1, oper_id = "T922", check_amt = 0m } };
            var saved = Api.Call(_web, "Adm/AuditBaseSetAppService/ModifyAuditNode", new { node, lstOper = opers, operId = "1001", operName = "", branchNo = "0000", branchName = "", error = "" });
            // If the save fails, the service's error text, returned under "out", becomes the
            // assertion message.
            Assert.True((bool)saved["result"], (string)saved["out"]["error"]);
            var approvers = (JArray)Api.Call(_web, "Adm/AuditBaseSetAppService/LoadAuditOpers", new { sheetId = "TPO", auId = 1 })["result"];
            // The ids are sorted before comparing, so the order in which the service lists the
            // approvers does not matter.
            Assert.Equal(new[] { "T921", "T922" }, approvers.Select(a => (string)a["oper_id"]).OrderBy(a => a).ToArray());
            Assert.Equal("主管", (string)Api.Call(_web, "Adm/AuditBaseSetAppService/QueryNodeEntity", new { sheetId = "TPO", auId = 1 })["result"]["memo"]);
            Assert.True((bool)Api.Call(_web, "Adm/AuditBaseSetAppService/GetAuGrantBySheetId", new { sheet_id = "TPO" })["result"]);
        }

        [Fact]
        public void ApprovalCentreChecksTheLimitAndTheLastStepApprovesTheSheet()
        {
            // Step 1 is T921 with a limit of 5000, and step 2 is T922 with 0. Sheet TPO0001 totals
            // 8000 with approve_flag '0', and there is one unaudited flow row per step.
            TestDb.Exec(@"INSERT INTO t_au_project_master (sheet_id, trans_type, sheet_name, is_audited, is_amt, amt_type, table_name) VALUES ('TPO', 'P', N'测试采购单', '1', '1', '0', 't_pm_sheet_master');
                INSERT INTO t_au_project_detail (sheet_id, au_id, is_pointed) VALUES ('TPO', 1, '1');
                INSERT INTO t_au_project_detail (sheet_id, au_id, is_pointed) VALUES ('TPO', 2, '1');
                INSERT INTO t_au_project_operlist (sheet_id, au_id, oper_id, check_amt) VALUES ('TPO', 1, 'T921', 5000);
                INSERT INTO t_au_project_operlist (sheet_id, au_id, oper_id, check_amt) VALUES ('TPO', 2, 'T922', 0);
                INSERT INTO t_pm_sheet_master (sheet_no, trans_no, branch_no, approve_flag, sheet_amt) VALUES ('TPO0001', 'PO', '0000', '0', 8000);
                INSERT INTO t_au_sheet_auditflow (sheet_id, sheet_no, au_id, is_audited, is_pass, sheet_amt) VALUES ('TPO', 'TPO0001', 1, '0', '0', 8000);
                INSERT INTO t_au_sheet_auditflow (sheet_id, sheet_no, au_id, is_audited, is_pass, sheet_amt) VALUES ('TPO', 'TPO0001', 2, '0', '0', 8000);");
            var projects = (JArray)Api.Call(_web, "Adm/AuditCenterAppService/LoadProjects", new { transType = "P" })["result"];
            Assert.Contains(projects, p => (string)p["sheet_id"] == "TPO");

            // 8000 is above T921's 5000 limit, so the check fails and its message must name 5000.
            var low = Api.Call(_web, "Adm/AuditCenterAppService/CheckIsValidToAudit",
                new { sheet_id = "TPO", au_id = 1, sheet_no = "TPO0001", supcust_no = "", supcust_flag = "", operId = "T921", branchNo = "0000", message = "" });
            Assert.False((bool)low["result"]);
            Assert.Contains("5000", (string)low["out"]["message"]);
            // The assertion expects a limit of 0 to pass the 8000 sheet.
            var unlimited = Api.Call(_web, "Adm/AuditCenterAppService/CheckIsValidToAudit",
                new { sheet_id = "TPO", au_id = 2, sheet_no = "TPO0001", supcust_no = "", supcust_flag = "", operId = "T922", branchNo = "0000", message = "" });
            Assert.True((bool)unlimited["result"]);

            // QueryFlow locates the step 2 row for TPO0001. Its flow_id is what identifies the row
            // that AuditSave updates.
            var flow = Api.Call(_web, "Adm/AuditCenterAppService/QueryFlow", new { sheet_no = "TPO0001", au_id = 2, operId = "T922", branchNo = "0000", error = "" })["result"];
            var decision = new { flow_id = (decimal)flow["flow_id"], is_audited = "1", is_pass = "1", memo = "同意" };
            var saved = Api.Call(_web, "Adm/AuditCenterAppService/AuditSave", new { flow = decision, operId = "T922", branchNo = "0000", error = "" });
            Assert.True((bool)saved["result"], (string)saved["out"]["error"]);
            // Here au_id goes as a string, unlike the integer used in QueryFlow.
            var flows = (JArray)Api.Call(_web, "Adm/AuditCenterAppService/LoadAuditFlowsNew", new { sheet_id = "TPO", au_id = "2", sheetNo = "TPO0001" })["result"];
            Assert.Equal("同意", (string)flows.Single()["memo"]);
            Assert.Equal("T922", (string)flows.Single()["oper_id"]);
            // Once step 2, the last of two, is passed, the sheet's approve_flag is expected to
            // read "3".
            Assert.Equal("3", TestDb.Scalar("SELECT approve_flag FROM t_pm_sheet_master WHERE sheet_no = 'TPO0001'"));

            // An unknown sheet number still returns status 200, which Api.Call requires. The
            // problem is reported only as an error text under "out".
            var missing = Api.Call(_web, "Adm/AuditCenterAppService/QueryFlow", new { sheet_no = "NONE", au_id = 1, operId = "T922", branchNo = "0000", error = "" });
            Assert.Equal("单据已被删除，请刷新重试！", (string)missing["out"]["error"]);
        }

        public void Dispose() { Api.Cleanup(); }
    }
}
