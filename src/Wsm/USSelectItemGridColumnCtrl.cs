/*
 * Adds a wholesale price column, a retail price column and a stock column to the item selection
 * grid ("SelectItemGrid"), depending on the operator's rights. Price rights come from
 * OperGrantService.GetPriceRights, and the stock column depends on a separate HasStockRight check.
 * Both checks use the same OperGrantService instance. Columns are appended to the caller's list in
 * a fixed order: price columns first, then stock.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class USSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var ogs = new OperGrantService();
            var pr = ogs.GetPriceRights(operId);

            // This variable is named salePrice, but it holds the base_price field titled as the
            // wholesale price. The retail price is the next column.
            var salePrice = new t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                field = "base_price",
                title = "批发价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = "",
            };
            var retailSalePrice = new t_sys_grid_column_setting
            {
                flag = "SelectItemGrid",
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };

            // Single adds both price columns without looking at the other rights. Otherwise
            // Purchase adds the wholesale price and Sale adds the retail price, independently. For
            // example, rights {Sale} give only the retail price column.
            if (pr.Contains(PriceGrantType.Single))
            {
                cols.Add(salePrice);
                cols.Add(retailSalePrice);
            }
            else
            {
                if (pr.Contains(PriceGrantType.Purchase))
                {
                    cols.Add(salePrice);
                }
                if (pr.Contains(PriceGrantType.Sale))
                {
                    cols.Add(retailSalePrice);
                }
            }

            //库存栏位
            var col_库存 = new t_sys_grid_column_setting()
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
                operId = "",
            };

            // The stock column is decided separately from the price rights, so an operator with no
            // price rights can still see stock, and the reverse.
            var hasStockRight = ogs.HasStockRight(operId);
            if (hasStockRight)
                cols.Add(col_库存);
        }
    }
}
