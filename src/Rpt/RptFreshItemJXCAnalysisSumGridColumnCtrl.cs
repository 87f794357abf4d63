/*
 * Extends the base grid column handling for the fresh-item stock movement summary report by
 * appending the columns the operator may see. After the base adjustments run, it builds every
 * candidate column definition. It adds the main supplier pair only when the operator's branch may
 * view suppliers, and adds amount columns according to the operator's price rights. The passed
 * list is changed in place and is the method's only output. Without the profit right, it also
 * removes a kb_sale_amt column that the base call or the caller left in the list.
 */
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptFreshItemJXCAnalysisSumGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first, so the base adjustments are in place before columns are appended; the
            // kb_sale_amt removal below can only act on a column the base call or the caller
            // already put in the list.
            base.DealColumnsWithOperRights(operId, cols);
            var bb = new BranchService();
            var o = new OperService();
            // Only branch_no is read from this operator, and only when operId is not 1001.
            var user = o.GetOperator(operId); //当前登录人
            //判断当前登录人是超级管理员
            var grantBranchNo = operId == "1001" ? "0000" : user.branch_no;
            // Every column here shares the flag RptFreshItemJXCAnalysisSum and an empty operId;
            // the supplier pair takes orderIndex 42 and 43, above the amount columns, whose
            // indexes run from 10 to 40.
            var colMainSupNo = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "main_supcust", title = "主供应商", width = 120, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 42, operId = "" };
            var colMainSupName = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "sup_name", title = "主供应商名称", width = 120, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 43, operId = "" };

            // Amount columns are right-aligned and use the amount formatter. Each is defined once
            // and added at most once below: in the partial-rights branch every column belongs to
            // exactly one right group, and sale_total belongs to the Retail-plus-So pair.
            // Definitions that are not chosen are discarded.
            var colInitAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "init_amt", title = "期初成本金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            var colInitAmt2 = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "init_amt2", title = "期初售价金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            var colPiAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "pi_amt", title = "采购金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            var colSoAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "so_amt", title = "批发销售金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            var colMiAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "mi_amt", title = "调入金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "" };
            var colMoAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "mo_amt", title = "调出金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "" };
            var colPosAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "pos_amt", title = "pos销售金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "" };
            var colPosRetAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "pos_ret_amt", title = "pos退货金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "" };
            var colPosSendAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "pos_send_amt", title = "pos赠送金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "" };
            var colSettleAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "settle_amt", title = "结存成本金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 27, operId = "" };
            var colComputeSettleAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "compute_settle_amt", title = "成本调整金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 28, operId = "" };
            var colNosettleAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "nosettle_amt", title = "不含税结存成本", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 29, operId = "" };
            var colSettleAmt2 = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "settle_amt2", title = "结存售价金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 30, operId = "" };
            var colOoAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "oo_amt", title = "损耗额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 32, operId = "" };
            var colAvgCostAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "avg_cost_amt", title = "销售成本", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 33, operId = "" };
            var colAvgProfitAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "avg_profit_amt", title = "销售毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 34, operId = "" };
            var colCostPrice = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "cost_price", title = "成本价", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 35, operId = "" };
            var colSalePrice = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "sale_price", title = "零售价", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 36, operId = "" };
            var colCostChangeAmt = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "cost_change_amt", title = "成本调整差额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 38, operId = "" };
            var colSaleTotal = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "sale_total", title = "销售合计", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 39, operId = "" };
            var colPiAmtNotax = new t_sys_grid_column_setting { flag = "RptFreshItemJXCAnalysisSum", field = "pi_amt_notax", title = "不含税采购金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 40, operId = "" };

            //主供应商
            if (grantBranchNo == "0000" || bb.GetIsSupVisible(grantBranchNo) == "1") {
                cols.Add(colMainSupNo);
                cols.Add(colMainSupName);
            }

            //判断是否有权限查看对应价格        
            var os = new OperGrantService();
            // Rights are tested with Contains, so several rights can combine. An operator holding
            // none of the listed rights gets no amount columns and still loses kb_sale_amt.
            var priceRight = os.GetPriceRights(operId);
            // All adds all 21 amount columns and skips the kb_sale_amt removal, whatever other
            // rights are also held.
            if (priceRight.Contains(PriceGrantType.All)) {
                cols.Add(colInitAmt);
                cols.Add(colInitAmt2);
                cols.Add(colPiAmt);
                cols.Add(colSoAmt);
                cols.Add(colMiAmt);
                cols.Add(colMoAmt);
                cols.Add(colPosAmt);
                cols.Add(colPosRetAmt);
                cols.Add(colPosSendAmt);
                cols.Add(colSettleAmt);
                cols.Add(colComputeSettleAmt);
                cols.Add(colNosettleAmt);
                cols.Add(colSettleAmt2);
                cols.Add(colOoAmt);
                cols.Add(colAvgCostAmt);
                cols.Add(colAvgProfitAmt);
                cols.Add(colCostPrice);
                cols.Add(colSalePrice);
                cols.Add(colCostChangeAmt);
                cols.Add(colSaleTotal);
                cols.Add(colPiAmtNotax);
            } else {
                // Cost right: the opening cost amount, plus purchase amounts with and without tax.
                if (priceRight.Contains(PriceGrantType.PriceCost)) {
                    cols.Add(colInitAmt);
                    cols.Add(colPiAmt);
                    cols.Add(colPiAmtNotax);
                }
                // Retail right: opening and closing sale-price amounts, POS sale, return and gift
                // amounts, and the retail price.
                if (priceRight.Contains(PriceGrantType.PriceRetail)) {
                    cols.Add(colInitAmt2);
                    cols.Add(colPosAmt);
                    cols.Add(colPosRetAmt);
                    cols.Add(colPosSendAmt);
                    cols.Add(colSettleAmt2);
                    cols.Add(colSalePrice);
                }
                // Profit right: closing cost figures, loss amount, sales cost and profit, cost
                // price and cost adjustment difference.
                if (priceRight.Contains(PriceGrantType.PriceProfit)) {
                    cols.Add(colSettleAmt);
                    cols.Add(colComputeSettleAmt);
                    cols.Add(colNosettleAmt);
                    cols.Add(colOoAmt);
                    cols.Add(colAvgCostAmt);
                    cols.Add(colAvgProfitAmt);
                    cols.Add(colCostPrice);
                    cols.Add(colCostChangeAmt);
                } else {
                    // Without the profit right, an existing kb_sale_amt column is taken out of the
                    // list; a null result from Find means the list had no such column, and nothing
                    // changes.
                    var colKbSaleAmt = cols.Find(c => c.field == "kb_sale_amt");
                    if (colKbSaleAmt != null) cols.Remove(colKbSaleAmt);
                }

                // Wholesale right adds only the wholesale sales amount.
                if (priceRight.Contains(PriceGrantType.PriceSo)) {
                    cols.Add(colSoAmt);
                }
                // Move right adds the transfer-in and transfer-out amounts.
                if (priceRight.Contains(PriceGrantType.PriceMove)) {
                    cols.Add(colMiAmt);
                    cols.Add(colMoAmt);
                }

                // sale_total is added only when both PriceRetail and PriceSo are held; either
                // right alone adds its own columns but not the total.
                if (priceRight.Contains(PriceGrantType.PriceRetail) && priceRight.Contains(PriceGrantType.PriceSo)) {
                    cols.Add(colSaleTotal);
                }
            }
        }
    }
}
