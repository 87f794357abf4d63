/*
 * Decides which money columns of the per-class profit analysis grid the current operator may see,
 * and adds them to the column list after the base class has handled it. The operator's price-grant
 * types, read through OperGrantService, choose a set of prepared column definitions. Two system
 * settings then add the stock-amount column and the tax columns. The field names match the aliases
 * output by the report SQL in RptProfitAnalysisTotalClassSumNoGroupAppService, such as so_amt,
 * avg_cost_amt, avg_profit_amt, not_tax_amt and stock_amt, so each grid column binds to a query
 * column.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// The method only appends column definitions to cols and never removes any, so hiding works by
    /// leaving a money column out when the operator lacks the right.
    /// </summary>
    public class RptProfitAnalysisTotalClassSumGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 取消毛利金额或销售价权限之后，隐藏对应列
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //父类
            base.DealColumnsWithOperRights(operId, cols);
            // Every column below is built before any check runs. Only the ones a branch adds to
            // cols reach the grid; the rest are discarded.
            OperGrantService grantSer = new OperGrantService();
            //销售金额
            var salemoney = new t_sys_grid_column_setting() { flag = "RptProfitAnalysisTotalClassSum", field = "so_amt", title = "销售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            //不含税销售金额
            var nottaxamt = new t_sys_grid_column_setting() { flag = "RptProfitAnalysisTotalClassSum", field = "not_tax_inPrice", title = "不含税销售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            //税率
            var taxRate = new t_sys_grid_column_setting() { flag = "RptProfitAnalysisTotalClassSum", field = "sale_tax", title = "税率", width = 120, align = "right", halign = "center", formatter = "rate", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            //税额
            var taxMoney = new t_sys_grid_column_setting() { flag = "RptProfitAnalysisTotalClassSum", field = "sale_tax_amt", title = "税额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            //销售成本
            var costmoney = new t_sys_grid_column_setting() { flag = "RptProfitAnalysisTotalClassSum", field = "avg_cost_amt", title = "销售成本", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            //毛利额
            var profitmoney = new t_sys_grid_column_setting() { flag = "RptProfitAnalysisTotalClassSum", field = "avg_profit_amt", title = "毛利", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            //不含税额
            var unTaxamt = new t_sys_grid_column_setting() { flag = "RptProfitAnalysisTotalClassSum", field = "not_tax_amt", title = "未含税额", width = 80, align = "left", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };

            //利润计算方式:2为采购金额，3为进价金额
            //当前操作员对应的利润率计算方式
            var salewhitflag = grantSer.GetPriceRights(operId);
            //是否显示税率、税额、不含税销售金额
            ISysSettingService _sysSettingService = new SysSettingService();
            // The same setting key is read by the report service to choose its SQL, so the tax
            // columns appear here only when the query also outputs not_tax_inPrice, sale_tax and
            // sale_tax_amt.
            bool isShow = _sysSettingService.ShowSysVarId("gross_profit_sale");
            //是否显示库存金额
            bool isShowStockamt = _sysSettingService.GetSystemValByVarId("rptprofit_stockamt", "0", true) == "1";
            //分管部门使用 销售价计算模式
            if (salewhitflag.Contains(PriceGrantType.SalePriceMode))
            {
                // In sale-price mode the operator gets sales, cost, gross profit and the untaxed
                // amount all at once, whatever other grant types the list holds.
                cols.Add(salemoney);
                cols.Add(costmoney);
                cols.Add(profitmoney);
                cols.Add(unTaxamt);
                if (isShowStockamt)
                {
                    // The flag is copied from the first entry of cols, so cols must already hold
                    // at least one column when this runs, which the base call is expected to
                    // supply.
                    var stockamt = new t_sys_grid_column_setting() { flag = cols[0].flag, field = "stock_amt", title = "库存金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "" };
                    cols.Add(stockamt);
                }
                if (isShow)
                {
                    cols.Add(nottaxamt);
                    cols.Add(taxRate);
                    cols.Add(taxMoney);
                }
            }
            else
            {
                //不分管部门，不能看成本价权限（利润计算方式：3为进价金额）
                if (salewhitflag.Contains(PriceGrantType.SystemSetting))
                {
                    // SystemSetting alone exposes sales and untaxed amounts but never cost or
                    // profit.
                    cols.Add(salemoney);
                    cols.Add(unTaxamt);
                    if (isShow)
                    {
                        cols.Add(nottaxamt);
                        cols.Add(taxRate);
                        cols.Add(taxMoney);
                    }
                }
                //不分管部门，可以看成本价权限（利润计算方式：2为采购金额）
                if (salewhitflag.Contains(PriceGrantType.PurchasePriceMode))
                {
                    // This check is not an else of the one above. An operator holding both
                    // SystemSetting and PurchasePriceMode gets sales, untaxed, cost and profit,
                    // and one holding neither gets no money columns.
                    cols.Add(costmoney);
                    cols.Add(profitmoney);
                }
            }
        }
    }
}
