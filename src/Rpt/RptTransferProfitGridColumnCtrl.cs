/*
 * Adds profit, source and sale amount columns to a report grid only for operators whose price
 * rights include CostPrice or NotAll. Other operators keep only what the base class leaves. The
 * new settings copy flag from the first existing column and use the report SQL aliases as field
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTransferProfitGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first, so it never sees the columns appended below.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService opSrv = new OperGrantService();

            // cols[0] is read for flag, so the list must hold at least one column after the base
            // call or this throws.
            t_sys_grid_column_setting profitAmtColumn = new t_sys_grid_column_setting() {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "让利金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting sourceAmtColumn = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "source_amt",
                title = "原价金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            t_sys_grid_column_setting saleAmtColumn = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            // Both branches add the same three columns, and an operator with neither right gets
            // none. List order is profit, source, sale, while orderIndex runs 5 source, 6 sale, 7
            // profit.
            var opPriceRight = opSrv.GetPriceRights(operId);
            if (opPriceRight.Contains(Domain.Admin.Contract.PriceGrantType.CostPrice))
            {
                cols.Add(profitAmtColumn);
                cols.Add(sourceAmtColumn);
                cols.Add(saleAmtColumn);
            }
            else if (opPriceRight.Contains(Domain.Admin.Contract.PriceGrantType.NotAll))
            {
                cols.Add(profitAmtColumn);
                cols.Add(sourceAmtColumn);
                cols.Add(saleAmtColumn);
            }
        }
    }
}
