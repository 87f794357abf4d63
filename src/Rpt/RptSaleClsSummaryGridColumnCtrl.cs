/*
 * Adds the money columns of the class sales summary grid according to the operator's price rights,
 * after the base class has processed the column list. Four column settings are built on each call
 * and appended to the caller's list. Full rights add all four, sell-price rights add the sale
 * amount, and cost-and-profit rights add cost, profit and margin. Without any of these rights,
 * none of the four is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleClsSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Changes cols in place. The base call runs first, so its handling applies to the list
        /// before these columns are appended.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // A new grant service is created on each call and used only to read this operator's
            // price rights.
            var _operGrantService = new OperGrantService();

            // flag ties each setting to this report's grid, and field names a property of the
            // summary row. orderIndex 5 to 8 places the four columns in sequence, and operId is
            // left empty.
            var colSetting1 = new t_sys_grid_column_setting
            {
                flag = "RptSaleClsSummary"
                    ,
                field = "sale_amt"
                    ,
                title = "销售金额"
                    ,
                width = 110
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "amount"
                    ,
                editor = ""
                    ,
                sortable = "0"
                    ,
                hidden = "0"
                    ,
                checkbox = "0"
                    ,
                isPrint = "1"
                    ,
                styler = ""
                    ,
                orderIndex = 5
                    ,
                operId = ""
            };
            var colSetting2 = new t_sys_grid_column_setting
            {
                flag = "RptSaleClsSummary"
                    ,
                field = "avg_cost_amt"
                    ,
                title = "销售成本"
                    ,
                width = 110
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "amount"
                    ,
                editor = ""
                    ,
                sortable = "0"
                    ,
                hidden = "0"
                    ,
                checkbox = "0"
                    ,
                isPrint = "1"
                    ,
                styler = ""
                    ,
                orderIndex = 6
                    ,
                operId = ""
            };
            var colSetting3 = new t_sys_grid_column_setting
            {
                flag = "RptSaleClsSummary"
                    ,
                field = "avg_profit_amt"
                    ,
                title = "毛利"
                    ,
                width = 110
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "amount"
                    ,
                editor = ""
                    ,
                sortable = "0"
                    ,
                hidden = "0"
                    ,
                checkbox = "0"
                    ,
                isPrint = "1"
                    ,
                styler = ""
                    ,
                orderIndex = 7
                    ,
                operId = ""
            };
            // The margin column uses the percent formatter because avg_rate is a ratio, such as
            // 0.25 for profit 30 on amount 120.
            var colSetting4 = new t_sys_grid_column_setting
            {
                flag = "RptSaleClsSummary"
                    ,
                field = "avg_rate"
                    ,
                title = "毛利率"
                    ,
                width = 90
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "percent"
                    ,
                editor = ""
                    ,
                sortable = "0"
                    ,
                hidden = "0"
                    ,
                checkbox = "0"
                    ,
                isPrint = "1"
                    ,
                styler = ""
                    ,
                orderIndex = 8
                    ,
                operId = ""
            };
            var priceRights = _operGrantService.GetPriceRights(operId);
            // All grants the four columns in one step. Otherwise the two rights are checked
            // independently, so an operator holding both also gets all four, in the same order:
            // sale amount, cost, profit, margin.
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(colSetting1);
                cols.Add(colSetting2);
                cols.Add(colSetting3);
                cols.Add(colSetting4);
            }
            else
            {
                if (priceRights.Contains(PriceGrantType.SellPrice))
                {
                    cols.Add(colSetting1);
                }
                if (priceRights.Contains(PriceGrantType.CostAndProfit))
                {
                    cols.Add(colSetting2);
                    cols.Add(colSetting3);
                    cols.Add(colSetting4);
                }
            }
        }
    }
}
