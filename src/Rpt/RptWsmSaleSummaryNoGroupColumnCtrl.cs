/*
 * Adds amount and price columns to a report grid's column list according to what price rights an
 * operator holds. DealColumnsWithOperRights builds eight column settings and fetches the
 * operator's rights from OperGrantService. It then appends one subset of those columns to the
 * caller's list, chosen by the first grant type found, checked in the order ALL, NOT, SALE. The
 * caller's list is changed in place, and it stays unchanged when none of the three types is
 * present.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptWsmSaleSummaryNoGroupColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Only appends to cols and never removes or checks for duplicates, so calling it twice on
        /// the same list adds the columns twice. A null cols throws only when one of the three
        /// branches matches.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            // All eight columns share the same flag and the same right-aligned amount formatting,
            // with an empty operId. They differ only in field, title, width and orderIndex (17,
            // 21, 24, 26, 28, 30, 31, 32). The branches below append them in an order that does
            // not follow orderIndex: this column has the lowest index, 17, but is added fifth.
            var salePriceCol = new t_sys_grid_column_setting
            {
                flag = "RptWsmSaleSummaryNoGroup",
                field = "sale_branch_price",
                title = "零售价",
                width = Convert.ToInt32(80),
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = Convert.ToInt32(17),
                operId = ""
            };
            var saleAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptWsmSaleSummaryNoGroup",
                field = "sale_amt",
                title = "销售金额",
                width = Convert.ToInt32(100),
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = Convert.ToInt32(21),
                operId = ""
            };
            var retAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptWsmSaleSummaryNoGroup",
                field = "ret_amt",
                title = "退货金额",
                width = Convert.ToInt32(100),
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = Convert.ToInt32(24),
                operId = ""
            };
            var givAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptWsmSaleSummaryNoGroup",
                field = "giv_amt",
                title = "赠送金额",
                width = Convert.ToInt32(100),
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = Convert.ToInt32(26),
                operId = ""
            };
            var sumAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptWsmSaleSummaryNoGroup",
                field = "sum_amt",
                title = "金额小计",
                width = Convert.ToInt32(80),
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = Convert.ToInt32(28),
                operId = ""
            };
            var notTaxAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptWsmSaleSummaryNoGroup",
                field = "not_tax_amt",
                title = "不含税金额",
                width = Convert.ToInt32(80),
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = Convert.ToInt32(30),
                operId = ""
            };
            var taxAmtCol = new t_sys_grid_column_setting
            {
                flag = "RptWsmSaleSummaryNoGroup",
                field = "tax_amt",
                title = "税额",
                width = Convert.ToInt32(80),
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = Convert.ToInt32(31),
                operId = ""
            };
            // This column is appended only by the ALL and SALE branches, not by the NOT branch.
            var priceCol = new t_sys_grid_column_setting
            {
                flag = "RptWsmSaleSummaryNoGroup",
                field = "price",
                title = "进价",
                width = Convert.ToInt32(80),
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = Convert.ToInt32(32),
                operId = ""
            };
            // A new service instance is created on each call rather than passed in.
            var service = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
            var rights = service.GetPriceRights(operId);
            // The branches are exclusive and tested in order. If rights holds both ALL and SALE,
            // only the ALL branch runs and the SALE branch is never reached.
            if (rights.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.ALL))
            {
                // ALL appends all eight columns: the three sale, return and gift amounts, the
                // subtotal, the retail price, the untaxed amount, the tax and the price column.
                cols.Add(saleAmtCol);
                cols.Add(retAmtCol);
                cols.Add(givAmtCol);
                cols.Add(sumAmtCol);
                cols.Add(salePriceCol);
                cols.Add(notTaxAmtCol);
                cols.Add(taxAmtCol);
                cols.Add(priceCol);
            }
            else if (rights.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.NOT))
            {
                // NOT appends the same seven columns as ALL in the same order, leaving out only
                // priceCol.
                cols.Add(saleAmtCol);
                cols.Add(retAmtCol);
                cols.Add(givAmtCol);
                cols.Add(sumAmtCol);
                cols.Add(salePriceCol);
                cols.Add(notTaxAmtCol);
                cols.Add(taxAmtCol);
            }
            else if (rights.Contains(EVMETOR.ESHOP5.Domain.Admin.Contract.PriceGrantType.SALE))
            {
                // SALE appends priceCol alone, so none of the sale, return, gift, subtotal, retail
                // price or tax columns reach the grid.
                cols.Add(priceCol);
            }
        }
    }
}
