/*
 * Builds the SQL for the count-based return report. GetSqlString joins sale-flow rows to the
 * stored-item sheet, item info, operator, branch and payment tables. It then appends a filter
 * clause for each non-blank condition, followed by branch-permission clauses. GetParams reads the
 * same condition keys and creates the matching @-parameters, so a key that adds a placeholder in
 * one method must add a parameter in the other. GetSumSqlString and GetDefaultSort refer to
 * aliases in the select list, so those aliases, the DTO property names and these strings must stay
 * in step.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using System;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptJCQueryRetOrderAppService : BaseReportAppService<RptJCQueryRetOrderDTO>
    {
        /// <summary>
        /// Returns the full query text. The base SQL already ends in a WHERE clause, so every
        /// appended piece starts with AND. A condition counts as present only when its key exists
        /// and its trimmed string is non-empty; for example, a value made only of spaces adds
        /// nothing.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType,
           bool isAreaLogin, string currentAreaNo)
        {
            //计次退单
            string sqlstr = @" 
                          select  t1.sheet_no,t2.cust_no,t2.cust_name,t3.server_name,
		                        (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t3.server_id) server_id,
		                        t1.consume_count as ret_count,t2.tel_no,t1.memo,t1.branch_no as ret_branch_no,t4.branch_name as ret_branch_name,t1.sale_man,
		                        sale_man_name = (select sale_name from t_rm_saleman where sale_id = t1.sale_man ),t1.approve_date as ret_date,
		                        t_sys_operator.oper_id,
		                        t_sys_operator.oper_name,
                                t1.consume_amt as ret_money,
                                t5.pay_name as pay_way
                          from   t_rm_vip_stored_saleflow t1 
                                left join t_sys_operator on t1.oper_id = t_sys_operator.oper_id
		                         left join t_rm_vip_stored t2 on t1.sheet_no = t2.sheet_no and t1.server_no = t2.server_no 
		                        left join t_rm_vip_storedinfo t3 on t1.server_no = t3.server_no 
                                and t1.branch_no = (CASE t3.branch_no WHEN 'ALL' THEN t1.branch_no ELSE t3.branch_no END)
                               left join t_bd_branch_info t4 on t1.branch_no = t4.branch_no
                                left join t_bd_payment_info t5 on t5.pay_way =t2.pay_way
                           WHERE 1=1 and t5.pay_flag='0' ";

            //不需要左连接左关联表的condition
            StringBuilder conbuilder = new StringBuilder();

            // Always applied, so the report only holds flow rows whose memo ends with the return
            // marker text.
            conbuilder.Append(" and (t1.memo like '%计次退单' or (t1.memo like '%计次退单' and T1.sale_way = 'B'))");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both date bounds test approve_date, which the select list exposes as ret_date.
                conbuilder.Append(" AND t1.approve_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND t1.approve_date <= @endDate ");
            }

            // The LIKE filters from here on get their wildcard from GetParams, which appends % to
            // the value. They are therefore prefix matches, not contains matches.
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                //fuzzy search
                conbuilder.Append(" AND t2.cust_name LIKE @cust_name");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND t1.sheet_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND t2.tel_no LIKE @tel_no");
            }

            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                // This tests t3.server_id, not the select column named server_id; that column
                // holds a code name looked up from t_bd_base_code.
                conbuilder.Append(" AND t3.server_id LIKE @server_id");
            }

            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND t2.server_no LIKE @server_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND t1.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                conbuilder.Append(" AND t1.oper_id LIKE @oper_id");
            }
            //权限控制


            string authority = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);


            // Operator 1001 skips every clause below, including the salesperson filter, and so
            // sees rows from all branches.
            if (currentOperId != "1001")
            {
                // With sale_flag true, rows are limited to the salesperson passed as sale_id.
                // GetParams sends an empty string for @sale_id when sale_id is absent, which
                // matches only rows with an empty sale_man.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
                {
                    conbuilder.Append(" and( t1.sale_man = @sale_id ) ");
                }

                // Branch 0000 without area login gets no branch clause at all. With area login,
                // the first four characters of the flow's branch must be in the granted list. That
                // list is spliced into the SQL as text, so it must already be a SQL value list.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    //区域登录 只允许查看本区域内的营业点
                    if (!string.IsNullOrEmpty(authority))
                        conbuilder.Append(" and left(t1.branch_no,4) in (" + authority + ") ");

                }
                else if (currentBranchNo != "0000")
                {
                    // For a branch other than 0000, an empty grant falls through to AND 1=2, which
                    // yields an empty report.
                    if (!string.IsNullOrEmpty(authority))
                    {
                        // For trade type 1 the grant is used as a single value: rows come from
                        // branches headed by it, or from the trade-type-1 branch equal to it.
                        if (currentBranchTradeType == "1")
                        {
                            // 门店
                            conbuilder.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or " +
                                                    "(trade_type = '1' and branch_no ={0}) )", authority);
                        }
                        else
                        {
                            //1允许5禁止6保密2单位3团购
                            string c_pos_cross_jc = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0", true);
                            // Trade type 3 with pos_cross_jc set to 1 ignores the grant and allows
                            // any branch headed by 0000 whose trade type is neither 1 nor 8. Every
                            // other trade type requires the four-character branch prefix to equal
                            // the grant.
                            if (currentBranchTradeType == "3" && c_pos_cross_jc == "1")
                            {
                                //团购 不能选择在总部充值的单据且pos_cross_jc=1允许跨营业点使用 需要加范围
                                //不需要传authority  在总部充值
                                conbuilder.AppendFormat(@" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where " +
                                    "branch_header = '0000' and trade_type != '1' and trade_type!='8') ");
                            }
                            else
                            {
                                //不是门店
                                conbuilder.AppendFormat(" AND left(t1.branch_no,4)={0}", authority);
                            }
                        }
                    }
                    else
                        conbuilder.Append(" AND 1=2"); //表示不可能事件
                }
            }

            // The conditions are appended straight after the base WHERE, relying on its leading
            // 1=1 so that each piece can start with AND.
            string conditionString = conbuilder.ToString();

            string finalSql = sqlstr + conditionString;

            return finalSql;

        }

        /// <summary>
        /// Sums the return count and amount. The names must match the select aliases ret_count and
        /// ret_money, not the table columns consume_count and consume_amt.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "sum(ret_count) as ret_count,sum(ret_money) as ret_money";
        }

        /// <summary>
        /// Sorts by the sheet_no alias in descending order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no desc";
        }


        /// <summary>
        /// Builds the parameters for the placeholders GetSqlString adds. Each presence test mirrors
        /// the one there, so every placeholder gets a value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ret = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // This lower bound is used only if the date converts to null.
                DateTime temp = new DateTime(1900, 1, 1, 0, 0, 0);

                if (date != null)
                    temp = date.Value;
                ret.Add(new SqlParameter("@beginDate", temp));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // This upper bound is used only if the date converts to null.
                DateTime temp = new DateTime(9999, 1, 1, 0, 0, 0);

                if (date != null)
                {
                    // If the end date is today or later and a time was supplied, that time becomes
                    // the bound. The range then stops at that moment instead of at the end of a
                    // future day.
                    if (date.Value.Date >= DateTime.Now.Date && time != null)
                    {
                        temp = time.Value;
                    }
                    else
                    {
                        // Otherwise the bound is pushed to 23:59:59 of the given day, so rows
                        // approved during that day are kept. For example, a date at 00:00:00
                        // becomes 23:59:59 the same day, while a value that already has a time
                        // part would be pushed into the next day.
                        temp = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                ret.Add(new SqlParameter("@endDate", temp));
            }

            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Trims the input and appends % for a prefix match; for example, " ab " is sent as
                // "ab%".
                ret.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Typed as VarChar of size 20, so the value sent, including the appended %, is
                // capped at 20 characters.
                SqlParameter p = new SqlParameter("@sheet_no", SqlDbType.VarChar, 20);
                p.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";

                ret.Add(p);
            }

            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                SqlParameter p = new SqlParameter("@tel_no", SqlDbType.VarChar, 20);
                p.Value = conditions["tel_no"].ToObject<string>().Trim() + "%";

                ret.Add(p);
            }

            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
            {
                // The sale_id token is sent in its text form. When sale_id is missing, an empty
                // string is sent instead.
                ret.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }


            return ret;
        }
    }
}
