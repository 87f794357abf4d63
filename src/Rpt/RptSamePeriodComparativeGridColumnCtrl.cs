/*
 * Adjusts the report grid's columns for one operator, appending sales-amount and gross-profit
 * columns only when that operator's price rights allow them. The base adjustment runs first. Then
 * six column settings are built whose field names match the report's SQL aliases, and they are
 * added to the list passed in. The list is changed in place, and nothing is returned.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 统计项目列控制（同比销售）
    /// </summary>
    public class RptSamePeriodComparativeGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员权限调整要显示的列
        /// </summary>
        /// <param name="operId">操作员ID</param>
        /// <param name="cols">列集合</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs before the price columns are appended, so its work applies only
            // to the columns already in the list.
            base.DealColumnsWithOperRights(operId, cols);

            // Supplies the operator's price rights used below to choose which column groups are
            // added.
            OperGrantService srv = new OperGrantService();
            // Each new column copies flag from cols[0], so cols must hold at least one entry or
            // this throws ArgumentOutOfRangeException. orderIndex places the previous, this and
            // last-year sales at 5, 6 and 7, and the matching profits at 10, 11 and 12.
            t_sys_grid_column_setting sameMonth_amt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "sameMonth_amt", title = "去年本月销售", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting prevMonth_amt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "prevMonth_amt", title = "上月销售", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting thisMonth_amt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "thisMonth_amt", title = "本月销售", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting sameMonth_profitamt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "sameMonth_profitamt", title = "去年本月毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting prevMonth_profitamt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "prevMonth_profitamt", title = "上月毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting thisMonth_profitamt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "thisMonth_profitamt", title = "本月毛利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            List<PriceGrantType> rights = srv.GetPriceRights(operId);
            // The All right adds all six columns. Otherwise the sales and profit groups are
            // checked separately: an operator with both rights gets all six, one with a single
            // right gets three, and one with neither gets none.
            if (rights.Contains(PriceGrantType.All))
            {
                cols.Add(sameMonth_amt); cols.Add(prevMonth_amt); cols.Add(thisMonth_amt);
                cols.Add(sameMonth_profitamt); cols.Add(prevMonth_profitamt); cols.Add(thisMonth_profitamt);
            }
            else
            {
                if (rights.Contains(PriceGrantType.SalseAmount))
                {
                    cols.Add(sameMonth_amt); cols.Add(prevMonth_amt); cols.Add(thisMonth_amt);
                }
                if (rights.Contains(PriceGrantType.SalseProfit))
                {
                    cols.Add(sameMonth_profitamt); cols.Add(prevMonth_profitamt); cols.Add(thisMonth_profitamt);
                }
            }
        }
    }
}
