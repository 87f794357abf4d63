/*
 * Builds the SQL text of a report that groups approved PI and RO lines by day and effective tax
 * rate. The WHERE clause starts with the fixed sheet filters and gains one parameterised clause
 * for each condition that HasCondition finds non-blank. Operators other than 1001 are limited to
 * their granted branches, and in the summed columns PI lines count as +1 and RO lines as -1.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// The query of the daily purchase report: the approved purchase (PI) and return (RO) sheets
    /// per work day and tax rate, returns counted off, with the same columns as the purchase
    /// reports by class (a line without its own tax takes the item's purchase tax). The filters
    /// are the ones GetParams supplies; the branches are those the operator may query.
    /// </summary>
    public partial class RptPurchaseDayQueryItemAppService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The sheet_type clause below can narrow this to one of the two types; its value is
            // bound as given, so any other value matches no rows.
            var where = new StringBuilder(" WHERE (c.trans_no = 'PI' OR c.trans_no = 'RO') AND c.approve_flag = '1'");
            if (HasCondition(conditions, "beginDate")) where.Append(" AND c.work_date >= @beginDate");
            if (HasCondition(conditions, "endDate")) where.Append(" AND c.work_date <= @endDate");
            if (HasCondition(conditions, "branch_no")) where.Append(" AND c.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "item_no")) where.Append(" AND b.item_no LIKE @item_no");
            if (HasCondition(conditions, "order_man")) where.Append(" AND c.order_man LIKE @order_man");
            if (HasCondition(conditions, "sheet_type")) where.Append(" AND c.trans_no = @sheet_type");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND i.item_brand LIKE @item_brand");
            if (HasCondition(conditions, "supcust_no")) where.Append(" AND c.supcust_no LIKE @supcust_no");
            if (HasCondition(conditions, "branch_area")) where.Append(" AND LEFT(c.branch_no, 4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno LIKE @branch_area)");
            // For operators other than 1001, the first four characters of the sheet's branch must
            // be in the granted list. An empty grant adds 1=2, so nothing is returned rather than
            // everything.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                where.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND LEFT(c.branch_no, 4) IN (" + grantBranch + ")");
            }
            // A line whose tax is null or 0 takes the item's purchase_tax, e.g. 0.13. An amount of
            // 113 then splits into 113*0.13/1.13 = 13 tax (sub_amt_tax) and 113/1.13 = 100 net
            // (sub_amt_notax).
            const string tax = "(CASE WHEN ISNULL(b.tax, 0) <= 0 THEN i.purchase_tax ELSE b.tax END)";
            // Turns RO lines negative so the sums net returns off purchases: a PI amount of 100
            // and an RO amount of 30 give a sub_amt of 70.
            const string sign = "(CASE c.trans_no WHEN 'PI' THEN 1 ELSE -1 END)";
            // The tax expression is used in both the SELECT and the GROUP BY, so changing one
            // without the other breaks the grouping.
            return @"SELECT CONVERT(varchar(10), c.work_date, 120) AS work_date, " + tax + @" AS tax,
                        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty,
                        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty ELSE 0 END) * -1 AS return_qty,
                        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty * b.valid_price ELSE 0 END) AS pi_amt,
                        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty * b.valid_price ELSE 0 END) * -1 AS return_amt,
                        SUM(" + sign + @" * ISNULL(b.send_qty, 0)) AS give_qty,
                        SUM(" + sign + " * b.real_qty * b.valid_price * " + tax + " / (1 + " + tax + @")) AS sub_amt_tax,
                        SUM(" + sign + " * b.real_qty * b.valid_price / (1 + " + tax + @")) AS sub_amt_notax,
                        SUM(" + sign + @" * b.real_qty * (b.sale_price - b.valid_price)) AS plus_amt,
                        SUM(" + sign + @" * (ISNULL(b.real_qty, 0) + ISNULL(b.send_qty, 0))) AS sub_qty,
                        SUM(" + sign + @" * b.real_qty * b.valid_price) AS sub_amt,
                        SUM(" + sign + @" * b.real_qty * b.sale_price) AS sale_amt
                    FROM t_pm_sheet_master c
                        INNER JOIN t_pm_sheet_detail b ON b.sheet_no = c.sheet_no
                        LEFT JOIN t_bd_item_info i ON i.item_no = b.item_no" + where + @"
                    GROUP BY CONVERT(varchar(10), c.work_date, 120), " + tax;
        }

        /// <summary>
        /// A key whose value is blank or only spaces counts as absent, so its clause is not added.
        /// </summary>
        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
