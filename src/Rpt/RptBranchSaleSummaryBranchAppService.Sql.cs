using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptBranchSaleSummaryBranchAppService
    {
        /// <summary>
        /// The sales of each item at each branch of #branch (the branches GetBranchSqlString picks
        /// by area and rights) over the period, grouped by branch (GetGroupByFields): quantity and
        /// amount of POS and wholesale sales less returns, cost (with and without purchase tax)
        /// and profit. Items without any movement are left out. Each filter is added under the
        /// test GetParams uses for its parameter; the operator's item rights follow.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            const string sql = @"SELECT * FROM (
SELECT A.branch_no, T.branch_name, A.item_no, B.item_name,
       ISNULL(SUM(ISNULL(A.so_qty, 0) + ISNULL(A.pos_qty, 0) - ISNULL(A.pos_ret_qty, 0) + ISNULL(A.pos_send_qty, 0)), 0) AS so_qty,
       ISNULL(SUM(ISNULL(A.so_amt, 0) + A.pos_amt - A.pos_ret_amt), 0) AS so_amt,
       ISNULL(SUM(A.avg_cost_amt), 0) AS avg_cost_amt,
       ISNULL(SUM(ISNULL(A.avg_cost_amt, 0) / (1 + B.purchase_tax)), 0) AS avg_cost_amt_notax,
       ISNULL(SUM(A.avg_profit_amt), 0) AS avg_profit_amt
FROM t_da_jxc_daysum A
     INNER JOIN #branch T ON A.branch_no = T.branch_no
     INNER JOIN t_bd_item_info B ON A.item_no = B.item_no
WHERE A.oper_date BETWEEN CONVERT(varchar(10), @beginDate, 120) AND CONVERT(varchar(10), @endDate, 120) {0}
GROUP BY A.branch_no, T.branch_name, A.item_no, B.item_name) AA
WHERE so_qty <> 0 OR so_amt <> 0 OR avg_cost_amt <> 0 OR avg_profit_amt <> 0";
            var where = new StringBuilder();
            if (DaysumReportFilter.Given(conditions, "branch_no")) where.Append(" AND A.branch_no LIKE @branch_no");
            if (DaysumReportFilter.Given(conditions, "item_brand")) where.Append(" AND B.item_brand LIKE @item_brand");
            if (DaysumReportFilter.Given(conditions, "sup_no")) where.Append(" AND ISNULL(A.main_sup, B.main_supcust) LIKE @sup_no");
            if (DaysumReportFilter.Given(conditions, "item_clsno")) where.Append(" AND B.item_clsno LIKE @item_clsno");
            where.Append(GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            return string.Format(sql, where);
        }
    }
}
