/*
 * Adds price-sensitive columns to the bad-sale item report grid, based on the price rights the
 * operator holds. After the base class has processed the column list, the method builds six
 * amount-formatted column settings and gets the operator's rights from OperGrantService. Each
 * specific right unlocks a fixed pair of columns, and the All right unlocks every column. Columns
 * the operator has no right to are never appended. The caller's list is changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBadsaleItemGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base processing runs first, so the price columns are appended after whatever the
            // base leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService service = new OperGrantService();
            // Each column is built new on every call, with an empty operId, hidden "0" and isPrint
            // "1". The titles read stock amount, purchase price, sale price, cost price, period
            // sales and period gross profit. Each setting carries an orderIndex value, but the
            // order in the list is only the order of the Add calls below.
            t_sys_grid_column_setting stock_price_col = new t_sys_grid_column_setting()
            {
                flag = "RptBadsaleItem",
                field = "stock_price",
                title = "库存金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                editable = "",
                operId = "",
            };
            t_sys_grid_column_setting price_col = new t_sys_grid_column_setting()
            {
                flag = "RptBadsaleItem",
                field = "price",
                title = "进价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                editable = "",
                operId = "",
            };
            t_sys_grid_column_setting sale_price_col = new t_sys_grid_column_setting()
            {
                flag = "RptBadsaleItem",
                field = "sale_price",
                title = "售价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = "",
            };
            t_sys_grid_column_setting cost_col = new t_sys_grid_column_setting()
            {
                flag = "RptBadsaleItem",
                field = "avg_cost",
                title = "成本价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = "",
            };
            t_sys_grid_column_setting sale_amt_col = new t_sys_grid_column_setting()
            {
                flag = "RptBadsaleItem",
                field = "sale_amt",
                title = "期间销售额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = "",
            };
            t_sys_grid_column_setting avg_profit_col = new t_sys_grid_column_setting()
            {
                flag = "RptBadsaleItem",
                field = "profit_amt",
                title = "期间销售毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                editable = "",
                operId = "",
            };
            // The result is only tested with Contains, so an empty set of rights adds none of
            // these columns.
            var grantTypes = service.GetPriceRights(operId);
            // All is checked on its own, before the specific rights. An operator who holds All
            // together with a specific right therefore gets each column once, not twice.
            if (grantTypes.Contains(PriceGrantType.All))
            {
                cols.Add(sale_amt_col);
                cols.Add(sale_price_col);
                cols.Add(cost_col);
                cols.Add(stock_price_col);
                cols.Add(price_col);
                cols.Add(avg_profit_col);
            }
            else
            {
                // Without All, the three rights are tested independently and combine. For example,
                // SalePrice plus CostPrice adds sale_amt, sale_price, avg_cost and profit_amt, and
                // leaves out both purchase columns.
                if (grantTypes.Contains(PriceGrantType.SalePrice))
                {
                    cols.Add(sale_amt_col);
                    cols.Add(sale_price_col);
                }
                if (grantTypes.Contains(PriceGrantType.CostPrice))
                {
                    // The gross profit column goes with the cost right here, not with the sale
                    // right.
                    cols.Add(cost_col);
                    cols.Add(avg_profit_col);
                }
                if (grantTypes.Contains(PriceGrantType.PurchasePrice))
                {
                    // The stock amount column is tied to the purchase right together with the
                    // purchase price.
                    cols.Add(stock_price_col);
                    cols.Add(price_col);
                }
            }
        }
    }
}
