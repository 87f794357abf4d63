/*
 * Builds the SQL for an appointment listing with one row per appointment, joined to its branch,
 * member, member type, service item, technician and operator names. GetSqlString splits its
 * conditions into two slots. User filters and the member sale scope go into one slot, and branch
 * permission conditions go into the other. GetParams reads the same keys with the same tests, so
 * each @name in the text gets a value. The member-setting service created in the constructor
 * supplies the sale scope. No totals are defined, and rows are ordered by appointment date, newest
 * first.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员预约查询服务类
    /// </summary>
    public class RptVipAppointmentAppService : BaseReportAppService<RptVipAppointmentDTO>
    {
        /// <summary>
        /// Member-setting service created in the constructor and used only by GetSqlString to look
        /// up the operator's sale scope.
        /// </summary>
        private EVMETOR.ESHOP5.Domain.Vip.Contract.IVipSettingService _sysVipSet;
        public RptVipAppointmentAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // LEFT JOINs keep every appointment even when a lookup row is missing. t_sys_operator
            // is joined once per role under separate aliases so each name pairs with its own id.
            // Both slots follow WHERE 1=1, so empty builders leave that clause unchanged.
            string sql = @" SELECT  ap.branch_no ,
        b.branch_name ,
        ap.card_id ,
        vip.card_no ,
        vipType.[type_name] ,
        vip.vip_name ,
        vip.mobile ,
        ap.appointment_date ,
        ap.begin_date ,
        ap.end_date ,
        ap.server_no ,
        s.server_name ,
        t.technician_name ,
        ap.oper_id ,
        oper.oper_name ,
        ap.check_oper_id ,
        check_oper.oper_name AS check_oper_name,
        ap.cancel_oper_id ,
        cancel_oper.oper_name AS cancel_oper_name,
        ap.arrive_oper_id ,
        arrive_oper.oper_name AS arrive_oper_name
FROM    dbo.t_rm_vip_appointment ap
        LEFT JOIN dbo.t_bd_branch_info b ON b.branch_no = ap.branch_no
        LEFT JOIN dbo.t_rm_vip_info vip ON vip.card_id = ap.card_id
        LEFT JOIN dbo.t_rm_vip_type vipType ON vipType.[type_id] = vip.card_type
        LEFT JOIN dbo.t_rm_vip_storedinfo s ON s.server_no = ap.server_no
        LEFT JOIN dbo.t_bd_technician_info t ON t.technician_no = ap.technician_no
        LEFT JOIN dbo.t_sys_operator oper ON oper.oper_id = ap.oper_id
        LEFT JOIN dbo.t_sys_operator check_oper ON check_oper.oper_id = ap.check_oper_id
        LEFT JOIN dbo.t_sys_operator cancel_oper ON cancel_oper.oper_id = ap.cancel_oper_id
        LEFT JOIN dbo.t_sys_operator arrive_oper ON arrive_oper.oper_id = ap.arrive_oper_id
WHERE 1=1 {0} {1} ";

            // sbWhere fills slot {0} with user filters and sale-scope conditions; sbVipSet fills
            // slot {1} with branch permission conditions.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbVipSet = new StringBuilder();

            // A key counts only when it is present and non-blank after trimming, and GetParams
            // repeats this test for its parameters.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ap.appointment_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ap.appointment_date <= @endDate ");
            }
            // The LIKE filters receive values with a trailing % from GetParams, so they match by
            // prefix.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ap.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ap.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("arrive_oper_id") && !string.IsNullOrEmpty(conditions["arrive_oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ap.arrive_oper_id LIKE @arrive_oper_id");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ap.card_id LIKE @card_id");
            }
            // Setting vip_type filters on the joined member's card_type, so appointments without a
            // matching member row drop out.
            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND vip.card_type LIKE @vip_type");
            }
            if (conditions.ContainsKey("tech_id") && !string.IsNullOrEmpty(conditions["tech_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ap.technician_no LIKE @tech_id");
            }
            if (conditions.ContainsKey("stored_id") && !string.IsNullOrEmpty(conditions["stored_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ap.server_no LIKE @stored_id");
            }

            #region 需要根据登录人权限获取的条件
            // No permission conditions are added for operator id "1001".
            if (currentOperId != "1001")//非超级管理员需要增加条件
            {
                //权限内的机构
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // With sale_flag true, only members with the given sale_id are shown, and the
                // saleID and branch rules are skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sbWhere.Append(" and( vip.sale_id = @sale_id ) ");
                }
                else
                {
                    //会员按归属商(经销)查看
                    string saleID = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For "0000" with isAreaLogin and no saleID, the member's own branch_no must
                    // lie in grantBranch, with no system-setting check. An empty grantBranch gives
                    // 1=2 and no rows. saleID and grantBranch are spliced into the text as-is, so
                    // they must be valid SQL value lists.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(saleID))
                        {
                            sbWhere.Append(" and vip.card_type in (" + saleID + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                                sbVipSet.Append(" AND vip.branch_no IN(" + grantBranch + ")");
                            else
                                sbVipSet.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // Runs for any branch other than "0000"; a "0000" login without
                        // isAreaLogin adds no scope.
                        if (!string.IsNullOrEmpty(saleID))
                        {
                            sbWhere.Append(" and vip.card_type in (" + saleID + ") ");
                        }
                        else
                        {
                            // These tests use the appointment's branch b, not the member's branch.
                            // For trade type "1", IsVipOnly "0" admits branches flagged isviponly
                            // '0' or whose first four characters fall under grantBranch. Otherwise
                            // b.branch_no itself must be such a branch. IsVipOnly is read without
                            // a key check, so callers must supply it.
                            if (currentBranchTradeType == "1")//前置机构
                            {
                                //非会员独享
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbVipSet.Append(" AND ( b.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    sbVipSet.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                //非会员独享
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sbVipSet.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    sbVipSet.Append(" AND b.isviponly='1'");
                                    sbVipSet.Append(" AND b.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Fills {0} and {1} in order; swapping the builders would not change the result
            // because both slots are plain AND chains.
            string newSql = string.Format(sql, sbWhere.ToString(), sbVipSet.ToString());
            return newSql;
        }

        protected override string GetSumSqlString()
        {
            // Returns no totals expressions for this report.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            // appointment_date is in the select list, so it can order the rows; the most recent
            // appointments come first.
            return "appointment_date desc";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> result = new List<System.Data.SqlClient.SqlParameter>();

            DateTime? nowTime;
            // The begin date is converted to a nullable DateTime, and a null result sends the
            // fixed early default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                nowTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (nowTime.HasValue)
                    begDate = nowTime.Value;
                result.Add(new System.Data.SqlClient.SqlParameter("@beginDate", begDate));
            }
            // Any converted end date is extended to 23:59:59 of that day, and the time argument
            // plays no part; day D becomes D 23:59:59. A null conversion sends the far-future
            // default.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                nowTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (nowTime.HasValue)
                {
                    endDate = nowTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                result.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate));
            }

            // Prefix match: branch_no "01" is sent as "01%" and matches "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                result.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new System.Data.SqlClient.SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("arrive_oper_id") && !string.IsNullOrEmpty(conditions["arrive_oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new System.Data.SqlClient.SqlParameter("@arrive_oper_id", conditions["arrive_oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                result.Add(new System.Data.SqlClient.SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("vip_type") && !string.IsNullOrEmpty(conditions["vip_type"].ToObject<string>().Trim()))
            {
                result.Add(new System.Data.SqlClient.SqlParameter("@vip_type", conditions["vip_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("tech_id") && !string.IsNullOrEmpty(conditions["tech_id"].ToObject<string>().Trim()))
            {
                result.Add(new System.Data.SqlClient.SqlParameter("@tech_id", conditions["tech_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("stored_id") && !string.IsNullOrEmpty(conditions["stored_id"].ToObject<string>().Trim()))
            {
                result.Add(new System.Data.SqlClient.SqlParameter("@stored_id", conditions["stored_id"].ToObject<string>().Trim() + "%"));
            }

            // Added whenever sale_flag is true, and a missing or null sale_id is sent as an empty
            // string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                result.Add(new System.Data.SqlClient.SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : ""));
            }
            return result;
        }
    }
}
