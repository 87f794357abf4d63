/*
 * Builds the query text for the brand and class sales share boards. Each GetSqlString joins the
 * operator's branch, class and brand rights into one fragment. It then hands Create the group
 * columns, the matching GROUP BY expression and that fragment. Create sums the daily rows, then
 * appends the filters, the rights and the grouping in that order. The aliases a (t_da_jxc_daysum)
 * and b (t_bd_item_info) are fixed inside Create, so the rights and the group columns must use
 * them.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The query of the home-page sales share boards: the net sales (POS and wholesale less
    /// returns, t_da_jxc_daysum) of the period per group, and each group's share of the total
    /// (rate, 0 without sales). The filters are added when their parameter is (the same tests as
    /// GetParams), then the operator's rights.
    /// </summary>
    internal static class ChartSaleRateAmtAnalysisSql
    {
        public static string Create(string groupColumns, string groupBy, Dictionary<string, JToken> conditions, string grants)
        {
            var sql = new StringBuilder();
            // SUM(SUM(...)) OVER () runs after grouping and adds up every group's net sales, so
            // each rate is its group over the grand total: groups of 300 and 100 give 0.75 and
            // 0.25. NULLIF turns a zero total into NULL, so the division yields NULL instead of
            // failing, and ISNULL then reports 0.
            sql.AppendFormat(@"SELECT {0},
       SUM(ISNULL(a.so_amt, 0) + ISNULL(a.pos_amt, 0) - ISNULL(a.pos_ret_amt, 0)) AS so_amt,
       ISNULL(SUM(ISNULL(a.so_amt, 0) + ISNULL(a.pos_amt, 0) - ISNULL(a.pos_ret_amt, 0))
              / NULLIF(SUM(SUM(ISNULL(a.so_amt, 0) + ISNULL(a.pos_amt, 0) - ISNULL(a.pos_ret_amt, 0))) OVER (), 0), 0) AS rate
FROM t_da_jxc_daysum a
     INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
WHERE a.oper_date BETWEEN CONVERT(varchar(10), @beginDate, 120) AND CONVERT(varchar(10), @endDate, 120)", groupColumns);
            if (DaysumReportFilter.Given(conditions, "branch_no")) sql.Append(" AND a.branch_no LIKE @branch_no");
            if (DaysumReportFilter.Given(conditions, "item_brand")) sql.Append(" AND b.item_brand LIKE @item_brand");
            if (DaysumReportFilter.Given(conditions, "item_clsno")) sql.Append(" AND b.item_clsno LIKE @item_clsno");
            // The rights text goes into the WHERE unchanged, after the filters and before GROUP
            // BY, so it must be empty or start with its own AND.
            sql.Append(grants);
            // groupBy must repeat the non-aggregate expression of groupColumns, and the name
            // subqueries there read only that grouped expression.
            sql.Append(" GROUP BY ").Append(groupBy);
            return sql.ToString();
        }
    }

    public partial class ChartSaleBrandRateAmtAnalysisAppService
    {
        /// <summary>Sales and share per brand.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string grants = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return ChartSaleRateAmtAnalysisSql.Create(
                "b.item_brand, (SELECT TOP 1 item_brandname FROM t_bd_item_brand WHERE t_bd_item_brand.item_brand = b.item_brand) AS item_brandname",
                "b.item_brand", conditions, grants);
        }
    }

    public partial class ChartSaleClsRateAmtAnalysisAppService
    {
        /// <summary>Sales and share per top-level item class (the first two characters of the class).</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string grants = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByClass("b", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Grouping by the first two characters folds all subclasses into their top class, so
            // 0101 and 0102 both count under 01. The name lookup uses the same two characters.
            return ChartSaleRateAmtAnalysisSql.Create(
                "LEFT(b.item_clsno, 2) AS item_clsno, (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = LEFT(b.item_clsno, 2)) AS item_clsname",
                "LEFT(b.item_clsno, 2)", conditions, grants);
        }
    }
}
