using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The columns the default layout of the picker of the direct-delivery receipts (TI) gets: the issuing and the receiving branch.
    /// </summary>
    public class TISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "branch_name", title = "发放机构", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "d_branch_name", title = "领用机构", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" });
        }
    }
}
