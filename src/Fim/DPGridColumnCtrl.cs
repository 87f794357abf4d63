/*
 * Adds one extra column definition, for the zm_sheet_no field, to a grid's column settings, but
 * only when the system setting cold_chain_func reads "1". The column is fully built first and is
 * then either appended to the caller's list or dropped. The caller's list is changed in place and
 * nothing is returned.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 冷链直配表头格控制
    /// </summary>
    public class DPGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 通过权限设置来控制表头格
        /// </summary>
        /// <param name="operId">操作员</param>
        /// <param name="cols">没有控制前表头格的相关设置</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // All fields are fixed literals, so every call builds the same column. An empty operId
            // keeps it from being tied to a single operator.
            t_sys_grid_column_setting col = new t_sys_grid_column_setting
            {
                flag = "DPGrid",
                field = "zm_sheet_no",
                title = "直配单号",
                width = 130,
                align = "left",
                halign = "center",
                formatter = "sheetNo",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = ""
            };

            SysSettingService _SysSettingService = new SysSettingService();
            // The setting is read again on every call, with "0" as the default value. A changed
            // setting therefore takes effect the next time the columns are built.
            string isColdChain = _SysSettingService.GetSystemValByVarId("cold_chain_func", "0", true);
            // Calling Equals on the literal means a null setting value fails the test without
            // throwing. Any value other than exactly "1", such as "true" or " 1", also leaves the
            // list unchanged.
            if ("1".Equals(isColdChain))
            {
                // The column goes at the end of the list, and cols must not be null here. A repeat
                // call on the same list adds a second copy.
                cols.Add(col);
            }
        }
    }
}
