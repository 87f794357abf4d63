/*
 * Adds up to six price columns to the RptSOrderSaleFlow report grid according to the operator's
 * price rights. DealColumnsWithOperRights builds one setting object per column for sale price,
 * sale amount, original price, original amount, purchase price and purchase amount, with
 * orderIndex 13 to 18. It then looks up the operator's rights through OperGrantService and appends
 * the allowed columns to the list it was given, changing that list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Holds no fields, so its result depends only on the operator's rights and the list passed in.
    /// </summary>
    public class RptSOrderSaleFlowColumnCtrl:IGridColumnCtrl
    {
        /// <summary>
        /// cols is appended to, never cleared; an operator holding none of the three tested rights
        /// gets none of the six columns.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each call creates new setting objects, all with an empty operId; orderIndex runs 13
            // to 18 in the order the columns are declared.
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting
            {
                flag = "RptSOrderSaleFlow",
                field = "sale_price",
                title = "销售价格",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            t_sys_grid_column_setting colSaleAmt = new t_sys_grid_column_setting
            {
                flag = "RptSOrderSaleFlow",
                field = "sale_amt",
                title = "销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            t_sys_grid_column_setting colSourcePrice = new t_sys_grid_column_setting
            {
                flag = "RptSOrderSaleFlow",
                field = "source_price",
                title = "原价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting colSourceAmt = new t_sys_grid_column_setting
            {
                flag = "RptSOrderSaleFlow",
                field = "source_amt",
                title = "原价金额",
                width = 90,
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
            t_sys_grid_column_setting colInPrice = new t_sys_grid_column_setting
            {
                flag = "RptSOrderSaleFlow",
                field = "in_price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting colInAmt = new t_sys_grid_column_setting
            {
                flag = "RptSOrderSaleFlow",
                field = "in_amt",
                title = "进价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            OperGrantService operSrv = new OperGrantService();
            // The rights list is fetched on each call, and only three of its values are tested
            // here.
            List<PriceGrantType> operRight = operSrv.GetPriceRights(operId);
            //具备查看所有价格的情况下，显示所有项
            if (operRight.Contains(PriceGrantType.查看所有价格))
            {
                // The view-all right alone adds all six columns, whatever other rights the list
                // holds.
                cols.Add(colSalePrice);
                cols.Add(colSaleAmt);
                cols.Add(colSourcePrice);
                cols.Add(colSourceAmt);
                cols.Add(colInPrice);
                cols.Add(colInAmt);
            }
            else
            {
                // Without view-all, these two checks are independent: the sale-price right adds
                // the four sale and original columns, the purchase-price right adds the two
                // purchase columns, and holding both yields all six in the same order.
                if (operRight.Contains(PriceGrantType.查看销售价格))
                {
                    cols.Add(colSalePrice);
                    cols.Add(colSaleAmt);
                    cols.Add(colSourcePrice);
                    cols.Add(colSourceAmt);
                }
                if (operRight.Contains(PriceGrantType.查看进价))
                {
                    cols.Add(colInPrice);
                    cols.Add(colInAmt);
                }
            }
        }
    }
}
