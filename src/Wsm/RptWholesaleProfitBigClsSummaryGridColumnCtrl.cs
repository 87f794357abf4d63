/*
 * Adjusts the grid columns of this report by the operator's price rights. After the base handling
 * it builds settings for the cost amount and profit columns. It appends both as hidden when the
 * rights contain None, and as shown when they contain CostingPrice.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    //前端显示设置
    public class RptWholesaleProfitBigClsSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        //设置指定flag对应权限隐藏
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);

            var srv = new OperGrantService();
            // Both settings share the report flag and layout values and differ only in field,
            // title and orderIndex.
            var costHideColumn = new t_sys_grid_column_setting
            {
                flag = "RptWholesaleProfitBigClsSummary",
                field = "avg_cost_amt",
                title = "成本金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            var profitHideColumn = new t_sys_grid_column_setting
            {
                flag = "RptWholesaleProfitBigClsSummary",
                field = "profit_amt",
                title = "毛利",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            //资料价格授权
            var rights = srv.GetPriceRights(operId);
            // Operators with no price rights get the two entries hidden, operators with the
            // CostingPrice right shown. Any other rights leave cols unchanged.
            if (rights.Contains(PriceGrantType.None))//都没授权
            {
                // Hidden entries are still appended, so the fields stay in the column list but are
                // not displayed.
                costHideColumn.hidden = profitHideColumn.hidden = "1";
                cols.Add(costHideColumn);
                cols.Add(profitHideColumn);
            }
            else
            {
                // None is checked first, so rights that hold both None and CostingPrice still get
                // hidden columns.
                if (rights.Contains(PriceGrantType.CostingPrice))
                {
                    //成本和毛利列显示
                    cols.Add(costHideColumn);
                    cols.Add(profitHideColumn);
                }
            }
        }
    }
}
