/*
 * Adds five money columns (sales, returns, subtotal, untaxed amount and tax) to a report's grid
 * column list. Each is a t_sys_grid_column_setting with this report's flag, right alignment and
 * the amount formatter. They are appended only when OperGrantService reports that the operator
 * holds the Sale or SaleAndCost price right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisBigClassTotalWeixinColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 处理与当前操作员权限相关的列名
        /// </summary>
        /// <param name="operId">操作员ID</param>
        /// <param name="cols">列定义</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex values 3, 5, 11, 12 and 13 give the placement of these five columns
            // within the grid.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisBigClassTotalWeixin",
                field = "sale_amt",
                title = "销售金额",
                width = 100,
                align = "right", //一般数值型都靠右
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            // Settings such as sortable, hidden and isPrint are the strings "0" and "1", not
            // booleans.
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisBigClassTotalWeixin",
                field = "ret_amt",
                title = "退货金额",
                width = 100,
                align = "right", //一般数值型都靠右
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisBigClassTotalWeixin",
                field = "sum_amt",
                title = "金额小计",
                width = 80,
                align = "right", //一般数值型都靠右
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            t_sys_grid_column_setting col4 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisBigClassTotalWeixin",
                field = "not_tax_amt",
                title = "不含税金额",
                width = 80,
                align = "right", //一般数值型都靠右
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisBigClassTotalWeixin",
                field = "tax_amt",
                title = "税额",
                width = 80,
                align = "right", //一般数值型都靠右
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            OperGrantService operRelService = new OperGrantService();
            List<PriceGrantType> priceRights = operRelService.GetPriceRights(operId);
            // Both branches add the same five columns in the same order, so either right on its
            // own shows every amount. The else means an operator who holds both rights gets the
            // columns only once.
            if (priceRights.Contains(PriceGrantType.SaleAndCost))
            {
                cols.Add(col1);//销售金额
                cols.Add(col2);//退货金额
                cols.Add(col3);//金额小计
                cols.Add(col4);//不含税金额
                cols.Add(col5);//税额
            }
            else if (priceRights.Contains(PriceGrantType.Sale))
            {
                cols.Add(col1);//销售金额
                cols.Add(col2);//退货金额
                cols.Add(col3);//金额小计
                cols.Add(col4);//不含税金额
                cols.Add(col5);//税额
            }
        }
    }
}
