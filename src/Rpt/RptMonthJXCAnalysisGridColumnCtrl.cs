using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Column rights of the grid of 月进销存分析 (item, grouped, big class, item sum, middle class), after the base has taken out the price columns:
    /// amounts at cost (stock, receipts, cost of sales, profit) need the purchase price right, stock at retail value the sale price right.
    /// </summary>
    public class RptMonthJXCAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.CostAndProfit, GridColumnRights.StockCostAmounts, GridColumnRights.PurchaseAmounts);
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Sale, null, GridColumnRights.RetailValues);
        }
    }
}
