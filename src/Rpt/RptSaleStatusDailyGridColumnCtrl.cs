/*
 * Adds the amount columns of the RptSaleStatusDaily grid according to the operator's price rights.
 * DealColumnsWithOperRights first lets the base class process the list, then builds five column
 * definitions. It appends to cols, in place, only those columns that the rights returned by
 * OperGrantService.GetPriceRights allow.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;



namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售数分门店报表(分门店)GridColumn定义类
    /// </summary>
    public class RptSaleStatusDailyGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            // The variable names do not follow the fields: sale holds pi_amt, cost so_amt,
            // stkValue pos_amt, diff sale_sum and salePrice avg_profit_amt. Only this pi_amt
            // column is width 150, left-aligned and sortable "1"; the other four are width 90,
            // right-aligned, with an empty sortable.
            t_sys_grid_column_setting sale = new t_sys_grid_column_setting()
            {
                flag = "RptSaleStatusDaily",//销售情况分门店日报表
                field = "pi_amt",
                title = "采购金额",
                width = 150,
                align = "left",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            t_sys_grid_column_setting cost = new t_sys_grid_column_setting()
            {
                flag = "RptSaleStatusDaily",//销售情况分门店日报表
                field = "so_amt",
                title = "批发金额",
                width = 90,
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
            t_sys_grid_column_setting stkValue = new t_sys_grid_column_setting()
            {
                flag = "RptSaleStatusDaily",//销售情况分门店日报表
                field = "pos_amt",
                title = "零售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting diff = new t_sys_grid_column_setting()
            {
                flag = "RptSaleStatusDaily",//销售情况分门店日报表
                field = "sale_sum",
                title = "销售合计",
                width = 90,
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
                operId = ""
            };
            t_sys_grid_column_setting salePrice = new t_sys_grid_column_setting()
            {
                flag = "RptSaleStatusDaily",//销售情况分门店日报表
                field = "avg_profit_amt",
                title = "毛利",
                width = 90,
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
                operId = ""
            };

            OperGrantService _srv = new OperGrantService();

            // The rights list is fetched once per call and tested with Contains, so a right listed
            // twice still adds its columns only once.
            List<PriceGrantType> priceGrantType = _srv.GetPriceRights(operId);
            //具有进销存权限
            if (priceGrantType.Contains(PriceGrantType.JXC))
            {
                // JXC alone grants all five columns, and the individual rights below are then not
                // examined.
                cols.Add(sale);
                cols.Add(cost);
                cols.Add(stkValue);
                cols.Add(diff);
                cols.Add(salePrice);
            }
            else
            {
                // Without JXC, each right is checked independently, so an operator with several
                // rights gets several columns and one with none gets no amount columns. XSJ adds
                // pi_amt, TFJ adds so_amt, LSJ adds both pos_amt and sale_sum, and MLJ adds
                // avg_profit_amt. For example, XSJ plus MLJ yields pi_amt followed by
                // avg_profit_amt.
                if (priceGrantType.Contains(PriceGrantType.XSJ))
                {
                    cols.Add(sale);
                }

                if (priceGrantType.Contains(PriceGrantType.TFJ))
                {
                    cols.Add(cost);
                }

                if (priceGrantType.Contains(PriceGrantType.LSJ))
                {
                    cols.Add(stkValue);
                    cols.Add(diff);
                }

                if (priceGrantType.Contains(PriceGrantType.MLJ))
                {
                    cols.Add(salePrice);
                }
            }
        }
    }
}
