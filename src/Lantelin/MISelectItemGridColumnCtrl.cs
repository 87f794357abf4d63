/*
 * Adjusts the SelectItemGrid column list for one operator. It inserts a day-clean text column at
 * list position 4, and it appends a stock quantity column formatted as qty only when
 * OperGrantService.HasStockRight returns true for that operator. The list passed in is changed in
 * place and nothing is returned.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MISelectItemGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            OperGrantService oService = new OperGrantService();
            List<EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType> prices = oService.GetPriceRights(operId);
            Entity.t_sys_grid_column_setting dayCleanCol = new Entity.t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                field = "day_clean_text",
                title = "门店日清",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            // Insert at index 4 needs at least four columns already in the list, or List throws
            // ArgumentOutOfRangeException. The orderIndex of 3 on the new setting is separate from
            // this list position.
            cols.Insert(4, dayCleanCol);

            Entity.t_sys_grid_column_setting stockCol = new Entity.t_sys_grid_column_setting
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
            // Without the stock right, the stock_qty column is simply absent from the list rather
            // than marked hidden.
            bool hasStockRt = oService.HasStockRight(operId);
            if (hasStockRt)
                cols.Add(stockCol);
        }
    }
}
