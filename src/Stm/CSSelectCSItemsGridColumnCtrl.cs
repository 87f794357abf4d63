using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Column rights of the grid of item picker of the combine/split sheet (CS), after the base has taken out the price columns:
    /// the picker shows the items' stock only to an operator with the stock right.
    /// The factory hands in the grant service that reads the operator's rights.
    /// </summary>
    public class CSSelectCSItemsGridColumnCtrl : BaseGridColumnCtrl
    {
        private readonly IOperGrantService _grantSrv;

        public CSSelectCSItemsGridColumnCtrl(IOperGrantService grantSrv)
        {
            _grantSrv = grantSrv;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            GridColumnRights.RequireStockRight(_grantSrv, operId, cols, null, GridColumnRights.StockQty);
        }
    }
}
