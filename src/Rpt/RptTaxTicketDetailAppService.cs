/*
 * Builds a per-ticket tax ticket detail report on the same group-report base class. GetSqlString
 * selects each non-destroyed ticket with its branch, payer, sale flow number, amount, ticket and
 * card numbers, memo and member name, and fills a {0} slot with optional filters. GetParams
 * mirrors those filters with SqlParameters and adds a sale-flow prefix filter that the branch
 * summary lacks. Grouping, ordering and the default sort all use Id, the only total sums
 * sale_amount, and Query removes rows that have no branch.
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
    public class RptTaxTicketDetailAppService:BaseGroupReportAppService<RptTaxTicketDetailDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            StringBuilder sbSql = new StringBuilder();

            // Columns are aliased to the DTO property names: amount becomes sale_amount, ticket_no
            // becomes ticketNo and card_id becomes cardId. cardFullName is the result of
            // dbo.fn_get_vip_name on the card id. Id is cast to VARCHAR(10), so any ordering on it
            // compares text, and "10" sorts before "9".
            sbSql.Append(@"SELECT b.branch_no,b.branch_name,t.payer,t.sale_flow_no
,t.amount sale_amount,t.ticket_no ticketNo,t.card_id cardId,t.memo
,(dbo.fn_get_vip_name(t.card_id)) cardFullName ,CONVERT(VARCHAR(10),t.Id) Id 
FROM dbo.t_rm_tax_ticket t
LEFT JOIN dbo.t_bd_branch_info b ON t.branch_no=b.branch_no
WHERE 1=1 and (isnull(t.destroy,'')='' or isnull(t.destroy,'')='0') {0}");

            StringBuilder sbCondition = new StringBuilder();

            // Null or empty conditions leave {0} empty, and every non-destroyed ticket is listed.
            if (conditions != null && conditions.Count > 0)
            {
                if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
                {
                    sbCondition.Append(@" AND t.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
                {
                    // The begin bound is inclusive and the end bound is exclusive, as in the
                    // branch report.
                    sbCondition.Append(@" AND t.oper_date < @endDate");
                }
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    sbCondition.Append(@" AND t.branch_no like @branch_no");
                }
                if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
                {
                    sbCondition.Append(@" AND t.oper_id like @oper_id");
                }

                if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
                {
                    // sheet_no filters the ticket's sale_flow_no by prefix, so input "S01" matches
                    // flows that begin with "S01".
                    sbCondition.Append(@" AND t.sale_flow_no like @sheet_no");
                }
            }
            // Only the fixed fragments go through string.Format; the values are bound from
            // GetParams.
            string SQL = string.Format(sbSql.ToString(), sbCondition.ToString());
            return SQL;
        }

        protected override string GetSumSqlString()
        {
            // sale_amount is the alias of t.amount in the SELECT.
            return "SUM(sale_amount) AS sale_amount";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // A single total, keyed by the DTO property sale_amount.
            return new Dictionary<string, SumExpression>
            {
                {"sale_amount", new SumExpression("SUM(sale_amount)")},
            };
        }

        /// <summary>
        /// 获取group by字段
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetGroupByFields()
        {
            // Grouping by the ticket Id keeps one row per ticket.
            List<string> groups = new List<string>() { "Id" };
            return groups;
        }

        /// <summary>
        /// 获取ORDER BY 字段
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderbys = new List<string>() { "Id" };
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
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime? dt;
            // The key checks match GetSqlString, so each placeholder gets exactly one parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate"].ToObject<DateTime?>();
                // Used as the lower bound when the value does not convert to a date.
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
                // An end date of today or later, with time supplied, uses that time as the
                // exclusive cutoff. Earlier dates have 23:59:59 added. An unconvertible value
                // leaves 9999-01-01.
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
                parameters.Add(new SqlParameter("@oper_id", (conditions["oper_id"].ToObject<string>().Trim() + "%")));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim() + "%")));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Trimmed and suffixed with %, for the prefix LIKE on sale_flow_no.
                parameters.Add(new SqlParameter("@sheet_no", (conditions["sheet_no"].ToObject<string>().Trim() + "%")));
            }

            FilterExactQueryFields(conditions, parameters);
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Matches the Id group and order field.
            return "Id";
        }
        public override List<RptTaxTicketDetailDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Tickets whose branch_no has no row in t_bd_branch_info come back from the LEFT JOIN
            // with a null branch_no and are dropped. Unlike the branch report, rows containing 小计
            // are not filtered here.
            var data = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            if (data != null && data.Count > 0)
                data = data.Where(p => p.branch_no != null)
                    .ToList();
            return data;
        }
    }
}
