/*
 * Extends the item-level profit report grid after the base class has processed the column list,
 * adding price-sensitive columns chosen by the operator's price rights and two system settings.
 * Each added column copies flag from the first existing entry, so cols must hold at least one
 * element once the base call returns. Columns are appended in place, and their orderIndex values
 * place them among the columns already in the list.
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
    public class RptProfitAnalysisItemNoGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Reads the rptprofit_stockqty and rptprofit_stockamt settings; each is compared with "1"
        /// to turn a stock column on. The constructor creates a SysSettingService for it.
        /// </summary>
        private ISysSettingService _sysSetSrv;

        public RptProfitAnalysisItemNoGroupGridColumnCtrl()
        {
            _sysSetSrv = new SysSettingService();
        }
        /// <summary>
        /// Base processing runs first and cols[0] is read afterwards for flag, so all additions
        /// reflect the list as the base left it.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService grantSrv = new OperGrantService();
            // Despite its variable name, this defines the avg_sale_price column, computed in SQL
            // as so_amt / so_qty; it is shown with sales-amount rights.
            t_sys_grid_column_setting colRecentOrderNum = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_sale_price",
                title = "销售均价",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = "",
            };
            // The sales amount column is sortable, unlike the derived price columns.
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
                orderIndex = 14,
                operId = "",
            };
            // Despite its variable name, this defines the avg_cost_price column, which is granted
            // with cost-price rights, not sales-amount rights.
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_cost_price",
                title = "成本均价",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = "",
            };
            // Sales cost includes gift quantity at cost price, as computed in the SQL.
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
                orderIndex = 16,
                operId = "",
            };
            // Cost divided by 1 plus purchase tax in the SQL; shown only with All or CostPrice
            // rights.
            t_sys_grid_column_setting colNotCostAmt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "not_cost_amt",
                title = "不含税成本",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = "",
            };
            // Profit is marked editable and sortable, and is granted with the cost-side columns.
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
                orderIndex = 18,
                operId = "",
            };
            // Despite its variable name, this defines the send_qty gift quantity column, which is
            // granted with sales-amount rights.
            t_sys_grid_column_setting colRecentOrderQty = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "send_qty",
                title = "赠送数量",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = "",
            };
            // Despite its variable name, this defines send_amt, computed as gift quantity times
            // sale_price, which is granted with sales-amount rights.
            t_sys_grid_column_setting colAdvancedNum = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "send_amt",
                title = "赠送金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = "",
            };
            // Profit without gifts, which is granted with the cost-side columns.
            t_sys_grid_column_setting colsend_profit_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "avg_notsend_profit_amt",
                title = "不含赠送的毛利",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = "",
            };

            t_sys_grid_column_setting colsource_price = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "source_price",
                title = "参考原价",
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
                orderIndex = 24,
                operId = "",
            };
            t_sys_grid_column_setting colsource_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "source_amt",
                title = "原价金额",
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
                orderIndex = 25,
                operId = "",
            };

            // All grants the nine columns below. Otherwise SoAmt and CostPrice each add their own
            // group, and an operator holding both gets the same nine in a different order. Holding
            // neither adds none of the nine.
            List<PriceGrantType> priceRights = grantSrv.GetPriceRights(operId);
            if (priceRights.Contains(PriceGrantType.All))
            {
                cols.Add(colSoAmt);
                cols.Add(colAvgCostAmt);
                cols.Add(colAvgProfitAmt);
                cols.Add(colNotCostAmt);
                cols.Add(colsend_profit_amt);
                cols.Add(colRecentOrderQty);
                cols.Add(colAdvancedNum);
                cols.Add(colRecentOrderNum);
                cols.Add(colSalePrice);
            }
            else
            {
                // The sales side adds amount, gift quantity, gift amount and average sale price.
                if (priceRights.Contains(PriceGrantType.SoAmt))
                {
                    cols.Add(colSoAmt);
                    cols.Add(colRecentOrderQty);
                    cols.Add(colAdvancedNum);
                    cols.Add(colRecentOrderNum);
                }
                // The cost side adds cost, profit, untaxed cost, profit without gifts and average
                // cost price.
                if (priceRights.Contains(PriceGrantType.CostPrice))
                {
                    cols.Add(colAvgCostAmt);
                    cols.Add(colAvgProfitAmt);
                    cols.Add(colNotCostAmt);
                    cols.Add(colsend_profit_amt);
                    cols.Add(colSalePrice);
                }
            }
            t_sys_grid_column_setting colStockQty;
            // Stock quantity depends only on system settings; stock_amt also requires cost price
            // rights. Their orderIndex values 17 and 18 match those of not_cost_amt and
            // avg_profit_amt.
            if (_sysSetSrv.GetSystemValByVarId("rptprofit_stockqty", "0", true) == "1")
            {
                // The column is built only inside this branch, so stock quantity is absent unless
                // the setting is "1", whatever the operator's price rights.
                colStockQty = new t_sys_grid_column_setting()
                {
                    flag = cols[0].flag,
                    field = "stock_qty",
                    title = "当前库存",
                    width = 79,
                    align = "right",
                    halign = "center",
                    formatter = "qty",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 17,
                    operId = "",
                };
                cols.Add(colStockQty);
            }
            t_sys_grid_column_setting colStockAMT;
            // stock_amt is computed as summed stock_qty times avg_cost, a cost value. With the
            // setting on, an operator holding only SoAmt still gets stock_qty but not this column.
            if (_sysSetSrv.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1" && (priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.CostPrice)))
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
    }
}
