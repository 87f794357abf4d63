/*
 * Appends three fixed column settings to the list the caller passes in. All three carry the flag
 * RptSaleManPlanAnalysis and an empty operId, and all are visible, sortable and printable. The
 * order indexes are 3, 4 and 5.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The columns the default layout of the salesman plan analysis gets: the commission plan, its goal and what was reached.
    /// </summary>
    public class RptSaleManPlanAnalysisColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// Only appends to the list. It neither clears the list nor checks for existing fields, so
        /// calling it twice on the same list adds each column twice.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "RptSaleManPlanAnalysis", field = "deduct_no", title = "提成方案", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" });
            // end_goal and deduct_num use the amount formatter and right alignment with width 90.
            // deduct_no above is left-aligned text with width 100.
            cols.Add(new t_sys_grid_column_setting { flag = "RptSaleManPlanAnalysis", field = "end_goal", title = "目标", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "RptSaleManPlanAnalysis", field = "deduct_num", title = "完成", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" });
        }
    }
}
