/*
 * Adjusts the price-analysis grid's columns to the operator's price rights after the base class
 * has processed them. Five column settings are built on each call, for sale amount, profit amount,
 * their shares and the margin, and appended to the caller's list. Full rights add all five,
 * sell-price rights add the amount and its share, and cost-and-profit rights add profit, profit
 * share and margin. An operator with neither full nor cost-and-profit rights also loses an
 * existing kb_sale_amt column.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalePriceAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Works on cols in place. Base handling runs first, so the kb_sale_amt lookup below
        /// searches the list as the base left it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            var _operGrantService = new Domain.Admin.Implement.OperGrantService();
            // Unlike the summary grid's settings, these use the flag "RptSalePriceClass" and are
            // sortable. The orderIndex values 3, 5, 6, 8 and 9 set where each column sits.
            var colSetting1 = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptSalePriceClass"
                    ,
                field = "sale_amt"
                    ,
                title = "销售金额"
                    ,
                width = 120
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "amount"
                    ,
                editor = ""
                    ,
                sortable = "1"
                    ,
                hidden = "0"
                    ,
                checkbox = "0"
                    ,
                isPrint = "1"
                    ,
                styler = ""
                    ,
                orderIndex = 3
                    ,
                operId = ""
            };
            var colSetting2 = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptSalePriceClass"
                    ,
                field = "avg_profit_amt"
                    ,
                title = "毛利额"
                    ,
                width = 120
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "amount"
                    ,
                editor = ""
                    ,
                sortable = "1"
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
            var colSetting3 = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptSalePriceClass"
                    ,
                field = "sale_amt_rate"
                    ,
                title = "金额占比"
                    ,
                width = 120
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "percent"
                    ,
                editor = ""
                    ,
                sortable = "1"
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
            var colSetting4 = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptSalePriceClass"
                    ,
                field = "avg_profit_amt_rate"
                    ,
                title = "毛利占比"
                    ,
                width = 120
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "percent"
                    ,
                editor = ""
                    ,
                sortable = "1"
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
            var colSetting5 = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptSalePriceClass"
                    ,
                field = "profit_rate"
                    ,
                title = "毛利率"
                    ,
                width = 120
                    ,
                align = "right"
                    ,
                halign = "center"
                    ,
                formatter = "percent"
                    ,
                editor = ""
                    ,
                sortable = "1"
                    ,
                hidden = "0"
                    ,
                checkbox = "0"
                    ,
                isPrint = "1"
                    ,
                styler = ""
                    ,
                orderIndex = 9
                    ,
                operId = ""
            };

            var priceRights = _operGrantService.GetPriceRights(operId);
            // All adds every column in field order. Otherwise the two rights are checked
            // separately, so an operator holding both gets the same five columns. They are
            // appended with sale amount and amount share first, then profit, profit share and
            // margin.
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(colSetting1);
                cols.Add(colSetting2);
                cols.Add(colSetting3);
                cols.Add(colSetting4);
                cols.Add(colSetting5);
            }
            else
            {
                if (priceRights.Contains(PriceGrantType.SellPrice))
                {
                    cols.Add(colSetting1);
                    cols.Add(colSetting3);
                }
                if (priceRights.Contains(PriceGrantType.CostAndProfit))
                {
                    cols.Add(colSetting2);
                    cols.Add(colSetting4);
                    cols.Add(colSetting5);
                }
                else
                {
                    // Find returns only the first column whose field is kb_sale_amt, so at most
                    // one such column is removed, and a missing one is ignored. Operators with All
                    // never reach this branch, so they keep the column.
                    var para_kb_sale_amt = cols.Find(c => c.field == "kb_sale_amt");
                    if (para_kb_sale_amt != null)
                        cols.Remove(para_kb_sale_amt);
                }
            }
        }
    }
}
