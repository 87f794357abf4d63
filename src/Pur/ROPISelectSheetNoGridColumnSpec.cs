/*
 * Implements IGridColumnSpec by appending two column settings under the flag "BaseSelectSheetNo":
 * supplier name (supply_name) and memo. It uses the same flag and orderIndex values 3 and 4 as the
 * warehouse spec, but with different fields and titles and a width of 100 instead of 70.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 主页grid动态列
    /// </summary>
    public class ROPISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// 规格
        /// </summary>
        /// <param name="cols"></param>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {

            // Flags are string values: hidden "0", sortable and isPrint "1"; empty formatter,
            // editor, styler and operId leave those settings blank.
            t_sys_grid_column_setting item0 = new t_sys_grid_column_setting()
            {
                flag = "BaseSelectSheetNo",
                field = "supply_name",
                title = "供应商",
                width = 100,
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
                field = "memo",
                title = "备注",
                width = 100,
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

            // Appends item0 before item1 to the existing list; nothing is cleared or deduplicated,
            // and a null cols throws on the first Add.
            cols.Add(item0);
            cols.Add(item1);
        }
    }
}
