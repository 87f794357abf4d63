/*
 * Ranks VIP cards by net sales over a period, with each card's share of total VIP sales and its
 * running cumulative share. GetParams and GetSqlString test the same non-blank conditions, so
 * every placeholder that GetSqlString inserts into the WHERE text has a parameter from GetParams.
 * The query sums t_rm_saleflow per card, joins the card details, and cross-joins the overall total
 * so each row can divide by it. GetSumSqlString and GetDefaultSort supply the totals expression
 * and ordering over those result columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleProportionRankingAppService : BaseReportAppService<RptVipSaleProportionRankingDTO>
    {
        /// <summary>
        /// Unlike the plan reports, dates here are sent as DateTime values, and a filter parameter
        /// is added only when its condition is non-blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // IsNullOrWhiteSpace treats null, empty and spaces alike, so any of these keeps the
            // open default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                DateTime? temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                    beginDate = temp.Value;
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp.HasValue)
                {
                    DateTime endTemp = temp.Value;
                    DateTime now = DateTime.Now;
                    // An end of today or later uses the supplied time when given; otherwise the
                    // end day is extended to 23:59:59, because BETWEEN includes both bounds.
                    if (DateTime.Compare(endTemp, now.Date) >= 0 && time.HasValue)
                        endDate = time.Value;
                    else
                        endDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            paramList.Add(new SqlParameter("@from", beginDate));
            paramList.Add(new SqlParameter("@to", endDate));
            // This test must stay identical to the one in GetSqlString, or @branch_no would be
            // sent without being used, or used without being sent.
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                paramList.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["brandNo"].ToObject<string>().Trim() + "%"));
            }

            return paramList;
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Net sales count sell_way B as negative, C as zero and every other way as positive,
            // and rows with an empty card_id are left out. tot_vip_percent sums the sales of every
            // card ranked at or above this one: higher sales, or equal sales with a card_id no
            // greater. That matches the final ORDER BY. With a total of 100 and cards of 50, 30
            // and 20, the shares are 0.5, 0.3 and 0.2, and the cumulative shares are 0.5, 0.8 and
            // 1.0.
            string sql = @"select top {0}
	                            b.card_id,
	                            v.card_no,
	                            v.vip_name,
	                            b.vip_salemoney,
	                            c.sale_money,
	                            case when c.sale_money=0 then 0 else round(b.vip_salemoney/c.sale_money,4) end as vip_percent,
								case when c.sale_money=0 then 0 else round((
									select sum(a.vip_salemoney) from (
										select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as vip_salemoney
										FROM	t_rm_saleflow with(nolock) {1}
										where	oper_date between @from and @to and 
										card_id <> '' {2}
										group by card_id
										having sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) > b.vip_salemoney 
											or (sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) = b.vip_salemoney and card_id <= b.card_id)
									) a
								)/c.sale_money,4) end as tot_vip_percent
                            from (
	                            select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as vip_salemoney, card_id
	                            FROM	t_rm_saleflow with(nolock) {1}
	                            where	oper_date between @from and @to and card_id <> '' {2}
	                            group by card_id
                            ) b
                            inner join t_rm_vip_info v with(nolock) on b.card_id=v.card_id
                            cross join (
	                            select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money
	                            FROM	t_rm_saleflow with(nolock) {1}
	                            where	oper_date between @from and @to and card_id <> '' {2}
                            ) c
                            order by b.vip_salemoney desc, b.card_id";

            // {1} and {2} each appear in all three aggregate subqueries, so the per-card sums, the
            // cumulative sums and the total all see the same filtered sales.
            StringBuilder joinBuilder = new StringBuilder();
            StringBuilder whereBuilder = new StringBuilder();
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                whereBuilder.Append(" and branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                whereBuilder.Append(" and sale_man like @sale_id ");
            }
            // The item table is joined only for a class or brand filter. A sale whose item has no
            // match gets NULL there and fails the LIKE, so it drops out.
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>())
                || conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
            {
                joinBuilder.Append("left join t_bd_item_info with(nolock) on t_rm_saleflow.item_no = t_bd_item_info.item_no");
                if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>()))
                {
                    whereBuilder.Append(" and t_bd_item_info.item_clsno like @item_clsno ");
                }
                if (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
                {
                    whereBuilder.Append(" and t_bd_item_info.item_brand like @item_brand ");
                }
            }

            // Without a top key the query becomes "top 0", which in SQL Server returns no rows.
            return string.Format(sql, conditions.ContainsKey("top") ? conditions["top"].ToObject<int>() : 0, joinBuilder.ToString(), whereBuilder.ToString());
        }

        protected override string GetSumSqlString()
        {
            // sale_money repeats the same total on every row because of the cross join, so
            // max(sale_money) recovers it. A zero or NULL total gives 0.0 instead of dividing by
            // zero.
            return @"sum(vip_salemoney) as vip_salemoney,
                    case when isnull(max(sale_money),0)=0 then 0.0 else isnull(sum(vip_salemoney),0)/isnull(max(sale_money),0) end as vip_percent";
        }

        protected override string GetDefaultSort()
        {
            return @"vip_salemoney desc";
        }
    }
}
