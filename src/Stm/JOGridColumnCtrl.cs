using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Column rights of the grid of 出库/报损单 (JO) lines, after the base has taken out the price columns:
    /// its amounts are at cost and need the purchase price right, retail values need the sale price right; stock needs the stock right.
    /// </summary>
    public class JOGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.SheetAmounts, GridColumnRights.StockCostAmounts, GridColumnRights.CostAndProfit);
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Sale, null, GridColumnRights.RetailValues);
            GridColumnRights.RequireStockRight(grants, operId, cols, null, GridColumnRights.StockQty);
        }
    }
}
