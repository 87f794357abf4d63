/*
 * Adds a sheet amount column to the wholesale query grid ("SSQueryGrid") when the operator's price
 * rights include Single or Purchase. The column object is created on every call and appended to
 * the caller's list.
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
    /// <summary>
    /// 查询明细的栏位
    /// </summary>
    public class USQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var sheetAmt = new t_sys_grid_column_setting
            {
                flag = "SSQueryGrid",
                field = "sheet_amt",
                title = "单据金额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = "",
            };

            OperGrantService ogs = new OperGrantService();
            var pr = ogs.GetPriceRights(operId);
            // Single and Purchase lead to the same result. Because of the else-if, the column is
            // added at most once. An operator with only the Sale right gets no amount column.
            if (pr.Contains(PriceGrantType.Single))
            {
                cols.Add(sheetAmt);
            }
            else if (pr.Contains(PriceGrantType.Purchase))
            {
                cols.Add(sheetAmt);
            }
        }
    }
}
