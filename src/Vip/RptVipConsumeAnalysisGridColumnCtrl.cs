/*
 * Extends the store member-consumption report grid with an optional right-aligned quantity column
 * for branch_vipqty, shown only when the system setting branch_vipqty reads "1".
 */
using System.Collections.Generic;     
using System.Web;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 门店会员消费占比-表格控制器
    /// </summary>
    public class RptVipConsumeAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        private string gridFlag;

        public RptVipConsumeAnalysisGridColumnCtrl()
        {
        }

        public RptVipConsumeAnalysisGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        /// <summary>
        /// 根据操作员权限处理列控制
        /// </summary>
        /// <param name="cols">列控制列表</param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling of operator rights runs first; the optional column is then appended to
            // the same list, which is modified in place.
            base.DealColumnsWithOperRights(operId, cols);
            #region 根据报表参数设置

            ISysSettingService sysSettingService = new SysSettingService();
            // The flag and orderIndex 17 place the column within this report's settings; it is
            // built on every call but added only when enabled.
            t_sys_grid_column_setting column = new t_sys_grid_column_setting() { flag = "RptVipConsumeAnalysis", field = "branch_vipqty", title = "本店会员消费", width = 90, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "0", styler = "", orderIndex = 17, editable = "", operId = "" };
            // Only the exact string "1" adds the column; any other value leaves the list
            // unchanged.
            if (sysSettingService.GetSystemValByVarId("branch_vipqty", "0", true).Equals("1")) {
                cols.Add(column);
            }
            #endregion 
        }
    }
}
