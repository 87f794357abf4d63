/*
 * Builds the SQL and parameters for a report that compares each branch's monthly sales and profit
 * targets with the actual monthly totals, which the generic report base class runs, totals and
 * sorts. GetSqlString fills {0} with the branch filter and the operator's branch rights, and {1}
 * with the month filter. GetParams supplies @code_id and @year_month under the same tests that add
 * those fragments.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary> 
    /// 目标门店月计划完成情况查询
    /// </summary> 
    public class RptBranchTargetBranchMonthAppService : BaseReportAppService<RptBranchTargetBranchMonthDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Targets come from t_da_sale_target rows whose time_type and plan_type are '0',
            // joined to the branch. Actuals are summed from t_da_jxc_month where oper_date equals
            // the first four plus the last two characters of year_month, so 'YYYY-MM' becomes
            // 'YYYYMM'. A month with no rows yields 0.00. The rates are text: 1500 against a
            // target of 2000 gives '75.00%'. A zero sales target gives '0.00' with no percent
            // sign, while a zero profit target gives '100.00%'.
            const string sql = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.monthamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.monthamt/a.targetamt*100))+'%'  end as monthper
                            ,a.targetprofit_amt,a.profit_amt,
                            case when a.targetprofit_amt=0 then '100.00%' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.profit_amt/a.targetprofit_amt*100))+'%'  end as profit_amtper
                            from 
                            (
	                            select a.year_month,a.code_id,b.branch_name as codeName,a.sale_amt as targetamt,
	                            isnull(
	                            (	
		                            Select sum(isnull(so_amt,0) + isnull(pos_amt,0) ) 
		                            from t_da_jxc_month 
		                            where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
	                            ),0.00) as monthamt 
                                ,a.profit_amt as targetprofit_amt,
	                            isnull(
	                            (	
		                            Select sum( avg_profit_amt ) 
		                            from t_da_jxc_month 
		                            where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
	                            ),0.00) as profit_amt 
	                            from t_da_sale_target a
	                            inner join t_bd_branch_info b on a.code_id=b.branch_no
	                            where a.time_type='0' and a.plan_type='0' {0} {1}  
                            )a";
            StringBuilder sbSaleDay = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbSaleDay.Append(" and a.code_id like @code_id ");
            }
            StringBuilder sbyear_month = new StringBuilder();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sbyear_month.Append(" and a.year_month like @year_month ");
            }

            var grantWhereString = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator 1001, and branch 0000 without area login, get no extra restriction. Other
            // branches compare code_id with the grant string by equality, while area login at 0000
            // uses it as an IN list. An empty grant string gives the always-false condition, so no
            // rows are returned.
            if (currentOperId != "1001")//系统管理员
            {
                if (currentBranchNo != "0000")//非管理中心      
                {
                    if (!string.IsNullOrEmpty(grantWhereString))
                    {
                        sbSaleDay.AppendFormat(" and a.code_id={0}", grantWhereString);
                    }

                    else sbSaleDay.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)//管理中心，但是不能只有查询自己的权限  而是需要显示区域下门店的数据
                {
                    if (!string.IsNullOrEmpty(grantWhereString))
                    {
                        sbSaleDay.AppendFormat(" AND a.code_id IN({0})", grantWhereString);
                    }
                    else sbSaleDay.Append(" AND 1=2");
                }
            }


            var where = sbSaleDay.ToString();
            var year_month = sbyear_month.ToString();
            // Both placeholders sit in the inner query's WHERE, so the filters act on target rows
            // before the rates are computed.
            var retSql = string.Format(sql, where, year_month);
            return retSql;
        }
        /// <summary>
        /// 对于某些需要重新计算的合计，可以在这里进行覆盖
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Only the amount columns are totalled here; the two rate columns are text and are
            // left out of this list.
            return "sum(targetamt)targetamt,sum(monthamt)monthamt,sum(targetprofit_amt) targetprofit_amt,sum(profit_amt) profit_amt";
        }

        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is sent without a %, so the LIKE matches only that exact branch code
                // unless the input itself contains wildcards. year_month below is handled the same
                // way.
                SqlParameter code_id = new SqlParameter("@code_id", System.Data.SqlDbType.VarChar);
                code_id.Value = conditions["branch_no"].ToObject<string>().Trim();
                sqlParams.Add(code_id);
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }
    }
}
