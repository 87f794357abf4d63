/*
 * Adds amount columns to a sales-by-top-level-class grid according to the operator's rights, and
 * removes the supplier name column for operators without supplier rights. The method edits the
 * given list in place and calls no base implementation. Both decisions come from OperGrantService:
 * SupGrantFlag decides the removal, and GetPriceRights decides whether the seven amount columns
 * are added.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisBigClassTotalColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The field names of these seven definitions match result columns of the top-level
            // class sales query, including the net amount, tax split and share of total.
            t_sys_grid_column_setting sales_amt_column = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisBigClassTotal", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            t_sys_grid_column_setting ret_amt_column = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisBigClassTotal", field = "ret_amt", title = "退货金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting giv_amt_column = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisBigClassTotal", field = "giv_amt", title = "赠送金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting sum_amt_column = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisBigClassTotal", field = "sum_amt", title = "金额小计", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting not_tax_amt_column = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisBigClassTotal", field = "not_tax_amt", title = "不含税金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting tax_amt_column = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisBigClassTotal", field = "tax_amt", title = "税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting amt_rate_column = new t_sys_grid_column_setting() { flag = "RptSaleAnalysisBigClassTotal", field = "amt_rate", title = "占总金额比例", width = 80, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "" };

            OperGrantService operGrantService = new OperGrantService();

            t_sys_grid_column_setting supColumn;
            // Without supplier rights, the sup_name entry is removed. The loop keeps the last
            // matching entry. If there is none, supColumn stays a new object that is not in the
            // list, so Remove finds nothing and the list is unchanged.
            if (!operGrantService.SupGrantFlag(operId))
            {
                supColumn = new t_sys_grid_column_setting();
                foreach (var item in cols)
                {
                    if (item.field == "sup_name")
                    {
                        supColumn = item;
                    }
                }
                cols.Remove(supColumn);
            }
            List<PriceGrantType> PriceRights = operGrantService.GetPriceRights(operId);
            // Both price-right branches add the same seven columns in the same order; an operator
            // holding neither right gets no amount columns at all.
            if (PriceRights.Contains(PriceGrantType.CostRagNoSaleRag))
            {
                cols.Add(sales_amt_column);
                cols.Add(ret_amt_column);
                cols.Add(giv_amt_column);
                cols.Add(sum_amt_column);
                cols.Add(not_tax_amt_column);
                cols.Add(tax_amt_column);
                cols.Add(amt_rate_column);
            }
            else if (PriceRights.Contains(PriceGrantType.SaleRagNoCostRag))
            {
                cols.Add(sales_amt_column);
                cols.Add(ret_amt_column);
                cols.Add(giv_amt_column);
                cols.Add(sum_amt_column);
                cols.Add(not_tax_amt_column);
                cols.Add(tax_amt_column);
                cols.Add(amt_rate_column);
            }
        }
    }
}
