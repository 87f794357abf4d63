using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Column rights of the grid of 客户消费统计 (six views), after the base has taken out the price columns:
    /// cost, profit and profit rates need the purchase price right; stock needs the stock right.
    /// The factory hands in the grid flag of the view it serves; only that grid's columns are looked at.
    /// </summary>
    public class RptCustomerConsumeBranchColumnCtrl : BaseGridColumnCtrl
    {
        private readonly string _gridFlag;

        public RptCustomerConsumeBranchColumnCtrl(string gridFlag)
        {
            _gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, _gridFlag, GridColumnRights.CostAndProfit);
            GridColumnRights.RequireStockRight(grants, operId, cols, _gridFlag, GridColumnRights.StockQty);
        }
    }
}
