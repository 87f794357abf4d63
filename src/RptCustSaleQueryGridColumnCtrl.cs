/*
 * Adds price-sensitive columns to the grids of the customer sales query. The grid is identified by
 * the flag passed to the constructor. DealColumnsWithOperRights first runs the base processing,
 * then picks positions for the cost and gross profit columns for that grid. It then appends cost,
 * profit and, on the detail grid, box price columns according to the operator's price rights.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// 销售管理->客户销售查询，前端表格列定制服务
    /// </summary>
    public class RptCustSaleQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Set only by the one-argument constructor; with the parameterless constructor it stays
        /// null, so no switch case matches and the added columns carry a null flag.
        /// </summary>
        private string gridFlag;

        public RptCustSaleQueryGridColumnCtrl() { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="gridFlag">gridFlag</param>
        public RptCustSaleQueryGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        /// <summary>
        /// 处理列表列
        /// </summary>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //调用基类
            base.DealColumnsWithOperRights(operId, cols);

            //确定成本列顺序、毛利列顺序
            int costAmtOrderIndex = 12;
            int profitOrderIndex = 13;
            // Unknown flags keep the defaults of 12 and 13; RptCustSaleQueryCusItem, for example,
            // places cost at 18 and profit at 19. In every case profit sits right after cost.
            switch (gridFlag)
            {
                case "RptCustSaleQueryCusSummary":
                    costAmtOrderIndex = 12;
                    profitOrderIndex = 13;
                    break;
                case "RptCustSaleQueryCusItem":
                    costAmtOrderIndex = 18;
                    profitOrderIndex = 19;
                    break;
                case "RptCustSaleQueryCusOper":
                    costAmtOrderIndex = 12;
                    profitOrderIndex = 13;
                    break;
                case "RptCustSaleQueryAreaSummary":
                    costAmtOrderIndex = 12;
                    profitOrderIndex = 13;
                    break;
                case "RptCustSaleQueryCusCls":
                    costAmtOrderIndex = 14;
                    profitOrderIndex = 15;
                    break;
                case "RptCustSaleQueryCusBrand":
                    costAmtOrderIndex = 14;
                    profitOrderIndex = 15;
                    break;
                case "RptCustSaleQueryDetail":
                    costAmtOrderIndex = 19;
                    profitOrderIndex = 20;
                    break;
            }

            //权限信息准备
            OperGrantService operRights = new OperGrantService();
            // All three column definitions are built on each call, even when the rights later add
            // none of them; each one takes the grid flag, so it belongs to the grid being
            // processed.
            t_sys_grid_column_setting costAmt_col = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cost_amt",
                title = "成本金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = costAmtOrderIndex,
                operId = ""
            };
            // The profit column binds to field avg_amt and is not sortable, unlike the cost and
            // box price columns.
            t_sys_grid_column_setting profit_col = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "avg_amt",
                title = "毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = profitOrderIndex,
                operId = ""
            };
            // Box price has a fixed orderIndex of 22 and can only be added for the
            // RptCustSaleQueryDetail grid.
            t_sys_grid_column_setting comprice_col = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "com_price",
                title = "箱价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = ""
            };
            // Rights are read once per call, and every check below works on this list.
            List<PriceGrantType> priceRights = operRights.GetPriceRights(operId);
            // With NoPriceGrant in the list, cost and profit are always added, plus box price on
            // the detail grid, whatever other rights are present.
            if (priceRights.Contains(PriceGrantType.NoPriceGrant))
            {
                cols.Add(costAmt_col);
                cols.Add(profit_col);
                //销售明细报表显示箱价
                if (gridFlag == "RptCustSaleQueryDetail")
                {
                    cols.Add(comprice_col);
                }
            }
            else
            {
                // Otherwise each column has its own rule: cost needs ManualSalePrice, profit needs
                // both ManualSalePrice and ManualInPrice, and box price needs ManualInPrice on the
                // detail grid. For example, an operator with only ManualInPrice on the detail grid
                // gets just the box price column.
                if (priceRights.Contains(PriceGrantType.ManualSalePrice))
                {
                    cols.Add(costAmt_col);
                }

                if (priceRights.Contains(PriceGrantType.ManualSalePrice) && priceRights.Contains(PriceGrantType.ManualInPrice))
                {
                    cols.Add(profit_col);
                }

                if (gridFlag == "RptCustSaleQueryDetail" && priceRights.Contains(PriceGrantType.ManualInPrice))
                {
                    cols.Add(comprice_col);
                }
            }
        }
    }
}
