using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptNewItemAnalysisAppService
    {
        /// <summary>
        /// The sales of the new items per branch and item over the period: an item is new when it
        /// was created (build_date, added_time) within the period, or with the condition day,
        /// within that many days before the period's end. added_days counts the days from its
        /// creation to the period's end. Sales come from t_da_jxc_daysum: sale_num is POS, given
        /// and wholesale quantity less returns, sale_amt the matching amount, profit_amt the
        /// profit, profit_rate profit over sales (0 without sales). Each filter is added under the
        /// test GetParams uses for its parameter; the operator's rights follow.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            const string sql = @"SELECT A.branch_no, C.branch_name, A.item_no, B.item_name, B.item_clsno,
       (SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = B.item_clsno) AS item_clsname,
       B.item_brand, (SELECT TOP 1 item_brandname FROM t_bd_item_brand WHERE t_bd_item_brand.item_brand = B.item_brand) AS item_brandname,
       B.main_supcust AS supcust_no, dbo.fn_get_sup_name(B.main_supcust, 'S') AS supcust_name,
       B.build_date AS added_time, DATEDIFF(day, B.build_date, @endDate) AS added_days,
       SUM(ISNULL(A.pos_qty, 0) - ISNULL(A.pos_ret_qty, 0) + ISNULL(A.pos_send_qty, 0) + ISNULL(A.so_qty, 0)) AS sale_num,
       SUM(ISNULL(A.pos_amt, 0) - ISNULL(A.pos_ret_amt, 0) + ISNULL(A.so_amt, 0)) AS sale_amt,
       SUM(ISNULL(A.avg_profit_amt, 0)) AS profit_amt,
       CASE SUM(ISNULL(A.pos_amt, 0) - ISNULL(A.pos_ret_amt, 0) + ISNULL(A.so_amt, 0)) WHEN 0 THEN 0
            ELSE SUM(ISNULL(A.avg_profit_amt, 0)) / SUM(ISNULL(A.pos_amt, 0) - ISNULL(A.pos_ret_amt, 0) + ISNULL(A.so_amt, 0)) END AS profit_rate
FROM t_da_jxc_daysum A
     INNER JOIN t_bd_item_info B ON A.item_no = B.item_no
     INNER JOIN t_bd_branch_info C ON A.branch_no = C.branch_no
WHERE A.oper_date BETWEEN CONVERT(varchar(10), @beginDate, 120) AND CONVERT(varchar(10), @endDate, 120) {0}
GROUP BY A.branch_no, C.branch_name, A.item_no, B.item_name, B.item_clsno, B.item_brand, B.main_supcust, B.build_date";
            var where = new StringBuilder();
            where.Append(DaysumReportFilter.Given(conditions, "day")
                ? " AND B.build_date >= DATEADD(day, -@day, @endDate)"
                : " AND B.build_date BETWEEN @beginDate AND @endDate");
            if (DaysumReportFilter.Given(conditions, "branch_no")) where.Append(" AND A.branch_no LIKE @branch_no");
            if (DaysumReportFilter.Given(conditions, "item_brand")) where.Append(" AND B.item_brand LIKE @item_brand");
            if (DaysumReportFilter.Given(conditions, "sup_no")) where.Append(" AND B.main_supcust LIKE @sup_no");
            if (DaysumReportFilter.Given(conditions, "item_clsno")) where.Append(" AND B.item_clsno LIKE @item_clsno");
            if (DaysumReportFilter.Given(conditions, "branch_area")) where.Append(" AND C.branch_clsno LIKE @branch_area");
            where.Append(GrantByBranch("A", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByClass("B", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            where.Append(GrantByBrand("B", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
            return string.Format(sql, where);
        }
    }
}
