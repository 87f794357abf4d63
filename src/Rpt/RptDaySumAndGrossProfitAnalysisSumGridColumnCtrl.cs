/*
 * Adds the four money columns of the daily sum report to a grid column list when the operator
 * holds amount rights. After the base class has handled the list, four settings sharing one flag
 * and layout are built. They are appended together under either the combined amount-and-cost grant
 * or the amount-only grant. Cost rights alone add nothing, since no cost column is defined here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDaySumAndGrossProfitAnalysisSumGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// cols is changed in place, and the same four columns are appended in both granted cases,
        /// so the result does not depend on which of the two grants is held.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService operGrantService = new OperGrantService();

            // The orderIndex values here are 4, 6, 8 and 10, spaced by two. The field names match
            // the sale_amt, ret_amt, giv_amt and sum_amt aliases of the summary query.
            t_sys_grid_column_setting saleAmtGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisSum",
                field = "sale_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            t_sys_grid_column_setting retAmtGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisSum",
                field = "ret_amt",
                title = "退货金额",
                width = 80,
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
                operId = ""
            };

            t_sys_grid_column_setting giveAmtGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisSum",
                field = "giv_amt",
                title = "赠送金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            t_sys_grid_column_setting sumAmtGridCol = new t_sys_grid_column_setting()
            {
                flag = "RptDaySumAndGrossProfitAnalysisSum",
                field = "sum_amt",
                title = "金额小计",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // Only AmtCostGrant and AmtGrant are checked. An operator holding both still gets each
            // column once, because the else branch is skipped when the combined grant is found.
            List<PriceGrantType> grantTypes = operGrantService.GetPriceRights(operId);
            if (grantTypes.Contains(PriceGrantType.AmtCostGrant))
            {
                cols.Add(saleAmtGridCol);
                cols.Add(retAmtGridCol);
                cols.Add(giveAmtGridCol);
                cols.Add(sumAmtGridCol);
            }
            else
            {
                if (grantTypes.Contains(PriceGrantType.AmtGrant))
                {
                    cols.Add(saleAmtGridCol);
                    cols.Add(retAmtGridCol);
                    cols.Add(giveAmtGridCol);
                    cols.Add(sumAmtGridCol);
                }
            }

        }
    }
}
