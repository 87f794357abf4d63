/*
 * Implements IGridColumnCtrl with an empty method body, so the column list stays exactly as passed
 * in for any operator.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class GFQueryGridColumnCtrl:IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {

        }
    }
}
