using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// The columns the default layout of the wholesale order lines (SOGrid) gets: the stock of the item, which the grid's control shows only with the stock right.
    /// </summary>
    public class SOGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "SOGrid", field = "stock_qty", title = "库存", width = 70, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 30, operId = "" });
        }
    }
}
