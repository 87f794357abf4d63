using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Column rights of the grid of 付费会员商品销售明细, after the base has taken out the price columns:
    /// cost and profit need the purchase price right, amounts at member prices the member price right.
    /// </summary>
    public class RptVipPlusSaleItemDetailGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.CostAndProfit);
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.VipPrice, null, GridColumnRights.VipAmounts);
        }
    }
}
