using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// The columns the default layout of the picker of the wholesale orders and returns (SO, RI) gets: the customer and the remark.
    /// </summary>
    public class SOSelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "supcust_name", title = "客户", width = 120, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "memo", title = "备注", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" });
        }
    }
}
