/*
 * Builds the amount and price grid columns for a per-item sales report and appends to the caller's
 * column list only those that the operator's price rights allow. DealColumnsWithOperRights creates
 * six new column settings on each call and asks OperGrantService for the operator's rights. It
 * then takes exactly one of three branches: full sale rights add all six columns, sale rights
 * without the purchase price add the five amount columns, and cost-only rights add just the price
 * column. With none of these rights the list is left unchanged.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// Column policy for the grid flagged "RptSaleAnalysisItemNoBranchWeixin". It only appends to
    /// cols and never removes or reorders entries already there.
    /// </summary>
    public class RptSaleAnalysisItemNoBranchWeixinColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员权限处理sheet显示列
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each setting carries the same flag as its grid and an empty operId, so it is not
            // tied to one operator; sale_amt is sortable and printable, with orderIndex 4.
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting()
            {

                flag = "RptSaleAnalysisItemNoBranchWeixin",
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
                operId = "",
               

            };
            // ret_amt matches sale_amt except for its field, title and orderIndex 6.
            t_sys_grid_column_setting ret_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoBranchWeixin",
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
                operId = "",
            };
           
            // sum_amt is 80 wide instead of 100, still sortable, with orderIndex 11.
            t_sys_grid_column_setting sum_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoBranchWeixin",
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
                operId = "",
                
            };
            // not_tax_amt, tax_amt and price below are set to sortable "0", unlike the three
            // columns above.
            t_sys_grid_column_setting not_tax_amt = new t_sys_grid_column_setting()
            {

                flag = "RptSaleAnalysisItemNoBranchWeixin",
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
                orderIndex = 12,
                operId = "",
                
            };
            t_sys_grid_column_setting tax_amt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoBranchWeixin",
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
                orderIndex = 13,
                operId = "",
                
            };
            t_sys_grid_column_setting price = new t_sys_grid_column_setting()
            {
                flag = "RptSaleAnalysisItemNoBranchWeixin",
                field = "price",
                title = "进价",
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
                orderIndex = 14,
                operId = "",
                
            };

            // Rights are read for the given operId on every call; they are tested with Contains,
            // so their order in the list does not matter.
            OperGrantService operGrantSrv = new OperGrantService();
            List<PriceGrantType> priceRights = operGrantSrv.GetPriceRights(operId);

            // The checks run in this order and only the first match applies: an operator holding
            // both SalePrice and CostPrice gets all six columns, because SalePrice is tested
            // first.
            if (priceRights.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(sale_amt);
                cols.Add(ret_amt);
                cols.Add(sum_amt);
                cols.Add(not_tax_amt);
                cols.Add(tax_amt);
                cols.Add(price);
               
            }
            else if (priceRights.Contains(PriceGrantType.NotSalePrice))
            {

                // Same five amount columns as the branch above, without the price column.
                cols.Add(sale_amt);
                cols.Add(ret_amt);
                cols.Add(sum_amt);
                cols.Add(not_tax_amt);
                cols.Add(tax_amt);
                
            }
            else if (priceRights.Contains(PriceGrantType.CostPrice))
            {
                // Cost-only rights show the price column alone, with none of the sale amounts.
                cols.Add(price);
                
            }
        }
    }
}
