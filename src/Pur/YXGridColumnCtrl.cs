/*
 * Adjusts the column list for the order grid. After the base class has processed the columns, it
 * appends one editable purchase-price column, but only when the operator's price rights allow it.
 * The rights list is fetched from OperGrantService.GetPriceRights for the given operator id.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 预定管理，前端表格列定制服务
    /// </summary>
    public class YXGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 处理列表列，进价列有权限限制
        /// </summary>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //调用基类
            base.DealColumnsWithOperRights(operId,cols);

            //权限信息准备
            OperGrantService operRights = new OperGrantService();
            // The column is built before the rights check and is added by reference, so this
            // instance is what ends up in cols; orderIndex 13 sets its position among the grid
            // columns.
            t_sys_grid_column_setting inprice_col = new t_sys_grid_column_setting()
            {
                flag = "YXGrid",
                field = "price",
                title = "进价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edInPriceNumber",
                editable = "1",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            //用户是否有价格权限
            List<PriceGrantType> priceRights = operRights.GetPriceRights(operId);

            // Both branches append the same column, so the result is the same whether the list
            // holds NoPriceGrant, ViewInPrice or both; without either value, cols stays as the
            // base class left it.
            if (priceRights.Contains(PriceGrantType.NoPriceGrant))
            {
                //添加进价列
                cols.Add(inprice_col);
            }
            else if (priceRights.Contains(PriceGrantType.ViewInPrice))
            {
                //添加进价列
                cols.Add(inprice_col);
            }
        }
    }
}
