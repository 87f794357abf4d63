/*
 * Builds the SQL of the promotion summary. A WHERE clause gets one clause for each filter the
 * caller filled in, then the branch limit, and is spliced into a grouped query over t_rm_saleflow
 * joined to the item and the plan master. HasCondition decides which filters count as filled in.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// The query of the promotion summary: the sale flow rows made under a promotion plan
    /// (plan_no set), per branch, plan and item. Returns (sell_way B) count off, gifts (sell_way C)
    /// count as quantity and as send_amt at their sale price, not as sales. The filters are the
    /// ones GetParams supplies; the branches are those the operator may query.
    /// </summary>
    public partial class RptPromotionSumQuerySummaryAppService
    {
        /// <summary>
        /// Each appended clause names a parameter after its condition key, so every key that adds a
        /// clause must also be bound under that name when the query runs.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Starting with a clause that is always present lets every later filter begin with
            // AND; a NULL plan_no counts as no plan.
            var where = new StringBuilder(" WHERE ISNULL(a.plan_no, '') <> ''");
            if (HasCondition(conditions, "beginDate")) where.Append(" AND a.oper_date >= @beginDate");
            if (HasCondition(conditions, "endDate")) where.Append(" AND a.oper_date <= @endDate");
            // LIKE makes a value without wildcards an exact match, and a value with them a
            // pattern.
            if (HasCondition(conditions, "branch_no")) where.Append(" AND a.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "plan_no")) where.Append(" AND a.plan_no LIKE @plan_no");
            if (HasCondition(conditions, "supcust_no")) where.Append(" AND b.main_supcust LIKE @supcust_no");
            if (HasCondition(conditions, "item_no")) where.Append(" AND a.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND b.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND b.item_brand LIKE @item_brand");
            if (HasCondition(conditions, "item_subno")) where.Append(" AND b.item_subno LIKE @item_subno");
            // m comes from a LEFT JOIN, so this filter also drops sales whose plan has no master
            // row.
            if (HasCondition(conditions, "rule_no")) where.Append(" AND m.rule_no LIKE @rule_no");
            // The branch limit is skipped for operator 1001 and for a non-area login at branch
            // 0000.
            if (currentOperId != "1001" && (currentBranchNo != "0000" || isAreaLogin))
            {
                // An empty grant list appends 1=2, so the query returns no rows; otherwise only
                // the first four characters of branch_no are compared.
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                where.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND LEFT(a.branch_no, 4) IN (" + grantBranch + ")");
            }
            // plan_name and rule_no are not grouped, so MAX takes them from the single master row.
            // For example, 2 sold at 10, 1 returned (B) and 1 gift (C) at 10 give sale_qnty 2,
            // sale_money 10 and send_amt 10.
            return @"SELECT a.branch_no, a.plan_no, MAX(m.plan_name) AS plan_name, MAX(m.rule_no) AS rule_no,
                        a.item_no, b.item_name, b.item_subno, b.item_clsno,
                        item_clsname = (SELECT c.item_clsname FROM t_bd_item_cls c WHERE c.item_clsno = b.item_clsno),
                        b.item_brand,
                        item_brandname = (SELECT d.item_brandname FROM t_bd_item_brand d WHERE d.item_brand = b.item_brand),
                        b.main_supcust AS supcust_no, b.sale_price,
                        SUM(CASE a.sell_way WHEN 'B' THEN -ISNULL(a.sale_qnty, 0) ELSE ISNULL(a.sale_qnty, 0) END) AS sale_qnty,
                        SUM(CASE a.sell_way WHEN 'B' THEN -ISNULL(a.sale_money, 0) WHEN 'C' THEN 0 ELSE ISNULL(a.sale_money, 0) END) AS sale_money,
                        SUM(CASE a.sell_way WHEN 'B' THEN -ISNULL(a.pre_amt, 0) ELSE ISNULL(a.pre_amt, 0) END) AS pre_amt,
                        SUM(CASE a.sell_way WHEN 'C' THEN ISNULL(a.sale_qnty, 0) * ISNULL(a.sale_price, 0) ELSE 0 END) AS send_amt
                    FROM t_rm_saleflow a
                        INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
                        LEFT JOIN t_rm_plan_master m ON m.plan_no = a.plan_no"
                + where + @"
                    GROUP BY a.branch_no, a.plan_no, a.item_no, b.item_name, b.item_subno, b.item_clsno, b.item_brand, b.main_supcust, b.sale_price";
        }

        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            // A key whose value is blank or only spaces counts as absent and adds no clause.
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
