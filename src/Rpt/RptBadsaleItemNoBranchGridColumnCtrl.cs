/*
 * Adds price and amount columns to this report's grid according to which price rights the operator
 * holds. After the base handling, six column definitions are built. The all-info right adds all
 * six; otherwise each of three narrower rights adds its own pair, and the pairs combine when an
 * operator holds more than one right. With no qualifying right, none of these columns are added.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBadsaleItemNoBranchGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员的权限过滤列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            //调用基础服务中的方法
            base.DealColumnsWithOperRights(operId, cols);

            // The grant service is consulted only for this operator's list of price rights.
            EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService opergrant = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();

            //金额列设置
            var space1 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptBadsaleItemNoBranch",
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
                operId = "" //此处为空  下方涉及到成本价 与进价
            };
            var space3 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptBadsaleItemNoBranch",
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
                operId = ""//此处为空  下方涉及到成本价 与进价
            };
            var space4 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptBadsaleItemNoBranch",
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
                operId = ""
            };
            // avg_cost is added together with profit_amt, and stock_price together with price,
            // matching the pairs appended below.
            var space5 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptBadsaleItemNoBranch",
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
                operId = "" //此处为空  下方涉及到成本价 与进价
            };
            var space6 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptBadsaleItemNoBranch",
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
                operId = ""
            };
            var space7 = new Entity.t_sys_grid_column_setting
            {
                flag = "RptBadsaleItemNoBranch",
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
                operId = ""
            };
            // Rights are checked in tiers: the all-info right skips the individual checks, so the
            // else branch never runs for operators who hold it.
            var priceList = opergrant.GetPriceRights(operId);
                //超级权限查看所有
                if (priceList.Contains(Domain.Admin.Contract.PriceGrantType.AllInfo))
            {
                // The append order is sale_amt, sale_price, avg_cost, stock_price, price,
                // profit_amt, while their orderIndex values are 12, 10, 11, 8, 9 and 14.
                cols.Add(space6);
                cols.Add(space4);
                cols.Add(space5);
                cols.Add(space1);
                cols.Add(space3);
                cols.Add(space7);
            }
            else
            {
                //只有售价权限
                if (priceList.Contains(Domain.Admin.Contract.PriceGrantType.ShowSalePrice))
                {
                    // The three checks below are independent ifs, so rights accumulate. For
                    // example, sale-price plus stock-cost rights yields sale_amt, sale_price,
                    // stock_price and price, in that order.
                    cols.Add(space6);
                    cols.Add(space4);
                }

                //只有成本价查看权限
                if (priceList.Contains(Domain.Admin.Contract.PriceGrantType.ShowAveCostPrice))
                {
                    // The average-cost right pairs cost price with period gross profit, so profit
                    // is shown only to operators who can also see cost.
                    cols.Add(space5);
                    cols.Add(space7);
                }

                //只有成本库存权限
                if (priceList.Contains(Domain.Admin.Contract.PriceGrantType.ShowStockCostPrice))
                {
                    // The stock-cost right exposes both the stock amount column and the purchase
                    // price column.
                    cols.Add(space1);
                    cols.Add(space3);
                }
            }
        }
    }
}
