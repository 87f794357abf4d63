/*
 * Builds the yearly store target report, which pairs yearly targets with store names and sums
 * actual sales over every month of the target's year. Completion is shown as a percentage. The
 * filter slots, the operator's store restrictions and the parameters follow the same rules as the
 * monthly store report, with yearamt and yearper in place of the monthly columns.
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
    public class RptBranchTargetAtBranchYearAppService : BaseReportAppService<RptBranchTargetAtBranchYearDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            // Rows with time_type 1 are selected. Their year_month is compared with the first four
            // characters of each month sale's oper_date, so a target year Y collects every monthly
            // row whose oper_date starts with Y.
            string sqlstrView = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.yearamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.yearamt/a.targetamt*100))+'%'  end as yearper
                            from 
                            (
	                            select a.year_month,a.code_id,b.branch_name as codeName,a.sale_amt as targetamt,
	                            isnull(
	                            (	
		                            Select sum(sale_amt) 
		                            from t_rm_month_sale 
		                            where left(oper_date,4) = a.year_month and code = b.branch_no and code_type = '2' 
	                            ),0.00) as yearamt 
	                            from t_da_sale_target a
	                            inner join t_bd_branch_info b on a.code_id=b.branch_no
	                            where a.time_type='1' and a.plan_type='0' {0} {1}  
                            )a";
            StringBuilder branch_noStrWhere = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branch_noStrWhere.Append(" and a.code_id like @code_id ");
            }
            StringBuilder year_monthStrWhere = new StringBuilder();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                // The year parameter also goes through LIKE without a wildcard, so it is an exact
                // match on the stored year_month.
                year_monthStrWhere.Append(" and a.year_month like @year_month ");
            }
            // For a restricted operator, an empty grant produces 1=2 and so an empty report. An
            // operator of store 0000 without an area login sees all stores.
            var branchList = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")//不是超级用户
            {
                //只有自己的明细权限
                if (currentBranchNo != "0000")
                {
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
            // The store filters go into slot {0} and the year filter into slot {1}. Both end up
            // inside the inner query's WHERE, ahead of the outer percentage calculation.
            string saleView = string.Format(sqlstrView, branch_no, year_month);
            return saleView;
        }
        /// <summary>
        /// Totals cover the target and actual amounts only; yearper is text and has no total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            var sunSqlView = "sum(targetamt) as targetamt,sum(yearamt) as yearamt";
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
                // Here @code_id is built without an explicit type, so its SQL type is inferred
                // from the string value.
                paramList.Add(new SqlParameter("@code_id", conditions["branch_no"].ToObject<string>().Trim()));                         //门店
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));                            //年份
            }
            return paramList;
        }
    }
}
