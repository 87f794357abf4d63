/*
 * Extends the base grid column handling for a brand target report. Once the base class has
 * processed the operator's columns, it appends three profit columns: target profit amount,
 * achieved profit amount and profit completion rate. They are added when the operator's price
 * rights include HasPrivilige or OwnBrandPrivilige; otherwise the list stays as the base left it.
 */
using EVMETOR.ESHOP5.Application.Rpt;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBrandTargetBrandGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base call runs first and cols[0] is read only afterwards, so the list must hold
            // at least one column at that point or the indexer throws.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService oper = new OperGrantService();
            // Each new column copies the first column's flag so it joins the same grid setting,
            // and orderIndex 6, 7 and 8 fix its position among the existing columns.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting { flag = cols[0].flag, field = "targetprofit_amt", title = "目标毛利金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting { flag = cols[0].flag, field = "profit_amt", title = "已完成毛利金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "" };
            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting { flag = cols[0].flag, field = "profit_amtper", title = "毛利完成率", width = 120, align = "right", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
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
