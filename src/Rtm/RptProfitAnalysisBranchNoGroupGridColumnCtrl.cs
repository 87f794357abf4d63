/*
 * Appends the columns that depend on price rights to the grid of the ungrouped branch profit
 * analysis report, after the base class has processed the list. Seven column settings are built
 * with this report's flag. Which ones are added depends on the operator's price rights and on the
 * "gross_profit_sale" system setting. Holding Zero adds the sales, cost, profit and not_tax_amt
 * columns outright. Without Zero, Three adds the sales columns and Two the cost and profit
 * columns. Apart from its flag, it differs from RptProfitAnalysisBranchGridColumnCtrl only in
 * marking so_amt and avg_cost_amt sortable.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisBranchNoGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// No value is returned; cols grows in place. The settings are newly created on every call.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before anything below, so the columns that depend on rights land after the base
            // class's work on cols.
            base.DealColumnsWithOperRights(operId, cols);
            
            var _operGrantSrv = new OperGrantService();

            // orderIndex runs 8 through 13 for the sales, tax, cost and profit columns and jumps
            // to 19 for not_tax_amt.
            t_sys_grid_column_setting so_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchNoGroup",
                field = "so_amt",
                title = "销售金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = "",
            };
            t_sys_grid_column_setting not_tax_inPrice = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchNoGroup",
                field = "not_tax_inPrice",
                title = "不含税销售金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = "",
            };
            // The only column using the "rate" formatter. It and its two neighbours,
            // not_tax_inPrice and sale_tax_amt, are added as one unit.
            t_sys_grid_column_setting sale_tax = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchNoGroup",
                field = "sale_tax",
                title = "税率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "rate",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = "",
            };
            t_sys_grid_column_setting sale_tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchNoGroup",
                field = "sale_tax_amt",
                title = "税额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = "",
            };
            t_sys_grid_column_setting avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchNoGroup",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = "",
            };
            // editable is assigned on this column alone.
            t_sys_grid_column_setting avg_profit_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchNoGroup",
                field = "avg_profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            // Left-aligned, with sortable "0" and checkbox "0", unlike the other amount columns.
            t_sys_grid_column_setting not_tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranchNoGroup",
                field = "not_tax_amt",
                title = "未含税额",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = "",
            };
            // The rights list controls every addition below. If it holds none of Zero, Two or
            // Three, nothing is added here.
            var s = _operGrantSrv.GetPriceRights(operId);
            ISysSettingService _sysSettingService = new SysSettingService();
            // Evaluated once per call before the branching, and consulted only where so_amt is
            // added.
            var isShowPRice = _sysSettingService.ShowSysVarId("gross_profit_sale");
            // Example: Zero with the setting on adds seven columns in the order so_amt,
            // avg_cost_amt, avg_profit_amt, not_tax_amt, not_tax_inPrice, sale_tax, sale_tax_amt.
            // Two and Three are then ignored.
            if (s.Contains(PriceGrantType.Zero))
            {
                cols.Add(so_amt);
                cols.Add(avg_cost_amt);
                cols.Add(avg_profit_amt);
                cols.Add(not_tax_amt);

                if (isShowPRice)
                {
                    cols.Add(not_tax_inPrice);
                    cols.Add(sale_tax);
                    cols.Add(sale_tax_amt);
                }
            }
            else
            {
                // Three and Two are separate tests with disjoint columns. Three alone with the
                // setting off adds two columns, so_amt and not_tax_amt.
                if (s.Contains(PriceGrantType.Three))
                {
                    cols.Add(so_amt);
                    cols.Add(not_tax_amt);

                    if (isShowPRice)
                    {
                        cols.Add(not_tax_inPrice);
                        cols.Add(sale_tax);
                        cols.Add(sale_tax_amt);
                    }
                }
                // With Two but not Three, cost and profit are added without any sales or tax
                // column.
                if (s.Contains(PriceGrantType.Two))
                {
                    cols.Add(avg_cost_amt);
                    cols.Add(avg_profit_amt);
                }
            }
        }
    }
}
