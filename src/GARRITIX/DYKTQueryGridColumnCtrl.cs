/*
 * Adds a sheet_amt column to the DYKTQueryGrid column list, but only for an operator whose price
 * rights, fetched from OperGrantService, include BuyPrice or InReturnPrice; otherwise the list is
 * left unchanged.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
// ReSharper disable once CheckNamespace
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 单据查询配置方式（数据来自表：t_sys_grid_column_setting）
    /// </summary>
    public class DYKTQueryGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(String operId, List<t_sys_grid_column_setting> cols)
        {
            // Built up front with orderIndex 4 and an empty operId; it is added to cols only when
            // one of the price rights below matches.
            t_sys_grid_column_setting col = new t_sys_grid_column_setting()
            {
                flag = "DYKTQueryGrid",
                field = "sheet_amt",
                title = "单据金额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            var _og = new OperGrantService();

            // 有进项退价权限或采购进价权限的,才能看到单据金额
            List<PriceGrantType> prices = _og.GetPriceRights(operId);
            // The else-if chain adds the column at most once, even when the operator holds both
            // rights.
            if (prices.Contains(PriceGrantType.BuyPrice))
            {
                cols.Add(col);
            }
            else if (prices.Contains(PriceGrantType.InReturnPrice))
            {
                cols.Add(col);
            }
        }
    }
}
