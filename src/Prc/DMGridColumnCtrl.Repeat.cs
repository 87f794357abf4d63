/*
 * Adds price columns to the DM grid's column list depending on the operator's price rights. After
 * the base class has processed the list, the rights from OperGrantService.GetPriceRights are
 * checked. All or SalePrice adds the original sale price column, and All or InPrice adds the
 * purchase price column. The caller's list is changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Query;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public class DMGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing runs first, so the price columns are appended after whatever it
            // leaves; their position in the grid comes from orderIndex.
            base.DealColumnsWithOperRights(operId, cols);
            var rightService = new OperGrantService();
            var rights = rightService.GetPriceRights(operId);
            if (rights.Contains(PriceGrantType.All) ||
                    rights.Contains(PriceGrantType.SalePrice))
            {
                // The column is read-only (editable "0"), visible, printable and uses the price
                // formatter, placed at orderIndex 6.
                var col = new t_sys_grid_column_setting
                {
                    flag = "DMGrid",
                    field = "old_price",
                    title = "原售价",
                    width = 75,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "edNumberFormatSpan",
                    editable = "0",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 6,
                    operId = ""
                };
                cols.Add(col);
            }
            // This is checked separately from the sale price check, so All adds both columns, and
            // rights with none of All, SalePrice or InPrice add neither.
            if (rights.Contains(PriceGrantType.All) ||
                    rights.Contains(PriceGrantType.InPrice))
            {
                var col = new t_sys_grid_column_setting
                {
                    flag = "DMGrid",
                    field = "in_price",
                    title = "进价",
                    width = 75,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "edNumberFormatSpan",
                    editable = "0",
                    sortable = "",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 12,
                    operId = ""
                };
                // The purchase price column is placed at orderIndex 12 with the same display
                // settings as the sale price column.
                cols.Add(col);
            }
        }
    }
}
