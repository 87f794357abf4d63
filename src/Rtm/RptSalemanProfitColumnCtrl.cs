/*
 * Appends the price-sensitive columns of the salesperson profit grid (sales amount, gross profit
 * and profit rate) to the caller's column list, according to the operator's price rights. The list
 * passed in is changed in place, and nothing is removed from it.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanProfitColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // All three columns share the report flag and fixed order slots 5, 6 and 7. Amounts
            // use the "amount" formatter and the rate uses "percent".
            var sales = new Entity.t_sys_grid_column_setting { flag = "RptSalemanProfit", field = "sale_amt", title = "销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            var profit = new Entity.t_sys_grid_column_setting { flag = "RptSalemanProfit", field = "sale_profit", title = "毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            var avg_pre = new Entity.t_sys_grid_column_setting { flag = "RptSalemanProfit", field = "avg_pre", title = "毛利率", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };

            OperGrantService bll = new OperGrantService();
            var rights = bll.GetPriceRights(operId);
            // The checks run in order and only the first match applies. POS_AND_ERP adds all three
            // columns, ERP adds only the sales amount, POS adds profit and profit rate. An
            // operator with none of these rights gets no extra columns.
            if (rights.Contains(PriceGrantType.POS_AND_ERP))
            {
                cols.Add(sales);
                cols.Add(profit);
                cols.Add(avg_pre);
            }
            else if (rights.Contains(PriceGrantType.ERP))
            {
                cols.Add(sales);
            }
            else if (rights.Contains(PriceGrantType.POS))
            {
                cols.Add(profit);
                cols.Add(avg_pre);
            }
        }
    }
}
