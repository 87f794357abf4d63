/*
 * Adds the five money columns of the per-day direct-delivery grid to a column list when the
 * operator's price rights allow. DealColumnsWithOperRights builds the column definitions, reads
 * the rights from OperGrantService and appends either all five columns or none. Every column
 * carries the grid flag "RptDirectDeliveryQueryBranch" and a fixed order slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptDirectDeliveryQueryDayCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据权限列表控制要显示的列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Order slots are 1, 2, 3, 4 and 7, for dispatch amount, untaxed dispatch amount,
            // receipt amount, untaxed receipt amount and tax. Each field name matches an alias the
            // day query outputs.
            t_sys_grid_column_setting colMoAmt = new t_sys_grid_column_setting()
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
                operId = "",
            };
            // Untaxed amounts come from the query's amount/(1+tax) figures; for example, 22.6 at
            // tax 0.13 shows as 20.
            t_sys_grid_column_setting colNotaxMoAmt = new t_sys_grid_column_setting()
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
                operId = "",
            };
            t_sys_grid_column_setting colMiAmt = new t_sys_grid_column_setting()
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
                operId = "",
            };

            t_sys_grid_column_setting colNotaxMiAmt = new t_sys_grid_column_setting()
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
                operId = "",
            };
            t_sys_grid_column_setting colTaxAmt = new t_sys_grid_column_setting()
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
                operId = "",
            };
            // Rights are fetched on each call, and the columns are appended to the caller's list,
            // so calling twice adds them twice.
            OperGrantService operGrantDmn = new OperGrantService();
            List<PriceGrantType> priceGrantRights = operGrantDmn.GetPriceRights(operId);
            // ALL and SUB add the same five columns in the same order. An operator with only other
            // rights, such as COST, or with none gets no money columns.
            if (priceGrantRights.Contains(PriceGrantType.ALL))
            {
                cols.Add(colMoAmt);
                cols.Add(colNotaxMoAmt);
                cols.Add(colMiAmt);
                cols.Add(colNotaxMiAmt);
                cols.Add(colTaxAmt);
            }
            else if (priceGrantRights.Contains(PriceGrantType.SUB))
            {
                cols.Add(colMoAmt);
                cols.Add(colNotaxMoAmt);
                cols.Add(colMiAmt);
                cols.Add(colNotaxMiAmt);
                cols.Add(colTaxAmt);
            }
        }
    }
}
