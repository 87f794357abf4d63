/*
 * Adds the money columns of the store profit grid after the base column handling, choosing them by
 * the operator's price rights. Full rights get sales amount, sales cost and profit, plus stock
 * amount when the rptprofit_stockamt setting is "1". Partial rights get only the subset that
 * matches each right held.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店毛利报表列控制
    /// </summary>
    public class RptProfitAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        private ISysSettingService _sysSetSrv;

        public RptProfitAnalysisGridColumnCtrl()
        {
            _sysSetSrv = new SysSettingService();
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs first. cols must then hold at least one entry, because every
            // column added below copies cols[0].flag.
            base.DealColumnsWithOperRights(operId, cols);

            OperGrantService grantService = new OperGrantService();
            t_sys_grid_column_setting saleAmtCol = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "so_amt", title = "销售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting AvgCostAmtCol = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_cost_amt", title = "销售成本", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting AvgProfitAmtCol = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_profit_amt", title = "毛利", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            List<PriceGrantType> priceRights = grantService.GetPriceRights(operId);
            // With All, only this branch runs; the partial-right checks below apply only without
            // it. Stock amount is offered only in this branch, never with partial rights.
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(saleAmtCol);
                cols.Add(AvgCostAmtCol);
                cols.Add(AvgProfitAmtCol);
                // The setting is read on each call rather than cached in this class.
                if (_sysSetSrv.GetSystemValByVarId("rptprofit_stockamt", "0", true) =="1")
                {
                    t_sys_grid_column_setting stockamt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_amt", title = "库存金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
                    cols.Add(stockamt);
                }
            }
            else
            {
                if (priceRights.Contains(PriceGrantType.OnlySaleAmt))
                {
                    cols.Add(saleAmtCol);
                }
                // Profit needs cost rights, so it is added together with cost. An operator with
                // only sales rights sees just the sales amount.
                if (priceRights.Contains(PriceGrantType.OnlyCostAmt))
                {
                    cols.Add(AvgCostAmtCol);
                    cols.Add(AvgProfitAmtCol);
                }
            }
        }
    }
}
