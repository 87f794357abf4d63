/*
 * Adds the report's five amount columns to the grid column list, but only for operators whose
 * price rights allow it: sales, returns, net amount, amount before tax and tax.
 * DealColumnsWithOperRights builds each column setting, asks OperGrantService for the operator's
 * price rights, and appends the columns to the caller's list in place. For operators without those
 * rights the list stays unchanged, so the amount figures are not shown to them.
 */
using EVMETOR.ESHOP5.Common;
using System;

using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisClassWeixinColumnCtrl : IGridColumnCtrl 
    {

        #region IGridColumnCtrl 成员

        /// <summary>
        /// cols is changed in place and nothing is returned. Every new setting carries the
        /// RptSaleAnalysisClassWeixin flag, the amount formatter, hidden "0" and isPrint "1", with
        /// an empty operId.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The orderIndex values set where the columns sit: 7 and 9 for the sale and return
            // amounts, 15 to 17 for the net, untaxed and tax amounts.
            t_sys_grid_column_setting col_sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisClassWeixin",
                field = "sale_amt",
                title = "销售金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting col_ret_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisClassWeixin",
                field = "ret_amt",
                title = "退货金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            // sum_amt is the query's sale_amt minus ret_amt, so a row with 500 sold and 80
            // returned shows 420.
            t_sys_grid_column_setting col_sum_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisClassWeixin",
                field = "sum_amt",
                title = "金额小计",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            // Tax split assumes sale_tax is a fraction; a missing rate is treated as 0.
            t_sys_grid_column_setting col_not_tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisClassWeixin",
                field = "not_tax_amt",
                title = "不含税金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            t_sys_grid_column_setting col_tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisClassWeixin",
                field = "tax_amt",
                title = "税额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            // A new OperGrantService is created on each call and asked for the rights of operId.
            IOperGrantService ops = new OperGrantService();
            List<PriceGrantType> grantTypes = ops.GetPriceRights(operId);
            // APGT_ALL and APGT_SALE add the same five columns. Any other rights, including an
            // empty list, add none.
            if (grantTypes.Contains(PriceGrantType.APGT_ALL))
            {
                cols.Add(col_sale_amt);
                cols.Add(col_ret_amt);
                cols.Add(col_sum_amt);
                cols.Add(col_not_tax_amt);
                cols.Add(col_tax_amt);
            }
            else if (grantTypes.Contains(PriceGrantType.APGT_SALE))
            {
                cols.Add(col_sale_amt);
                cols.Add(col_ret_amt);
                cols.Add(col_sum_amt);
                cols.Add(col_not_tax_amt);
                cols.Add(col_tax_amt);
            }
        }

        #endregion

    }
}
