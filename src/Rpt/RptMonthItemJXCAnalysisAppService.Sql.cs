/*
 * Builds the SQL text of the monthly item stock-movement report as a fixed SELECT over
 * t_da_jxc_month with a {0} slot. A StringBuilder fills that slot with AND fragments, first from
 * the optional filters and then from the inherited GrantByBranch, GrantByClass and GrantByBrand
 * helpers. The text holds only parameter names such as @month, and their values are bound
 * separately, so a fragment added here needs a parameter of the same name.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptMonthItemJXCAnalysisAppService
    {
        /// <summary>
        /// One row per item and branch of the month (t_da_jxc_month, oper_date 'yyyy-MM'), with the
        /// columns of the monthly stock-movement report. Opening and closing stock count only for
        /// stocked items (item_stock '1'); profit_amt is the profit rate over POS and wholesale
        /// sales. Each filter is added under the same test GetParams uses for its parameter; the
        /// operator's branch and item rights follow.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner joins drop month rows whose item or branch is missing from the master
            // tables; the left joins keep rows that have no brand or branch supplier. When
            // item_stock is not '1', opening and closing stock are 0, so compute_settle_amt
            // becomes -(pi_amt - avg_cost_amt + mi_amt - mo_amt + oo_amt). For a stocked item with
            // settle 120, init 100, pi 50, avg_cost 40, mi 10, mo 5 and oo 3, it is 120 - 118 = 2.
            // For profit_amt, a profit of 30 plus kb_amt2 of 5 over sales of 150 + 50 gives 35 /
            // 200 = 0.175.
            const string sql = @"SELECT a.branch_no, a.item_no, b.item_subno, br.branch_clsno,
       (SELECT TOP 1 branch_clsname FROM t_bd_branch_area WHERE t_bd_branch_area.branch_clsno = br.branch_clsno) AS branch_clsname,
       br.branch_name, b.item_name, b.item_clsno,
       (SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = b.item_clsno) AS item_clsname,
       ISNULL(bb.supcust_no, b.main_supcust) AS main_supcust,
       dbo.fn_get_sup_name(ISNULL(bb.supcust_no, b.main_supcust), 'S') AS sup_name,
       b.item_stock, a.oper_date, a.cost_price,
       (CASE WHEN b.item_stock = '1' THEN ISNULL(a.init_qty, 0) ELSE 0 END) AS init_qty,
       (CASE WHEN b.item_stock = '1' THEN ISNULL(a.init_amt, 0) ELSE 0 END) AS init_amt,
       (CASE WHEN b.item_stock = '1' THEN ISNULL(a.init_amt2, 0) ELSE 0 END) AS init_amt2,
       a.pi_qty, a.pi_amt, a.so_qty, a.so_amt, a.mi_qty, a.mi_amt, a.mo_qty, a.mo_amt, a.oo_qty, a.oo_amt,
       a.pos_qty, a.pos_amt, a.pos_price, b.sale_price, b.item_size, b.unit_no,
       a.avg_cost_amt, ISNULL(a.avg_cost_amt / (1 + b.purchase_tax), 0) AS avg_cost_amt_notax,
       (ISNULL(a.avg_profit_amt, 0) + ISNULL(a.kb_amt2, 0)) AS avg_profit_amt,
       (CASE WHEN b.item_stock = '1' THEN a.settle_qty ELSE 0 END) AS settle_qty,
       (CASE WHEN b.item_stock = '1' THEN a.settle_amt ELSE 0 END) AS settle_amt,
       (CASE WHEN b.item_stock = '1' THEN a.settle_amt2 ELSE 0 END) AS settle_amt2,
       (CASE WHEN b.item_stock = '1' THEN a.settle_amt ELSE 0 END) / (1 + ISNULL(b.purchase_tax, 0)) AS nottax_amt,
       a.pi_amt / (1 + ISNULL(b.purchase_tax, 0)) AS pi_nottax_amt,
       a.cost_change_amt, a.cost_change_amt AS adj_amt,
       ISNULL(a.oo_cost_amt, 0) AS oo_cost_amt, ISNULL(a.mo_cost_amt, 0) AS mo_cost_amt,
       ISNULL(a.cost_price, 0) * ISNULL(a.mi_qty, 0) AS mi_cost_amt,
       ((CASE WHEN b.item_stock = '1' THEN a.init_amt ELSE 0 END) + a.pi_amt + a.mi_amt + a.cost_change_amt + ISNULL(a.oo_cost_amt, 0) - a.avg_cost_amt - ISNULL(a.mo_cost_amt, 0))
         - (CASE WHEN b.item_stock = '1' THEN a.settle_amt ELSE 0 END) AS diff_cost_amt,
       (CASE WHEN b.item_stock = '1' THEN a.settle_amt ELSE 0 END)
         - ((CASE WHEN b.item_stock = '1' THEN a.init_amt ELSE 0 END) + a.pi_amt - a.avg_cost_amt + a.mi_amt - a.mo_amt + a.oo_amt) AS compute_settle_amt,
       c.item_brand AS brand, c.item_brandname AS brandname,
       ISNULL(a.kb_amt2, 0) AS kb_sale_amt,
       CAST(CASE (a.pos_amt + a.so_amt) WHEN 0 THEN 0 ELSE (ISNULL(a.avg_profit_amt, 0) + ISNULL(a.kb_amt2, 0)) / (a.pos_amt + a.so_amt) END AS decimal(18,6)) AS profit_amt
FROM t_da_jxc_month a
     INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
     LEFT JOIN t_bd_item_brand c ON c.item_brand = b.item_brand
     INNER JOIN t_bd_branch_info br ON br.branch_no = a.branch_no
     LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no = a.item_no
WHERE 1=1 {0}";
            // WHERE 1=1 lets every fragment start with " AND" whether or not another came first.
            // The SQL text must hold no other braces unless they are doubled, or string.Format
            // throws.
            var where = new StringBuilder();
            // Without a month, every month in t_da_jxc_month is returned.
            if (DaysumReportFilter.Given(conditions, "month")) where.Append(" AND a.oper_date = @month");
            if (DaysumReportFilter.Given(conditions, "item_no")) where.Append(" AND a.item_no LIKE @item_no");
            // Filters on the same expression the SELECT shows as main_supcust, with the branch
            // supplier first and the item's supplier as fallback, so the filter and the column
            // agree.
            if (DaysumReportFilter.Given(conditions, "sup_no")) where.Append(" AND ISNULL(bb.supcust_no, b.main_supcust) LIKE @sup_no");
            if (DaysumReportFilter.Given(conditions, "item_clsno")) where.Append(" AND b.item_clsno LIKE @item_clsno");
            // ISNULL turns a branch with no area into '', so that branch can still match a pattern
            // that matches empty text instead of being dropped as NULL.
            if (DaysumReportFilter.Given(conditions, "branch_area")) where.Append(" AND ISNULL(br.branch_clsno, '') LIKE @branch_area");
            if (DaysumReportFilter.Given(conditions, "item_brand")) where.Append(" AND ISNULL(b.item_brand, '') LIKE @item_brand");
            // Only the value "1" narrows the result to stocked items; any other value adds
            // nothing, so both stocked and unstocked items come back.
            if (DaysumReportFilter.Given(conditions, "item_stock") && conditions["item_stock"].ToObject<string>().Trim() == "1") where.Append(" AND b.item_stock = @item_stock");
            where.Append(GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            return string.Format(sql, where);
        }
    }
}
