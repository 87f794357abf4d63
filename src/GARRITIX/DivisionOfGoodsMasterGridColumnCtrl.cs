/*
 * Adds a stock quantity column to the DivisionOfGoodsMaster grid only when the operator holds the
 * stock right. Otherwise the list passed in is left as it was.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class DivisionOfGoodsMasterGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, System.Collections.Generic.List<t_sys_grid_column_setting> cols)
        {
            // The column shows at orderIndex 3, right-aligned, with the qty formatter.
            t_sys_grid_column_setting model_StockQty = new t_sys_grid_column_setting()
            {
                flag = "DivisionOfGoodsMaster",
                field = "stock_qty",
                title = "库存数量",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            OperGrantService operGrantService = new OperGrantService();
            bool hasStockRight = operGrantService.HasStockRight(operId);
            if (hasStockRight)
            {
                // The caller's list is changed in place. Calling this again on the same list adds
                // a second copy of the column.
                cols.Add(model_StockQty);
            }
        }
    }
}
