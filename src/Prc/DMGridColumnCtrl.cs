/*
 * Adds price columns to the "DMGrid" column list according to the operator's price rights. The
 * base class processes the list first. OperGrantService then supplies the operator's
 * PriceGrantType list, and the method appends a read-only original sale price column, a purchase
 * price column, both or neither to the list passed in.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// DM表格列控制类
    /// </summary>
    public class DMGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs first, so the base handling acts only on the incoming columns and never on the
            // price columns added below.
            base.DealColumnsWithOperRights(operId, cols);
            OperGrantService iogs = new OperGrantService();
            // Both column definitions are always built, and orderIndex 6 and 12 fix where they
            // sit. They reach the grid only if a grant check below adds them.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting() { flag = "DMGrid", field = "old_price", title = "原售价", width = 75, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", editable = "0", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 6, operId = "" };
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting() { flag = "DMGrid", field = "in_price", title = "进价", width = 75, align = "right", halign = "center", formatter = "price", editor = "edNumberFormatSpan", editable = "0", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };

            // With an empty grant list neither column is added. If the operator has both Sale and
            // Purchase, or has All, both are added.
            List<PriceGrantType> grants = iogs.GetPriceRights(operId);
            //零售权限或综合权限返回原售价
            if (grants.Contains(PriceGrantType.Sale) || grants.Contains(PriceGrantType.All))
            {
                cols.Add(col1);
            }
            //进价权限或综合权限返回进价
            if (grants.Contains(PriceGrantType.Purchase) || grants.Contains(PriceGrantType.All))
            {
                cols.Add(col2);
            }
        }
    }
}
