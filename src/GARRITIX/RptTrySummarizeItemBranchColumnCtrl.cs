/*
 * Appends up to six amount columns to a grid's column list, depending on the operator's price
 * rights from OperGrantService: sale total, transfer-out and transfer-in amounts with their
 * untaxed versions, and tax. Holding 成本 adds all six. Without it, 零售 adds the five transfer and
 * tax columns and 金额 adds only the sale total, so an operator holding none of the three gets none
 * of these columns. Each field name matches an alias in the RptTrySummarizeItemBranchAppService
 * query.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptTrySummarizeItemBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据相关权限控制要显示的列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All six settings share this flag value and carry an empty operId. Only their field,
            // title, width and orderIndex differ.
            var flag = "RptTrySummarizeItemBranch";
            // field matches the sale_total alias of the query, the total of quantity times detail
            // sale_price.
            var colSaleTotal = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "sale_total",
                title = "售价汇总金额",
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
                orderIndex = 13,
                operId = ""
            };
            var colMoAmt = new t_sys_grid_column_setting
            {
                flag = flag,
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
                orderIndex = 15,
                operId = ""
            };
            var colNotaxMoAmt = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "notax_mo_amt",
                title = "不含税调出金额",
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
                orderIndex = 16,
                operId = ""
            };
            var colMiAmt = new t_sys_grid_column_setting
            {
                flag = flag,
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
                orderIndex = 18,
                operId = ""
            };
            var colNotaxMiAmt = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "notax_mi_amt",
                title = "不含税调入金额",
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
                orderIndex = 19,
                operId = ""
            };

            // tax_amt nets TI tax against TO tax in the query, so this column can be negative.
            var colTaxAmt = new t_sys_grid_column_setting
            {
                flag = flag,
                field = "tax_amt",
                title = "税额",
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
                orderIndex = 20,
                operId = ""
            };
            // GetPriceRights is called on each invocation, and its result is only tested with
            // Contains for three PriceGrantType values.
            var grantService = new OperGrantService();
            var priceRights = grantService.GetPriceRights(operId);

            // 成本 alone is enough for every amount column, whatever else is held.
            if (priceRights.Contains(PriceGrantType.成本))
            {
                cols.Add(colSaleTotal);
                cols.Add(colMoAmt);
                cols.Add(colNotaxMoAmt);
                cols.Add(colMiAmt);
                cols.Add(colNotaxMiAmt);
                cols.Add(colTaxAmt);
            }
            else
            {
                // 零售 and 金额 are tested separately, so holding both adds all six columns, with
                // sale_total appended last instead of first.
                if (priceRights.Contains(PriceGrantType.零售))
                {
                    cols.Add(colMoAmt);
                    cols.Add(colNotaxMoAmt);
                    cols.Add(colMiAmt);
                    cols.Add(colNotaxMiAmt);
                    cols.Add(colTaxAmt);
                }

                if (priceRights.Contains(PriceGrantType.金额))
                {
                    cols.Add(colSaleTotal);
                }
            }
        }
    }
}
