/*
 * Appends three sales amount columns to the per-store staff analysis grid, but only when the
 * operator may see sale prices. After base handling, the method builds columns for total sales,
 * sales per staff and sales per area. It then checks the operator's price rights from
 * OperGrantService. Either All or SalePrice adds all three columns, and any other combination adds
 * none. The caller's list is changed in place, after the base class has processed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSalePeopleAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService service = new OperGrantService();
            // The titles read sales amount, per-staff sales and retail sales per area. The fields
            // match the sale_amt, rjamt and branchamt aliases of the analysis query.
            t_sys_grid_column_setting sale_amt_col = new t_sys_grid_column_setting()
            {
                flag = "RptBranchSalePeopleAnalysis",
                field = "sale_amt",
                title = "销售金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = "",
            };
            t_sys_grid_column_setting rjamt_col = new t_sys_grid_column_setting()
            {
                flag = "RptBranchSalePeopleAnalysis",
                field = "rjamt",
                title = "人均销售额",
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
                orderIndex = 6,
                operId = "",
            };
            t_sys_grid_column_setting branchamt_col = new t_sys_grid_column_setting()
            {
                flag = "RptBranchSalePeopleAnalysis",
                field = "branchamt",
                title = "零售平效",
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
                orderIndex = 7,
                operId = "",
            };
            var grantTypes = service.GetPriceRights(operId);
            // Both branches add the same three columns. Because the second check is an else-if, an
            // operator holding both All and SalePrice still gets each column only once.
            if (grantTypes.Contains(PriceGrantType.All))
            {
                cols.Add(sale_amt_col);
                cols.Add(rjamt_col);
                cols.Add(branchamt_col);
            }
            else if (grantTypes.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(sale_amt_col);
                cols.Add(rjamt_col);
                cols.Add(branchamt_col);
            }

        }
    }
}
