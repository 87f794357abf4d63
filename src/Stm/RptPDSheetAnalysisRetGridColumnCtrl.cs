/*
 * Adjusts the grid columns of a check-sheet analysis report for one operator. After the base class
 * handles the list, a sale-price column and a check-amount column are appended only when the
 * operator holds one of two check price rights. Both columns are built fresh on each call and
 * carry no operator id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisRetGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, System.Collections.Generic.List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            // The grant service is created per call and is used only to read price rights.
            OperGrantService grantSrv = new OperGrantService();

            // Placed at order index 7 and formatted as a price; the column is sortable, visible
            // and printable.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting()
            {
                flag = "RptPDSheetAnalysisDet",
                field = "sale_price",
                title = "售价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = "",
            };
            t_sys_grid_column_setting amt = new t_sys_grid_column_setting()
            {
                flag = "RptPDSheetAnalysisDet",
                field = "check_amt",
                title = "盘点金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = "",
            };

            // Either check right below adds the same two columns, so holding one is enough. The
            // else-if keeps an operator who has both from getting the columns twice.
            var priceRight = grantSrv.GetPriceRights(operId);
            if (priceRight.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.Check_PurchasePrice))
            {
                cols.Add(sale_price);
                cols.Add(amt);
            }
            else if (priceRight.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.Check_RetailPrice))
            {
                cols.Add(sale_price);
                cols.Add(amt);
            }
        }
    }
}
