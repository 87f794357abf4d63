using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Column rights of the grid of 采购入库单 (PI) lines, after the base has taken out the price columns:
    /// its amounts are at the purchase price, so they need the purchase price right; stock needs the stock right.
    /// </summary>
    public class PIGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.SheetAmounts, GridColumnRights.PurchaseAmounts);
            GridColumnRights.RequireStockRight(grants, operId, cols, null, GridColumnRights.StockQty);
        }
    }
}
