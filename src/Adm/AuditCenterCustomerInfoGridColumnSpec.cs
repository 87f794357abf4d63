using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// The columns the default layout of the approval centre for customer sheets (FC, RP, SO, RI) gets: the customer.
    /// </summary>
    public class AuditCenterCustomerInfoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            cols.Add(new t_sys_grid_column_setting { flag = "AuditCenter", field = "supcust_no", title = "客户编码", width = 90, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" });
            cols.Add(new t_sys_grid_column_setting { flag = "AuditCenter", field = "sup_name", title = "客户名称", width = 140, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" });
        }
    }
}
