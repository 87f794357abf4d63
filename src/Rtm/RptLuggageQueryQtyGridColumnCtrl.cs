/*
 * Adds a serial-number column to the grid's column list when the system setting "is_must_item_sn"
 * is "1". The base class applies its operator-rights handling to the incoming columns first. The
 * extra column then copies the flag of the first column, so it lands in the same grid.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// （寄存/取货数量汇总报表）列处理
    /// </summary>
    public class RptLuggageQueryQtyGridColumnCtrl : BaseGridColumnCtrl
    {
        private ISysSettingService _sysSetSrv;
        public RptLuggageQueryQtyGridColumnCtrl()
        {
            this._sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// 处理操作员权限影响的列集合
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        /// <returns></returns>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base handling runs before anything is appended, so the base rules never see the
            // serial-number column. The list must still hold at least one column after this call,
            // because cols[0] supplies the flag below.
            base.DealColumnsWithOperRights(operId, cols);
            //如果要求录入商品必须填写序列号则显示序列号列
            t_sys_grid_column_setting t_Col = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "item_sn",
                title = "序列号",
                width = 150,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 29,
                editable = "",
                operId = ""
            };

            // The lookup falls back to "0", so the column is added only when the setting is
            // exactly "1". In every other case the column object is built and dropped, and cols is
            // left as the base class returned it.
            if (this._sysSetSrv.GetSystemValByVarId("is_must_item_sn", "0", true) == "1")
            {
                cols.Add(t_Col);
            }
        }
    }
}
