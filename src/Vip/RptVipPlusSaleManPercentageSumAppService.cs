/*
 * Totals t_rm_vip_plusflow amounts per branch and salesman, counting rows with sell_way 'B' as
 * negatives. GetSqlString puts date, branch and salesman filters plus a branch grant clause into
 * {0} before grouping. GetParams supplies the matching @ parameters under the same key tests, so
 * both must change together. GetSumSqlString and GetDefaultSort give the grand totals and the
 * order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service returning one row per branch and salesman pair. Its result type holds the
    /// branch, salesman and summed amount columns.
    /// </summary>
    public class RptVipPlusSaleManPercentageSumAppService : BaseReportAppService<RptVipPlusSaleManPercentageSumDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Grouped by a.branch_no and a.sale_man. The name subqueries reference only these
            // grouping columns, which keeps them valid in the SELECT list. Two rows of 50 and a
            // 'B' row of 20 for one pair give sale_money 80. With no matching rows, no row is
            // returned.
            string strSql = @" SELECT 
	                                a.branch_no, branch_name=(SELECT branch_name FROM t_bd_branch_info WHERE branch_no=a.branch_no), 
	                                a.sale_man, sale_name=(SELECT sale_name FROM t_rm_saleman WHERE sale_id=a.sale_man), 
	                                SUM((case when sell_way = 'B' then -1 else 1 end) *sale_amt) AS sale_money, SUM((case when sell_way = 'B' then -1 else 1 end) *return_amt) AS dpfm_amt
                                FROM t_rm_vip_plusflow a
                                WHERE 1=1 {0}
                                GROUP BY a.branch_no, a.sale_man";

            StringBuilder builder = new StringBuilder();

            // Each filter is added only when its key exists and its trimmed value is non-empty,
            // the same test GetParams uses.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.sale_man LIKE @sale_man");
            }



            // The grant clause sits inside WHERE, so it removes flow rows before they are grouped.
            string branchStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(branchStr);
            string finalSql = string.Format(strSql, builder.ToString());
            return finalSql;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by the two grouping keys, which are the only identifying columns in the
            // output.
            return "branch_no, sale_man";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginTime = (DateTime)beginDate;
                result.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();

                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An endDate of today or later, when time is supplied, ends at time. Otherwise
                    // 23:59:59 is added to the given value.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string branch_no = conditions["branch_no"].ToObject<string>().Trim();
                // The string returned by GetExactOrPartParam becomes the LIKE pattern; sale_man
                // below works the same way.
                result.Add(new SqlParameter("@branch_no", base.GetExactOrPartParam(branch_no, false)));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                string sale_man = conditions["sale_man"].ToObject<string>().Trim();
                result.Add(new SqlParameter("@sale_man", base.GetExactOrPartParam(sale_man, false)));
            }

            return result;
        }

        protected override string GetSumSqlString()
        {
            // The output has no real_amt column, so only sale_money and dpfm_amt are totalled.
            return "SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }
}
