/*
 * Adds the passenger-count and conversion-rate columns to the time-sale grid, and only when the
 * system value "KLKLConversion" is "1". Both columns use the "RptTimeSale" flag, are sortable, and
 * take fixed order slots 10 and 11 so they follow the report's other columns.
 */
using EVMETOR.ISHOP4.BLL;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTimeSaleColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            var passenger_num = new Entity.t_sys_grid_column_setting
            {
                flag = "RptTimeSale",
                field = "passenger_num",
                title = "客流量",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            var conversion = new Entity.t_sys_grid_column_setting
            {
                flag = "RptTimeSale",
                field = "conversion",
                title = "转化率",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // Any value other than "1", including a missing one, leaves cols unchanged. The two
            // columns are always added together, never one alone.
            var converVal = CommonBLL.GetSystemValue("KLKLConversion");
            if (converVal == "1")
            {
                cols.Add(passenger_num);
                cols.Add(conversion);
            }
        }
    }
}
