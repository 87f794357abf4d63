/*
 * Replaces a grid's column list with five fixed columns for an item picker: item number, sub
 * number, name, size and purchase price. All five carry the flag "BaseSelectSheetNo" and no
 * operator id.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
 

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCSelectMIItemsGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            // Clearing first makes this a replace rather than an append, so calling it twice still
            // leaves exactly five columns.
            cols.Clear();
            // Every column here is shown (hidden "0") and printable (isPrint "1"), with
            // left-aligned cells and a centred header. The five widths add up to 539.
            var col1 = new t_sys_grid_column_setting() { flag = "BaseSelectSheetNo", field = "item_no", title = "货号", width = 105, align = "left", halign = "center", formatter = "", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 2, operId = "" };
            var col2 = new t_sys_grid_column_setting() { flag = "BaseSelectSheetNo", field = "item_subno", title = "自编码", width = 103, align = "left", halign = "center", formatter = "", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            var col3 = new t_sys_grid_column_setting() { flag = "BaseSelectSheetNo", field = "item_name", title = "品名", width = 196, align = "left", halign = "center", formatter = "", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            var col4 = new t_sys_grid_column_setting() { flag = "BaseSelectSheetNo", field = "item_size", title = "规格", width = 75, align = "left", halign = "center", formatter = "", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            // Only the price column sets a formatter, "price". It has the same orderIndex, 5, as
            // the size column.
            var col5 = new t_sys_grid_column_setting() { flag = "BaseSelectSheetNo", field = "price", title = "进货价", width = 60, align = "left", halign = "center", formatter = "price", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 5, operId = "" };
            cols.Add(col1);
            cols.Add(col2);
            cols.Add(col3);
            cols.Add(col4);
            cols.Add(col5);
        }
    }
}
