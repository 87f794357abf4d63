/*
 * Adds the sales amount, sales cost and profit columns to the profit report grid according to the
 * operator's price rights. It also adds a stock amount column for operators with All rights when
 * rptprofit_stockamt is "1". The new columns copy flag from cols[0], so the list must be non-empty
 * after the base call, and their orderIndex values are 8, 9 and 10, with 18 for stock amount.
 */
using System.Xml.Serialization;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptProfitAnalysisNoGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Read only inside the All branch, to check rptprofit_stockamt.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        public RptProfitAnalysisNoGroupGridColumnCtrl()
        {
            _sysSetSrv = new SysSettingService();
        }
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing runs first, and the additions below read cols[0] afterwards.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService grantSrv = new OperGrantService();
            t_sys_grid_column_setting colSoAmt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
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
            t_sys_grid_column_setting colAvgCostAmt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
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
                orderIndex = 9,
                operId = "",
            };
            t_sys_grid_column_setting colAvgProfitAmt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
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
                orderIndex = 10,
                operId = "",
            };


            // All adds the three columns in the same order that SoAmt plus CostPrice would give:
            // so_amt, avg_cost_amt, then avg_profit_amt. Holding neither right adds none of them.
            List<PriceGrantType> priceRights = grantSrv.GetPriceRights(operId);
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(colSoAmt);
                cols.Add(colAvgCostAmt);
                cols.Add(colAvgProfitAmt);

                t_sys_grid_column_setting colStockAMT;
                // Unlike the item-level grid, stock amount is offered here only with All rights,
                // so CostPrice alone never shows it. No stock quantity column is added in this
                // grid.
                if (_sysSetSrv.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1")
                {
                    colStockAMT = new t_sys_grid_column_setting()
                    {
                        flag = cols[0].flag,
                        field = "stock_amt",
                        title = "库存金额",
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
                        orderIndex = 18,
                        operId = "",
                    };
                    cols.Add(colStockAMT);
                }
            }
            else
            {
                // SoAmt grants only the sales amount column.
                if (priceRights.Contains(PriceGrantType.SoAmt))
                {
                    cols.Add(colSoAmt);
                }
                // CostPrice grants the sales cost and profit columns together.
                if (priceRights.Contains(PriceGrantType.CostPrice))
                {
                    cols.Add(colAvgCostAmt);
                    cols.Add(colAvgProfitAmt);
                }
            }
        }
    }
}
