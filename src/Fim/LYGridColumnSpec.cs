using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// The columns the default layout of the joint-operation and rebate sheet lines (LY, DX) gets: the supplier's deduction rate.
    /// </summary>
    public class LYGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "LYGrid", field = "sup_rate", title = "扣率", width = 70, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" });
        }
    }
}
