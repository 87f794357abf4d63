/*
 * Builds the slow-selling item query in one of two shapes: per item, or per branch and item.
 * Create starts from the item keys of t_pc_branch_price. It left-joins the stock, the period's
 * sales and the all-time last sale and distribution days, each grouped to the same key. It then
 * filters the result by sales, receipt age, item age and the given conditions. The two services
 * differ only in the shape they ask for and the rights they pass, and the branch right can apply
 * only when rows carry a branch.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The query of the slow-selling item reports. The items (per branch, with byBranch, from the
    /// branch item lists t_pc_branch_price) that sold at most @an_qty (0 when not given) between
    /// @as_bdate and @as_edate, with their stock (t_im_branch_stock: quantity, amount at the
    /// purchase price, average cost), their sales of the period (t_da_jxc_daysum: POS, given and
    /// wholesale less returns, profit) and the last days of a sale, a purchase receipt and a
    /// distribution receipt. @as_ifilter '1' keeps only the items last received (purchase or
    /// distribution) before @as_iedate, so that the Day condition leaves out what came in
    /// recently; @as_nfilter '1' leaves out the new items: created within @day_new days when
    /// that is given, else within the period. The other filters are added when their parameter
    /// is (the same tests as GetParams).
    /// </summary>
    internal static class RptBadsaleItemSql
    {
        public static string Create(Dictionary<string, JToken> conditions, bool byBranch, string grants)
        {
            string key = byBranch ? "x.branch_no, x.item_no" : "x.item_no";
            // Stock and daily rows are grouped by the first four characters of branch_no, so codes
            // that share them are summed together. They join only where x.branch_no equals that
            // four-character code.
            string stockKey = byBranch ? "LEFT(branch_no, 4) AS branch_no, item_no" : "item_no";
            string stockGroup = byBranch ? "LEFT(branch_no, 4), item_no" : "item_no";
            // A template whose {0} takes the subquery alias; in the item shape, string.Format(on,
            // "s") yields ON s.item_no = x.item_no.
            string on = byBranch ? "ON {0}.branch_no = x.branch_no AND {0}.item_no = x.item_no" : "ON {0}.item_no = x.item_no";
            var sql = new StringBuilder();
            sql.Append("SELECT ");
            // The branch columns lead only in the branch shape, matching RptBadsaleItemDTO, which
            // adds branch_no and branch_name to the no-branch columns.
            if (byBranch) sql.Append("x.branch_no, br.branch_name, ");
            sql.Append(@"x.item_no, i.item_name, i.item_subno, i.item_clsno,
       (SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname,
       (SELECT TOP 1 item_brandname FROM t_bd_item_brand WHERE t_bd_item_brand.item_brand = i.item_brand) AS brand_name,
       i.item_sup_flag AS sup_flag, i.build_date,
       (SELECT code_name FROM t_bd_base_code WHERE type_no = 'S1' AND code_id = i.pro_code1) AS pro_code1,
       (SELECT code_name FROM t_bd_base_code WHERE type_no = 'S2' AND code_id = i.pro_code2) AS pro_code2,
       (SELECT code_name FROM t_bd_base_code WHERE type_no = 'S3' AND code_id = i.pro_code3) AS pro_code3,
       (SELECT code_name FROM t_bd_base_code WHERE type_no = 'S4' AND code_id = i.pro_code4) AS pro_code4,
       (SELECT code_name FROM t_bd_base_code WHERE type_no = 'S5' AND code_id = i.pro_code5) AS pro_code5,
       (SELECT code_name FROM t_bd_base_code WHERE type_no = 'S6' AND code_id = i.pro_code6) AS pro_code6,
       i.main_supcust AS supcust_no, dbo.fn_get_sup_name(i.main_supcust, 'S') AS main_sup,
       i.price, i.sale_price, s.avg_cost,
       ISNULL(s.stock_qty, 0) AS stock_qty, ISNULL(s.stock_qty, 0) * i.price AS stock_price,
       ISNULL(d.sale_qty, 0) AS sale_qty, ISNULL(d.sale_amt, 0) AS sale_amt, ISNULL(d.profit_amt, 0) AS profit_amt,
       l.last_saledate, l.last_dmdate, CONVERT(varchar(10), x.last_pmdate, 120) AS last_pmdate
FROM (SELECT ").Append(byBranch ? "branch_no, item_no, MAX(last_pmdate) AS last_pmdate FROM t_pc_branch_price GROUP BY branch_no, item_no"
                                 : "item_no, MAX(last_pmdate) AS last_pmdate FROM t_pc_branch_price GROUP BY item_no").Append(@") x
     INNER JOIN t_bd_item_info i ON i.item_no = x.item_no
");
            // This is an inner join, so a price-list branch missing from t_bd_branch_info drops
            // its rows.
            if (byBranch) sql.Append("     INNER JOIN t_bd_branch_info br ON br.branch_no = x.branch_no\n");
            sql.AppendFormat("     LEFT JOIN (SELECT {0}, SUM(stock_qty) AS stock_qty, MAX(avg_cost) AS avg_cost FROM t_im_branch_stock GROUP BY {1}) s {2}\n",
                stockKey, stockGroup, string.Format(on, "s"));
            // Of the three left joins, only this one is limited to the period. Its quantity also
            // counts given quantities (pos_send_qty) and wholesale.
            sql.AppendFormat(@"     LEFT JOIN (SELECT {0},
                       SUM(ISNULL(pos_qty, 0) - ISNULL(pos_ret_qty, 0) + ISNULL(pos_send_qty, 0) + ISNULL(so_qty, 0)) AS sale_qty,
                       SUM(ISNULL(pos_amt, 0) - ISNULL(pos_ret_amt, 0) + ISNULL(so_amt, 0)) AS sale_amt,
                       SUM(ISNULL(avg_profit_amt, 0)) AS profit_amt
                FROM t_da_jxc_daysum WHERE oper_date BETWEEN CONVERT(varchar(10), @as_bdate, 120) AND CONVERT(varchar(10), @as_edate, 120)
                GROUP BY {1}) d {2}
", stockKey, stockGroup, string.Format(on, "d"));
            // There is no date limit here, so the last sale and distribution days can lie before
            // the period. A day counts as a sale on any non-zero POS or wholesale quantity.
            sql.AppendFormat(@"     LEFT JOIN (SELECT {0},
                       MAX(CASE WHEN ISNULL(pos_qty, 0) <> 0 OR ISNULL(so_qty, 0) <> 0 THEN oper_date END) AS last_saledate,
                       MAX(CASE WHEN ISNULL(di_qty, 0) > 0 THEN oper_date END) AS last_dmdate
                FROM t_da_jxc_daysum GROUP BY {1}) l {2}
", stockKey, stockGroup, string.Format(on, "l"));
            // Items with no daily rows in the period have a NULL d and count as 0 sold. With
            // @an_qty 2, an item selling 3 is dropped and one selling 0 is kept.
            sql.Append("WHERE ISNULL(d.sale_qty, 0) <= ISNULL(@an_qty, 0)");
            // The purchase day is compared as yyyy-mm-dd text. An item with no purchase day gets
            // '' there, which sorts before every date, so it passes this test.
            sql.Append(" AND (@as_ifilter <> '1' OR (ISNULL(CONVERT(varchar(10), x.last_pmdate, 120), '') < @as_iedate AND ISNULL(l.last_dmdate, '') < @as_iedate))");
            // @day_new counts only when nOnly is '1'. A missing build date is taken as 1900-01-01,
            // so such an item is never treated as new.
            sql.Append(Given(conditions, "day_new") && Text(conditions, "nOnly") == "1"
                ? " AND (@as_nfilter <> '1' OR ISNULL(i.build_date, '19000101') < DATEADD(day, -@day_new, GETDATE()))"
                : " AND (@as_nfilter <> '1' OR ISNULL(i.build_date, '19000101') < @as_bdate)");
            // These filters use the @as_ parameters, except the supplier, which must match
            // exactly.
            if (Given(conditions, "item_brand")) sql.Append(" AND i.item_brand LIKE @as_item_brand");
            if (Given(conditions, "item_clsno")) sql.Append(" AND i.item_clsno LIKE @as_item_clsno");
            if (Given(conditions, "item_no")) sql.Append(" AND i.item_no LIKE @as_item_no");
            if (Given(conditions, "item_subno")) sql.Append(" AND i.item_subno LIKE @as_item_subno");
            if (Given(conditions, "supcust_no")) sql.Append(" AND i.main_supcust = @supcust_no");
            // The branch filters need x.branch_no and br, which only the branch shape has.
            if (byBranch && Given(conditions, "branch_no")) sql.Append(" AND x.branch_no LIKE @branch_no");
            if (byBranch && Given(conditions, "branch_area")) sql.Append(" AND br.branch_clsno LIKE @branch_area");
            sql.Append(grants);
            return sql.ToString();
        }

        /// <summary>
        /// True only for a key that is present, with a non-null token whose text is not blank after
        /// trimming.
        /// </summary>
        private static bool Given(Dictionary<string, JToken> conditions, string key)
        {
            return DaysumReportFilter.Given(conditions, key);
        }

        private static string Text(Dictionary<string, JToken> conditions, string key)
        {
            // Returns the trimmed text, or null when the key is not given, and null never equals
            // "1".
            return Given(conditions, key) ? conditions[key].ToObject<string>().Trim() : null;
        }
    }

    public partial class RptBadsaleItemNoBranchAppService
    {
        /// <summary>The slow-selling items over all branches (RptBadsaleItemSql).</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // There is no branch right here, since x has no branch_no in the item shape.
            string grants = GrantByClass("i", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("i", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return RptBadsaleItemSql.Create(conditions, false, grants);
        }
    }

    public partial class RptBadsaleItemContainDiDoAppService
    {
        /// <summary>The slow-selling items per branch (RptBadsaleItemSql), within the operator's branches.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The branch right is tied to alias x, the price-list keys, so it limits which branch
            // rows are listed.
            string grants = GrantByBranch("x", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByClass("i", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("i", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return RptBadsaleItemSql.Create(conditions, true, grants);
        }
    }
}
