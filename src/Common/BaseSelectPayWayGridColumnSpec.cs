using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// The columns the default layout of the pay-way picker of the cash hand-in sheet (JK) gets: the pay way's code and name.
    /// </summary>
    public class BaseSelectPayWayGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectPayWayGrid", field = "pay_way", title = "编码", width = 80, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 1, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectPayWayGrid", field = "pay_name", title = "付款方式", width = 120, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
        }
    }
}
