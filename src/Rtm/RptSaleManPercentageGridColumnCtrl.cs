/*
 * Adds the reference profit and profit-rate columns to a salesperson performance grid when the
 * RptSalemanProfit sale setting is 1. For the brand and class summary grids, it also adds hidden
 * cost and discount-amount columns. The grid flag given to the constructor decides each new
 * column's orderIndex, and the caller's column list is changed in place.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 员工业绩统计列控制
    /// </summary>
    public class RptSaleManPercentageGridColumnCtrl:IGridColumnCtrl
    {
        /// <summary>
        /// Created once per instance and read on every DealColumnsWithOperRights call.
        /// </summary>
        ISaleSettingService _saleSet;
        /// <summary>
        /// 列表标识
        /// </summary>
        private string gridFlag;
        /// <summary>
        /// gridFlag may be null or empty; the first DealColumnsWithOperRights call then replaces it
        /// with RptSaleManPercentageSum for this and later calls.
        /// </summary>
        public RptSaleManPercentageGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
            _saleSet = new SaleSettingService();
        }
        /// <summary>
        /// 处理列的权限依赖
        /// </summary>
        /// <param name="operId">操作员</param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Order slots start from a base of 8, with cost at the base and discount at base+1.
            // Sum and Vip grids put profit and rate at 11 and 12, and ItemDetail puts them at 13
            // and 14. Brand and class grids move the base to 13, giving 13, 14, 15 and 16. Any
            // other flag keeps profit and rate at 10 and 11.
            var orderIndexStepIndex = 8;
            var orderIndexStepIndex1 = orderIndexStepIndex + 1;
            var orderIndex = orderIndexStepIndex + 2;
            var orderIndex1 = orderIndexStepIndex + 3;
            if (string.IsNullOrEmpty(gridFlag)) gridFlag = "RptSaleManPercentageSum";
            switch (gridFlag)
            {
                case "RptSaleManPercentageSum":
                case "RptSaleManPercentageVip":
                    orderIndex = orderIndexStepIndex + 3;
                    orderIndex1 = orderIndexStepIndex + 4;
                    break;
                case "RptSaleManPercentageItemDetail":
                    orderIndex = orderIndexStepIndex + 5;
                    orderIndex1 = orderIndexStepIndex + 6;
                    break;
                case "RptSaleManPercentageBrandSum":
                case "RptSaleManPercentageClassSum":
                    orderIndexStepIndex = 13;
                    orderIndexStepIndex1 = orderIndexStepIndex + 1;
                    orderIndex = orderIndexStepIndex + 2;
                    orderIndex1 = orderIndexStepIndex + 3;
                    break;
                default:
                    break;
            }
            // Cost and discount columns are hidden and not printed, while profit and rate are
            // visible and printed.
            var costCol = new t_sys_grid_column_setting
            {
                flag = gridFlag,

                field = "cost_price",
                title = "成本",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = orderIndexStepIndex,
                operId = ""
            };
            var posCol = new t_sys_grid_column_setting
            {
                flag = gridFlag,

                field = "pos_dct_amt",
                title = "优惠金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = orderIndexStepIndex1,
                operId = ""
            };

            var colProfit = new t_sys_grid_column_setting
            {
                flag = gridFlag,

                field = "profit_amt",
                title = "参考毛利",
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
                orderIndex = orderIndex,
                operId = ""
            };
            var colRate = new t_sys_grid_column_setting
            {
                flag = gridFlag,

                field = "profit_rate",
                title = "参考毛利率",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = orderIndex1,
                operId = ""
            };
            // Nothing is added unless the setting is 1. A column is added only if no existing
            // column has the same field, so repeated calls never duplicate it, and an existing
            // column keeps its own order and visibility.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                if (!cols.Exists(c => c.field == colProfit.field)) cols.Add(colProfit);
                if (!cols.Exists(c => c.field == colRate.field)) cols.Add(colRate);
                // Only the brand and class summary grids get the cost and discount columns.
                switch (gridFlag)
                {
                    case "RptSaleManPercentageBrandSum":
                    case "RptSaleManPercentageClassSum":
                        if (!cols.Exists(c => c.field == costCol.field)) cols.Add(costCol);
                        if (!cols.Exists(c => c.field == posCol.field)) cols.Add(posCol);
                        break;
                    default:
                        break;
                }
            }
        }

       
    }
}
