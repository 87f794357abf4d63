/*
 * Runs the base rights handling on the grid columns, then gives the main_supcust and sup_name
 * columns of ReturnGuideGrid the edsUpText editor when the pur_return_ref system value is "1";
 * otherwise the columns stay as the base pass left them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace EVMETOR.ESHOP5.Application.Pur 
{
    public class ReturnGuideGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base pass runs first, so an editor assigned below replaces any editor the base
            // set on the same column.
            base.DealColumnsWithOperRights(operId, cols);
            // 3、参数配置是否可修改厂商
            dealColumnsWithHiddenParameter(cols);
        }


        //----参数配置中 退货参考供定厂
        private void dealColumnsWithHiddenParameter(List<t_sys_grid_column_setting> cols)
        {
            SysSettingService sysSrv = new SysSettingService();
            // The setting is read with "0" as its default, and only an exact "1" turns editing on.
            bool enableModifySup = sysSrv.GetSystemValByVarId("pur_return_ref", "0",true) == "1";
            if (enableModifySup)
            {
                for (int i = 0; i < cols.Count; i++)
                {
                    // The flag check keeps fields with the same name in other grids unchanged.
                    if (cols[i].flag == "ReturnGuideGrid")
                    {
                        if ( cols[i].field == "main_supcust" || cols[i].field == "sup_name")
                        {
                            cols[i].editor = "edsUpText";
                        }
                    }
                }
            }
        }

    }
}
