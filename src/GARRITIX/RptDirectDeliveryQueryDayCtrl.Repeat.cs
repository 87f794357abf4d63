/*
 * Appends five amount columns to a report grid's column list, but only for an operator who holds a
 * cost-price right. The columns are outflow amount, no-tax outflow amount, inflow amount, no-tax
 * inflow amount and tax amount. The operator's price rights come from OperGrantService. With the
 * CostPrice or NoTaxCost right, all five columns are added. With neither right, the list is left
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Holds no state, so each call builds new column objects.
    /// </summary>
    public class RptDirectDeliveryQueryDayCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Mutates cols in place by appending only; nothing is removed or checked for duplicates,
        /// so calling twice with the same list adds the five columns twice.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All five columns share the flag, a width of 90, right-aligned cells, centred headers
            // and the amount formatter. All are sortable, visible and printable, with an empty
            // operId. They differ only in field, title and orderIndex.
            t_sys_grid_column_setting colMoAmt = new t_sys_grid_column_setting
            {
                flag = "RptDirectDeliveryQueryBranch",
                field = "mo_amt",
                title = "调出金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 1,
                operId = ""
            };

            t_sys_grid_column_setting colNoTaxMoAmt = new t_sys_grid_column_setting
            {
                flag = "RptDirectDeliveryQueryBranch",
                field = "notax_mo_amt",
                title = "不含税调出金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };

            t_sys_grid_column_setting colMiAmt = new t_sys_grid_column_setting
            {
                flag = "RptDirectDeliveryQueryBranch",
                field = "mi_amt",
                title = "调入金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            t_sys_grid_column_setting colNoTaxMiAmt = new t_sys_grid_column_setting
            {
                flag = "RptDirectDeliveryQueryBranch",
                field = "notax_mi_amt",
                title = "不含税调入金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""

            };

            // Its orderIndex is 7, not 5, so the five columns sort by the indexes 1, 2, 3, 4 and
            // 7.
            t_sys_grid_column_setting colTaxAmt = new t_sys_grid_column_setting
            {
                flag = "RptDirectDeliveryQueryBranch",
                field = "tax_amt",
                title = "税额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            OperGrantService operSrv = new OperGrantService();
            List<PriceGrantType> priceRights = operSrv.GetPriceRights(operId);
            // CostPrice is tested first, so an operator holding both rights takes this branch. For
            // example, rights {NoTaxCost} skip this branch and reach the next one.
            if (priceRights.Contains(PriceGrantType.CostPrice))
            {
                cols.Add(colMoAmt);
                cols.Add(colNoTaxMoAmt);
                cols.Add(colMiAmt);
                cols.Add(colNoTaxMiAmt);
                cols.Add(colTaxAmt);
            }
            else if (priceRights.Contains(PriceGrantType.NoTaxCost))
            {
                // Adds the same five columns in the same order as the CostPrice branch, so
                // NoTaxCost alone gives an identical result.
                cols.Add(colMoAmt);
                cols.Add(colNoTaxMoAmt);
                cols.Add(colMiAmt);
                cols.Add(colNoTaxMiAmt);
                cols.Add(colTaxAmt);
            }
        }
    }
}
