namespace EVMETOR.ESHOP5.Application.Vip
{
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// The query of the referral sales reports (会员推荐销售), which the first commit left to a base class
    /// nobody wrote. A member's sales are the sales lines of the card in the period, a return (sell_way B)
    /// counting negative and a gift line (C) nothing. Each filter is added only when GetParams binds its
    /// parameter (a non-blank condition; a money bound of "0" is unset).
    /// </summary>
    internal static class RptVipRecommendSaleSql
    {
        public static bool Has(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && conditions[key] != null && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        public static bool HasMoney(Dictionary<string, JToken> conditions, string key)
        {
            return Has(conditions, key) && conditions[key].ToObject<string>().Trim() != "0";
        }

        /// <summary>Sales per card in the period (card_id, sale_money).</summary>
        public static string Sales(Dictionary<string, JToken> conditions)
        {
            var sb = new StringBuilder(@"SELECT f.card_id,
                       SUM(CASE f.sell_way WHEN 'B' THEN -f.sale_money WHEN 'C' THEN 0 ELSE f.sale_money END) AS sale_money
                FROM t_rm_saleflow f WHERE f.card_id IS NOT NULL");
            if (Has(conditions, "beginDate")) sb.Append(" AND f.oper_date >= @beginDate");
            if (Has(conditions, "endDate")) sb.Append(" AND f.oper_date <= @endDate");
            sb.Append(" GROUP BY f.card_id");
            return sb.ToString();
        }

        public static string MoneyBounds(Dictionary<string, JToken> conditions)
        {
            var sb = new StringBuilder();
            if (HasMoney(conditions, "min_money")) sb.Append(" AND t.sale_money >= @min_money");
            if (HasMoney(conditions, "max_money")) sb.Append(" AND t.sale_money <= @max_money");
            return sb.ToString();
        }
    }

    /// <summary>会员推荐销售明细: each recommended member with the sales of the period and the member who recommended them.</summary>
    public partial class RptVipRecommendSaleDetailAppService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            var where = new StringBuilder();
            if (RptVipRecommendSaleSql.Has(conditions, "card_id")) where.Append(" AND v.card_id LIKE @card_id");
            if (RptVipRecommendSaleSql.Has(conditions, "referrer_id")) where.Append(" AND v.referrer_id LIKE @referrer_id");
            if (RptVipRecommendSaleSql.Has(conditions, "sale_man")) where.Append(" AND v.sale_id LIKE @sale_man");
            if (RptVipRecommendSaleSql.Has(conditions, "mobile")) where.Append(" AND v.mobile LIKE @mobile");
            return @"SELECT t.* FROM (
    SELECT v.card_type, v.card_id, v.card_no, v.vip_name, CAST(ISNULL(s.sale_money, 0) AS numeric(16,4)) AS sale_money,
           v.birthday, v.vip_add, v.vip_tel, v.mobile, v.vip_start_date AS vip_date,
           dbo.fn_get_oper_name(v.oper_id) AS oper_name, dbo.fn_get_branch_name(v.branch_no) AS branch_name,
           (SELECT TOP 1 m.sale_name FROM t_rm_saleman m WHERE m.sale_id = v.sale_id) AS sale_name,
           r.card_id AS ref_card_id, r.card_no AS ref_card_no, r.vip_name AS ref_vip_name
    FROM t_rm_vip_info v
         INNER JOIN t_rm_vip_info r ON r.card_id = v.referrer_id
         LEFT JOIN (" + RptVipRecommendSaleSql.Sales(conditions) + @") s ON s.card_id = v.card_id
    WHERE 1 = 1" + where + @") t
WHERE 1 = 1" + RptVipRecommendSaleSql.MoneyBounds(conditions);
        }
    }

    /// <summary>会员推荐销售汇总: each recommending member with the sales of the period of the members they recommended.</summary>
    public partial class RptVipRecommendSaleSumAppService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            var where = new StringBuilder();
            if (RptVipRecommendSaleSql.Has(conditions, "referrer_id")) where.Append(" AND r.card_id LIKE @referrer_id");
            if (RptVipRecommendSaleSql.Has(conditions, "sale_man")) where.Append(" AND r.sale_id LIKE @sale_man");
            if (RptVipRecommendSaleSql.Has(conditions, "mobile")) where.Append(" AND r.mobile LIKE @mobile");
            return @"SELECT t.* FROM (
    SELECT r.card_type, r.card_id, r.card_no, r.vip_name, CAST(ISNULL(SUM(s.sale_money), 0) AS numeric(16,4)) AS sale_money,
           r.birthday, r.vip_add, r.vip_tel, r.mobile, r.vip_start_date AS vip_date,
           dbo.fn_get_oper_name(r.oper_id) AS oper_name, dbo.fn_get_branch_name(r.branch_no) AS branch_name,
           (SELECT TOP 1 m.sale_name FROM t_rm_saleman m WHERE m.sale_id = r.sale_id) AS sale_name
    FROM t_rm_vip_info r
         INNER JOIN t_rm_vip_info v ON v.referrer_id = r.card_id
         LEFT JOIN (" + RptVipRecommendSaleSql.Sales(conditions) + @") s ON s.card_id = v.card_id
    WHERE 1 = 1" + where + @"
    GROUP BY r.card_type, r.card_id, r.card_no, r.vip_name, r.birthday, r.vip_add, r.vip_tel, r.mobile, r.vip_start_date, r.oper_id, r.branch_no, r.sale_id) t
WHERE 1 = 1" + RptVipRecommendSaleSql.MoneyBounds(conditions);
        }
    }
}
