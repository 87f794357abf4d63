/*
 * Removes the vip_cash and pay_type columns from the score gift report grid when the trade version
 * from system settings is A or B. Other versions keep every column, and operId plays no part.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 积分兑换报表数据网格
    /// </summary>
    public class RptScoreGiftGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 处理控件的操作员权限
        /// </summary>
        /// <param name="operId"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //获取版本信息
            ISysSettingService sysSettingSrv = new SysSettingService();
            // The version is read from settings on each call, because a new SysSettingService is
            // created every time.
            string versions = sysSettingSrv.TradeVersions();
            if (versions == "A" || versions == "B")
            {
                if (cols.Exists(r => r.field == "vip_cash"))
                {
                    cols.RemoveAll(r => r.field == "vip_cash");
                }
                if(cols.Exists(r => r.field == "pay_type"))
                {
                    cols.RemoveAll(r => r.field == "pay_type");
                }
            }
        }
    }
}
