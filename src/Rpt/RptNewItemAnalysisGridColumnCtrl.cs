/*
 * Adds the sales amount and gross profit columns to the new-item analysis grid after the base
 * column handling, according to the operator's price rights. The All right adds both columns.
 * Otherwise, the retail right adds the sales amount and the profit right adds the profit, so an
 * operator with neither right sees no amount column.
 */
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptNewItemAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            var os = new OperGrantService();
            var colSaleAmt = new t_sys_grid_column_setting { flag = "RptNewItemAnalysis", field = "sale_amt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            // The profit column is created with sortable set to 0, unlike the sales amount column.
            var colProfitAmt = new t_sys_grid_column_setting { flag = "RptNewItemAnalysis", field = "profit_amt", title = "毛利", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, editable = "", operId = "" };

            var o = new SysSettingService();
            var priceRight = os.GetPriceRights(operId);
            if (priceRight.Contains(PriceGrantType.All))
            {
                cols.Add(colSaleAmt);
                cols.Add(colProfitAmt);
            }
            else
            {
                if (priceRight.Contains(PriceGrantType.PriceRetail))
                {
                    cols.Add(colSaleAmt);
                }
                if (priceRight.Contains(PriceGrantType.PriceProfit))
                {
                    cols.Add(colProfitAmt);
                }
            }

        }
    }
}
