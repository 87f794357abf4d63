/*
 * Gives this module's tests one way to call a service method over HTTP and one way to undo their
 * database changes. Call turns an anonymous argument object into a JSON body and posts it through
 * the shared web host fixture. It fails the test on any status other than 200, and otherwise hands
 * back the parsed answer, which the tests read under "result" and "out". Cleanup deletes, in one
 * SQL batch, every row the test classes seed or create, keyed on fixed test identifiers. Each test
 * class calls it from Dispose, after every test.
 */
using System.Net;
using EVMETOR.ESHOP5.Tests.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Adm
{
    /// <summary>Calls a service method through the program's start and returns its answer (status 200 required).</summary>
    internal static class Api
    {
        /// <summary>
        /// The property names of args become the JSON keys, so an anonymous object must spell them
        /// as the service expects. operId and branchNo fall back to "1001" and "0000" and are
        /// handed on to Post unchanged.
        /// </summary>
        public static JObject Call(WebHostFixture web, string path, object args, string operId = "1001", string branchNo = "0000")
        {
            string answer;
            // The service path is prefixed with "api/". For example,
            // "Adm/LogInAppService/CheckUIdAndPwd" is posted to
            // "api/Adm/LogInAppService/CheckUIdAndPwd". Post returns the status and gives back the
            // response body through answer.
            HttpStatusCode status = web.Post("api/" + path, JObject.FromObject(args).ToString(), out answer, operId, branchNo);
            // The failure message carries the path and the raw answer, so a server error text
            // shows up in the test output.
            Assert.True(status == HttpStatusCode.OK, path + ": " + answer);
            // Parsing throws if the answer is not a JSON object, so a bare array or plain text at
            // the top level fails the test here.
            return JObject.Parse(answer);
        }

        /// <summary>
        /// These are SQL list literals, parentheses and quotes included, pasted straight after IN
        /// in the batch below. Any code added to the list must keep that form.
        /// </summary>
        private const string Branches = "('T101','T111','T201','T301','T302','T401','T40101','T601','T701','T801','T811','T821','T831','T841')";
        /// <summary>
        /// These are the item codes the tests use. The batch below matches them in several tables,
        /// including price, stock and flow tables.
        /// </summary>
        private const string Items = "('TR01','TR06','TX01','TD01','TD09','TE01','TW01','TW02','TW03','TSI1')";

        /// <summary>Removes the rows these module tests make, so that other reports' totals never see them.</summary>
        public static void Cleanup()
        {
            // The statements run as a single batch, and their order matters. The appointment
            // service, week and time rows find their keys through subqueries on
            // t_bd_appointment_set, and the week rows also go through t_bd_appointment_time. Those
            // parent rows must therefore be deleted last, or the subqueries would match nothing
            // and leave child rows behind. Price rows are dropped when either the item or the
            // branch is a test code.
            TestDb.Exec(@"DELETE FROM t_bd_branch_info WHERE branch_no IN " + Branches + @";
                DELETE FROM t_bd_item_info WHERE item_no IN " + Items + @";
                DELETE FROM t_pc_branch_price WHERE item_no IN " + Items + @" OR branch_no IN " + Branches + @";
                DELETE FROM t_im_branch_stock WHERE item_no IN " + Items + @";
                DELETE FROM t_bd_item_cls WHERE item_clsno IN ('T5','T501','TRC','TEC'); DELETE FROM t_bd_item_brand WHERE item_brand IN ('T51','TRB');
                DELETE FROM t_bd_supcust_info WHERE supcust_no IN ('TS01','TS02','TDS1','TDS2','TRS1');
                DELETE FROM t_sys_operator WHERE oper_id IN ('T901','T902','T911','T921','T922','T931');
                DELETE FROM t_sys_oper_roles WHERE oper_id = 'T911'; DELETE FROM t_sys_role_grant WHERE role_id = 'TR1';
                DELETE FROM t_sys_menu WHERE menu_id IN ('TM1','TM2','TM3'); DELETE FROM t_sys_menu_usual WHERE oper_id = 'T911'; DELETE FROM t_sys_oper_desktop WHERE oper_id = 'T911';
                DELETE FROM t_im_sheet_master WHERE sheet_no IN ('TSN1','TSN2','TSN3'); DELETE FROM t_pm_sheet_master WHERE sheet_no = 'TPO0001';
                DELETE FROM t_au_project_master WHERE sheet_id = 'TPO'; DELETE FROM t_au_project_detail WHERE sheet_id = 'TPO';
                DELETE FROM t_au_project_operlist WHERE sheet_id = 'TPO'; DELETE FROM t_au_sheet_auditflow WHERE sheet_id = 'TPO';
                DELETE FROM t_pc_price_flow_detail WHERE sheet_no IN ('TPC01','TRPX1') OR item_no IN " + Items + @";
                DELETE FROM t_pc_price_flow_master WHERE sheet_no IN ('TPC01','TRPX1') OR branch_list IN ('T811','T701','T801');
                DELETE FROM t_pc_price_auto_detail WHERE oper_code = 'TX01'; DELETE FROM t_pc_price_auto_branch WHERE branch_no = 'T811';
                DELETE FROM t_rm_saleflow WHERE flow_no = 'TRF1'; DELETE FROM t_rm_vip_stored WHERE sheet_no = 'TRV1';
                DELETE FROM t_rm_technician_flow WHERE technician_no = 'TRT1'; DELETE FROM t_bd_technician_info WHERE technician_no IN ('TRT1','TT01','TT41');
                DELETE FROM t_bd_technician_grade WHERE grade_no IN ('TRG','TG1'); DELETE FROM t_bd_technician_cla WHERE technician_no = 'TT41';
                DELETE FROM t_bd_base_classes WHERE branch_no = 'T841'; DELETE FROM t_bd_licence_info WHERE sheet_no = 'TL1';
                DELETE FROM t_bd_item_update_flow WHERE old_itemno IN ('TR00','TRS0');
                DELETE FROM t_im_stock_target WHERE item_no = 'TR01'; DELETE FROM t_bd_item_place WHERE place_no = 'TRP1';
                DELETE FROM t_im_check_init WHERE sheet_no IN ('TCK1','TCK2'); DELETE FROM t_rm_vip_info WHERE card_id = 'TV01';
                DELETE FROM t_bd_payment_info WHERE pay_way IN ('TP1','TVP'); DELETE FROM t_bd_base_code WHERE type_no = 'TT';
                DELETE FROM t_bd_trans_typ WHERE trans_no IN ('TZ1','TZ2'); DELETE FROM t_bd_scale_info WHERE scale_code = 'TSC1';
                DELETE FROM t_bd_scale_transfer_flow WHERE scale_code = 'TSC1'; DELETE FROM t_rm_balance_info WHERE item_no IN " + Items + @";
                DELETE FROM t_bd_item_combsplit WHERE comb_item_no = 'TD09'; DELETE FROM t_bd_selfpurchase_detail WHERE item_no IN " + Items + @";
                DELETE FROM t_bd_tv_show_item WHERE group_id = 91; DELETE FROM t_bd_parameter_setting WHERE setting_no = 'TPS1';
                DELETE FROM t_bd_service_info WHERE service_id = 'TSV1'; DELETE FROM t_bd_service_branch WHERE service_id = 'TSV1';
                DELETE FROM t_bd_service_item WHERE item_no = 'TSI1'; DELETE FROM t_bd_branchcls_sku WHERE branch_no = 'T831';
                DELETE FROM t_bd_appointment_service WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no = 'T841');
                DELETE FROM t_bd_appointment_week WHERE time_no IN (SELECT time_no FROM t_bd_appointment_time WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no = 'T841'));
                DELETE FROM t_bd_appointment_time WHERE flow_id IN (SELECT flow_id FROM t_bd_appointment_set WHERE branch_no = 'T841');
                DELETE FROM t_bd_appointment_set WHERE branch_no = 'T841';
                DELETE FROM t_sys_mac WHERE mac_addr = 'AA-01'; DELETE FROM t_sys_operator_mac WHERE oper_id = 'T901';
                DELETE FROM t_sys_webuser WHERE web_id = 'TWU1'; DELETE FROM t_is_payment_detail WHERE Trans_no = 'TV1';
                DELETE FROM t_cl_beautician_info WHERE beautician_no = 'TB01'; DELETE FROM t_cl_beautician_type WHERE type_no = 'TB1'; DELETE FROM t_cl_service_type WHERE type_no = 'TB9';
                DELETE FROM t_bd_technician_service WHERE technician_no = 'TT01';
                DELETE FROM t_bd_selfpurchase_master WHERE branch_no = 'T821'; DELETE FROM t_bd_paramset_master WHERE setting_no = 'TPS1';
                DELETE FROM t_sys_system WHERE sys_var_id IN ('vip_price_show', 'sys_mobile2_rul', 'sys_mobile2_name', 'oper_cen_name', 'oper_cen_theme', 'vafunc_27',
                    'is_price_auto', 'lend_limit_day', 'lend_ret_once', 'shop_mode');");
        }
    }
}
