using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The queries of the dashboard charts by hour and by month. The hour charts list the slots
    /// 1 to 24 (a sale at 00:xx is in slot 1, as the today chart counts them) with the POS sales
    /// (sell_way A, B, C of t_rm_saleflow) of the period, the branches filtered by the code
    /// given (@branch_no) and the operator's branch rights; an hour without sales gives 0.
    /// </summary>
    internal static class ChartPeriodAnalysisSql
    {
        private const string Hours = "(SELECT 1 AS aHour UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6"
            + " UNION ALL SELECT 7 UNION ALL SELECT 8 UNION ALL SELECT 9 UNION ALL SELECT 10 UNION ALL SELECT 11 UNION ALL SELECT 12"
            + " UNION ALL SELECT 13 UNION ALL SELECT 14 UNION ALL SELECT 15 UNION ALL SELECT 16 UNION ALL SELECT 17 UNION ALL SELECT 18"
            + " UNION ALL SELECT 19 UNION ALL SELECT 20 UNION ALL SELECT 21 UNION ALL SELECT 22 UNION ALL SELECT 23 UNION ALL SELECT 24) tt";

        /// <summary>Per hour slot: value is the expression over the slot's sale lines (t_rm_saleflow a).</summary>
        public static string ByHour(string value, Dictionary<string, JToken> conditions, string grants)
        {
            var sql = new StringBuilder();
            sql.AppendFormat(@"SELECT tt.aHour AS hourTime, ISNULL(t1.value, 0) AS orderNum FROM {0}
LEFT JOIN (SELECT DATEPART(hh, a.oper_date) + 1 AS aHour, {1} AS value
           FROM t_rm_saleflow a
           WHERE a.sell_way IN ('A', 'B', 'C') AND a.oper_date BETWEEN @beginDate AND @endDate", Hours, value);
            if (DaysumReportFilter.Given(conditions, "branch_no")) sql.Append(" AND a.branch_no LIKE @branch_no");
            sql.Append(grants);
            sql.Append(" GROUP BY DATEPART(hh, a.oper_date)) t1 ON t1.aHour = tt.aHour");
            return sql.ToString();
        }
    }

    public partial class ChartConsumPeriodAmtAnalysisAppService
    {
        /// <summary>The sales amount of each hour slot over the period.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return ChartPeriodAnalysisSql.ByHour("SUM(a.sale_money)", conditions, GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
        }
    }

    public partial class ChartConsumPeriodAnalysisAppService
    {
        /// <summary>The number of sales (receipts, flow_no) of each hour slot over the period.</summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return ChartPeriodAnalysisSql.ByHour("COUNT(DISTINCT a.flow_no)", conditions, GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo));
        }
    }

    public partial class ChartCouponAnalysisAppService
    {
        /// <summary>
        /// Per month 1 to 12: the coupons (t_rm_gift_certificate) issued in the period by their
        /// issue date (oper_date), and those taken back in payment (status '3') by their payment
        /// date, of the branches the operator may see (issuing, resp. paying branch).
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sendGrants = GrantByBranch("g", "send_branch", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string payGrants = GrantByBranch("g", "pay_branch", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sendBranch = DaysumReportFilter.Given(conditions, "branch_no") ? " AND g.send_branch LIKE @branch_no" : string.Empty;
            string payBranch = DaysumReportFilter.Given(conditions, "branch_no") ? " AND g.pay_branch LIKE @branch_no" : string.Empty;
            return string.Format(@"SELECT m.month, ISNULL(s.cnt, 0) AS sendNum, ISNULL(r.cnt, 0) AS recvNum
FROM (SELECT 1 AS month UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6
      UNION ALL SELECT 7 UNION ALL SELECT 8 UNION ALL SELECT 9 UNION ALL SELECT 10 UNION ALL SELECT 11 UNION ALL SELECT 12) m
LEFT JOIN (SELECT MONTH(g.oper_date) AS month, COUNT(1) AS cnt FROM t_rm_gift_certificate g
           WHERE g.oper_date BETWEEN @beginDate AND @endDate {0} GROUP BY MONTH(g.oper_date)) s ON s.month = m.month
LEFT JOIN (SELECT MONTH(g.pay_date) AS month, COUNT(1) AS cnt FROM t_rm_gift_certificate g
           WHERE g.status = '3' AND g.pay_date BETWEEN @beginDate AND @endDate {1} GROUP BY MONTH(g.pay_date)) r ON r.month = m.month",
                sendBranch + sendGrants, payBranch + payGrants);
        }
    }

    public partial class ChartTodaySalesAppService
    {
        /// <summary>
        /// The sales of one day per branch (the day of the condition date, else today), as the
        /// mobile today's sales report shows them: POS and wholesale quantity and amount less
        /// returns and the POS profit (t_da_jxc_daysum), the member top-ups (t_rm_vip_savelist,
        /// oper_type 4), project top-ups (t_rm_tend_vip_conver_master), coupon bags sold
        /// (t_vip_certbags_flow) and approved stored amounts (t_rm_vip_stored) of the day, and the
        /// branch's share of the day's sales (sale_sumamt). Branches of the operator's rights.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string day = DaysumReportFilter.Given(conditions, "date") ? "@date" : "GETDATE()";
            string branch = DaysumReportFilter.Given(conditions, "branch_no") ? " AND branch_no LIKE @branch_no" : string.Empty;
            string sql = @"SELECT a.branch_no, a.branch_name, ISNULL(s.sale_qty, 0) AS sale_qty, ISNULL(s.sale_amt, 0) AS sale_amt, ISNULL(s.profit_amt, 0) AS profit_amt,
       ISNULL(cz.amt, 0) AS czcz_amt, ISNULL(xm.amt, 0) AS xmcz_amt, ISNULL(jc.amt, 0) AS jc_amt, ISNULL(qb.amt, 0) AS qb_amt,
       CASE ISNULL(t.sale_amt, 0) WHEN 0 THEN 0 ELSE ROUND(ISNULL(s.sale_amt, 0) / t.sale_amt, 2) END AS sale_sumamt
FROM t_bd_branch_info a
LEFT JOIN (SELECT LEFT(branch_no, 4) AS branch_no,
                  SUM(ISNULL(so_qty, 0) + ISNULL(pos_qty, 0) - ISNULL(pos_ret_qty, 0)) AS sale_qty,
                  SUM(ISNULL(so_amt, 0) + ISNULL(pos_amt, 0) - ISNULL(pos_ret_amt, 0)) AS sale_amt,
                  SUM(ISNULL(pos_amt, 0) - ISNULL(pos_ret_amt, 0) - (ISNULL(pos_qty, 0) - ISNULL(pos_ret_qty, 0) + ISNULL(pos_send_qty, 0)) * ISNULL(cost_price, 0)) AS profit_amt
           FROM t_da_jxc_daysum WHERE oper_date = CONVERT(varchar(10), {0}, 120){1} GROUP BY LEFT(branch_no, 4)) s ON s.branch_no = a.branch_no
LEFT JOIN (SELECT SUM(ISNULL(so_amt, 0) + ISNULL(pos_amt, 0) - ISNULL(pos_ret_amt, 0)) AS sale_amt
           FROM t_da_jxc_daysum WHERE oper_date = CONVERT(varchar(10), {0}, 120){1}) t ON 1 = 1
LEFT JOIN (SELECT LEFT(branch_no, 4) AS branch_no, SUM(ISNULL(consum_amt, 0)) AS amt FROM t_rm_vip_savelist
           WHERE CONVERT(varchar(10), ope_date, 120) = CONVERT(varchar(10), {0}, 120) AND oper_type = '4' AND db_flag = 1{1} GROUP BY LEFT(branch_no, 4)) cz ON cz.branch_no = a.branch_no
LEFT JOIN (SELECT LEFT(branch_no, 4) AS branch_no, SUM(ISNULL(sheet_amt, 0)) AS amt FROM t_rm_tend_vip_conver_master
           WHERE CONVERT(varchar(10), oper_date, 120) = CONVERT(varchar(10), {0}, 120){1} GROUP BY LEFT(branch_no, 4)) xm ON xm.branch_no = a.branch_no
LEFT JOIN (SELECT LEFT(branch_no, 4) AS branch_no, SUM(ISNULL(certbags_price, 0) * ISNULL(sale_num, 0)) AS amt FROM t_vip_certbags_flow
           WHERE CONVERT(varchar(10), oper_date, 120) = CONVERT(varchar(10), {0}, 120){1} GROUP BY LEFT(branch_no, 4)) qb ON qb.branch_no = a.branch_no
LEFT JOIN (SELECT LEFT(branch_no, 4) AS branch_no, SUM(ISNULL(ret_amt, 0)) AS amt FROM t_rm_vip_stored
           WHERE CONVERT(varchar(10), oper_date, 120) = CONVERT(varchar(10), {0}, 120) AND approve_flag = '1'{1} GROUP BY LEFT(branch_no, 4)) jc ON jc.branch_no = a.branch_no
WHERE a.trade_type IN ('0', '3', '8', '1') AND ISNULL(a.IsClose, 0) = 0";
            if (DaysumReportFilter.Given(conditions, "branch_no")) sql += " AND a.branch_no LIKE @branch_no";
            sql += GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            return string.Format(sql, day, branch);
        }
    }
}
