using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// The columns the default layout of the sheet picker of the purchase receipt, order and perpetual order sheets (PI, PO, YX) gets: the supplier and the remark.
    /// </summary>
    public class PISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "supply_name", title = "供应商", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "memo", title = "备注", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" });
        }
    }
}
