/*
 * Adds a sale_price column to the caller's grid column list, but only for an operator holding
 * NotControl or NoAmtNoRebate among the price rights from OperGrantService. The column has flag
 * RptReplenishTrace, orderIndex 18, width 80 and the price formatter.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 补货精简
    /// </summary>
    public class RptReplenishTraceShortColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 查询表格权限
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var priceCol = new t_sys_grid_column_setting
            {
                flag = "RptReplenishTrace",
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            var svr = new OperGrantService();
            var grants = svr.GetPriceRights(operId);
            // Either right gives the same result; any other set of rights, such as Purchase alone,
            // leaves the list as it was. A new setting object is built per call and appended
            // without checking for an existing sale_price entry.
            if (grants.Contains(PriceGrantType.NotControl))
            {
                cols.Add(priceCol);
            }
            else if (grants.Contains(PriceGrantType.NoAmtNoRebate))
            {
                cols.Add(priceCol);
            }
        }

    }

}
