/*
 * Builds the T-SQL for a yearly report that compares each salesman's sales and profit targets with
 * the actual results for the year. Its shape matches the monthly service, but targets use
 * time_type '1' and actuals are keyed by year. GetSqlString fills {0} with filters for the
 * daily-sum subquery and {1} with filters for the target rows, adding branch-grant limits for
 * restricted logins. GetParams supplies a value for each placeholder written under the same
 * non-blank checks. The DTO properties carry the query's column aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售员业绩目标达成统计表AppService
    /// </summary>
    public class RptTargetSellManYearAppService : BaseReportAppService<RptTargetSellManYearDTO>
    {
        /// <summary>
        /// Returns only the SQL text; the base class runs it with the parameters from GetParams.
        /// currentBranchTradeType is not read.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            StringBuilder sbTsql = new StringBuilder();
            // The subquery groups by the first four characters of oper_date, so a.year_month must
            // hold a year written the same way to join. yearper and profit_amtper are actual over
            // target and 1 when the target is null or zero: a target of 100000 with an actual of
            // 120000 gives 1.2. Profit subtracts (sold - returned + sent quantity) times
            // cost_price from net sales. The UNION supplies a branch name for the 'ALL' branch.
            sbTsql.Append(@"SELECT  a.year_month ,
                                a.code_id ,
                                b.sale_name AS codeName ,
                                a.sale_amt AS targetamt ,
                                ISNULL(im_flow.im_amt,0) AS yearamt,
                                case when ISNULL(sale_amt,0)=0 then 1 else ISNULL(im_flow.im_amt,0)/ISNULL(sale_amt,1) end AS yearper,
                                  c.branch_no,c.branch_name
                                ,a.profit_amt AS targetprofit_amt 
                                ,ISNULL(im_flow.im_profit_amt,0) AS profit_amt,
                                case when ISNULL(profit_amt,0)= 0 then 1 else ISNULL(im_flow.im_profit_amt,0)/ISNULL(profit_amt,1) end AS profit_amtper
                                FROM    t_da_sale_target as a
                                        join t_rm_saleman as b on b.sale_id=a.code_id
                                    LEFT JOIN (
                                    select sale_id,left(oper_date,4) oper_date,sum( pos_amt - pos_ret_amt ) im_amt
                                           ,sum( pos_amt - pos_ret_amt - (pos_qty - pos_ret_qty + pos_send_qty) * cost_price ) im_profit_amt
                                    from t_da_saleman_daysum
                                    {0}    
                                    group by sale_id,left(oper_date,4)
                                        ) im_flow ON im_flow.sale_id= a.code_id and im_flow.oper_date = a.year_month
                                        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
                                {1} 
                         ");
            // sbWhere feeds the subquery placeholder {0}; sbWhere2 feeds the outer placeholder
            // {1}.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbWhere2 = new StringBuilder();
            // Always added, so the outer WHERE always exists and keeps only yearly, plan_type '3'
            // targets.
            sbWhere2.Append(" And a.time_type='1' ");
            sbWhere2.Append(" AND a.plan_type='3'");
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                // A prefix match on daily dates lines up with the four-character grouping key, and
                // targets must equal the value exactly.
                sbWhere.Append(" AND  oper_date like @oper_date + '%'");
                sbWhere2.Append(" AND a.year_month=@oper_date");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND sale_id =@oper_id");
                sbWhere2.Append(" AND a.code_id=@oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Here the branch filter is applied only to targets (the exact branch or 'ALL');
                // the daily-sum subquery is not narrowed by branch.
                sbWhere2.Append(" AND (b.branch_no=@branch_no OR b.branch_no='ALL' )");
            }
            // The granted branches go into an IN list compared with the first four characters of
            // b.branch_no.
            string userGrantBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")//管理员不做控制
            {
                // The limit applies to any branch other than '0000', and to '0000' under an area
                // login.
                if ((currentBranchNo != "0000") || ((currentBranchNo == "0000") && isAreaLogin))
                {
                    // An empty grant turns the filter into 1=2, so no rows are returned; 'ALL'
                    // targets pass whenever a grant list exists.
                    if (!string.IsNullOrEmpty(userGrantBranchNo))
                        sbWhere2.Append(" AND (left(b.branch_no,4) IN(" + userGrantBranchNo + ") or b.branch_no='ALL')");
                    else
                        sbWhere2.Append(" AND 1=2");
                }
            }
            // With no oper_date or oper_id, w is empty and the subquery has no WHERE. The '1=1'
            // lets every fragment begin with AND.
            string w = string.IsNullOrEmpty(sbWhere.ToString()) ? "" : string.Format(" where 1=1 {0}", sbWhere.ToString());
            string w2 = string.IsNullOrEmpty(sbWhere2.ToString()) ? "" : string.Format(" where 1=1 {0}", sbWhere2.ToString());
            // w fills {0} inside the subquery and w2 fills {1} at the end.
            var tsql = string.Format(sbTsql.ToString(), w, w2);
            return tsql;
        }

        protected override string GetSumSqlString()
        {
            // Totals targets and actuals only; yearper and profit_amtper are not totalled.
            return "sum(targetamt) as targetamt,sum(yearamt) as yearamt,sum(targetprofit_amt) targetprofit_amt,sum(profit_amt) profit_amt";
        }

        protected override string GetDefaultSort()
        {
            return "code_id desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same condition that wrote its placeholder.
            // @branch_no is used only by the outer filter here.
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_date", conditions["oper_date"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));

            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));

            }
            return parameters;
        }
    }

    /// <summary>
    /// 销售员业绩目标达成统计表DTO
    /// </summary>
    public class RptTargetSellManYearDTO : BaseReportDTO
    {
        /// <summary>
        /// Must match the four-character oper_date prefix for actuals to join.
        /// </summary>
        public string year_month { get; set; }
        public string code_id { get; set; }
        public string codeName { get; set; }
        public decimal? targetamt { get; set; }
        /// <summary>
        /// The year's actual net sales, or 0 when there are no daily rows.
        /// </summary>
        public decimal? yearamt { get; set; }
        /// <summary>
        /// Ratio of actual to target, or 1 when the target is zero or null.
        /// </summary>
        public decimal? yearper { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? targetprofit_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_amtper { get; set; }
    }
}
