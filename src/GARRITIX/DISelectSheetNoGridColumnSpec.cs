using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The columns the default layout of the sheet picker of the distribution receipts (DI) gets:
    /// the sending and the receiving branch. The distribution (DO), transfer (MD) and new wholesale
    /// (SONew) pickers use it with their sheet type, which names the two branches as those sheets
    /// do.
    /// </summary>
    public class DISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        private readonly string _sheetType;

        public DISelectSheetNoGridColumnSpec()
        {
        }

        public DISelectSheetNoGridColumnSpec(string sheetType)
        {
            _sheetType = sheetType;
        }

        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            string from = "配送中心", to = "收货门店";
            switch (_sheetType)
            {
                case "DO":
                    to = "要货门店";
                    break;
                case "MD":
                    from = "调出仓库";
                    to = "调入仓库";
                    break;
                case "SONew":
                    from = "发货仓库";
                    to = "客户";
                    break;
            }
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "branch_name", title = from, width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "BaseSelectSheetNo", field = "d_branch_name", title = to, width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" });
        }
    }
}
