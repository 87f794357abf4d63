/*
 * Extends the promotion summary grid with four amount columns (reference sale price, sale amount,
 * discount amount and gift amount), but only for operators whose price rights allow it. The base
 * handling runs first. The four column definitions are then built and appended after whatever the
 * base left in the list, at order positions 4 to 7. Operators without either qualifying right
 * never get these columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public class RptPromotionSumQuerySummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员的权限过滤列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //调用基础服务中的方法
            base.DealColumnsWithOperRights(operId, cols);

            // A new grant service instance is created on each call and is used only to read this
            // operator's price rights.
            EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService opergrant = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();

            //金额列设置
            var space1 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptPromotionSumQuerySummary",
                field = "sale_price",
                title = "参考售价",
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
            // Every definition here uses the report flag RptPromotionSumQuerySummary, right
            // alignment and the amount formatter, and each is visible, sortable and printable.
            var space2 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptPromotionSumQuerySummary",
                field = "sale_money",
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
                orderIndex = 5,
                operId = ""
            };
            var space3 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptPromotionSumQuerySummary",
                field = "pre_amt",
                title = "让利金额",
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
            var space4 = new Entity.t_sys_grid_column_setting
            { 
              flag = "RptPromotionSumQuerySummary",
              field = "send_amt",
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
              orderIndex = 7,
              operId = ""
            };
            // Either the all-info right or the show-sale-price right is enough. Holding both still
            // adds each column only once, because a single branch appends all four.
            var priceList = opergrant.GetPriceRights(operId);
            if (priceList.Contains(Domain.Admin.Contract.PriceGrantType.AllInfo)|| priceList.Contains(Domain.Admin.Contract.PriceGrantType.ShowSalePrice))
            {
                // The list passed in is changed in place, and these columns are appended in
                // orderIndex order 4, 5, 6, 7 after the columns the base call left.
                cols.Add(space1);
                cols.Add(space2);
                cols.Add(space3);
                cols.Add(space4);
            }
        }
    }
}
