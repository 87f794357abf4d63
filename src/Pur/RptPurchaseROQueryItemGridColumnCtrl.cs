/*
 * Adds a return-amount column and a gift-return-amount column to a return-report grid, but only
 * for operators who hold the cost-visible or purchase-price-visible price right. gridFlag picks
 * the order positions for the two columns and is stamped on each of them. Operators without either
 * right get the column list back unchanged.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进销存报表
    /// </summary>
    public class RptPurchaseROQueryItemGridColumnCtrl : IGridColumnCtrl
    {

        /// <summary>
        /// Set only by the one-argument constructor. With the parameterless constructor it stays
        /// null, so the default positions 6 and 8 are used and the new columns carry a null flag.
        /// </summary>
        private string gridFlag;

        public RptPurchaseROQueryItemGridColumnCtrl()
        {

        }

        public RptPurchaseROQueryItemGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //默认物品
            Int32 index1 = 6;
            Int32 index2 = 8;
            // The item grid places the columns at 6 and 8, while the class, brand and supplier
            // grids use 3 and 5. Any other flag keeps 6 and 8.
            switch (gridFlag)
            {
                case "RptPurchaseROItemQueryItem":
                    index1 = 6;
                    index2 = 8;
                    break;
                case "RptPurchaseROItemQueryClass":
                    index1 = 3;
                    index2 = 5;
                    break;
                case "RptPurchaseROItemQueryBrand":
                    index1 = 3;
                    index2 = 5;
                    break;
                case "RptPurchaseROItemQuerySupply":
                    index1 = 3;
                    index2 = 5;
                    break;
            }
            //新增成本列
            var gridColPriceAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "return_amt",
                title = "退货金额",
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
                orderIndex = index1,
                operId = ""
            };
            var gridColPriceAmt1 = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "send_amt",
                title = "退货赠品金额",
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
                orderIndex = index2,
                operId = ""
            };

            // Both rights add the same two columns, which go to the end of cols. Their display
            // position comes from orderIndex, not from their place in the list.
            var operGrantSrv = new OperGrantService();
            var priceGrant = operGrantSrv.GetPriceRights(operId);
            if (priceGrant.Contains(PriceGrantType.成本可见))
            {
                cols.Add(gridColPriceAmt);
                cols.Add(gridColPriceAmt1);
            }
            else if (priceGrant.Contains(PriceGrantType.进价可见))
            {
                cols.Add(gridColPriceAmt);
                cols.Add(gridColPriceAmt1);
            }
        }
    }
}
