/*
 * Adds price-related columns to a profit-analysis grid according to the operator's price rights.
 * DealColumnsWithOperRights lets the base class process the column list first. It then builds
 * fixed column definitions and appends to the caller's list only those the operator's price grants
 * allow.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisWItemGridColumnCtrl : BaseGridColumnCtrl
    {
        ISysSettingService _sysSetSrv;
        public RptProfitAnalysisWItemGridColumnCtrl()
            : base()
        {
            _sysSetSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        }

        /// <summary>
        /// 根据操作员权限过滤列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing runs first, and cols must still hold at least one entry afterwards,
            // because every new definition reads cols[0].flag.
            base.DealColumnsWithOperRights(operId, cols);
            var operGrantSrv = new Domain.Admin.Implement.OperGrantService();
            // Each definition copies the flag of the first existing column. The orderIndex values
            // run from 13 to 25 with gaps at 19 and 23, and the order of the Add calls below does
            // not follow them.
            var col1 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_sale_price", title = "销售均价", width = 100, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            var col2 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "so_amt", title = "销售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            var col3 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_cost_price", title = "成本均价", width = 100, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            var col4 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_cost_amt", title = "销售成本", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            var col5 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "not_cost_amt", title = "不含税成本", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            // Among the new definitions, only the two profit columns col6 and col9 are marked
            // editable.
            var col6 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_profit_amt", title = "毛利", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            var col7 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "send_qty", title = "赠送数量", width = 100, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            var col8 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "send_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            var col9 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_notsend_profit_amt", title = "不含赠送的毛利", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            var col10 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "source_price", title = "参考原价", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            var col11 = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "source_amt", title = "原价金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 25, operId = "" };

            // A grant of All adds the sale and cost columns together. Otherwise sale rights and
            // cost rights are checked independently, and holding both adds the same columns as
            // All, only in a different list order.
            var priceGrants = operGrantSrv.GetPriceRights(operId);
            if (priceGrants.Contains(PriceGrantType.All))
            {
                cols.Add(col2);
                cols.Add(col4);
                cols.Add(col6);
                cols.Add(col5);
                cols.Add(col9);
                cols.Add(col7);
                cols.Add(col8);
                cols.Add(col1);
                cols.Add(col3);
            }
            else
            {

                // Sale rights add sale amount, gift quantity, gift amount and average sale price.
                if (priceGrants.Contains(PriceGrantType.SalePriceAndAmt))
                {
                    cols.Add(col2);
                    cols.Add(col7);
                    cols.Add(col8);
                    cols.Add(col1);
                }

                // Cost rights add sales cost, gross profit, tax-exclusive cost, profit excluding
                // gifts and average cost price; an operator with neither grant gets none of these
                // columns.
                if (priceGrants.Contains(PriceGrantType.CostPriceAndAmt))
                {
                    cols.Add(col4);
                    cols.Add(col6);
                    cols.Add(col5);
                    cols.Add(col9);
                    cols.Add(col3);
                }
            }
        }
    }
}
