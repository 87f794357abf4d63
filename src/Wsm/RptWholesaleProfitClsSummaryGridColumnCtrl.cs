/*
 * Adjusts the report's grid columns for one operator. After the base processing, it appends
 * cost-amount and profit columns only for operators who hold a cost-price or profit price right.
 * Other operators never receive these two columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleProfitClsSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService srv = new OperGrantService();
            // Both columns are appended after the base handling, with orderIndex 6 and 7, visible
            // and printable with amount formatting. Their field names match the DTO properties
            // avg_cost_amt and profit_amt.
            t_sys_grid_column_setting cost = new t_sys_grid_column_setting() { flag = "RptWholesaleProfitClsSummary", field = "avg_cost_amt", title = "成本金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting profit = new t_sys_grid_column_setting() { flag = "RptWholesaleProfitClsSummary", field = "profit_amt", title = "毛利", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            var price = srv.GetPriceRights(operId);
            // Either right, Cost_Price or Profit, adds the same two columns. Without both rights,
            // the list stays as the base left it.
            if (price.Contains(PriceGrantType.Cost_Price))
            {
                cols.Add(cost);
                cols.Add(profit);
            }
            else
            {
                if (price.Contains(PriceGrantType.Profit))
                {
                    cols.Add(cost);
                    cols.Add(profit);
                }
            }
        }
    }

}
