using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Column rights of the grid of 代销结算单 (DZ) lines and list, after the base has taken out the price columns:
    /// amounts owed and paid to suppliers are at the purchase price and need that right.
    /// The factory hands in the grant service that reads the operator's rights.
    /// </summary>
    public class DZGridColumnCtrl : BaseGridColumnCtrl
    {
        private readonly IOperGrantService _grantSrv;

        public DZGridColumnCtrl(IOperGrantService grantSrv)
        {
            _grantSrv = grantSrv;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            GridColumnRights.RequirePriceRight(_grantSrv, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.SheetAmounts, GridColumnRights.PayableAmounts);
        }
    }
}
