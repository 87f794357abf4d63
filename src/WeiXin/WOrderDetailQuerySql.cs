using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Weixin
{
    /// <summary>
    /// The WeChat order lines (t_order_bill_weixin: one row per ordered item; sheet_no is the order number,
    /// paystatus '1' paid, pick_mode '0' picked up by the customer and '1' delivered) that the order detail
    /// reports (by branch, class and item) total, with their item (b), branch (br) and item class (cls). A
    /// filter is added exactly when the report's GetParams adds its parameter.
    /// </summary>
    internal static class WOrderDetailQuerySql
    {
        private static readonly string[][] Filters =
        {
            new[] { "beginDate", " AND a.oper_date >= @beginDate" },
            new[] { "endDate", " AND a.oper_date <= @endDate" },
            new[] { "branch_no", " AND a.branch_no LIKE @branch_no" },
            new[] { "item_no", " AND a.item_no LIKE @item_no" },
            new[] { "item_name", " AND b.item_name LIKE @item_name" },
            new[] { "item_clsno", " AND b.item_clsno LIKE @item_clsno" },
            new[] { "item_brand", " AND b.item_brand LIKE @item_brand" },
            new[] { "supcust_no", " AND b.main_supcust LIKE @supcust_no" },
            new[] { "branch_clsno", " AND br.branch_clsno LIKE @branch_clsno" },
            new[] { "order_id", " AND a.sheet_no LIKE @order_id" },
            new[] { "order_person", " AND a.order_person LIKE @order_person" },
            new[] { "address", " AND a.address LIKE @address" },
            new[] { "mobile", " AND a.mobile LIKE @mobile" },
            new[] { "sale_man", " AND a.sale_man LIKE @sale_man" },
            new[] { "order_state", " AND a.paystatus LIKE @order_state" },
            new[] { "pick_mode", " AND a.pick_mode LIKE @pick_mode" }
        };

        /// <summary>
        /// "SELECT select FROM the order lines WHERE the filters GROUP BY groupBy". The supplier filter
        /// is left out when the report takes none (withSupplier false).
        /// </summary>
        public static string Build(string select, string groupBy, Dictionary<string, JToken> conditions, bool withSupplier)
        {
            var sql = new StringBuilder("SELECT ").Append(select).Append(@",
                    SUM(ISNULL(a.real_qty, 0)) AS real_qty, SUM(ISNULL(a.price, 0) * ISNULL(a.real_qty, 0)) AS total_amt, SUM(ISNULL(a.discount, 0)) AS discount
                FROM t_order_bill_weixin a
                LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
                LEFT JOIN t_bd_item_cls cls ON b.item_clsno = cls.item_clsno
                WHERE 1=1");
            foreach (string[] filter in Filters)
            {
                if ((withSupplier || filter[0] != "supcust_no") && conditions.ContainsKey(filter[0])
                    && !string.IsNullOrEmpty(conditions[filter[0]].ToObject<string>().Trim()))
                {
                    sql.Append(filter[1]);
                }
            }
            return sql.Append(" GROUP BY ").Append(groupBy).ToString();
        }
    }
}
