/*
 * Implements IGridColumnSpec by appending two fixed column settings, both tagged with the flag
 * "BaseSelectSheetNo", to a list the caller supplies: the transfer-out warehouse (branch_name) and
 * the transfer-in warehouse (d_branch_name). Spec keeps no state and builds new objects on every
 * call.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 主页grid动态列
    /// </summary>
    public class RODISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// 规格
        /// </summary>
        /// <param name="cols"></param>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {

            // Flags are string values: hidden "0", sortable and isPrint "1", so this column is
            // shown, sortable and printable, with empty formatter, editor and styler.
            t_sys_grid_column_setting item0 = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "调出仓库",
                width = 70,
                sortable = "1",
                isPrint = "1",
                align = "left",
                orderIndex = 3,
                halign = "center",
                formatter = "",
                editor = "",
                hidden = "0",
                checkbox = "",
                styler = "",
                operId = ""
            };

            t_sys_grid_column_setting item1 = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "d_branch_name",
                title = "调入仓库",
                width = 70,
                sortable = "1",
                isPrint = "1",
                align = "left",
                orderIndex = 4,
                halign = "center",
                formatter = "",
                editor = "",
                hidden = "0",
                checkbox = "",
                styler = "",
                operId = ""
            };

            // Adds to the caller's list without clearing it or checking for an existing field, so
            // two calls on one list give duplicate columns; a null list throws here.
            cols.Add(item0);
            cols.Add(item1);
        }
    }
}
