/*
 * Builds the SQL text of the price-change query: approved sheets joined to their lines, items and
 * branch. The operation-date range is always applied, and further AND clauses are added only for
 * non-blank conditions. Values stay in named parameters.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptPriceChangeQueryAppService
    {
        /// <summary>
        /// The item lines of the approved price-change sheets (PX, t_pc_price_flow_*) made in the
        /// date range: each price before and after. A branch filter keeps the sheets of that
        /// branch or listing it among their branches.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The date range has no Has check, so @oper_date_start and @oper_date_end must be
            // supplied on every call. A sheet counts only with approve_flag '1'. The inner join
            // drops sheets that have no lines.
            var sql = new StringBuilder(@"SELECT m.sheet_no, m.oper_date, m.branch_no, b.branch_name, m.branch_list, d.item_no, i.item_subno, i.item_name,
                i.unit_no, i.item_size, i.item_clsno,
                d.old_price, d.new_price, d.old_price1 AS old_sale_price, d.new_price1 AS sale_price,
                d.old_price2 AS old_vip_price, d.new_price2 AS vip_price, d.old_price3 AS old_base_price, d.new_price3 AS base_price,
                d.old_price4 AS old_scheme_price, d.new_price4 AS scheme_price, d.old_price5 AS old_sale_min_price, d.new_price5 AS sale_min_price,
                m.oper_id, m.confirm_man, m.memo
                FROM t_pc_price_flow_master m
                INNER JOIN t_pc_price_flow_detail d ON d.sheet_no = m.sheet_no
                LEFT JOIN t_bd_item_info i ON i.item_no = d.item_no
                LEFT JOIN t_bd_branch_info b ON b.branch_no = m.branch_no
                WHERE m.approve_flag = '1' AND m.oper_date >= @oper_date_start AND m.oper_date <= @oper_date_end");
            if (Has(conditions, "branch_clsno")) sql.Append(" AND b.branch_clsno LIKE @branch_clsno");
            // This filter uses two parameters, @branch_no and @branch_no1, so both must be
            // supplied. Wrapping the list in commas lets each entry match whole. The list
            // "01,02,03" becomes ",01,02,03,", which matches "%,02,%" for branch 02 but not
            // "%,0,%" for branch 0.
            if (Has(conditions, "branch_no")) sql.Append(" AND (m.branch_no LIKE @branch_no OR ',' + m.branch_list + ',' LIKE '%,' + @branch_no1 + ',%')");
            if (Has(conditions, "item_no")) sql.Append(" AND d.item_no LIKE @item_no");
            if (Has(conditions, "item_clsno")) sql.Append(" AND i.item_clsno LIKE @item_clsno");
            if (Has(conditions, "item_subno")) sql.Append(" AND i.item_subno LIKE @item_subno");
            return sql.ToString();
        }

        private static bool Has(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
