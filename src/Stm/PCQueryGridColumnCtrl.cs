/*
 * Appends a price-difference column to a grid's column list when the pc_order_price_diff system
 * setting is "1", and leaves the list unchanged otherwise.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
namespace EVMETOR.ESHOP5.Application.Stm
{
	public class PCQueryGridColumnCtrl : IGridColumnCtrl
	{
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Defines the price_diff column: right-aligned, amount-formatted, sortable, printable,
            // visible, at orderIndex 5.
            t_sys_grid_column_setting item = new t_sys_grid_column_setting {
                flag = "PCQueryGrid",
                field = "price_diff",
                title = "单据差额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden ="0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            ISysSettingService sysSettingServ = new SysSettingService();
            // Only the exact string "1" enables the column; any other value returns without
            // changes.
            bool isOpen = sysSettingServ.GetSystemValByVarId("pc_order_price_diff", "0", true).Equals("1");            
            if (isOpen)
            {
                // Added at the end of cols on each call, so calling twice on one list adds it
                // twice.
                cols.Add(item);
            }
        }
    }
}
