using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Column rights of the grid of 供应商应付款查询合计表, after the base has taken out the price columns:
    /// amounts owed and paid to suppliers are at the purchase price and need that right.
    /// </summary>
    public class RptSupplierFundsQueryAccountsPayableSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            IOperGrantService grants = new OperGrantService();
            GridColumnRights.RequirePriceRight(grants, operId, cols, PriceGrantType.Purchase, null, GridColumnRights.SheetAmounts, GridColumnRights.PayableAmounts);
        }
    }
}
