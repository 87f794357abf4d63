/*
 * Builds the monthly salesman target report. Each salesman's monthly sales target is set beside
 * the actual sales summed from the monthly sales table. The rows are labelled with the salesman's
 * branch, and a literal 'ALL' row stands in for salesmen not tied to one branch. GetSqlString
 * fills two slots: a filter inside the actual-sales subquery and the outer WHERE. The outer WHERE
 * holds fixed plan filters, optional month, salesman and branch filters, and branch grants for
 * ordinary operators. GetParams must add a parameter for exactly those optional filters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetAtSellManMonthAppService : BaseReportAppService<RptTargetAtSellManMonthDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strSql = new StringBuilder();
            // Actual sales are summed per code and month, then joined to the target by salesman
            // and month. monthper is actual over target, or 1 when the target is zero or NULL.
            // Example: actual 850 against target 1000 gives 0.85.
            strSql.Append("SELECT  a.year_month ,\r\n                                a.code_id ,\r\n                                b.sale_name AS codeName ,\r\n                                a.sale_amt AS targetamt ,c.branch_no,c.branch_name,\r\n                                ISNULL(im_flow.im_amt,0) AS yearamt,\r\n                                case when ISNULL(sale_amt,0)= 0 then 1 else ISNULL(im_flow.im_amt,0)/ISNULL(sale_amt,1) end AS monthper\r\n                                FROM    t_da_sale_target as a\r\n                                       join t_rm_saleman as b on b.sale_id=a.code_id\r\n                                   LEFT JOIN (\r\n                                    select code,oper_date,sum(sale_amt) im_amt\r\n                                    from t_rm_month_sale\r\n                                    {0}    \r\n                                    group by code,oper_date\r\n                                        ) im_flow ON im_flow.code= a.code_id and im_flow.oper_date = a.year_month\r\n                                        LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no\r\n                                {1} \r\n                         ");
            StringBuilder whereCodeSql = new StringBuilder();
            StringBuilder whereSql = new StringBuilder();
            // Only targets with time_type '0' and plan_type '3' are reported.
            whereSql.Append(" And a.time_type='0' ");
            whereSql.Append(" AND a.plan_type='3'");
            // This filter goes into the actual-sales subquery, so only rows with code_type '3' are
            // summed.
            whereCodeSql.Append(" AND  code_type ='3' ");
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.year_month=@oper_date");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.code_id=@oper_id");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A salesman assigned to 'ALL' stays visible whatever branch is chosen.
                whereSql.Append(" AND (b.branch_no=@branch_no OR b.branch_no='ALL' )");
            }

            // The grant list is fetched before any check. Operator "1001", and branch "0000"
            // without area login, skip the restriction. Other operators see salesmen whose first
            // four branch characters are in the list, plus 'ALL'. An empty list gives nothing.
            var sql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    if (!string.IsNullOrEmpty(sql)) whereSql.Append(" AND (left(b.branch_no,4) IN(" + sql + ") or b.branch_no='ALL')");
                    else whereSql.Append(" AND 1=2");
                }
            }
            // Both builders always hold the fixed conditions, so each clause here always begins
            // with "where 1=1".
            var where = string.IsNullOrEmpty(whereCodeSql.ToString()) ? "" : string.Format(" where 1=1 {0}", whereCodeSql.ToString());
            var wheresql = string.IsNullOrEmpty(whereSql.ToString()) ? "" : string.Format(" where 1=1 {0}", whereSql.ToString());
            // {0} goes into the subquery and {1} becomes the outer WHERE.
            var sql0 = string.Format(strSql.ToString(), where,wheresql);
            return sql0;
        }
        protected override string GetSumSqlString()
        {
            // Only the target and actual amounts are totalled. The ratio column has no total.
            return @"sum(targetamt) as targetamt,sum(yearamt) as yearamt";
        }
        protected override string GetDefaultSort()
        {
            // Rows order by salesman code, highest first, by default.
            return "code_id desc";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            // Month, salesman and branch are compared with plain equality, so their values are
            // passed trimmed without a % wildcard.
            if (conditions.ContainsKey("oper_date") && !string.IsNullOrEmpty(conditions["oper_date"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@oper_date", conditions["oper_date"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            return list;
        }
    }
}
