using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Column rights of the grid of 商品销售统计 (ungrouped) by branch, after the base has taken out the price columns:
    /// cost, profit and profit rates need the purchase price right; stock needs the stock right.
    /// </summary>
    public class RptSaleAnalysisItemNoBranchColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.CostAndProfit);
            GridColumnRights.RequireStockRight(grants, operId, cols, null, GridColumnRights.StockQty);
        }
    }
}
