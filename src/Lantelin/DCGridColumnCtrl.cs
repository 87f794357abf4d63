/*
 * Grid column settings for this sheet type; the override forwards to the base rights handling and
 * adds no per-column permission rules of its own.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    ///  中央直送单列配置
    /// </summary>
    public class DCGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //----------------------判断各个列是否需要增加权限控制-------------------------------          
            base.DealColumnsWithOperRights(operId, cols);
        }
    }
    
}
