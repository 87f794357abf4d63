/*
 * Builds a per-branch, per-service summary of stored-value recharge sheets, read directly from the
 * sheet table. GetSqlString joins sheets to their service definitions and branch names. It puts a
 * WHERE clause, built from optional filters and the operator's branch scope, into the {0} slot.
 * Branch scoping may consult the pos_cross_jc system setting. GetParams supplies a parameter for
 * each filter that GetSqlString added, checking the same conditions. GetSumSqlString and
 * GetDefaultSort give the totals expression and the default ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 金储门店充值汇总表
    /// </summary>
    public class RptJCQueryBranchRechargeSumAppService : BaseReportAppService<RptJCQueryBranchRechargeSumDTO>
    {
        /// <summary>
        /// 实现基类方法，获取具体报表SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = string.Empty;
            // tot_num is text. For services with stored_flag '0' or '5' it is the summed tot_num
            // converted to varchar(20); for every other flag, including no matching definition, it
            // is the literal '不限'. stored_flag is grouped, so each row has a single flag. The
            // service join needs matching server_no and server_type_code, and a definition whose
            // branch_no is 'ALL' matches any sheet branch. server_id is the code_name of the first
            // type 'JC' base code for the sheet's server_type_code.
            strSql = @"
                     select isnull(t2.branch_no,'') as branch_no,isnull(t4.branch_name,'') branch_name,
                            (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id =  t2.server_type_code) server_id,
		                    t3.server_name,(case t3.stored_flag when '0' then convert(varchar(20),sum(tot_num)) when '5' then convert(varchar(20),sum(tot_num)) else '不限' end) as  tot_num,sum(tot_money) tot_money,sum(real_money) real_money,t2.server_type_code
                      from  t_rm_vip_stored t2
                            left join t_rm_saleman c on c.sale_id = t2.sale_man 
                            LEFT JOIN t_rm_vip_storedinfo t3 ON t2.server_no=t3.server_no and t2.server_type_code = t3.server_id
                                and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
		                    LEFT JOIN t_bd_branch_info t4 ON t2.branch_no = t4.branch_no
                      {0}
                    group by isnull(t2.branch_no,''),isnull(t4.branch_name,''),t2.server_type_code,t3.server_name,t3.stored_flag";

            StringBuilder sbWhere = new StringBuilder();
            // Always appended first, so the builder is never empty. It keeps only sheets whose
            // approve_flag is '1' or '2'.
            sbWhere.Append(" AND (t2.approve_flag = '1' or t2.approve_flag = '2' )");//充值销售状态 
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Bounds on approve_date come from @beginDate and @endDate, added by GetParams
                // under the same check.
                sbWhere.Append(" AND t2.approve_date >= " + " @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.approve_date <= " + " @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Text filters are prefix matches: GetParams adds % after the trimmed value, so a
                // name input 'Li' matches 'Li' and 'Lin'.
                sbWhere.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                // Here server_id is matched against the sheet's server_type_code.
                sbWhere.Append(" AND t2.server_type_code LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.sale_man LIKE @sale_man");
            }
            // The grant string is placed into the SQL text as-is, inside IN(...) or after =, so it
            // must already be valid SQL in those positions.
            string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001") //非系统管理员
            {
                // With branch 0000 and an area login, an empty grant string leaves rows
                // unrestricted. Branch 0000 without an area login gets no branch clause.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sbWhere.Append(" and left(t2.branch_no,4) in (" + branchStr + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // A branch other than 0000 with an empty grant string gets AND 1=2 and sees no
                    // rows.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // For trade type '1', the sheet's branch prefix must be a branch headed by
                        // the granted branch, or the granted branch itself when its trade_type is
                        // '1'.
                        if (currentBranchTradeType == "1")
                        {
                            sbWhere.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchStr);
                        }
                        else
                        {
                            //2014-04-02 跨门店金储
                            string crossBranchJc = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0", true);
                            // With trade type '3' and pos_cross_jc set to "1", the grant string is
                            // ignored. Sheets may then come from any branch headed by 0000 whose
                            // trade_type is neither '1' nor '8'. The setting defaults to "0".
                            if (currentBranchTradeType == "3" && crossBranchJc == "1")//virtual cust_no='0000'可用所有分店业务
                            {
                                sbWhere.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = '0000' and trade_type != '1' and trade_type!='8') ");
                            }
                            else
                            {
                                // Otherwise the first four characters of the sheet's branch_no
                                // must equal the granted branch.
                                sbWhere.AppendFormat(" AND left(t2.branch_no,4)={0}", branchStr);
                            }
                        }

                    }
                    else sbWhere.Append(" AND 1=2");
                }
            }
            // 1=1 lets each collected clause start with AND. The result fills the {0} slot of
            // strSql.
            string strWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string reStr = string.Format(strSql, strWhere);
            
            return reStr;
        }

        protected override string GetSumSqlString()
        {
            // Only the money columns are totalled. tot_num is not, because the query returns it as
            // text.
            return "SUM(tot_money) AS tot_money,SUM(real_money) AS real_money";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// 报表SQL对应参数。
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time">当天查询的实际结束时间</param>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pList = new List<SqlParameter>();
            DateTime? currentDate;
            // Dates are read only when their condition holds non-blank text, mirroring the clauses
            // in GetSqlString.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                currentDate = conditions["beginDate"].ToObject<DateTime?>();
                // Lower bound used when the date text converts to no value.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (currentDate.HasValue)
                {
                    beginDate = currentDate.Value;
                }
                pList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                currentDate = conditions["endDate"].ToObject<DateTime?>();
                // Upper bound used when the end date converts to no value.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (currentDate.HasValue)
                {
                    //大于等于当前系统日期
                    if (DateTime.Compare(currentDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        //在查询结束时间加23小时、59分、59秒
                        endDate = currentDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Explicitly VarChar of size 20. The parameters built from plain strings below are
                // inferred by SqlClient as NVarChar.
                SqlParameter sp = new SqlParameter("@sheet_no", SqlDbType.VarChar, 20);
                sp.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";
                pList.Add(sp);
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                // Same VarChar(20) typing as sheet_no, with % appended for the prefix match.
                SqlParameter sp = new SqlParameter("@tel_no", SqlDbType.VarChar, 20);
                sp.Value = conditions["tel_no"].ToObject<string>().Trim() + "%";
                pList.Add(sp);
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                // Matched against t2.server_type_code in the query.
                pList.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed prefix plus % matches every branch_no that begins with it.
                pList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return pList;
        }
    }
}
