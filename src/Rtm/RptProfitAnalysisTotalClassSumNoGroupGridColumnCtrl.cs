/*
 * Extends a profit report's grid column list with amount, cost, profit, tax and stock columns,
 * chosen by the operator's price rights and two system settings. The method first lets the base
 * class process the list. It then builds each candidate column and reads the rights from
 * OperGrantService and the settings from SysSettingService. Finally it appends the matching
 * columns to the same list it was given. Nothing is removed or reordered here; each added column
 * carries its own orderIndex.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisTotalClassSumNoGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Works on cols in place, so the caller's list is the result. The base pass runs first,
        /// and the stock column below copies its flag from cols[0].
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var operGrantService = new OperGrantService();

            // These definitions are built on every call but are added only when a rights branch
            // below selects them; the others are discarded.
            var sales_amt_column = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassSumNoGroup",
                field = "so_amt", title = "销售金额", width = 79, align = "right",
                halign = "center", formatter = "amount", editor = "", sortable = "",
                hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5,
                operId = ""
            };

            var no_tax_inPrice_column = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassSumNoGroup",
                field = "not_tax_inPrice", title = "不含税销售金额", width = 120, align = "right",
                halign = "center", formatter = "amount", editor = "", sortable = "1",
                hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7,
                operId = ""
            };

            var sale_tax_column = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassSumNoGroup",
                field = "sale_tax", title = "税率", width = 120, align = "right",
                halign = "center", formatter = "rate", editor = "", sortable = "1",
                hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8,
                operId = ""
            };


            var sale_tax_amt_column = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassSumNoGroup",
                field = "sale_tax_amt", title = "税额", width = 120, align = "right",
                halign = "center", formatter = "amount", editor = "", sortable = "1",
                hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9,
                operId = ""
            };

            var avg_cost_amt_column = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassSumNoGroup",
                field = "avg_cost_amt", title = "销售成本", width = 79, align = "right",
                halign = "center", formatter = "amount", editor = "", sortable = "",
                hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10,
                operId = ""
            };

            var avg_profit_amt_column = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassSumNoGroup",
                field = "avg_profit_amt", title = "毛利", width = 79, align = "right",
                halign = "center", formatter = "amount", editor = "", editable = "1",
                sortable = "1", hidden = "0", checkbox = "", isPrint = "1",
                styler = "", orderIndex = 11, operId = ""
            };


            var no_tax_column = new t_sys_grid_column_setting()
            {
                flag = "RptProfitAnalysisTotalClassSumNoGroup",
                field = "not_tax_amt", title = "未含税额", width = 80, align = "left",
                halign = "center", formatter = "amount", editor = "", sortable = "0",
                hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19,
                operId = ""
            };

            // An operator may hold several rights at once, so the checks below test whether the
            // list contains a right rather than comparing a single value.
            List<PriceGrantType> cost_rights = operGrantService.GetPriceRights(operId);

            var sysSetService = new Domain.Admin.Implement.SysSettingService();
            // When this setting is on, the three tax columns (amount excluding tax, tax rate and
            // tax amount) are added alongside whichever sales columns the rights allow.
            var flag = sysSetService.ShowSysVarId("gross_profit_sale");

            // The setting is read with default "0"; only the exact value "1" adds the stock
            // column, and any other value hides it.
            var show_stockamt = sysSetService.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1";

            // CostRagNoSaleRag grants both sides: the sales, cost, profit and not-tax columns,
            // plus the optional stock and tax columns. The stock amount column is offered only in
            // this branch.
            if (cost_rights.Contains(PriceGrantType.CostRagNoSaleRag))
            {
                cols.Add(sales_amt_column);
                cols.Add(avg_cost_amt_column);
                cols.Add(avg_profit_amt_column);
                cols.Add(no_tax_column);
                if (show_stockamt) //显示库存金额
                {
                    // Takes flag from cols[0] rather than the literal used above, so the list must
                    // hold at least one entry after the base call or the indexing throws.
                    var stock_amt = new t_sys_grid_column_setting()
                    {
                        flag = cols[0].flag,
                        field = "stock_amt", title = "库存金额", width = 79, align = "right",
                        halign = "center", formatter = "amount", editor = "", sortable = "",
                        hidden = "0", checkbox = "", isPrint = "1", styler = "",
                        orderIndex = 18, operId = ""
                    };
                    cols.Add(stock_amt);
                }
                if (flag)
                {
                    cols.Add(no_tax_inPrice_column);
                    cols.Add(sale_tax_column);
                    cols.Add(sale_tax_amt_column);
                }
            }
            else
            {
                // The two checks in this branch are independent. An operator holding both
                // SaleRagNoCostRag and CostRag gets the sales columns and the cost and profit
                // columns, while one holding neither gets no amount columns.
                if (cost_rights.Contains(PriceGrantType.SaleRagNoCostRag))
                {
                    cols.Add(sales_amt_column);
                    cols.Add(no_tax_column);
                    if (flag)
                    {
                        cols.Add(no_tax_inPrice_column);
                        cols.Add(sale_tax_column);
                        cols.Add(sale_tax_amt_column);
                    }
                }
                if (cost_rights.Contains(PriceGrantType.CostRag))
                {
                    cols.Add(avg_cost_amt_column);
                    cols.Add(avg_profit_amt_column);
                }
            }

        }
    }
}
