/*
 * Appends the sheet_amt column to the TGQueryGrid column list when the operator's price rights
 * allow it. The class implements IGridColumnCtrl directly, so no base handling runs before the
 * column is added.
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

    public class TGQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // A new column object is built on each call, so the appended entry is never shared
            // between lists.
            t_sys_grid_column_setting sheetAmt = new t_sys_grid_column_setting()
            {
                flag = "TGQueryGrid",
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
                orderIndex = 5,
                operId = ""
            };

            OperGrantService os = new OperGrantService();
            List<PriceGrantType> op = os.GetPriceRights(operId);
            // Both branches append the same column, so this acts as OpBoth or OpIn; [OpOut] alone,
            // or an empty list, appends nothing.
            if (op.Contains(PriceGrantType.OpBoth))
            {
                cols.Add(sheetAmt);
            }
            else if (op.Contains(PriceGrantType.OpIn))
            {
                cols.Add(sheetAmt);
            }
        }
    }
}
