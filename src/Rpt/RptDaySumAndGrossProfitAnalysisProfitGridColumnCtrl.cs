/*
 * Extends the profit view's grid column list with twelve money columns, chosen by the operator's
 * price rights. After the base class has handled the list, one setting object is built per column,
 * all with the same flag, width and alignment. A subset is then appended to the caller's list
 * according to the grant types returned for the operator. Amount columns and cost-side columns
 * (cost, profit, rate) are gated separately, and a combined grant shows them all.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Column controller for the profit view; its only member is the override below, which changes
    /// the list it is given rather than returning a new one.
    /// </summary>
    public class RptDaySumAndGrossProfitAnalysisProfitGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Only appends to cols and never removes anything; if none of the three grant types
        /// checked below is found, the list stays as the base call left it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so whatever it does to cols happens before these
            // columns are appended after it.
            base.DealColumnsWithOperRights(operId, cols);
            // A new grant service is created on every call and is used only for the price-rights
            // lookup further down.
            OperGrantService operGrantService = new OperGrantService();
            // Overall sales amount column. Every column here uses flag
            // RptDaySumAndGrossProfitAnalysisProfit, width 80, right-aligned cells with centered
            // headers, isPrint 1, hidden 0 and an empty operId.
            t_sys_grid_column_setting saleAmtGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "total_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            // Overall cost column, orderIndex 4; it is added only under the combined grant or
            // CostGrant.
            t_sys_grid_column_setting saleCostGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "avg_cost_amt",
                title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            // The profit columns are grouped with cost, not with amount, in the grant checks
            // below, so AmtGrant alone never shows them.
            t_sys_grid_column_setting saleProfitGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "avg_profit_amt",
                title = "销售毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            // Rate columns use the percent formatter instead of amount, and the four rate columns
            // are the only ones that do.
            t_sys_grid_column_setting saleRateGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "avg_rate",
                title = "销售毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            // The retail block starts here. Its orderIndex runs from 7 to 10, mirroring the
            // overall block at 3 to 6, but it reads the sale_* fields.
            t_sys_grid_column_setting retailSaleAmtGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "sale_amt",
                title = "零售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting retailSaleCostGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "sale_cost",
                title = "零售成本",
                width = 80,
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
                operId = ""
            };           
            t_sys_grid_column_setting retailSaleProfitGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "sale_profit",
                title = "零售毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting retailSaleRateGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "sale_rate",
                title = "零售毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // The wholesale block follows with orderIndex 11 to 14 and reads the so_* fields.
            t_sys_grid_column_setting wsSaleAmtGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "so_amt",
                title = "批发金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            t_sys_grid_column_setting wsSaleCostGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "so_cost",
                title = "批发成本",
                width = 80,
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
                operId = ""
            };
            t_sys_grid_column_setting wsSaleProfitGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "so_profit",
                title = "批发毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            t_sys_grid_column_setting wsSaleRateGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisProfit",
                field = "so_rate",
                title = "批发毛利率",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            // The rights list alone decides what is appended; the checks below look only for
            // AmtCostGrant, AmtGrant and CostGrant, and any other value in it has no effect here.
            List<PriceGrantType> grantTypes = operGrantService.GetPriceRights(operId);
            // The combined grant wins outright: all twelve columns are added in orderIndex order,
            // and the separate grants are not looked at.
            if (grantTypes.Contains(PriceGrantType.AmtCostGrant))
            {
                cols.Add(saleAmtGridCol);
                cols.Add(saleCostGridCol);
                cols.Add(saleProfitGridCol);
                cols.Add(saleRateGridCol);
                cols.Add(retailSaleAmtGridCol);
                cols.Add(retailSaleCostGridCol);
                cols.Add(retailSaleProfitGridCol);
                cols.Add(retailSaleRateGridCol);
                cols.Add(wsSaleAmtGridCol);
                cols.Add(wsSaleCostGridCol);
                cols.Add(wsSaleProfitGridCol);
                cols.Add(wsSaleRateGridCol);
            }

            else
            {
                // Without the combined grant, the two separate grants are tested independently. An
                // operator holding both still gets all twelve columns, but they are appended as
                // three amounts followed by nine cost-side columns, not in orderIndex order.
                if (grantTypes.Contains(PriceGrantType.AmtGrant))
                {
                    cols.Add(saleAmtGridCol);
                    cols.Add(retailSaleAmtGridCol);
                    cols.Add(wsSaleAmtGridCol);
                }

                // Cost rights bring in cost, profit and rate for each of the three blocks, so an
                // operator with only AmtGrant sees amounts but no profit or rate.
                if (grantTypes.Contains(PriceGrantType.CostGrant))
                {
                    cols.Add(saleCostGridCol);
                    cols.Add(saleProfitGridCol);
                    cols.Add(saleRateGridCol);
                    cols.Add(retailSaleCostGridCol);
                    cols.Add(retailSaleProfitGridCol);
                    cols.Add(retailSaleRateGridCol);
                    cols.Add(wsSaleCostGridCol);
                    cols.Add(wsSaleProfitGridCol);
                    cols.Add(wsSaleRateGridCol);
                }
            }
        }
    }
}
