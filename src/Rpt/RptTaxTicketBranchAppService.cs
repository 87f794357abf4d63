/*
 * Builds a per-branch tax ticket summary on the shared group-report base class. GetSqlString
 * writes a query that counts non-destroyed tickets per branch next to a count of distinct sale
 * flows, and fills a {0} slot with optional date, operator and branch filters. GetParams supplies
 * a SqlParameter for each of those filters under the same key tests, so every @name written into
 * the SQL has a value. The sum, group-by, order-by and default-sort hooks name the branch_no,
 * branch_name, ticketCount and sheetCount aliases of that query, and Query trims the rows the base
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 税务发票查询
    /// </summary>
    public class RptTaxTicketBranchAppService: BaseGroupReportAppService<RptTaxTicketBranchDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            StringBuilder sbSql = new StringBuilder();

            // ticketCount counts the joined ticket rows per branch. sheetCount is a correlated
            // subquery that counts distinct (branch_no, flow_no) pairs in t_rm_saleflow whose
            // first four branch characters equal the row's branch, so flows under codes such as
            // 0101xx all count toward branch 0101. The {0} filters sit only in the outer WHERE, so
            // a date range narrows ticketCount but not sheetCount. Only tickets whose destroy is
            // null, empty or '0' are counted.
            sbSql.Append("SELECT b.branch_no AS branch_no,b.branch_name AS branch_name,COUNT(t.Id) AS ticketCount,\r\n(select count(s.flow_no) from\r\n(SELECT branch_no, flow_no FROM t_rm_saleflow where left(branch_no,4)=b.branch_no GROUP BY branch_no,flow_no) as s)\r\nas sheetCount\r\nFROM t_rm_tax_ticket t\r\nLEFT JOIN dbo.t_bd_branch_info b ON t.branch_no=b.branch_no\r\n--LEFT JOIN \r\n--( SELECT branch_no,flow_no,1 as flow_no_count FROM [BELVAREX].dbo.t_rm_saleflow GROUP BY branch_no,flow_no) AS s\r\n--ON b.branch_no=left(s.branch_no,4)\r\nWHERE 1=1 and (isnull(t.destroy,'')='' or isnull(t.destroy,'')='0') {0}\r\nGROUP BY b.branch_no,b.branch_name\r\n");
            StringBuilder sbCondition = new StringBuilder();

            // With null or empty conditions nothing is appended, {0} becomes empty, and every
            // branch that has tickets is returned.
            if (conditions != null && conditions.Count > 0)
            {
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    // The range is half-open: @beginDate is inclusive and @endDate is exclusive.
                    sbCondition.Append(@" AND t.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    sbCondition.Append(@" AND t.oper_date < @endDate");
                }
                if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
                {
                    // Paired with the trailing % that GetParams appends, LIKE here gives a prefix
                    // match on the ticket's operator.
                    sbCondition.Append(@" AND t.oper_id like @oper_id");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sbCondition.Append(@" AND t.branch_no like @branch_no");
                }
            }
            // string.Format inserts only the fixed fragments built above; the user's values are
            // bound through the parameters from GetParams.
            string SQL = string.Format(sbSql.ToString(), sbCondition.ToString());
            return SQL;
        }

        protected override string GetSumSqlString()
        {
            // Column names must match the aliases sheetCount and ticketCount produced by
            // GetSqlString.
            return "SUM(sheetCount) AS sheetCount, SUM(ticketCount) AS ticketCount";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keys are the DTO property names, each paired with the same SUM expression used in
            // GetSumSqlString.
            return new Dictionary<string, SumExpression>
            {
                {"sheetCount", new SumExpression("SUM(sheetCount)")},
                {"ticketCount", new SumExpression("SUM(ticketCount)")},
            };
        }

        /// <summary>
        /// 获取group by字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Same columns as the GROUP BY in the SQL, giving one row per branch.
            List<string> groups = new List<string>() { "branch_no", "branch_name" };
            return groups;
        }

        /// <summary>
        /// 获取ORDER BY 字段
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderbys = new List<string>() { "branch_no" };
            return orderbys;
        }

        /// <summary>
        /// 查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each block tests its key exactly as GetSqlString does, so a parameter is added only
            // when its placeholder was written.
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime? dt;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the lower bound falls back to 1900-01-01.
                dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null)
                    beginDate = (DateTime)dt;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                // 注意：此处需要添加此结束日期的时分秒，这样才是一整天的截至时间
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end date of today or later, with time supplied, uses that moment as the
                // exclusive cutoff. Any earlier date is moved to 23:59:59, so a past day at 00:00
                // becomes that day at 23:59:59. A null conversion keeps the 9999-01-01 fallback.
                if (dt != null)
                    if (((DateTime)dt) >= (DateTime.Now).Date &&
                        time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                parameters.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // The input is trimmed and suffixed with %, so "A1 " becomes "A1%".
                parameters.Add(new SqlParameter("@oper_id", (conditions["oper_id"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim() + "%")));
            }

            FilterExactQueryFields(conditions, parameters);
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Matches the order-by field and the branch_no alias in the SELECT.
            return "branch_no";
        }

        public override List<RptTaxTicketBranchDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The LEFT JOIN yields a null branch_no for tickets whose branch is missing from
            // t_bd_branch_info. Those rows are removed here, along with any row whose branch_no or
            // branch_name contains 小计.
            var data = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            if (data != null && data.Count > 0)
                data = data.Where(p => p.branch_no != null && !p.branch_no.Contains("小计") && !p.branch_name.Contains("小计"))
                    .ToList();
            return data;
        }
    }
}
