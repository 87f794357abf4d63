/*
 * Adjusts the column list for a yearly target report. Once the base class has dealt with the
 * operator's rights, three profit columns are built and appended, but only if the operator's price
 * rights contain HasPrivilige or OwnBrandPrivilige.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptCLSTargetCLSYearGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling comes first, and the new columns then borrow cols[0].flag, so an empty
            // list at this point would throw.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService oper = new OperGrantService();
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting { flag = cols[0].flag, field = "targetprofit_amt", title = "目标毛利金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting { flag = cols[0].flag, field = "profit_amt", title = "已完成毛利金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            // The completion rate column has an empty formatter, unlike the two amount columns, so
            // its value is shown as the query returns it.
            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting { flag = cols[0].flag, field = "profit_amtper", title = "毛利完成率", width = 120, align = "right", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            // Price rights are looked up on every call through a fresh OperGrantService; if
            // neither matching grant type is present, the three columns are left out.
            List<PriceGrantType> grantTypes = oper.GetPriceRights(operId);
            if (grantTypes.Contains(PriceGrantType.HasPrivilige))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
            }
            else if (grantTypes.Contains(PriceGrantType.OwnBrandPrivilige))
            {
                cols.Add(col1);
                cols.Add(col2);
                cols.Add(col3);
            }
        }
    }
}
