/*
 * Adds three gross-profit target columns to a report grid's column list, but only for an operator
 * whose price rights include CostReadable or PurReadable. For other operators the list is left
 * unchanged. The columns are appended after whatever cols already holds, with orderIndex 6, 7 and
 * 8 and the display titles given inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetOperGridColumnCtrl:IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This reads cols[0].flag, so cols must hold at least one element or the indexer
            // throws ArgumentOutOfRangeException. col2 and col3 use a fixed flag instead.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "targetprofit_amt", title = "目标毛利金额", width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting()
            {
                flag = "RptTargetOperMonth",
                field = "profit_amt", title = "已完成毛利金额", width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                editable = "",
                operId = ""
            };
            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting()
            {
                flag = "RptTargetOperMonth",
                field = "profit_amtper", title = "毛利完成率", width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                editable = "",
                operId = ""

            };
            // The three columns are built before this check, whatever the rights. Both branches
            // add the same three columns, so either right alone is enough. The else-if adds them
            // only once even when both rights are present.
            OperGrantService service = new OperGrantService();
            List<PriceGrantType> priceRights = service.GetPriceRights(operId);
            if (priceRights.Contains(PriceGrantType.CostReadable))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);

            }
            else if (priceRights.Contains(PriceGrantType.PurReadable))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);

            }
        }
    }
}
