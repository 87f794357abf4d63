using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Column rights of the grid of 采购及时率多维统计, after the base has taken out the price columns:
    /// its amounts are at the purchase price and need the purchase price right.
    /// The factory hands in the grid flag of the view it serves; only that grid's columns are looked at.
    /// </summary>
    public class RptArrivalRateGridColumnCtrl : BaseGridColumnCtrl
    {
        private readonly string _gridFlag;

        public RptArrivalRateGridColumnCtrl(string gridFlag)
        {
            _gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, _gridFlag, GridColumnRights.SheetAmounts, GridColumnRights.PurchaseAmounts, GridColumnRights.CostAndProfit);
        }
    }
}
