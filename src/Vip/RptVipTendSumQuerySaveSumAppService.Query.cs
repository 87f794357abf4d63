namespace EVMETOR.ESHOP5.Application.Vip
{
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// The query the first commit does not have: the project recharges (储值卡项目充值, approved CF sheets)
    /// per store and item, approved in the period — the counts recharged (real_qty, the sheet's num2) and num1.
    /// Each filter is added only when GetParams binds its parameter (a non-blank condition).
    /// </summary>
    public partial class RptVipTendSumQuerySaveSumAppService
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            var where = new StringBuilder();
            if (Has(conditions, "beginDate")) where.Append(" AND m.work_date >= @beginDate");
            if (Has(conditions, "endDate")) where.Append(" AND m.work_date <= @endDate");
            if (Has(conditions, "branch_no")) where.Append(" AND m.branch_no LIKE @branch_no");
            if (Has(conditions, "item_no")) where.Append(" AND d.item_no LIKE @item_no");
            if (Has(conditions, "card_id")) where.Append(" AND m.card_id LIKE @card_id");
            return @"SELECT m.branch_no, dbo.fn_get_branch_name(m.branch_no) AS branch_name, d.item_no,
       (SELECT TOP 1 i.item_name FROM t_bd_item_info i WHERE i.item_no = d.item_no) AS item_name,
       CAST(SUM(ISNULL(d.real_qty, 0)) AS numeric(16,4)) AS real_qty, CAST(SUM(ISNULL(d.num1, 0)) AS numeric(16,4)) AS num1
FROM t_rm_tend_vip_conver_master m
     INNER JOIN t_rm_tend_vip_conver_detail d ON d.sheet_no = m.sheet_no
WHERE m.trans_no = 'CF' AND m.approve_flag = '1'" + where + @"
GROUP BY m.branch_no, d.item_no";
        }

        private static bool Has(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && conditions[key] != null && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
