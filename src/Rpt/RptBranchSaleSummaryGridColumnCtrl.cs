/*
 * Extends the base grid-column handling for the branch sales summary so that money columns are
 * added only when the operator's price rights allow it. The base class processes the supplied list
 * first. Then four column definitions are built and appended to the same list in place, depending
 * on the rights that OperGrantService returns for the operator.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSaleSummaryGridColumnCtrl : BaseGridColumnCtrl  
    {
        //加载表格标题列(根据不同的角色类型操作)
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the four money columns end up after whatever it
            // leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService operGrantSvc = new OperGrantService();

            // Each new column copies flag from the first entry, so cols must hold at least one
            // item or the indexing throws. The variable avgamt carries the so_amt field and
            // saleAmt carries avg_cost_amt, and orderIndex 5 to 8 sets the order of the four
            // columns.
            t_sys_grid_column_setting avgamt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "so_amt", title = "销售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting saleAmt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_cost_amt", title = "销售成本", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting saleProfit = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_profit_amt", title = "销售利润", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting avgamtnotax = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_cost_amt_notax", title = "不含税销售成本", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
           

            List<PriceGrantType> priceTypes = operGrantSvc.GetPriceRights(operId);
            // SalePrice adds all four columns. Otherwise AvgCost adds the so_amt column and
            // RecentCost adds the other three. Holding both AvgCost and RecentCost therefore also
            // gives all four, and holding neither adds none.
            if (priceTypes.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(avgamt);
                cols.Add(saleAmt); 
                cols.Add(saleProfit); 
                cols.Add(avgamtnotax); 
            }
            else
            {
                if (priceTypes.Contains(PriceGrantType.AvgCost))
                {
                    cols.Add(avgamt); 
                }
                if (priceTypes.Contains(PriceGrantType.RecentCost))
                {
                    cols.Add(saleAmt); 
                    cols.Add(saleProfit); 
                    cols.Add(avgamtnotax);  
                }
            }

        }
    }
}
