/*
 * Builds the query text for a report grouped by supplier and day: a fixed SELECT over
 * t_da_jxc_daysum with a {0} slot, which GetSqlString fills with optional LIKE filters and then
 * the branch, class and brand rights clauses, in that order. Only text is produced here; the @
 * parameters are bound by the caller.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSupplierSaleRankingDaySumAppService
    {
        /// <summary>
        /// The supplier ranking by day: as the supplier ranking (RptSupplierSaleRankingSum), one
        /// row per supplier (main_sup of t_da_jxc_daysum) and day. sale_qty is so_qty + pos_qty -
        /// pos_ret_qty + pos_send_qty, profit includes the card rebate kb_amt2 and avg_rate is
        /// profit over sales (0 without sales). Days without any sale are left out. Each filter is
        /// added under the test GetParams uses for its parameter; the operator's rights follow.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Dates are cut to yyyy-mm-dd text (styles 120 and 20 give the same first ten
            // characters), so grouping is per calendar day and BETWEEN compares strings, which
            // needs @beginDate and @endDate in that same form. For avg_rate, sales 200 with
            // avg_profit_amt 30 and kb_amt2 10 gives (30 + 10) / 200 = 0.2. The inner join drops
            // rows whose main_sup has no supplier record flagged 'S'.
            const string sql = @"SELECT D.supcust_no, D.sup_name, CONVERT(varchar(10), A.oper_date, 120) AS oper_date,
       (SELECT code_name FROM t_bd_base_code WHERE type_no = 'SW' AND code_id = D.sale_way) AS sale_wayname,
       ISNULL(SUM(ISNULL(A.so_qty, 0) + ISNULL(A.pos_qty, 0) - ISNULL(A.pos_ret_qty, 0) + ISNULL(A.pos_send_qty, 0)), 0) AS sale_qty,
       ISNULL(SUM(ISNULL(A.so_amt, 0) + ISNULL(A.pos_amt, 0) - ISNULL(A.pos_ret_amt, 0)), 0) AS sale_amt,
       ISNULL(SUM(A.avg_cost_amt), 0) AS avg_cost_amt,
       (SUM(ISNULL(A.avg_profit_amt, 0)) + SUM(ISNULL(A.kb_amt2, 0))) AS avg_profitamt,
       CASE WHEN ISNULL(SUM(ISNULL(A.so_amt, 0) + ISNULL(A.pos_amt, 0) - ISNULL(A.pos_ret_amt, 0)), 0) = 0 THEN 0
            ELSE (SUM(ISNULL(A.avg_profit_amt, 0)) + SUM(ISNULL(A.kb_amt2, 0))) / SUM(ISNULL(A.so_amt, 0) + ISNULL(A.pos_amt, 0) - ISNULL(A.pos_ret_amt, 0)) END AS avg_rate,
       SUM(ISNULL(A.kb_amt2, 0)) AS kb_sale_amt
FROM t_da_jxc_daysum A
     LEFT JOIN t_bd_item_info B ON A.item_no = B.item_no
     INNER JOIN t_bd_supcust_info D ON A.main_sup = D.supcust_no AND D.supcust_flag = 'S'
     LEFT JOIN t_bd_branch_info C ON LEFT(A.branch_no, 4) = C.branch_no
WHERE (CONVERT(varchar(10), A.oper_date, 20) BETWEEN @beginDate AND @endDate) {0}
  AND (ISNULL(A.pos_qty, 0) <> 0 OR ISNULL(A.so_amt, 0) <> 0 OR ISNULL(A.pos_amt, 0) <> 0 OR ISNULL(A.pos_ret_qty, 0) <> 0 OR ISNULL(A.so_qty, 0) <> 0 OR ISNULL(A.pos_send_qty, 0) <> 0)
GROUP BY D.supcust_no, D.sup_name, D.sale_way, CONVERT(varchar(10), A.oper_date, 120)";
            // Each appended clause starts with AND because it lands right after the date test;
            // with no filters and no rights text the slot stays empty.
            var where = new StringBuilder();
            if (DaysumReportFilter.Given(conditions, "branch_no")) where.Append(" AND A.branch_no LIKE @branch_no");
            if (DaysumReportFilter.Given(conditions, "item_clsno")) where.Append(" AND B.item_clsno LIKE @item_clsno");
            if (DaysumReportFilter.Given(conditions, "item_brand")) where.Append(" AND B.item_brand LIKE @item_brand");
            // The area filter matches the branch record joined on the first four characters of
            // A.branch_no, not on the full branch code.
            if (DaysumReportFilter.Given(conditions, "branch_area")) where.Append(" AND C.branch_clsno LIKE @branch_area");
            if (DaysumReportFilter.Given(conditions, "main_supcust")) where.Append(" AND D.supcust_no LIKE @main_supcust");
            where.Append(GrantByBranch("A", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            // string.Format replaces {0}; any other brace added to the SQL would have to be
            // doubled, or the call throws FormatException.
            return string.Format(sql, where);
        }
    }
}
