/*
 * Adjusts a report grid's column list to an operator's rights, changing the caller's list in
 * place. It first drops the sup_name column when the operator lacks the supplier grant, then
 * appends seven money columns (sale, return and gift amounts, amount subtotal, amount without tax,
 * tax, and share of total) only when the price rights include NotAll or HidePurchasePrice.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleAnalysisClassNoGroupGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The seven settings are built fresh on each call, so added objects are never shared
            // between lists; they differ only in field, title, width, formatter and orderIndex (7,
            // 9, 11, 15, 16, 17, 18).
            t_sys_grid_column_setting actInColumn = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "sale_amt",
                title = "销售金额",
                width = 100,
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
            t_sys_grid_column_setting actOutColumn = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "ret_amt",
                title = "退货金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting refPurChaColumn = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "giv_amt",
                title = "赠送金额",
                width = 100,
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
            // This and the next two columns are 80 wide, narrower than the 100 used for the first
            // three amounts.
            t_sys_grid_column_setting realCreateNotaxamtColumn = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "sum_amt",
                title = "金额小计",
                width = 80,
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
            t_sys_grid_column_setting estimateProfitRateColumn = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "not_tax_amt",
                title = "不含税金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            t_sys_grid_column_setting salesQty90DaysColumn = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "tax_amt",
                title = "税额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            // amt_rate is a ratio such as 0.25, so it uses the percent formatter instead of
            // amount.
            t_sys_grid_column_setting stepColumn = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisClassNoGroup",
                field = "amt_rate",
                title = "占总金额比例",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            // A new grant service is created per call and serves both the supplier check and the
            // price rights lookup.
            OperGrantService audit = new OperGrantService();
            if (!audit.SupGrantFlag(operId))
            {
                // _col starts as a new setting not in cols, so when no column has field sup_name,
                // Remove finds nothing and cols is unchanged; when several match, the last one is
                // removed.
                t_sys_grid_column_setting _col = new t_sys_grid_column_setting();
                foreach (var col in cols)
                {
                    if (col.field == "sup_name")
                    {
                        _col = col;
                    }
                }
                cols.Remove(_col);
            }
            // With neither NotAll nor HidePurchasePrice in the rights, none of the seven columns
            // is added and the grid shows no money columns from here.
            List<PriceGrantType> types = audit.GetPriceRights(operId);
            if (types.Contains(PriceGrantType.NotAll))
            {
                cols.Add(actInColumn);
                cols.Add(actOutColumn);
                cols.Add(refPurChaColumn);
                cols.Add(realCreateNotaxamtColumn);
                cols.Add(estimateProfitRateColumn);
                cols.Add(salesQty90DaysColumn);
                cols.Add(stepColumn);
            }
            else if (types.Contains(PriceGrantType.HidePurchasePrice))
            {
                cols.Add(actInColumn);
                cols.Add(actOutColumn);
                cols.Add(refPurChaColumn);
                cols.Add(realCreateNotaxamtColumn);
                cols.Add(estimateProfitRateColumn);
                cols.Add(salesQty90DaysColumn);
                cols.Add(stepColumn);
            }
        }
    }
}
