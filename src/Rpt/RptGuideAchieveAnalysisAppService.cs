/*
 * Builds the guide achievement report. The inner query yields one row per guide and record sheet,
 * holding the sheet's person count, the number of sales pay rows not fully offset by returns, and
 * the net paid amount. The outer query groups these per guide and derives team and per-person
 * averages and a sale percentage. GetSqlString joins the filter fragments into that text and
 * GetParams supplies the named parameters those fragments use, so a filter added in one needs its
 * counterpart in the other. GetSumSqlString gives the totals row and GetDefaultSort the ordering
 * column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptGuideAchieveAnalysisAppService : BaseReportAppService<RptGuideAchieveAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            # region 查询Sql

            // {1} takes the branch-rights condition and {0} the filter clauses; braces must
            // stay unescaped because the text goes through string.Format. Each CASE returns 0 when
            // a divisor is zero, so a guide with no people yields 0 rather than a division error.
            // Example: 3 sheets, 40 people, 10 buyers, 2000 sale amount gives avg_team_amt 666.66,
            // avg_sale_amt 50 and sale_per "25.00%".
            string sql = @"select guide_no,guide_name,branch_no,branch_name,count(record_no) as recept_count,sum(person_num) as person_num,sum(sale_person) as sale_person,sum(sale_amt) as sale_amt,
(case count(record_no) when 0 then 0 else sum(sale_amt)/count(record_no) end) as avg_team_amt,
(case sum(person_num) when 0 then 0 else sum(sale_amt)/sum(person_num) end) as avg_sale_amt,
(case sum(person_num) when 0 then '0.00' else cast(cast(isnull((100.0*sum(sale_person)/sum(person_num)),0) as decimal(5,2)) as varchar) end) + '%' as sale_per 
from (
select s.record_no,g.guide_no,g.guide_name,g.branch_no,b.branch_name,s.person_num,(select count(1) from t_rm_payflow p2 where p2.record_no = s.record_no and p2.sell_way = 'A' and p2.sale_amount<>(select isnull(sum(p1.sale_amount),0) from t_rm_payflow p1 where p1.voucher_no=p2.flow_no and p1.sell_way='B') ) as sale_person,
--isnull((select count(sg1.guide_no) from t_rm_record_sheet_guide sg1 left join t_rm_record_sheet s1 on s1.record_no=sg1.record_no where s1.status<>'1' and sg1.guide_no=g.guide_no group by sg1.guide_no),0) as recept_count,
isnull((select sum(case sell_way when 'A' then pay_amount when 'B' then -pay_amount end) from t_rm_payflow where record_no=s.record_no),0) as sale_amt--,(case count(sg.record_no) when 0 then 0 else isnull((sum(p.sale_amount)/count(sg.record_no)),0) end) as avg_team_amt,
--(case sum(s.person_num) when 0 then 0 else isnull((sum(p.sale_amount)/sum(s.person_num)),0) end) as avg_sale_amt,
--(case sum(s.person_num) when 0 then '0.00' else cast(cast(isnull((100.0*count(p.flow_no)/sum(s.person_num)),0) as decimal(4,2)) as varchar) end) + '%' as sale_per 
from t_bd_travel_guide g
left join t_rm_record_sheet_guide sg on sg.guide_no = g.guide_no
left join t_rm_record_sheet s on s.record_no = sg.record_no
left join t_rm_payflow p on p.record_no = s.record_no
left join t_rm_saleflow sf on sf.flow_no = p.flow_no
left join t_bd_item_info i on i.item_no = sf.item_no 
left join t_bd_branch_info b on b.branch_no = g.branch_no
where (i.travel_flag <> '0' or i.travel_flag is null) {0} {1}
group by g.guide_no,g.guide_name,g.branch_no,b.branch_name,s.record_no,s.person_num
--order by g.guide_no
) t
group by guide_no,guide_name,branch_no,branch_name ";

            // strWhere fills {0}, the WHERE filters; strWhere2 fills {1}, the branch-rights
            // filter appended to the WHERE clause.
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strWhere2 = new StringBuilder();
            // The rights condition is built against alias b, the branch join, so that alias must
            // stay in the query for the condition to bind.
            string strGrantByBranch = GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere2.Append(strGrantByBranch);

            // A key that is missing, empty or only whitespace adds no filter. The parameter is
            // trimmed but given no '%', so like matches the whole value unless the value carries
            // its own wildcards.
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND g.guide_no like @guide_no");
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND s.agency_no like @agency_no");
            }
            // Both date bounds filter on the sheet's reception date, not on payment dates.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND s.recept_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The upper bound compares against @endDate, which GetParams makes cover the whole
                // end day or cuts at the supplied time.
                strWhere.Append(" AND s.recept_date <= @endDate");
            }
            // Argument order matters: strWhere goes to {0} in the WHERE clause and strWhere2 to
            // {1} right after it.
            string sqlString = string.Format(sql, strWhere, strWhere2);
            return sqlString;
            # endregion 查询Sql
        }

        protected override string GetSumSqlString()
        {
            // Totals recompute the averages from summed columns rather than averaging per-guide
            // values. For example, a guide with 2 sheets and 1000 and another with 1 sheet and 800
            // give avg_team_amt 1800/3 = 600, not the mean of 500 and 800.
            string sumSql = @"SUM(person_num) AS person_num,SUM(sale_person) AS sale_person,SUM(recept_count) AS recept_count,SUM(sale_amt) AS sale_amt,(CASE SUM(recept_count) WHEN 0 THEN 0 ELSE (SUM(sale_amt)/SUM(recept_count)) END) AS avg_team_amt,(CASE SUM(person_num) WHEN 0 THEN 0 ELSE (SUM(sale_amt)/SUM(person_num)) END) AS avg_sale_amt";
            return sumSql;
        }

        protected override string GetDefaultSort()
        {
            return "guide_no";
        }


        /// <summary>
        /// 获取Sql查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Both bounds are always sent, defaulting to a wide range, so the parameter list has
            // the same date entries whether or not dates were given.
            DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null keeps the default bound.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                    beginDateTime = beginDate.Value;
            }
            parms.Add(new SqlParameter("@beginDate", beginDateTime));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    DateTime today = DateTime.Now;
                    // When the end date is today or later and a cut-off time is supplied, that
                    // time becomes the upper bound. Otherwise the end date is stretched to
                    // 23:59:59 of its own day so the whole day is included.
                    if (DateTime.Compare(endDate.Value, today.Date) >= 0 && time != null)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        endDateTime = endDate.Value;
                        endDateTime = endDateTime.AddHours(23);
                        endDateTime = endDateTime.AddMinutes(59);
                        endDateTime = endDateTime.AddSeconds(59);
                    }
                }
            }
            parms.Add(new SqlParameter("@endDate", endDateTime));
            if (conditions.ContainsKey("guide_no") && !string.IsNullOrEmpty(conditions["guide_no"].ToObject<string>().Trim()))
            {
                // Guide and agency values are added only under the same test that appended their
                // fragment in GetSqlString, which keeps placeholders and parameters paired.
                parms.Add(new SqlParameter("@guide_no", conditions["guide_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("agency_no") && !string.IsNullOrEmpty(conditions["agency_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@agency_no", conditions["agency_no"].ToObject<string>().Trim()));
            }
            return parms;
        }
    }
}
