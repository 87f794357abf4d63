/*
 * Adds amount, cost, profit, rate and stock columns to a supplier sale ranking grid's column list,
 * based on the operator's rights. The base class handles the list first. The report variant is
 * then read from the first column's flag, and it sets both the order indexes and which columns
 * apply. The operator's price rights and stock right, read through OperGrantService, decide what
 * is appended. Changes are made in place on the list the caller passed in.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierSaleRankingGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // cols[0] is read after this call, so the list must hold at least one column.
            base.DealColumnsWithOperRights(operId, cols);
            // These are the default order indexes. Under them, profit and rate sort at 5 and 6,
            // ahead of sale and cost amount at 13 and 14.
            int sale_amt_index = 13, avg_cost_amt_index = 14, avg_profitamt_index = 5, avg_rate_index = 6, stock_qty_index = 15, stock_price_index = 16;
            switch (cols[0].flag)
            {
                case "RptSupplierSaleRankingGoods":
                    // For the goods variant, the six added columns take consecutive indexes 13 to
                    // 18, so profit and rate follow sale and cost amount.
                    sale_amt_index = 13; avg_cost_amt_index = 14; avg_profitamt_index = 15; avg_rate_index = 16; stock_qty_index = 17; stock_price_index = 18;
                    break;
            }
            OperGrantService grantSrv = new OperGrantService();
            // Each template copies the caller's flag so that it joins the same grid. Only the
            // templates chosen below are added.
            var sale_amt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "sale_amt", title = "销售金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = sale_amt_index, operId = "" };
            var avg_cost_amt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_cost_amt", title = "销售成本", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = avg_cost_amt_index, operId = "" };
            var avg_profitamt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_profitamt", title = "毛利", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = avg_profitamt_index, operId = "" };
            var avg_rate = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_rate", title = "毛利率", width = 79, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = avg_rate_index, operId = "" };
            var stock_qty = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_qty", title = "库存", width = 79, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = stock_qty_index, operId = "" };
            var stock_price = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_price", title = "库存金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = stock_price_index, operId = "" };
            List<PriceGrantType> rights = grantSrv.GetPriceRights(operId);
            bool hasStockRight = grantSrv.HasStockRight(operId);
            if (hasStockRight)
            {
                // Stock columns are added only for the goods variant, and only when the operator
                // holds the stock right.
                if (cols[0].flag == "RptSupplierSaleRankingGoods")
                {
                    cols.Add(stock_qty);
                    cols.Add(stock_price);
                }
            }
            // With 进货价 the operator gets sale amount, profit and rate. The cost column is added
            // only for the Sum and DaySum variants, so the goods variant gets three columns here.
            if (rights.Contains(PriceGrantType.进货价))
            {
                cols.Add(sale_amt);
                if (cols[0].flag == "RptSupplierSaleRankingSum" || cols[0].flag == "RptSupplierSaleRankingDaySum")
                    cols.Add(avg_cost_amt);
                cols.Add(avg_profitamt);
                cols.Add(avg_rate);
            }
            else
            {
                // Without 进货价, the 批发价 right adds the sale amount and the 零售价 right adds cost,
                // profit and rate. An operator holding both gets the same set as with 进货价.
                if (rights.Contains(PriceGrantType.批发价))
                {
                    cols.Add(sale_amt);
                }
                if (rights.Contains(PriceGrantType.零售价))
                {
                    if (cols[0].flag == "RptSupplierSaleRankingSum" || cols[0].flag == "RptSupplierSaleRankingDaySum")
                        cols.Add(avg_cost_amt);
                    cols.Add(avg_profitamt);
                    cols.Add(avg_rate);
                }
                else
                {
                    // With neither 进货价 nor 零售价, any existing kb_sale_amt column is dropped. Find
                    // returns the first match, and only that one is removed.
                    var delColumn = cols.Find(c => c.field == "kb_sale_amt");
                    if (delColumn != null) cols.Remove(delColumn);
                }
            }
        }
    }
}
