/*
 * Adds the money columns of the RptHistoricalStock grid to a column list according to the
 * operator's price rights. DealColumnsWithOperRights first passes the list to the base handling.
 * It then builds thirteen amount column settings. It appends all of them when the operator holds
 * 成本进价, and otherwise only the groups matched by each other price right the operator holds. The
 * caller's list is changed in place and nothing is returned.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月进销存Grid控件服务类
    /// </summary>
    public class RptHistoricalStockGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in place. Each of the thirteen settings built here is appended at most once
        /// per call, because every setting belongs to exactly one right group below. An operator
        /// holding none of the checked rights gets none of them.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs before any amount column is appended, so it only sees the
            // columns the caller passed in.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService operGrantService = new OperGrantService();
            //初始化(期初)
            t_sys_grid_column_setting init_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "init_amt", title = "期初成本金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            // All thirteen settings share the flag, width 110, right alignment, the amount
            // formatter and visible, sortable and printable flags; only field, title and
            // orderIndex differ. orderIndex carries the intended position (7, 8, 10, 12 and so
            // on), while the order of the Add calls below does not follow it.
            t_sys_grid_column_setting init_amt2 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "init_amt2", title = "期初售价金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            //期末进
            t_sys_grid_column_setting pi_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "pi_amt", title = "采购金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting so_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "so_amt", title = "批发金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting pos_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "pos_amt", title = "pos金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting avg_cost_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "avg_cost_amt", title = "销售成本", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            //调
            t_sys_grid_column_setting mi_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "mi_amt", title = "调入金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            t_sys_grid_column_setting mo_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "mo_amt", title = "调出金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            //期末存
            t_sys_grid_column_setting settle_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "settle_amt", title = "结存金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "" };
            t_sys_grid_column_setting settle_amt2 = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "settle_amt2", title = "结存售价金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            t_sys_grid_column_setting compute_settle_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "compute_settle_amt", title = "成本调整金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            t_sys_grid_column_setting avg_profit_amt = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "avg_profit_amt", title = "销售毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "" };
            t_sys_grid_column_setting settle_amt_notax = new t_sys_grid_column_setting { flag = "RptHistoricalStock", field = "settle_amt_notax", title = "不含税结存金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 27, operId = "" };
            // The price rights for operId decide which of the prebuilt settings are appended;
            // settings not appended are discarded when the method returns.
            var rights = operGrantService.GetPriceRights(operId);
            // 成本进价 alone unlocks every amount column, so the finer checks in the else branch are
            // skipped.
            if (rights.Contains(PriceGrantType.成本进价))
            {
                cols.Add(init_amt);
                cols.Add(init_amt2);
                cols.Add(pi_amt);
                cols.Add(so_amt);
                cols.Add(pos_amt);
                cols.Add(avg_cost_amt);
                cols.Add(mi_amt);
                cols.Add(mo_amt);
                cols.Add(settle_amt);
                cols.Add(settle_amt2);
                cols.Add(compute_settle_amt);
                cols.Add(avg_profit_amt);
                cols.Add(settle_amt_notax);
            }
            else
            {
                // Outside the 成本进价 case the checks are independent and cumulative. For example, an
                // operator with 零售价 and 购进价 receives init_amt2, pos_amt, settle_amt2 and pi_amt,
                // four columns in that order.
                if (rights.Contains(PriceGrantType.零售价))
                {
                    cols.Add(init_amt2);
                    cols.Add(pos_amt);
                    cols.Add(settle_amt2);
                }
                // 成本 covers the cost-side columns, including the derived compute_settle_amt,
                // avg_profit_amt and settle_amt_notax.
                if (rights.Contains(PriceGrantType.成本))
                {
                    cols.Add(init_amt);
                    cols.Add(avg_cost_amt);
                    cols.Add(settle_amt);
                    cols.Add(compute_settle_amt);
                    cols.Add(avg_profit_amt);
                    cols.Add(settle_amt_notax);
                }
                if (rights.Contains(PriceGrantType.购进价))
                {
                    cols.Add(pi_amt);
                }
                if (rights.Contains(PriceGrantType.批发价))
                {
                    cols.Add(so_amt);
                }
                // mi_amt and mo_amt appear in this branch only through 移动平均价. Holding all five
                // rights checked here gives the same thirteen columns as 成本进价, in a different
                // order.
                if (rights.Contains(PriceGrantType.移动平均价))
                {
                    cols.Add(mi_amt);
                    cols.Add(mo_amt);
                }
            }
        }
    }
}
