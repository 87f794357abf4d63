using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQuerySummaryCcAppService
    {
        /// <summary>
        /// The stock of each item over the branches (t_im_branch_stock): quantity, value at the
        /// average cost (stock_amt, and without the purchase tax notax_amt), the average cost
        /// (avg_price; cost_price is the item's purchase price), the value at the retail price
        /// (stock_sale), the difference of retail and cost value (jxc_diff_amt) and the quantity in
        /// purchase units (purchase_qty). A filter is added only when GetParams gives its parameter:
        /// item, class and brand as prefixes, the branch and its class (brand_clsno) as prefixes; the
        /// stock limits apply to the item's total.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = new StringBuilder(@"SELECT i.item_clsno, c.item_clsname, i.item_no, i.item_name, i.item_size, i.unit_no,
       i.item_brand, b.item_brandname, i.item_subno, i.item_subname, i.main_supcust, sup.sup_name, i.purchase_tax,
       i.price AS cost_price, i.sale_price,
       SUM(ISNULL(s.stock_qty, 0)) AS stock_qty,
       SUM(ISNULL(s.stock_qty, 0) * ISNULL(s.avg_cost, 0)) AS stock_amt,
       CASE WHEN SUM(ISNULL(s.stock_qty, 0)) = 0 THEN 0 ELSE SUM(ISNULL(s.stock_qty, 0) * ISNULL(s.avg_cost, 0)) / SUM(ISNULL(s.stock_qty, 0)) END AS avg_price,
       SUM(ISNULL(s.stock_qty, 0) * ISNULL(s.avg_cost, 0)) / (1 + ISNULL(i.purchase_tax, 0)) AS notax_amt,
       SUM(ISNULL(s.stock_qty, 0)) * ISNULL(i.sale_price, 0) AS stock_sale,
       SUM(ISNULL(s.stock_qty, 0)) * ISNULL(i.sale_price, 0) - SUM(ISNULL(s.stock_qty, 0) * ISNULL(s.avg_cost, 0)) AS jxc_diff_amt,
       CASE WHEN ISNULL(i.purchase_spec, 0) <= 0 THEN SUM(ISNULL(s.stock_qty, 0)) ELSE SUM(ISNULL(s.stock_qty, 0)) / i.purchase_spec END AS purchase_qty
FROM t_im_branch_stock s
     INNER JOIN t_bd_item_info i ON i.item_no = s.item_no
     LEFT JOIN t_bd_branch_info br ON br.branch_no = LEFT(s.branch_no, 4)
     LEFT JOIN t_bd_item_cls c ON c.item_clsno = i.item_clsno
     LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand
     LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no = i.main_supcust AND sup.supcust_flag = 'S'
WHERE 1 = 1");
            if (Has(conditions, "item_no")) sql.Append(" AND i.item_no LIKE @item_no");
            if (Has(conditions, "item_clsno")) sql.Append(" AND i.item_clsno LIKE @item_clsno");
            if (Has(conditions, "item_brand")) sql.Append(" AND i.item_brand LIKE @item_brand");
            if (Has(conditions, "branch_no")) sql.Append(" AND s.branch_no LIKE @branch_no");
            if (Has(conditions, "brand_clsno")) sql.Append(" AND br.branch_clsno LIKE @brand_clsno");
            sql.Append(@"
GROUP BY i.item_clsno, c.item_clsname, i.item_no, i.item_name, i.item_size, i.unit_no, i.item_brand, b.item_brandname,
       i.item_subno, i.item_subname, i.main_supcust, sup.sup_name, i.purchase_tax, i.price, i.sale_price, i.purchase_spec
HAVING 1 = 1");
            if (HasNumber(conditions, "stock_less")) sql.Append(" AND SUM(ISNULL(s.stock_qty, 0)) < @stock_less");
            if (HasNumber(conditions, "stock_more")) sql.Append(" AND SUM(ISNULL(s.stock_qty, 0)) > @stock_more");
            return sql.ToString();
        }

        private static bool Has(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        private static bool HasNumber(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>()) && conditions[key].ToObject<decimal?>().HasValue;
        }
    }
}
