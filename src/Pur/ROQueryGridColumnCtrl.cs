/*
 * Adds columns to the ROQueryGrid column list in place, based on one system setting and the
 * operator's price rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class ROQueryGridColumnCtrl:IGridColumnCtrl
    {
        /// <summary>
        /// Adds zm_sheet_no when cold_chain_func is "1" (default "0"). Adds sheet_amt once when the
        /// operator has GrossPrice or InnerPrice rights, even if the operator has both.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Both rows carry the ROQueryGrid flag and fixed order indexes 4 and 20, so a later
            // orderIndex sort places them among the default columns.
            var moneyCol = new t_sys_grid_column_setting { flag = "ROQueryGrid", field = "sheet_amt", title = "单据金额", width = 93, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            var zmSheetNo = new t_sys_grid_column_setting { flag = "ROQueryGrid", field = "zm_sheet_no", title = "直配单号", width = 130, align = "left", halign = "center", formatter = "sheetNo", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 20, operId = "" };

            OperGrantService _opsrv = new OperGrantService();
            var sysSetting = new SysSettingService();

            var zm_cold_chain_func = sysSetting.GetSystemValByVarId("cold_chain_func", "0", true);

            var flags = _opsrv.GetPriceRights(operId);

            if ("1".Equals(zm_cold_chain_func))
            {
                cols.Add(zmSheetNo);
            }

            if (flags.Contains(PriceGrantType.GrossPrice))
            {
                cols.Add(moneyCol);
            }
            else if (flags.Contains(PriceGrantType.InnerPrice))
            {
                cols.Add(moneyCol);
            }
        }
    }
}
