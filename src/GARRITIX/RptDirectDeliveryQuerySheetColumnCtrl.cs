using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Column rights of the grid of 直接入库申请统计报表 by sheet, after the base has taken out the price columns:
    /// amounts at the delivery price need that right, cost and profit the purchase price right.
    /// </summary>
    public class RptDirectDeliveryQuerySheetColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.SchemePrice, null, GridColumnRights.SheetAmounts, GridColumnRights.DeliveryAmounts);
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.CostAndProfit);
        }
    }
}
