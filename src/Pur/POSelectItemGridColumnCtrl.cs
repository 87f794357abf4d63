using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Column rights of the grid of item picker of the PO sheet, after the base has taken out the price columns:
    /// the picker shows the items' stock only to an operator with the stock right.
    /// </summary>
    public class POSelectItemGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequireStockRight(grants, operId, cols, null, GridColumnRights.StockQty);
        }
    }
}
