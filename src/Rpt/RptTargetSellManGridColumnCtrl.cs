/*
 * Adds three profit target columns (target profit, achieved profit and completion rate) to a
 * salesperson target report grid, after the base class has processed the columns. It reads the
 * operator's price rights once and appends the columns to the caller's list, but only when those
 * rights include Normal or Hide.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTargetSellManGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            // The base processing runs first because cols[0] is read below. The list must still
            // hold at least one entry at that point, or indexing throws.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService operGrantSrv = new OperGrantService();
            
            // Each new column copies the flag of the first existing column. orderIndex values 8, 9
            // and 10 keep the three columns in sequence.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting(){flag = cols[0].flag, field = "targetprofit_amt", title = "目标毛利金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = ""};
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "profit_amt", title = "已完成毛利金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            // The completion rate uses the percent formatter, unlike the two amount columns.
            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "profit_amtper", title = "毛利完成率", width = 120, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };

            //采购价格权限
            var operRigts = operGrantSrv.GetPriceRights(operId);
            // Normal and Hide both append the same three columns. With neither right, the list
            // stays as the base call left it.
            if (operRigts.Contains(PriceGrantType.Normal))
            {

                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
            }
            else if (operRigts.Contains(PriceGrantType.Hide))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
            }
        }
    }
}
