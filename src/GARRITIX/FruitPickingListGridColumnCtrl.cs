/*
 * Adds an editable package_no column to the grid's column list when the system setting
 * open_delivery_box reads "1", reusing the flag of the first existing column so the new column
 * joins the same grid.
 */
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 拣货单，第二步和第三部。分拣和装框复核的订单列表特定列处理
    /// </summary>
    public class FruitPickingListGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(String operId, List<t_sys_grid_column_setting> cols)
        {
            // cols must hold at least one entry; an empty list makes cols[0] throw
            // ArgumentOutOfRangeException.
            string flag = cols[0].flag;
            t_sys_grid_column_setting packageNoEdit = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "package_no",
                title = "配送箱号",
                width = 93,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "packageNo",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 99,
                operId = ""
            };
            SysSettingService ss = new SysSettingService();
            // Any value other than "1", including "0", leaves cols unchanged; when added, the
            // column goes in at orderIndex 99.
            bool openDeliveryBox = ss.GetSystemValByVarId("open_delivery_box", "0", true) == "1";
            if (openDeliveryBox)
            {
                cols.Add(packageNoEdit);
            }
        }
    }
}
