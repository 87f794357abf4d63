/*
 * Appends price and stock columns to the item-selection grid list, based on two separate operator
 * checks made through one OperGrantService instance. Price rights choose between the
 * purchase-price and retail-price columns, then a distinct stock right decides the stock column,
 * and the two decisions do not affect each other. Unlike TGGridColumnCtrl, none of these columns
 * is hidden.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TGSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            OperGrantService os = new OperGrantService();
            List<PriceGrantType> op = os.GetPriceRights(operId);
            // The orderIndex values 3, 5 and 4 differ from the append order inPrice, salePrice,
            // stockQty, so position in the list and orderIndex need not match.
            t_sys_grid_column_setting inPrice = new t_sys_grid_column_setting()
            {
                flag = "SelectItemGrid",
                field = "price",
                title = "进货价",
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
                operId = ""
            };

            t_sys_grid_column_setting salePrice = new t_sys_grid_column_setting()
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
                operId = ""
            };

            // Checking OpBoth first prevents double adds; otherwise OpIn and OpOut are tested
            // independently, so [OpOut] appends only salePrice and [OpIn, OpOut] appends both.
            if (op.Contains(PriceGrantType.OpBoth))
            {
                cols.Add(inPrice);
                cols.Add(salePrice);
            }
            else
            {
                if (op.Contains(PriceGrantType.OpIn))
                {
                    cols.Add(inPrice);
                }
                if (op.Contains(PriceGrantType.OpOut))
                {
                    cols.Add(salePrice);
                }
            }


            t_sys_grid_column_setting stockQty = new t_sys_grid_column_setting()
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

            // This check runs after the price columns are added, so when the right is granted
            // stockQty is always the last entry appended; for example, [OpOut] plus the stock
            // right gives salePrice, then stockQty.
            bool stockRight = os.HasStockRight(operId);
            if (stockRight)
                cols.Add(stockQty);
        }
    }
}
