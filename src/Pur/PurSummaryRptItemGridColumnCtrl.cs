using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Column rights of the grid of 采购汇总 (by item), after the base has taken out the price columns:
    /// its amounts are at the purchase price and need the purchase price right.
    /// </summary>
    public class PurSummaryRptItemGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.SheetAmounts, GridColumnRights.PurchaseAmounts, GridColumnRights.CostAndProfit);
        }
    }
}
