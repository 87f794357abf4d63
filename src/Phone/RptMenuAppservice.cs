/*
 * Returns the report menu: t_sys_menu rows whose menu_id starts with G1, sorted by menu_order and
 * mapped to ModuMenuDTO. For any operator except 1001, the rows are limited to menus granted by
 * one of the operator's roles. For those operators, entry G145 is also dropped when the global
 * trade type is not "0".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Adm;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 报表菜单
    /// </summary>
    public class RptMenuAppservice : BaseAppService
    {
        /// <summary>
        /// 查询菜单
        /// </summary>
        /// <returns></returns>
        public List<ModuMenuDTO> Query(string currentOperId, bool currentSaleFlag, string currentSaleId)
        {
            var TradeType = Gvar.TradeType;
            var conditions = new List<SqlParameter>();
            StringBuilder sb = new StringBuilder();
            sb.Append(@" 
				select * 
				from t_sys_menu with(nolock)
				where menu_id like 'G1%' 
			");

            if (currentOperId != "1001")
            {
                // A menu counts as granted when any role linked to the operator in
                // t_sys_oper_roles has grant0 = 1 for it; the operator id goes in as a parameter.
                sb.AppendFormat(@" and menu_id in( 
					select 
						menu_id 
					from t_sys_role_grant with(nolock)  
					where grant0=1 and role_id in (select role_id from t_sys_oper_roles with(nolock) where oper_id=@oper_id) 
				) ");
                conditions.Add(new SqlParameter("@oper_id", currentOperId));
            }
            var q = Repository.Database.SqlQuery<t_sys_menu>(sb.ToString(), conditions.ToArray());
            // Sorting happens after the rows are read, and ToList gives a List so FindAll can
            // filter the result below.
            var query = q.OrderBy(p => p.menu_order).ToList();

            if (currentOperId != "1001" && TradeType != "0")
            {
                query = query.FindAll(p => p.menu_id != "G145");
            }
            List<ModuMenuDTO> returnList = query.Select(t => new ModuMenuDTO
            {
                menu_id = t.menu_id,
                menu_code = t.menu_code,
                menu_name = t.menu_name,
                menu_type = t.menu_type,
                open_type = t.open_type,
                menu_order = t.menu_order,
                open_parameter = t.open_parameter,
            }).ToList();

            return returnList;
        }

    }
}
