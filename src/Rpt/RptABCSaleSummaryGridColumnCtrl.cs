/*
 * Adds the money columns to the ABC sale summary grid according to the operator's price rights.
 * After the base class has processed the columns, it builds four column settings: sale amount,
 * profit, share and cumulative share. These take order indexes 5 to 8 and copy the flag of the
 * first existing column. PriceGrantType.All adds all four. SaleAmt adds the amount, share and
 * cumulative share columns, Profit adds profit, and with neither right no money columns are added.
 * The gridFlag "RptABCSaleSummaryProfit" renames the share column to profit share.
 */
using System;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application;

/// <summary>
/// 日期：2018-05-10
/// 功能：价格数据权限控制
/// </summary>
namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptABCSaleSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Stays null with the parameterless constructor, so the share column keeps the amount
        /// title.
        /// </summary>
        private string gridFlag;
        public RptABCSaleSummaryGridColumnCtrl(string gridFlag)
            : base()
        {
            this.gridFlag = gridFlag;
        }
        public RptABCSaleSummaryGridColumnCtrl():base()
        {
        }

        public override void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            // The base step runs first. cols must still hold at least one column afterwards,
            // because every new column copies cols[0].flag.
            base.DealColumnsWithOperRights(operId, cols);

            string amt_rate_title = "金额占比";

            if (gridFlag == "RptABCSaleSummaryProfit")
                amt_rate_title = "毛利占比";

            // A new grant service is created on every call.
            EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService _grantSrv = new Domain.Admin.Implement.OperGrantService();
            var sale_amt_filter = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "sale_amt",
                title = "销售金额",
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
                orderIndex = 5,
                operId = ""
            };

            var profit_amt_filter = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "profit_amt",
                title = "销售毛利",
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
                orderIndex = 6,
                operId = ""
            };

            // Only this column's title depends on gridFlag. Its field stays amt_rate.
            var amt_rate_filter = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "amt_rate",
                title = amt_rate_title,
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            var all_amt_rate = new Entity.t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "all_amt_rate",
                title = "累计占比",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            // The operator's price rights are read once and checked for All first.
            var priceGrantType = _grantSrv.GetPriceRights(operId);

            if (priceGrantType.Contains(Domain.Admin.Contract.PriceGrantType.All))
            {
                cols.Add(sale_amt_filter);
                cols.Add(profit_amt_filter);
                cols.Add(amt_rate_filter);
                cols.Add(all_amt_rate);
            }
            else
            {
                // When the operator has both SaleAmt and Profit, all four columns are added.
                // Profit is appended last, but its orderIndex of 6 still places it second by
                // index.
                if (priceGrantType.Contains(Domain.Admin.Contract.PriceGrantType.SaleAmt))
                {
                    cols.Add(sale_amt_filter);
                    cols.Add(amt_rate_filter);
                    cols.Add(all_amt_rate);
                }

                if (priceGrantType.Contains(Domain.Admin.Contract.PriceGrantType.Profit))
                {
                    cols.Add(profit_amt_filter);
                }

            }
        }
    }
}
