/*
 * Changes a report grid's column list: if a column is bound to order_status, it is rebound to
 * supcust_no, given the title 客户, and its formatter is cleared.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptExpiredOrderQuerySelectSheetNoGridColumnCtrl:IGridColumnCtrl
    {
        /// <summary>
        /// 处理因操作人权限被过滤的列
        /// </summary>
        /// <param name="operId">操作人编号</param>
        /// <param name="cols">列表信息</param>
        public void DealColumnsWithOperRights(string operId,List<t_sys_grid_column_setting> cols)
        {
            var col = cols.FirstOrDefault(e => e.field == "order_status");
            if (col != null)
            {
                // The setting object is changed in place, so the caller's list sees the change.
                // Only the first matching column is changed.
                col.field = "supcust_no";
                col.title = "客户";
                col.formatter = "";
            }
        }

    }
}
