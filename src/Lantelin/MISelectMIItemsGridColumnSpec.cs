/*
 * Supplies four default picker columns for the processing sheet's items under the
 * BaseSelectSheetNo flag: code, own code, name and size, at orderIndex 2 to 5 in a row.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// The columns the default layout of the item picker of the processing sheet (MI) gets: item code, own code, name and size.
    /// </summary>
    public class MISelectMIItemsGridColumnSpec : IGridColumnSpec
    {
        /// <summary>
        /// Appends to the list it is given and does not clear it, so calling it twice adds each
        /// column twice.
        /// </summary>
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "item_no", title = "货号", width = 105, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" });
            // The own code takes orderIndex 3, between code and name, which is the slot the report
            // picker leaves empty; the other three columns match that picker in width.
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "item_subno", title = "自编码", width = 103, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "item_name", title = "品名", width = 196, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "item_size", title = "规格", width = 75, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" });
        }
    }
}
