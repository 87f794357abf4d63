using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Column rights of the grid of 批发商品查询 (item, class, brand, sheet, line), after the base has taken out the price columns:
    /// amounts at the wholesale price need that right, cost and profit the purchase price right.
    /// The factory hands in the grid flag of the view it serves; only that grid's columns are looked at.
    /// </summary>
    public class RptWholesaleItemClsQueryItemSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        private readonly string _gridFlag;

        public RptWholesaleItemClsQueryItemSummaryGridColumnCtrl(string gridFlag)
        {
            _gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.wholesalePrice, _gridFlag, GridColumnRights.SheetAmounts);
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, _gridFlag, GridColumnRights.CostAndProfit);
        }
    }
}
