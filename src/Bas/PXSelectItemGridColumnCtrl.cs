/*
 * Adds price columns to the caller's item-selection grid column list, based on the operator's
 * price rights. It looks up the rights, builds a purchase price column (orderIndex 3) and a retail
 * sale price column (orderIndex 5), and appends them to the list in place. The all grant adds both
 * columns and returns at once. Otherwise the purchase grant adds the purchase column and the price
 * grant adds the sale column, each on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    // <summary>
    /// 采销选择商品表格
    /// </summary>
    public class PXSelectItemGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员权限处理字段列
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var grantSvs = new OperGrantService();
            var priceRights = grantSvs.GetPriceRights(operId);

            var colPrice = new t_sys_grid_column_setting()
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

            var colSalePrice = new t_sys_grid_column_setting()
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

            // 全部权限
            if (priceRights.Contains(PriceGrantType.all))
            {
                cols.Add(colPrice);
                cols.Add(colSalePrice);
                // Returning here keeps the purchase and price checks below from adding either
                // column a second time when the rights also list those grants.
                return;
            }

            if (priceRights.Contains(PriceGrantType.purchase))
            {
                cols.Add(colPrice);
            }

            // This is checked independently of the purchase grant: an operator with both grants
            // gets both columns, purchase first, and with neither grant the list is unchanged.
            if (priceRights.Contains(PriceGrantType.price))
            {
                cols.Add(colSalePrice);
            }
        }

    }
}
