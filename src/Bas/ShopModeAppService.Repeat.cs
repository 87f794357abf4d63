/*
 * Finds the menus a single role is eligible for but has no usable grant for yet. The SQL reads the
 * role's branch type and remaps some type codes. It then keeps menus whose branch_flag has a '1'
 * at the position picked by that type, skips EXPL and MODU menus, and limits ids to those starting
 * with A or C4. The query runs in a read-uncommitted transaction, which is committed on success
 * and rolled back before the exception is rethrown.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Custom;
using EvmetorPayCore;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Bas 
{
    public  class ShopModeAppService  :  BaseAppService
    {
        /// <summary>
        /// 根据角色编号获取有权限的功能菜单
        /// </summary>
        /// <param name="roleId">角色编号</param>
        /// <returns></returns>
        public List<t_sys_role_grant> GetRightByRoleAndMoudle(string roleId)
        {
            //根据角色找机构类型，获取菜单权限
            StringBuilder sb = new StringBuilder();
            sb.Append(" declare @type int,@oldtype int  ");
            sb.Append("   select @type =branch from t_sys_role where role_id = @role_id  select @oldtype=@type");
            // The remaps run in order, so a role of type 6 becomes 2 and stays 2; the earlier
            // line, which maps 2 to 0, has already run. Type 6 therefore tests the third character
            // of branch_flag.
            sb.Append(" if @type = 2 select @type = 0 ");
            sb.Append(" if @type = 6 select @type = 2 ");
            sb.Append(" if @type = 7 select @type = 5 ");

            sb.Append(" select * from (select");
            sb.Append(" m.menu_id,");
            sb.Append("@role_id role_id,g.grant0,g.grant1,g.grant2,g.grant3,g.grant4,g.grant5,g.grant6,g.grant7,g.grant8,g.grant9,'0' grant10,'0' grant11,g.grant12 from ");
            sb.Append(" (  ");
            sb.Append("   select menu_id from t_sys_menu_grant  group by menu_id  ");
            sb.Append(") as r ");
            sb.Append(" right join t_sys_menu m on m.menu_id = r.menu_id ");
            // Only this role's grants are joined. The outer filter on a null grant0 then keeps
            // menus with no grant row, and also menus whose grant row has a null grant0.
            sb.Append(" left join (select * from t_sys_role_grant where t_sys_role_grant.role_id=@role_id) g on g.menu_id = m.menu_id");
            sb.Append(" where substring(m.branch_flag,@type+1,1)=1 and m.menu_type <> 'EXPL' and m.menu_type <> 'MODU' and (m.menu_id like 'A%' or m.menu_id like 'C4%')) a where a.grant0 is null");

            SqlParameter[] parameters = {
                new SqlParameter("@role_id", SqlDbType.VarChar)
            };
            parameters[0].Value = roleId;
            DbContextTransaction tran = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                var r = Repository.Database.SqlQuery<t_sys_role_grant>(sb.ToString(), parameters.ToArray());
                var result = r.ToList();
                // Null entries are dropped, so callers receive only materialized rows, which may
                // be an empty list.
                result.RemoveAll(p => p == null);

                tran.Commit();
                return result;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                throw ex;
            }
            finally
            {
                if (tran != null)
                    tran.Dispose();
            }

        }
    }
}
