/*
 * Appends five amount columns to the caller's grid column list when the operator holds the
 * NotControl or the NoCostNoDealPrice price right: mo_amt, notax_mo_amt, mi_amt, notax_mi_amt and
 * tax_amt. With neither right, the list is left unchanged. Each new setting copies its flag from
 * the first entry already in the list, so the added columns carry the same flag as the grid being
 * configured. They are appended in orderIndex order: 7, 8, 10, 11 and 12.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配送查询
    /// </summary>
    public class RptDirectDeliveryQueryClassColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 查询表格权限
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Reading cols[0] requires at least one existing column. On an empty list the List
            // indexer throws ArgumentOutOfRangeException before any price right is checked.
            var moAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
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
                orderIndex = 7,
                operId = ""
            };
            // The five settings differ only in field, title and orderIndex. All are 90 wide,
            // right-aligned, amount-formatted, sortable, visible and printed.
            var notaxMoAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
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
                orderIndex = 8,
                operId = ""
            };
            var miAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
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
                orderIndex = 10,
                operId = ""
            };
            var notaxMiAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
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
                orderIndex = 11,
                operId = ""
            };
            var taxAmt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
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
                orderIndex = 12,
                operId = ""
            };



            var svr = new OperGrantService();
            // A new service is created on each call; the returned PriceGrantType values are only
            // tested with Contains.
            var grants = svr.GetPriceRights(operId);
            // Both branches append the same five columns, so NotControl and NoCostNoDealPrice give
            // the same grid; an operator holding only Purchase, for example, gets none of them.
            // Every call appends new objects, so calling twice on one list adds the columns twice.
            if (grants.Contains(PriceGrantType.NotControl))
            {
                cols.Add(moAmt);
                cols.Add(notaxMoAmt);
                cols.Add(miAmt);
                cols.Add(notaxMiAmt);
                cols.Add(taxAmt);
            }
            else if (grants.Contains(PriceGrantType.NoCostNoDealPrice))
            {
                cols.Add(moAmt);
                cols.Add(notaxMoAmt);
                cols.Add(miAmt);
                cols.Add(notaxMiAmt);
                cols.Add(taxAmt);
            }
        }


    }

}
