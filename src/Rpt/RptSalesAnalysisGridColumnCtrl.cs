/*
 * Adds report-specific amount and percentage columns to the RptSalesAnalysis grid after the base
 * class has processed the column list for the operator. Seven column settings are built in memory,
 * then OperGrantService.GetPriceRights decides which of them are appended to the caller's list.
 * That list is changed in place and nothing is returned. The base call runs first, so these
 * columns are added after whatever it leaves and are not part of the list it handles.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月度经营情况统计表
    /// </summary>
    public class RptSalesAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Appends to cols according to the price-right types returned for operId; if none of the
        /// three checked types is present, nothing is added beyond what the base call produced.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService grantService = new OperGrantService();
            // All seven settings share the flag, width, alignment and visibility values and differ
            // only in field, title, formatter and orderIndex; the orderIndex values used are 2, 3,
            // 4, 6, 7, 9 and 10, so positions 5 and 8 are not filled here.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting
            {
                flag = "RptSalesAnalysis",
                field = "stock_amt",
                title = "库存金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };

            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting
            {
                flag = "RptSalesAnalysis",
                field = "month_sale_amt",
                title = "月销售金额",
                width = 120,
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

            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting
            {
                flag = "RptSalesAnalysis",
                field = "month_avg_profitamt",
                title = "月销售毛利",
                width = 120,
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
            t_sys_grid_column_setting col4 = new t_sys_grid_column_setting
            {
                flag = "RptSalesAnalysis",
                field = "month_profitamt",
                title = "月净利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting
            {
                flag = "RptSalesAnalysis",
                field = "year_saleamt",
                title = "年销售金额",
                width = 120,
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
            // have_percent is the only one of these columns formatted as percent rather than
            // amount.
            t_sys_grid_column_setting col6 = new t_sys_grid_column_setting
            {
                flag = "RptSalesAnalysis",
                field = "have_percent",
                title = "完成率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting col7 = new t_sys_grid_column_setting
            {
                flag = "RptSalesAnalysis",
                field = "kb_sale_amt",
                title = "销售扣补金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            // The first check takes priority: HavePriceHaveInstrads adds all seven columns in
            // orderIndex order, and the other two types are then not examined.
            List<PriceGrantType> typeList = grantService.GetPriceRights(operId);
            //即看到数量又看到金额
            if (typeList.Contains(PriceGrantType.HavePriceHaveInstrads))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
                cols.Add(col5);
                cols.Add(col6);
                cols.Add(col7);
            }
            else
            {
                // Without HavePriceHaveInstrads the two remaining types are checked independently
                // and their sets do not overlap: NoPriceHaveInstrads adds month_sale_amt,
                // year_saleamt and have_percent, while HavePriceNoIntrads adds stock_amt,
                // month_avg_profitamt, month_profitamt and kb_sale_amt. An operator holding both
                // gets all seven, but appended as col2, col5, col6, col1, col3, col4, col7, so
                // list order differs from orderIndex order.
                if (typeList.Contains(PriceGrantType.NoPriceHaveInstrads))
                {
                    cols.Add(col2);
                    cols.Add(col5);
                    cols.Add(col6);
                }
                if (typeList.Contains(PriceGrantType.HavePriceNoIntrads))
                {
                    cols.Add(col1);
                    cols.Add(col3);
                    cols.Add(col4);
                    cols.Add(col7);
                }
            }
        }
    }
}
