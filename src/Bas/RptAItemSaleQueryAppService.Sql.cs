/*
 * Builds the SQL text of the item sale query: a fixed select over the sale flow joined to item and
 * branch, then one AND clause for each condition that holds a non-blank value. Only the text is
 * built here. Values reach the query as named parameters and are not spliced into the string.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class RptAItemSaleQueryAppService
    {
        /// <summary>
        /// The till's item sale lines (t_rm_saleflow) with item, branch and supplier, one row per
        /// line: quantity, sale, original and purchase prices and amounts. Each filter that
        /// GetParams gives a parameter for narrows the rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both joins are LEFT, so a sale line whose item or branch row is gone still counts,
            // with null item or branch columns. in_amt treats a null purchase price or quantity as
            // 0: in_price 2.50 with 4 sold gives 10.00, and a null in_price gives 0.
            var sql = new StringBuilder(@"SELECT s.flow_no, s.flow_id, s.oper_date, s.branch_no, b.branch_name, s.item_no, i.item_subno, i.item_name,
                i.unit_no, i.item_size, i.item_clsno, i.item_brand, i.main_supcust AS supcust_no, s.item_barcode, s.sell_way,
                s.sale_qnty AS sale_qty, s.sale_price, s.sale_money AS sale_amt, s.source_price, s.source_amt,
                s.in_price, ISNULL(s.in_price, 0) * ISNULL(s.sale_qnty, 0) AS in_amt, s.oper_id, s.sale_man, s.card_no
                FROM t_rm_saleflow s
                LEFT JOIN t_bd_item_info i ON i.item_no = s.item_no
                LEFT JOIN t_bd_branch_info b ON b.branch_no = s.branch_no
                WHERE 1=1");
            // WHERE 1=1 lets every filter start with AND, whichever filters come before it. Both
            // date bounds are inclusive.
            if (Has(conditions, "beginDate")) sql.Append(" AND s.oper_date >= @beginDate");
            if (Has(conditions, "endDate")) sql.Append(" AND s.oper_date <= @endDate");
            if (Has(conditions, "sheet_no")) sql.Append(" AND s.flow_no LIKE @sheet_no");
            if (Has(conditions, "branch_no")) sql.Append(" AND s.branch_no LIKE @branch_no");
            if (Has(conditions, "item_no")) sql.Append(" AND s.item_no LIKE @item_no");
            if (Has(conditions, "item_name")) sql.Append(" AND i.item_name LIKE @item_name");
            if (Has(conditions, "item_clsno")) sql.Append(" AND i.item_clsno LIKE @item_clsno");
            if (Has(conditions, "item_brand")) sql.Append(" AND i.item_brand LIKE @item_brand");
            if (Has(conditions, "supcust_no")) sql.Append(" AND i.main_supcust LIKE @supcust_no");
            if (Has(conditions, "oper_id")) sql.Append(" AND s.oper_id LIKE @oper_id");
            if (Has(conditions, "sale_man")) sql.Append(" AND s.sale_man LIKE @sale_man");
            if (Has(conditions, "card_no")) sql.Append(" AND s.card_no LIKE @card_no");
            // sell_way is compared with =, and the other text filters with LIKE. A LIKE filter
            // matches a pattern only if the parameter value carries wildcards; otherwise it
            // matches the exact text.
            if (Has(conditions, "sell_way")) sql.Append(" AND s.sell_way = @sell_way");
            if (Has(conditions, "item_barcode")) sql.Append(" AND s.item_barcode LIKE @item_barcode");
            if (Has(conditions, "branch_clsno")) sql.Append(" AND b.branch_clsno LIKE @branch_clsno");
            return sql.ToString();
        }

        /// <summary>
        /// A key that is missing, or present with only spaces, counts as no filter. No clause is
        /// then added, and the query needs no parameter of that name.
        /// </summary>
        private static bool Has(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
