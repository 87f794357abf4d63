/*
 * Adds a stock quantity column to the item selection grid's column list, but only for operators
 * who hold the stock right.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Changes the passed list in place. The column is appended to the end of cols with
        /// orderIndex 4, and when the operator lacks the right the list stays unchanged.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            OperGrantService operGrantService = new OperGrantService();
            var stockCol = new t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                field = "stock_qty",
                title = "库存",
                width = 60,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            var hasRight = operGrantService.HasStockRight(operId);
            if (hasRight)
                cols.Add(stockCol);
        }
    }
}
