/*
 * Adjusts a report grid's column list in place to match one operator's rights. It prepares seven
 * money and price column definitions for the RptSaleItemBranchStock grid. It then removes the
 * sup_name column when OperGrantService reports no supplier right, and appends a subset of the
 * seven chosen by the operator's price rights. The caller's list is the only output.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品分析（按门店）报表
    /// </summary>
    public class RptSaleItemBranchStockColumnCtrl : IGridColumnCtrl
    {
        private EvmetorRepository rep = new EvmetorRepository();

        /// <summary>
        /// cols is modified in place: at most one column is removed and up to seven are appended.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex places each definition among the other columns: 4, 6 and 8 for the sale,
            // return and gift amounts, then 11 to 14 for subtotal, untaxed amount, tax and price.
            t_sys_grid_column_setting final_sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleItemBranchStock",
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
                orderIndex = 4,
                operId = ""
            };
            t_sys_grid_column_setting final_ret_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleItemBranchStock",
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
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting final_giv_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleItemBranchStock",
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
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting final_sum_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleItemBranchStock",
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
                orderIndex = 11,
                operId = ""
            };
            t_sys_grid_column_setting final_not_tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleItemBranchStock",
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
                orderIndex = 12,
                operId = ""
            };
            t_sys_grid_column_setting final_tax_amt = new t_sys_grid_column_setting
            {
                flag = "RptSaleItemBranchStock",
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
                orderIndex = 13,
                operId = ""
            };
            // The price column is the only one shared by the Sale and Agio branches below.
            t_sys_grid_column_setting final_price = new t_sys_grid_column_setting
            {
                flag = "RptSaleItemBranchStock",
                field = "price",
                title = "进价",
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
                orderIndex = 14,
                operId = ""
            };
            OperGrantService service = new OperGrantService();
            // This SupGrantFlag is OperGrantService's and returns a bool, unlike the
            // string-returning method on the report service.
            if (!service.SupGrantFlag(operId))
            {
                // sup_name starts as a new object that is not in cols. The loop keeps the last
                // column whose field is sup_name. When none exists, Remove finds nothing and the
                // list is unchanged, and only one matching column is ever removed.
                t_sys_grid_column_setting sup_name = new t_sys_grid_column_setting();
                foreach (t_sys_grid_column_setting c in cols)
                {
                    if (c.field == "sup_name")
                    {
                        sup_name = c;
                    }
                }
                cols.Remove(sup_name);
            }
            // Checked in order, and only the first match applies. Sale adds all seven columns.
            // Cost without Sale adds the six amounts but no price. Agio alone adds only price. So
            // rights {Cost, Agio} add six amount columns and no price, and with none of the three
            // no money column is added.
            List<PriceGrantType> pg_type = service.GetPriceRights(operId);
            if (pg_type.Contains(PriceGrantType.Sale))
            {
                cols.Add(final_sale_amt);
                cols.Add(final_ret_amt);
                cols.Add(final_giv_amt);
                cols.Add(final_sum_amt);
                cols.Add(final_not_tax_amt);
                cols.Add(final_tax_amt);
                cols.Add(final_price);
            }
            else if (pg_type.Contains(PriceGrantType.Cost))
            {
                cols.Add(final_sale_amt);
                cols.Add(final_ret_amt);
                cols.Add(final_giv_amt);
                cols.Add(final_sum_amt);
                cols.Add(final_not_tax_amt);
                cols.Add(final_tax_amt);
            }
            else if (pg_type.Contains(PriceGrantType.Agio))
            {
                cols.Add(final_price);
            }
        }
    }
}
