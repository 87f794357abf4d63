using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockWarningAppService
    {
        /// <summary>
        /// The items of each branch whose stock is below the lower limit of their stock target
        /// (t_im_stock_target, per branch and item), with pur_qty, the quantity that brings the stock
        /// up to the upper limit. Each filter is added under the test GetParams uses for its
        /// parameter: branch and class, brand and subno as prefixes, item_no anywhere, the supplier
        /// (@main_supcust) on the item's main supplier.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = new StringBuilder(@"SELECT s.branch_no, br.branch_name, s.item_no, i.item_subno, i.item_name, i.unit_no, i.item_size,
       i.item_clsno, c.item_clsname, i.item_brand, b.item_brandname, i.main_supcust, sup.sup_name,
       t.min_qty, t.max_qty, ISNULL(s.stock_qty, 0) AS stock_qty,
       ISNULL(t.max_qty, 0) - ISNULL(s.stock_qty, 0) AS pur_qty
FROM t_im_branch_stock s
     INNER JOIN t_im_stock_target t ON t.branch_no = s.branch_no AND t.item_no = s.item_no
     INNER JOIN t_bd_item_info i ON i.item_no = s.item_no
     LEFT JOIN t_bd_branch_info br ON br.branch_no = s.branch_no
     LEFT JOIN t_bd_item_cls c ON c.item_clsno = i.item_clsno
     LEFT JOIN t_bd_item_brand b ON b.item_brand = i.item_brand
     LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no = i.main_supcust AND sup.supcust_flag = 'S'
WHERE ISNULL(s.stock_qty, 0) < t.min_qty");
            if (Has(conditions, "branch_no")) sql.Append(" AND s.branch_no LIKE @branch_no");
            if (Has(conditions, "item_no")) sql.Append(" AND s.item_no LIKE @item_no");
            if (Has(conditions, "item_clsno")) sql.Append(" AND i.item_clsno LIKE @item_clsno");
            if (Has(conditions, "supcust_no")) sql.Append(" AND i.main_supcust LIKE @main_supcust");
            if (Has(conditions, "item_brand")) sql.Append(" AND i.item_brand LIKE @item_brand");
            if (Has(conditions, "item_subno")) sql.Append(" AND i.item_subno LIKE @item_subno");
            return sql.ToString();
        }

        private static bool Has(Dictionary<string, JToken> conditions, string key)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }
    }
}
