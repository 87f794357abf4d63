/*
 * Adds the mo_costamt, mo_amt and mi_amt columns to a grid's column list, with orderIndex 10, 11
 * and 15. Which of them are added is decided by the price rights OperGrantService reports for the
 * operator. The settings are created anew on each call and appended to the end of the list without
 * touching existing entries.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配送盈亏商品汇总
    /// </summary>
    public class RptDeliveryProfitItemColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 查询表格权限
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The three settings are alike except for field, title and orderIndex: width 90,
            // right-aligned, centred header, amount formatter, sortable, shown and printable.
            var moCost = new t_sys_grid_column_setting
            {
                flag = "RptDeliveryProfitBrand",
                field = "mo_costamt",
                title = "调出成本",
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
            var moAmt = new t_sys_grid_column_setting
            {
                flag = "RptDeliveryProfitBrand",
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
                orderIndex = 11,
                operId = ""
            };
            var miAmt = new t_sys_grid_column_setting
            {
                flag = "RptDeliveryProfitBrand",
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
                orderIndex = 15,
                operId = ""
            };
            var svr = new OperGrantService();
            // A fresh OperGrantService is created per call; its result is only queried with
            // Contains for three PriceGrantType values.
            var grants = svr.GetPriceRights(operId);
            // NotControl shows the three columns. NoCostNoDealPrice shows the two amounts, and the
            // transfer-out cost only with the purchase price right as well; any other price right
            // hides all three. Every call appends new objects, so a second call on the same list
            // adds them again.
            if (grants.Contains(PriceGrantType.NotControl))
            {
                // The NotControl test comes first, so Purchase matters only in the
                // NoCostNoDealPrice branch.
                cols.Add(moCost);
                cols.Add(moAmt);
                cols.Add(miAmt);
            }
            else if (grants.Contains(PriceGrantType.NoCostNoDealPrice))
            {
                // Example: rights NoCostNoDealPrice and Purchase give three new columns,
                // NoCostNoDealPrice by itself gives two, and an operator with neither NotControl
                // nor NoCostNoDealPrice gets none.
                if (grants.Contains(PriceGrantType.Purchase))
                    cols.Add(moCost);
                cols.Add(moAmt);
                cols.Add(miAmt);
            }
        }

    }

}
