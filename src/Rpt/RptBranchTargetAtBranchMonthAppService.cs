/*
 * Builds the monthly store target report. Each monthly store sales target gets its store name and
 * the sum of that store's sales for the same month, and completion is formatted as a percentage.
 * GetSqlString fills two slots in the query text: one with the optional store filter plus a
 * store-visibility restriction for the current operator, the other with the month filter.
 * GetParams must supply @code_id and @year_month under exactly the same conditions that add their
 * LIKE clauses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchTargetAtBranchMonthAppService : BaseReportAppService<RptBranchTargetAtBranchMonthDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Completion is monthamt/targetamt*100, rounded to two decimals and followed by a %
            // sign; for example, target 20000 and sales 15000 give 75.00%. A zero target yields
            // the string 0.00 instead of a division, and a store with no sales rows gets 0.00 from
            // isnull.
            string sqlstrView = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.monthamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.monthamt/a.targetamt*100))+'%'  end as monthper
                            from 
                            (
	                            select a.year_month,a.code_id,b.branch_name as codeName,a.sale_amt as targetamt,
	                            isnull(
	                            (	
		                            Select sum(sale_amt) 
		                            from t_rm_month_sale 
		                            where oper_date = a.year_month and code = b.branch_no and code_type = '2' 
	                            ),0.00) as monthamt 
	                            from t_da_sale_target a
	                            inner join t_bd_branch_info b on a.code_id=b.branch_no
	                            where a.time_type='0' and a.plan_type='0' {0} {1}  
                            )a";
            StringBuilder branch_noStrWhere = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE is used, but the parameter carries no wildcard, so this matches the exact
                // store code unless the user typed wildcards.
                branch_noStrWhere.Append(" and a.code_id like @code_id ");
            }
            StringBuilder year_monthStrWhere = new StringBuilder();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                year_monthStrWhere.Append(" and a.year_month like @year_month ");
            }
            // The stores this operator may see come back as one string, which is spliced directly
            // into the query text below.
            var branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")//不是超级用户
            {
                //只有自己的明细权限
                if (currentBranchNo != "0000")
                {
                    // An operator of any store other than 0000 is limited to the granted value. An
                    // empty grant adds 1=2, which returns no rows rather than all rows.
                    if (!string.IsNullOrEmpty(branchList))
                    {
                        branch_noStrWhere.AppendFormat(" and a.code_id={0}", branchList);
                    }
                    else
                        branch_noStrWhere.Append(" AND 1=2");
                }
                else
                {
                    //如果为大区账号，显示大区明细权限的账户
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        // Store 0000 with an area login is limited to the granted list through IN.
                        // Store 0000 without an area login gets no extra restriction.
                        if (!string.IsNullOrEmpty(branchList))
                        {
                            branch_noStrWhere.AppendFormat(" AND a.code_id IN({0})", branchList);
                        }
                        else
                            branch_noStrWhere.Append(" AND 1=2");
                    }
                }
            }
            string branch_no = branch_noStrWhere.ToString();
            string year_month = year_monthStrWhere.ToString();
            string saleView = string.Format(sqlstrView, branch_no, year_month);
            return saleView;
        }
        protected override string GetSumSqlString()
        {
            var sunSqlView = "sum(targetamt)targetamt,sum(monthamt)monthamt";
            return sunSqlView;
        }

        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This VarChar parameter has no explicit size, so its length comes from the value.
                SqlParameter sParam = new SqlParameter("@code_id",System.Data.SqlDbType.VarChar);
                sParam.Value = conditions["branch_no"].ToObject<string>().Trim();
                paramList.Add(sParam);                                                    //门店
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));                 //月份
            }
            return paramList;
        }
    }
}
