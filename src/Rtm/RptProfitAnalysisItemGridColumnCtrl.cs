/*
 * Adds the item profit grid's price, cost, gift and reference-price columns after the base
 * handling, choosing them by the operator's price rights. It then adds stock columns driven by
 * system settings. Eleven money columns are built first. Full rights add every one, while
 * OnlySaleAmt and OnlyCostAmt each add a separate group, so holding both yields the same eleven.
 * Every new column copies its flag from cols[0], so the list must not be empty after the base
 * call.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品利润统计报表列控制器
    /// </summary>
    public class RptProfitAnalysisItemGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Reads the rptprofit_stockqty and rptprofit_stockamt switches each time columns are
        /// built.
        /// </summary>
        private ISysSettingService _sysSetSrv;

        public RptProfitAnalysisItemGridColumnCtrl()
        {
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// Handles the item-level profit grid; money columns depend on price rights, while the
        /// stock quantity column below depends only on system settings.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs on the incoming columns before anything is appended here.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService grantService = new OperGrantService();
            // All column objects are created up front, whether or not the rights below add them.
            // Prices use the "price" formatter, amounts use "amount" and quantities use "qty".
            t_sys_grid_column_setting avgSalePrice = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_sale_price", title = "销售均价", width = 100, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting saleAmtCol = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "so_amt", title = "销售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting AvgCostPrice = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_cost_price", title = "成本均价", width = 100, align = "right", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting AvgCostAmtCol = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_cost_amt", title = "销售成本", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
            t_sys_grid_column_setting NotCostAmt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "not_cost_amt", title = "不含税成本", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            // The profit column and the profit-excluding-gifts column are the only ones here
            // marked editable = "1".
            t_sys_grid_column_setting AvgProfitAmt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_profit_amt", title = "毛利", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
            t_sys_grid_column_setting SendQty = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "send_qty", title = "赠送数量", width = 100, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" };
            t_sys_grid_column_setting SendAmt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "send_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            t_sys_grid_column_setting NotsendProfitAmt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "avg_notsend_profit_amt", title = "不含赠送的毛利", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 22, operId = "" };
            t_sys_grid_column_setting SourcePrice = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "source_price", title = "参考原价", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 24, operId = "" };
            t_sys_grid_column_setting SourceAmt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "source_amt", title = "原价金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            // Rights are fetched once and reused both for the money columns and for the stock
            // amount check at the end.
            List<PriceGrantType> priceRights = grantService.GetPriceRights(operId);
            // With All, the partial-right checks in the else branch are never consulted.
            if (priceRights.Contains(PriceGrantType.All))//全部价格权限
            {
                cols.Add(saleAmtCol);
                cols.Add(AvgCostAmtCol);
                cols.Add(AvgProfitAmt);
                cols.Add(NotCostAmt);
                cols.Add(SourcePrice);
                cols.Add(SourceAmt);
                cols.Add(NotsendProfitAmt);
                cols.Add(SendQty);
                cols.Add(SendAmt);
                cols.Add(avgSalePrice);
                cols.Add(AvgCostPrice);
            }
            else
            {
                //仅销售权限
                if (priceRights.Contains(PriceGrantType.OnlySaleAmt))
                {
                    // Sale-side figures need no cost rights: sales amount, reference price and
                    // amount, gift quantity and amount, and average sale price.
                    cols.Add(saleAmtCol);
                    cols.Add(SourcePrice);
                    cols.Add(SourceAmt);
                    cols.Add(SendQty);
                    cols.Add(SendAmt);
                    cols.Add(avgSalePrice);
                }
                //仅成本权限
                if (priceRights.Contains(PriceGrantType.OnlyCostAmt))
                {
                    // Anything derived from cost, including both profit figures and the amount
                    // excluding tax, needs cost rights.
                    cols.Add(AvgCostAmtCol);
                    cols.Add(AvgProfitAmt);
                    cols.Add(NotCostAmt);
                    cols.Add(NotsendProfitAmt);
                    cols.Add(AvgCostPrice);
                }
            }

            t_sys_grid_column_setting stockqty;
            // Stock quantity is added whatever the price rights are; stock amount also
            // requires cost price rights.
            if (_sysSetSrv.GetSystemValByVarId("rptprofit_stockqty", "0", true) == "1")
            {
                stockqty = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_qty", title = "当前库存", width = 79, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
                cols.Add(stockqty);
            }

            t_sys_grid_column_setting stockamt;
            // Stock amount uses the same setting key as the store grid. Here, however, OnlyCostAmt
            // is enough, whereas the store grid adds it only with All.
            if (_sysSetSrv.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1" && (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.OnlyCostAmt)))
            {
                stockamt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_amt", title = "库存金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
                cols.Add(stockamt);
            }
        }
    }
}
