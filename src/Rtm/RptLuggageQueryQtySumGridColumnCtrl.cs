/*
 * After the base rights handling, builds six price columns for the "RptLuggageQueryQtySum" grid:
 * deposit amount, deposit cost, pickup amount, pickup cost, and the two differences. They are
 * appended only when the operator's price rights include 独进独销 or 统进独销. With neither right, the
 * grid keeps only the columns the base class returned, so amounts and costs stay hidden. Each
 * column has its flag set directly rather than copied from cols, so an empty list is fine. All six
 * use the "price" formatter, are sortable and printable, and take orderIndex values 4, 5, 7, 8, 10
 * and 11.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// （寄存/取货数量汇总报表）列处理
    /// </summary>
    public class RptLuggageQueryQtySumGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 处理操作员权限影响的列集合
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        /// <returns></returns>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs first, so the price columns are added after whatever the base
            // class keeps or removes.
            base.DealColumnsWithOperRights(operId, cols);
            // The grant service is used only to fetch the operator's price rights below.
            OperGrantService grantSrv = new OperGrantService();

            //寄存金额
            t_sys_grid_column_setting t_Column = new t_sys_grid_column_setting
            {
                flag = "RptLuggageQueryQtySum",
                field = "deposit_price",
                title = "寄存金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            //寄存成本
            t_sys_grid_column_setting t_Column1 = new t_sys_grid_column_setting
            {
                flag = "RptLuggageQueryQtySum",
                field = "depositcost_price",
                title = "寄存成本金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            //取货金额
            t_sys_grid_column_setting t_Column2 = new t_sys_grid_column_setting
            {
                flag = "RptLuggageQueryQtySum",
                field = "pickup_price",
                title = "取货金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            //取货成本金额
            t_sys_grid_column_setting t_Column3 = new t_sys_grid_column_setting
            {
                flag = "RptLuggageQueryQtySum",
                field = "pickupcost_price",
                title = "取货成本金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            //存取金额差
            t_sys_grid_column_setting t_Column4 = new t_sys_grid_column_setting
            {
                flag = "RptLuggageQueryQtySum",
                field = "depi_price",
                title = "存取金额差",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            //存取成本差
            t_sys_grid_column_setting t_Column5 = new t_sys_grid_column_setting
            {
                flag = "RptLuggageQueryQtySum",
                field = "depicost_price",
                title = "存取成本金额差",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };


            // The rights list is checked for two values in turn. The first match adds the columns,
            // so an operator holding both rights still gets each column only once.
            List<PriceGrantType> rights = grantSrv.GetPriceRights(operId);
            // With 独进独销, all six price columns are appended in deposit, pickup, difference order.
            if (rights.Contains(PriceGrantType.独进独销))
            {
                cols.Add(t_Column);
                cols.Add(t_Column1);
                cols.Add(t_Column2);
                cols.Add(t_Column3);
                cols.Add(t_Column4);
                cols.Add(t_Column5);
            }
            else if (rights.Contains(PriceGrantType.统进独销))
            {
                // 统进独销 grants the same six columns as 独进独销, in the same order, so the two branches
                // must be edited together.
                cols.Add(t_Column);
                cols.Add(t_Column1);
                cols.Add(t_Column2);
                cols.Add(t_Column3);
                cols.Add(t_Column4);
                cols.Add(t_Column5);
            }
        }
    }
}
