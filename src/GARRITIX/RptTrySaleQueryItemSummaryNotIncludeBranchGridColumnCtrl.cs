/*
 * Adjusts the report grid's column list for one operator. The base class first removes columns the
 * operator may not see. Then five money columns (sale, return, gift, discount and total amounts)
 * are added, but only when the operator's price rights include ViewInTrade or ViewInTradeAndRank.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptTrySaleQueryItemSummaryNotIncludeBranchGridColumnCtrl: BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //基类处理，移除当前操作员无权查看的列
            base.DealColumnsWithOperRights(operId, cols);

            // Each money column is built with this report's flag, the amount formatter and a fixed
            // orderIndex of 3, 5, 7, 8 or 10 that places it in the grid. Its operId is empty, so
            // it is not tied to one operator.
            t_sys_grid_column_setting saleMoneyColumn = new t_sys_grid_column_setting() { flag = "RptTrySaleQueryItemSummaryNotIncludeBranch", field = "sale_amt", title = "销售金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            t_sys_grid_column_setting retMoneyColumn = new t_sys_grid_column_setting() { flag = "RptTrySaleQueryItemSummaryNotIncludeBranch", field = "ret_amt", title = "退货金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            t_sys_grid_column_setting givenMoneyColumn = new t_sys_grid_column_setting() { flag = "RptTrySaleQueryItemSummaryNotIncludeBranch", field = "giv_amt", title = "赠送金额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting dctMoneyColumn = new t_sys_grid_column_setting() { flag = "RptTrySaleQueryItemSummaryNotIncludeBranch", field = "dct_amt", title = "让利金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting sumMoneyColumn = new t_sys_grid_column_setting() { flag = "RptTrySaleQueryItemSummaryNotIncludeBranch", field = "sum_amt", title = "金额小计", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            OperGrantService service = new OperGrantService();
            //判断是否包含金额查看权限
            List<PriceGrantType> rightList = service.GetPriceRights(operId);
            // Both branches add the same five columns, so either right shows all the money
            // figures. With neither right, the amounts stay out of the grid even though the query
            // still computes them.
            if (rightList.Contains(PriceGrantType.ViewInTradeAndRank))
            {
                cols.Add(saleMoneyColumn);
                cols.Add(retMoneyColumn);
                cols.Add(givenMoneyColumn);
                cols.Add(dctMoneyColumn);
                cols.Add(sumMoneyColumn);

            }
            else if (rightList.Contains(PriceGrantType.ViewInTrade))
            {
                cols.Add(saleMoneyColumn);
                cols.Add(retMoneyColumn);
                cols.Add(givenMoneyColumn);
                cols.Add(dctMoneyColumn);
                cols.Add(sumMoneyColumn);

            }

        }
    }
}
