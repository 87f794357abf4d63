/*
 * Builds the SQL for a report that compares each branch's yearly sales and profit targets with the
 * actual amounts accumulated over that year. GetSqlString fills the two placeholders of a fixed
 * query with optional filter clauses and the operator's branch restriction. GetParams supplies the
 * @code_id and @year_month values that those clauses name. Both methods test the same condition
 * keys the same way, so they must stay in step: a clause whose parameter is not added fails when
 * the query runs. GetSumSqlString and GetDefaultSort give the base report class the totals row and
 * the ordering column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data.SqlClient;
using System.Transactions;
using Newtonsoft.Json;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    //经营目标单位年累计
    public class RptBranchTargetBranchYearAppService : BaseReportAppService<RptBranchTargetBranchYearDTO>
    {

        #region 重写特性

        /// <summary>
        /// Returns the complete query text. User filter values travel only as parameter names, but
        /// the granted branch string is written directly into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
          string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner select joins yearly branch targets (time_type '1', plan_type '0') to
            // branch info and sums actuals from t_da_jxc_month with correlated subqueries keyed on
            // the first four characters of oper_date. A branch with no monthly rows gets 0.00
            // through isnull. In the outer select, yearamt 1500 against targetamt 2000 gives
            // '75.00%'. A zero sales target yields '0.00' without a percent sign, while a zero
            // profit target yields '100.00%'.
            string fmt = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.yearamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.yearamt/a.targetamt*100))+'%'  end as yearper
                            ,a.targetprofit_amt,a.profit_amt,
                            case when a.targetprofit_amt=0 then '100.00%' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.profit_amt/a.targetprofit_amt*100))+'%'  end as profit_amtper
                            from 
                            (
	                            select a.year_month,a.code_id,b.branch_name as codeName,a.sale_amt as targetamt,
	                            isnull(
	                            (	
		                            Select sum(isnull(so_amt,0) + isnull(pos_amt,0) ) 
		                            from t_da_jxc_month 
		                            where left(oper_date,4) = a.year_month and branch_no = b.branch_no
	                            ),0.00) as yearamt 
                                ,a.profit_amt as targetprofit_amt,
	                            isnull(
	                            (	
		                            Select sum( avg_profit_amt ) 
		                            from t_da_jxc_month 
		                            where left(oper_date,4) = a.year_month and branch_no = b.branch_no
	                            ),0.00) as profit_amt 
	                            from t_da_sale_target a
	                            inner join t_bd_branch_info b on a.code_id=b.branch_no
	                            where a.time_type='1' and a.plan_type='0' {0} {1}  
                            )a";


            // whereInfo fills {0} and collects the branch filter plus the permission clauses;
            // whereTone fills {1} with the period filter.
            System.Text.StringBuilder whereInfo = new System.Text.StringBuilder();
            // A missing key, or a value that is empty or whitespace after trimming, adds no
            // filter; GetParams uses the same test, so the parameter exists exactly when this
            // clause does.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The value is compared with LIKE, so it acts as an exact match unless the caller
                // includes wildcard characters.
                whereInfo.Append(" and a.code_id like @code_id ");
            }

            System.Text.StringBuilder whereTone = new System.Text.StringBuilder();
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                whereTone.Append(" and a.year_month like @year_month ");
            }

            #region 权限控制 

            // The granted branch list is fetched before the operator checks; only the two
            // restricted paths below use it.
            string inSysBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no permission clause and therefore sees every branch.
            if (currentOperId != "1001")
            {
                // For any login branch other than "0000", the grant is compared with a single
                // equality; an empty grant adds "1=2", so the report returns no rows rather than
                // all rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(inSysBranchNo))
                    {
                        whereInfo.AppendFormat(" and a.code_id={0}", inSysBranchNo);
                    }
                    else
                        whereInfo.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // For a "0000" login in area mode, the grant is used as an IN list; a "0000"
                    // login without area mode gets no restriction.
                    if (!string.IsNullOrEmpty(inSysBranchNo))
                    {
                        whereInfo.AppendFormat(" AND a.code_id IN({0})", inSysBranchNo);
                    }
                    else
                        whereInfo.Append(" AND 1=2");
                }
            }
            #endregion 权限控制


            string whereSqlInfo = whereInfo.ToString();
            string whereSqlTone = whereTone.ToString();

            // Either fragment may be empty, leaving only the fixed time_type and plan_type
            // filters.
            string result = string.Format(fmt, whereSqlInfo, whereSqlTone);


            return result;

        }

        /// <summary>
        /// 获取sum语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Only the four amount columns are totalled; the percentage columns are formatted text
            // and have no sum.
            string sumSql = "sum(targetamt) as targetamt,sum(yearamt) as yearamt,sum(targetprofit_amt) targetprofit_amt,sum(profit_amt) profit_amt ";
            return sumSql;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "code_id";
        }

        /// <summary>
        /// Parameter names must match the placeholders emitted by GetSqlString, and the values are
        /// trimmed the same way as in the presence test.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@code_id", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }
            return parameters;
        }

        #endregion

    }


    /// <summary>
    /// Property names match the aliases in GetSqlString's outer select; yearper and profit_amtper
    /// are strings because the query already formats them with a percent sign.
    /// </summary>
    public class RptBranchTargetBranchYearDTO : BaseReportDTO
    {
        public String year_month { get; set; }
        public String code_id { get; set; }
        public String codeName { get; set; }
        public decimal? targetamt { get; set; }
        public decimal? yearamt { get; set; }
        public string yearper { get; set; }
        public decimal? targetprofit_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public string profit_amtper { get; set; }
    }
}
