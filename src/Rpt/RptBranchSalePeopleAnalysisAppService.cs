/*
 * Builds the SQL and parameters for a per-store report comparing sales with staff count and floor
 * area. GetSqlString returns one row per four-character branch code. Each row joins a count of
 * distinct trading days and a net sales total onto the branch master, and derives per-staff and
 * per-area sales. GetParams supplies @beginDate, @endDate and an optional @branch_no. The branch
 * filter must be added to the SQL and to the parameter list under the same condition, or the query
 * refers to an undeclared parameter. GetSumSqlString gives the totals expressions, and
 * GetDefaultSort orders rows by branch code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSalePeopleAnalysisAppService :BaseReportAppService<RptBranchSalePeopleAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
             

            // Sub-branch codes are rolled up to their first four characters. saledays counts
            // distinct day strings of sales flow rows (flow_id 1) that have a payment row with
            // flow_id 1. sale_amt adds sell_way A, subtracts B and ignores other values. rjamt and
            // branchamt fall back to the raw sale_amt when the divisor is 0 or null. For example,
            // 12000 in sales with oper_num 4 gives rjamt 3000, while oper_num 0 gives 12000.
            string sqlString = @"select a.branch_no,a.branch_name,ISNULL(a.oper_num,0) as oper_num,isnull(a.area,0) as area,ISNULL(b.saledays,0) as saledays,isnull(c.sale_amt,0) as sale_amt
		                        ,case when ISNULL(a.oper_num,0)=0 then isnull(c.sale_amt,0) else isnull(c.sale_amt,0)/ISNULL(a.oper_num,1) end as rjamt
		                        ,case when ISNULL(a.area,0)=0 then isnull(c.sale_amt,0) else isnull(c.sale_amt,0)/ISNULL(a.area,1) end as branchamt
                        from t_bd_branch_info a 
                        left outer join 
                        (
	                        select left(a.branch_no,4) as branch_no,
		                           count(distinct CONVERT(varchar(10),a.oper_date,121)) as saledays
	                        from t_rm_saleflow a
	                        inner join t_rm_payflow b on a.flow_no = b.flow_no and b.flow_id=1
	                        inner join t_bd_branch_info c on left(a.branch_no,4)=left(c.branch_no,4) and LEN(c.branch_no)=4 {2}
	                        where a.flow_id = 1 and convert(varchar(10),a.oper_date,121) between @beginDate and @endDate 
	                        group by left(a.branch_no,4)
                        )b on a.branch_no=b.branch_no
                        left outer join 
                        (
	                        select SUM(case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money  else 0 end) as sale_amt,left(b.branch_no,4) as branch_no
	                        from t_rm_saleflow a
	                        inner join t_bd_branch_info b on left(a.branch_no,4)=left(b.branch_no,4) and LEN(b.branch_no)=4 {1}
	                        where convert(varchar(10),a.oper_date,121) between @beginDate and @endDate 
	                        group by left(b.branch_no,4)
                        )c on a.branch_no=c.branch_no
                        where LEN(a.branch_no)=4 {0}";


            // There are three builders because each placeholder uses a different alias: a for the
            // outer query, b inside the sales subquery and c inside the sale-days subquery.
            StringBuilder whereBuilder = new StringBuilder();
            StringBuilder whereBuilder1 = new StringBuilder();
            StringBuilder whereBuilder2 = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(@" AND a.branch_no like @branch_no ");
                whereBuilder1.Append(@" AND b.branch_no like @branch_no ");
                whereBuilder2.Append(@" AND c.branch_no like @branch_no ");
            }
            //默认加门店权限
            string branchStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            whereBuilder.Append(branchStr);

            string whereString = whereBuilder.ToString();
            string whereString1 = whereBuilder1.ToString();
            string whereString2 = whereBuilder2.ToString();

            // Argument order matters here: whereString fills {0} (outer), whereString1 fills {1}
            // (sales subquery) and whereString2 fills {2} (sale-days subquery).
            sqlString = string.Format(sqlString, whereString, whereString1, whereString2);
            return sqlString;
        }

        protected override string GetSumSqlString()
        {
            // The totals row recomputes both ratios from summed sales, staff and area instead of
            // adding up the per-branch ratios. It uses the same fallback to raw sales when a
            // summed divisor is 0.
            return @"sum(oper_num) as oper_num,sum(area) as area,sum(saledays) as saledays,sum(sale_amt) as sale_amt,case when ISNULL(sum(oper_num),0)=0 then isnull(sum(sale_amt),0) else isnull(sum(sale_amt),0)/ISNULL(sum(oper_num),1) end as rjamt
                    ,case when ISNULL(sum(area),0)=0 then isnull(sum(sale_amt),0) else isnull(sum(sale_amt),0)/ISNULL(sum(area),1) end as branchamt ";
        }


        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// A missing, blank or null date leaves the far-past or far-future default in place, so
        /// that side of the range is open.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                    beginDate = (DateTime)date;
            }

            paras.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                var date = conditions["endDate"].ToObject<DateTime?>();
                
                    if (date != null)
                    {
                        DateTime checkDate = (DateTime)date;
                        // When the requested end day is today or later and a time is supplied,
                        // that time is the cut-off, so today's data counts up to that moment.
                        // Otherwise the end is moved to 23:59:59 of the chosen day, so the whole
                        // day is included.
                        if (DateTime.Compare(checkDate, DateTime.Now.Date) >= 0 && time != null)
                        {
                            endDate = (DateTime)time;//默认有结束时间，查询时间内数据
                        }
                        else
                        {
                            endDate = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }

                  
            }

            paras.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed code plus "%" makes a prefix match: "01" selects every branch whose
                // code starts with 01.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

           

            return paras;
        }
    }
}
