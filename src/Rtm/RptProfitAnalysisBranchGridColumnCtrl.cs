/*
 * Builds the amount columns of the branch profit analysis grid that depend on the operator's
 * rights, and appends them to the column list it is given. After the base class has handled the
 * list, the override creates seven column settings. It reads the operator's price rights and the
 * "gross_profit_sale" system setting, then adds a subset of those columns. Price right Zero alone
 * selects every amount column. Otherwise Three contributes the sales-side columns and Two the cost
 * and profit columns. The three tax columns appear only alongside so_amt, and only when the
 * setting is on.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisBranchGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Returns nothing and extends cols in place. New settings go on the end of the list, each
        /// carrying its own orderIndex of 8 to 13, or 19.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so whatever it does to cols happens before any column
            // below is appended.
            base.DealColumnsWithOperRights(operId, cols);

            var _operGrantSrv = new OperGrantService();

            // Every setting is built fresh on each call and tagged with this report's flag, so no
            // two calls share column objects.
            t_sys_grid_column_setting so_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranch",
                field = "so_amt",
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
                orderIndex = 8,
                operId = "",
            };
            // not_tax_inPrice, sale_tax and sale_tax_amt are only ever added together, and only
            // when isShowPRice is true. sale_tax is the one column using the "rate" formatter.
            t_sys_grid_column_setting not_tax_inPrice = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranch",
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
            t_sys_grid_column_setting sale_tax = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranch",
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
                flag = "RptProfitAnalysisBranch",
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
            // Like so_amt, this column leaves sortable empty, whereas the others set it to "1" or
            // "0".
            t_sys_grid_column_setting avg_cost_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranch",
                field = "avg_cost_amt",
                title = "销售成本",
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
                orderIndex = 12,
                operId = "",
            };
            // The only column in this set that assigns editable.
            t_sys_grid_column_setting avg_profit_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranch",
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
            // The other amount columns are right-aligned, but this one is left-aligned. Its
            // orderIndex of 19 sits well after the 8 to 13 of the rest.
            t_sys_grid_column_setting not_tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptProfitAnalysisBranch",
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
            // The rights list decides every addition below. If it holds none of Zero, Two or
            // Three, cols keeps only what the base call left in it.
            var s = _operGrantSrv.GetPriceRights(operId);
            ISysSettingService _sysSettingService = new SysSettingService();
            // Read on every call. A true result adds the three tax columns wherever so_amt is
            // added.
            var isShowPRice = _sysSettingService.ShowSysVarId("gross_profit_sale");
            // When Zero is present, Two and Three are never checked. Example: Zero with the
            // setting off adds so_amt, avg_cost_amt, avg_profit_amt and not_tax_amt, four columns.
            // With the setting on it adds seven.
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
                // Three and Two are tested independently and their column sets do not overlap, so
                // holding both adds no column twice. Example: Three and Two with the setting on
                // add so_amt, not_tax_amt, the three tax columns, avg_cost_amt and avg_profit_amt.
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
                // Two without Three adds only cost and profit. The tax columns never appear unless
                // Three or Zero is held.
                if (s.Contains(PriceGrantType.Two))
                {
                    cols.Add(avg_cost_amt);
                    cols.Add(avg_profit_amt);
                }
            }
        }
    }
}
