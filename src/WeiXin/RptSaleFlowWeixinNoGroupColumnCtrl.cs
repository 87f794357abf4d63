/*
 * Adds price and cost columns to the WeChat sales-flow grid according to the operator's price
 * rights. Price_Discount alone grants all six columns. Without it, Price_Member adds the sale and
 * source price and amount columns, and Cost adds the purchase price and amount columns. An
 * operator with none of these rights gets none of them. Columns are appended to the caller's list,
 * and their position comes from orderIndex 8 to 13, not from list order.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// Column policy for the "RptSaleFlowWeixinNoGroup" grid; it edits the supplied column list in
    /// place.
    /// </summary>
    public class RptSaleFlowWeixinNoGroupColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 处理报表列的显示
        /// </summary>
        /// <param name="operId">操作员编号</param>
        /// <param name="cols">因为权限控制，难以通过列的定义来直接配置，所以直接增删列中的元素</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each field value matches an alias in the report's select list, and flag ties the
            // column to this grid.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting() { flag = "RptSaleFlowWeixinNoGroup", field = "sale_price", title = "销售价格", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting() { flag = "RptSaleFlowWeixinNoGroup", field = "sale_amt", title = "销售金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "" };
            t_sys_grid_column_setting source_price = new t_sys_grid_column_setting() { flag = "RptSaleFlowWeixinNoGroup", field = "source_price", title = "原价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "" };
            t_sys_grid_column_setting source_amt = new t_sys_grid_column_setting() { flag = "RptSaleFlowWeixinNoGroup", field = "source_amt", title = "原价金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            t_sys_grid_column_setting in_price = new t_sys_grid_column_setting() { flag = "RptSaleFlowWeixinNoGroup", field = "in_price", title = "进价", width = 90, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            t_sys_grid_column_setting in_amt = new t_sys_grid_column_setting() { flag = "RptSaleFlowWeixinNoGroup", field = "in_amt", title = "进价金额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };

            OperGrantService opSvr = new OperGrantService();
            var rights = opSvr.GetPriceRights(operId);
            // Price_Discount is checked first and grants the purchase-price columns too, even
            // without the Cost right.
            if (rights.Contains(PriceGrantType.Price_Discount))
            {
                cols.Add(sale_price);
                cols.Add(sale_amt);
                cols.Add(source_price);
                cols.Add(source_amt);
                cols.Add(in_price);
                cols.Add(in_amt);
            }
            else
            {
                // Member and Cost rights are independent: having both adds all six columns, the
                // same as Price_Discount.
                if (rights.Contains(PriceGrantType.Price_Member))
                {
                    cols.Add(sale_price);
                    cols.Add(sale_amt);
                    cols.Add(source_price);
                    cols.Add(source_amt);
                }
                if (rights.Contains(PriceGrantType.Cost))
                {
                    cols.Add(in_price);
                    cols.Add(in_amt);
                }
            }
        }
    }
}
