/*
 * Adds the report's five money columns to a grid column list, but only for operators whose price
 * rights include ShowAll or ShowNoLowSale. For any other operator cols is left as it was, so the
 * amounts never reach the grid. Each column's field must equal an outer-query alias and a DTO
 * property name, and flag ties the column to this report's grid.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisBrandWeixinColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// cols is changed in place and nothing checks for existing fields, so calling twice for
        /// the same list adds the five columns twice.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // orderIndex values 7, 9, 15, 16 and 17 leave gaps for the report's other columns.
            // sale_amt and ret_amt are 100 wide and the other three 80, and all five use the
            // amount formatter.
            t_sys_grid_column_setting row8 = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisBrandWeixin",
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
            t_sys_grid_column_setting row10 = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisBrandWeixin",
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
            t_sys_grid_column_setting row16 = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisBrandWeixin",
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
            t_sys_grid_column_setting row17 = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisBrandWeixin",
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
            t_sys_grid_column_setting row18 = new t_sys_grid_column_setting
            {
                flag = "RptSaleAnalysisBrandWeixin",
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
            // Price rights are looked up afresh for operId on every call, through a new
            // OperGrantService instance.
            OperGrantService OperGrantServicebll = new OperGrantService();
            List<PriceGrantType> listPriceRights = OperGrantServicebll.GetPriceRights(operId);

            // Columns are only appended here; nothing already in cols is removed or changed.
            if (listPriceRights.Contains(PriceGrantType.ShowAll))
            {
                cols.Add(row8);
                cols.Add(row10);
                cols.Add(row16);
                cols.Add(row17);
                cols.Add(row18);
            }
            else if (listPriceRights.Contains(PriceGrantType.ShowNoLowSale))
            {
                // ShowNoLowSale adds the same five columns as ShowAll, so for this report both
                // rights give identical columns.
                cols.Add(row8);
                cols.Add(row10);
                cols.Add(row16);
                cols.Add(row17);
                cols.Add(row18);
            }
        }
    }
}
