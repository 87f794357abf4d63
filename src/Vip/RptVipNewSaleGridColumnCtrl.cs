/*
 * Adds three hidden, non-printing columns to the RptVipNewSale grid settings list passed in:
 * expected delivery date, baby birthday and card-issuing branch. It reads one system variable to
 * decide whether the two date columns are included, while the branch column is added in every
 * case. Columns are appended to the caller's list, so the caller sees the change.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipNewSaleGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Builds the three column settings with fixed widths, formatters and order indexes 13 to
        /// 15, then appends them to cols.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {

            //是否启用综合整体版
            EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository evmetorRepository = new Infrastructure.Repositories.EvmetorRepository();
            // True only when t_sys_system holds a row with sys_var_id "TradeVersions" and value
            // "2". With no such row, the two birth-date columns are left out.
            bool isShow = evmetorRepository.t_sys_system.Any(p => p.sys_var_id == "TradeVersions" && p.sys_var_value == "2");
            // The date formatter and centre alignment apply to both date columns; hidden "1" and
            // isPrint "0" keep them out of view and out of print until changed.
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting preBirthdate = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptVipNewSale",
                field = "pre_birthdate",
                title = "预产期",
                width = 90,
                align = "center",
                halign = "center",
                formatter = "date",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting babyBirthdate = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptVipNewSale",
                field = "baby_birthday",
                title = "宝宝生日",
                width = 90,
                align = "center",
                halign = "center",
                formatter = "date",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            // The branch column is left-aligned with width 110 and no formatter, unlike the two
            // date columns.
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting branchNo = new Entity.t_sys_grid_column_setting()
            {
                flag = "RptVipNewSale",
                field = "branch_no",
                title = "发卡门店",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            if (isShow)
            {
                cols.Add(preBirthdate);
                cols.Add(babyBirthdate);
            }
            // The branch column is appended after the optional date columns whatever the system
            // setting is.
            cols.Add(branchNo);
        }
    }
}
