/*
 * Appends the money columns of a delivery-profit grid to a caller's column list, keeping only
 * those the operator's price rights allow. The flag given to the constructor picks the order
 * slots. It also decides whether the two unit-price columns can appear at all.
 * DealColumnsWithOperRights builds four column definitions, reads the operator's rights from
 * OperGrantService and adds the permitted ones. With the parameterless constructor the flag stays
 * null, so the default slots apply and neither unit-price column is ever added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptDeliveryProfitSheetColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Chooses the slot layout in the switch below and is copied into the flag field of each
        /// column that gets added.
        /// </summary>
        private string gridFlag;

        public RptDeliveryProfitSheetColumnCtrl() { }

        public RptDeliveryProfitSheetColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }


        /// <summary>
        /// 根据权限列表控制要显示的列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Default slots, used for any flag the switch does not name: delivery amount 7, cost
            // price 8, cost amount 9, unit price 10. amt_column_index positions the cost-price
            // column and cost_column_index the cost-amount column.
            int amt_column_index = 8;
            int cost_column_index = 9;
            int sub_column_index = 7;
            int price_column_index = 10;
            switch (gridFlag)
            {
                // For this flag the order becomes unit price 7, delivery amount 8, cost price 9,
                // cost amount 10.
                case "RptDeliveryProfitSheet":
                    price_column_index = 7;
                    sub_column_index = 8;
                    amt_column_index = 9;
                    cost_column_index = 10;
                    break;
                // Only delivery amount and cost amount move, to 6 and 7. The two price columns
                // keep their default slots but are never added for this flag.
                case "RptDeliveryProfitBySheet":
                    sub_column_index = 6;
                    cost_column_index = 7;
                    break;
                default:
                    break;
            }
            t_sys_grid_column_setting colCostPrice = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cost_price",
                title = "成本价",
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
                orderIndex = amt_column_index,
                operId = "",
            };

            t_sys_grid_column_setting colCostAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cost_amt",
                title = "成本金额",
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
                orderIndex = cost_column_index,
                operId = "",
            };

            t_sys_grid_column_setting colSubAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sub_amt",
                title = "配送金额",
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
                orderIndex = sub_column_index,
                operId = "",
            };
            t_sys_grid_column_setting colValidPrice = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "valid_price",
                title = "配送单价",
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
                orderIndex = price_column_index,
                operId = "",
            };

            // Rights are read again on every call, and the columns go straight into the caller's
            // list, so calling twice adds them twice.
            OperGrantService operGrantDmn = new OperGrantService();
            List<PriceGrantType> priceGrantRights = operGrantDmn.GetPriceRights(operId);
            // ALL adds every column the flag allows, in this order: delivery amount, then cost
            // price and unit price (profit sheet only), then cost amount. List position therefore
            // differs from the orderIndex values.
            if (priceGrantRights.Contains(PriceGrantType.ALL))
            {
                cols.Add(colSubAmt);

                if (gridFlag == "RptDeliveryProfitSheet")
                {
                    cols.Add(colCostPrice);
                    cols.Add(colValidPrice);
                }

                cols.Add(colCostAmt);
            }
            else
            {
                // Without ALL, COST and SUB are tested separately. COST brings cost price (profit
                // sheet only) and cost amount; SUB brings unit price (profit sheet only) and
                // delivery amount. So holding both gives all four columns and holding neither
                // gives none.
                if (priceGrantRights.Contains(PriceGrantType.COST))
                {

                    if (gridFlag == "RptDeliveryProfitSheet")
                        cols.Add(colCostPrice);
                    cols.Add(colCostAmt);
                }
                if (priceGrantRights.Contains(PriceGrantType.SUB))
                {
                    if (gridFlag == "RptDeliveryProfitSheet")
                        cols.Add(colValidPrice);

                    cols.Add(colSubAmt);
                }
            }

        }
    }
}
