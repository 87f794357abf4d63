/*
 * Reads and switches the shop mode and its optional feature formats. These are stored as rows in
 * t_sys_system and as per-role menu grants in t_sys_role_grant. LoadSystem reports each feature as
 * on or off depending on whether any grant exists for its menu prefix. InsertOrUpdate saves the
 * mode, then either grants every role its missing eligible menus, or turns on enable_hq_pos and
 * removes the feature menu grants. insertOrDelete toggles one feature in the same way.
 * GetRightByRoleAndMoudle supplies each role's list of eligible menus that have no grant. Each
 * write commits in its own short transaction, so steps finished before a failure stay in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Web;
using System.Data.Entity.Infrastructure;


namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ShopModeAppService : BaseAppService
    {
        /// <summary>
        /// 加载系统设置
        /// </summary>
        /// <returns>返回ShopModeDto</returns>
        public ShopModeDto LoadSystem()
        {
            ShopModeDto sd = new ShopModeDto();
            ISysSettingService SysSettingService = new SysSettingService();
            // Both shop_mode cache entries are cleared just before the value is read, so no cached
            // copy of it survives this call.
            HttpRuntime.Cache.Remove("shop_mode");
            HttpRuntime.Cache.Remove("Model_shop_mode");
            sd.styleNo = SysSettingService.GetSystemValByVarId("shop_mode", "0",true);


            List<FormatSupportDto> list = new List<FormatSupportDto>();

            List<t_sys_role_grant> data;
            // Format 0 is reported open when any role holds at least one grant on a menu id
            // starting with A, and closed when no such grant exists. Format 1 below applies the
            // same rule to the C4 prefix.
            data = Repository.t_sys_role_grant.Where(p => p.menu_id.Substring(0, 1) == "A").ToList();
            if (data == null || data.Count() == 0)
            {
                list.Add(new FormatSupportDto() { FormatNo = 0, IsOpened = false });
            }
            else
            {
                list.Add(new FormatSupportDto() { FormatNo = 0, IsOpened = true });
            }
            data = Repository.t_sys_role_grant.Where(p => p.menu_id.Substring(0, 2) == "C4").ToList();
            if (data == null || data.Count() == 0)
            {
                list.Add(new FormatSupportDto() { FormatNo = 1, IsOpened = false });
            }
            else
            {
                list.Add(new FormatSupportDto() { FormatNo = 1, IsOpened = true });
            }

            HttpRuntime.Cache.Remove("enable_hq_pos");
            HttpRuntime.Cache.Remove("Model_enable_hq_pos");

            // Format 2 does not depend on grants. It is open exactly when the enable_hq_pos
            // setting equals "1".
            list.Add(new FormatSupportDto() { FormatNo = 2, IsOpened = SysSettingService.GetSystemValByVarId("enable_hq_pos", "0", true) == "1" ? true : false });
   
            // support always holds three entries, for formats 0, 1 and 2 in that order.
            sd.support = list;

            return sd;
        }

        /// <summary>
        /// 设置门店模式
        /// </summary>
        /// <param name="styleNo">门店模式</param>
        /// <returns>保存成功返回True</returns>
        public bool InsertOrUpdate(string styleNo, ref string message)
        {
            try
            {
                
                // The shop_mode row is created when it is missing and overwritten otherwise.
                // Either way it commits before any grant work starts.
                t_sys_system data = Repository.t_sys_system.FirstOrDefault(p => p.sys_var_id == "shop_mode");
                if (data == null)
                {
                    data = new t_sys_system();
                    data.sys_var_id = "shop_mode";
                    data.sys_var_name = "shop_mode";
                    data.sys_var_value = styleNo;
                    using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                    {
                        Repository.Add(data);
                        Repository.Save();
                        trans.Commit();                     
                    }
                }
                else
                {
                    using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                    {
                        data.sys_var_value = styleNo;
                        Repository.Update(data);
                        Repository.Save();
                        trans.Commit();
                    }
                }

                // Mode "0" gives every role the eligible menus it still lacks, with grant0 set to
                // "1". Mode "1" hands over to Single. Any other value is stored with no further
                // change.
                if (styleNo == "0")
                {
                    //通过所有角色的菜单权限，生成总部门店菜单
                    List<string> role_ids = Repository.t_sys_role.Select(a => a.role_id).ToList();
                    foreach (string role_id in role_ids)
                    {
                        List<t_sys_role_grant> role_grant = GetRightByRoleAndMoudle(role_id);
                        // GetRightByRoleAndMoudle also returns menus whose existing row has a null
                        // grant0. Filtering out menus that already have a row stops a second row
                        // being added for those menus.
                        List<string> existing_menu_ids = Repository.t_sys_role_grant.Where(g => g.role_id == role_id).Select(g => g.menu_id).ToList();
                        role_grant = role_grant.Where(p => !existing_menu_ids.Contains(p.menu_id)).ToList();
                        role_grant.ForEach(p => p.grant0 = "1");
                        if (role_grant.Count > 0)
                        {
                            // Each role's new grants commit separately, so if a later role fails,
                            // the earlier roles keep their grants and the error goes to message.
                            using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                            {
                                Repository.Add(role_grant);
                                Repository.Save();
                                trans.Commit();  
                            }
                        }
                    }
                }
                if (styleNo == "1")
                {
                    Single();
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        //总部模式用到的方法
        private t_sys_system Single()
        {
            // Sets enable_hq_pos to "1", creating the row when it is missing, inside its own
            // transaction.
            t_sys_system data = Repository.t_sys_system.FirstOrDefault(p => p.sys_var_id == "enable_hq_pos");

            if (data == null)
            {
                data = new t_sys_system();
                data.sys_var_id = "enable_hq_pos";
                data.sys_var_name = "enable_hq_pos";
                data.sys_var_value = "1";
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                {
                    Repository.Add(data);
                    Repository.Save();
                    trans.Commit();
                }
            }
            else
            {
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                {
                    data.sys_var_value = "1";
                    Repository.Update(data);
                    Repository.Save();
                    trans.Commit();
                }
            }

            // Then deletes every role's grants on menus starting with A or C4, so LoadSystem and
            // insertOrDelete afterwards see formats 0 and 1 as closed.
            var sql = Repository.t_sys_role_grant.Where(p => p.menu_id.Substring(0, 1) == "A"
                                                        || p.menu_id.Substring(0, 2) == "C4").ToList();

            using (DbContextTransaction trans = Repository.Database.BeginTransaction())
            {
                Repository.Remove(sql);
                Repository.Save();
                trans.Commit();
            }

            return data;
        }

        /// <summary>
        /// 根据角色重新组织权限
        /// </summary>
        /// <param name="roleId">角色Id</param>
        /// <returns>如果报错，此方法里面需要回滚，否则分店可能会没有菜单</returns>
        public List<t_sys_role_grant> GetRightByRoleAndMoudle(string roleId)
        {
            StringBuilder sql = new StringBuilder();
            // @type picks the character of branch_flag to test: substring at position @type+1 is
            // the character at zero-based index @type. For example, a role of branch type 7 is
            // remapped to 5 and tests the sixth character.
            sql.Append(" declare @type int,@oldtype int  " +
                         "     select @type =branch from t_sys_role where role_id = @role_id  select @oldtype=@type");
            sql.Append(" if @type = 2 select @type = 0 ");
            sql.Append(" if @type = 6 select @type = 2 ");
            sql.Append(" if @type = 7 select @type = 5 ");

            sql.Append(" select * from (select m.menu_id,");
            sql.Append("@role_id role_id,g.grant0,g.grant1,g.grant2,g.grant3,g.grant4,g.grant5,g.grant6,g.grant7,g.grant8,g.grant9,'0' grant10,'0' grant11,g.grant12 from ");
            sql.Append(" (  ");
            sql.Append("   select menu_id from t_sys_menu_grant  group by menu_id  ");
            sql.Append(") as r ");
            sql.Append(" right join t_sys_menu m on m.menu_id = r.menu_id ");
            sql.Append(" left join (select * from t_sys_role_grant where t_sys_role_grant.role_id=@role_id) g on g.menu_id = m.menu_id");
            // A menu survives only if it passes the flag test, is neither EXPL nor MODU, starts
            // with A or C4, and has no grant for this role or a grant with a null grant0. Because
            // of the right join, t_sys_menu_grant cannot remove any menu from the result.
            sql.Append(" where substring(m.branch_flag,@type+1,1)=1 and m.menu_type <> 'EXPL' and m.menu_type <> 'MODU' and (m.menu_id like 'A%' or m.menu_id like 'C4%')) a where a.grant0 is null");

            SqlParameter[] parameter = new SqlParameter[] {
				new SqlParameter("@role_id",SqlDbType.VarChar),
			};
            parameter[0].Value = roleId;

            // Under read-uncommitted isolation, the query can read rows that other transactions
            // have not yet committed. The using block disposes the transaction on every path.
            using (DbContextTransaction trans = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var executedReault = Repository.Database.SqlQuery<t_sys_role_grant>(sql.ToString(), parameter.ToArray());
                    var executedReaultLst = executedReault.ToList();
                    // Null rows are removed, so the returned list may be empty but is never null.
                    executedReaultLst.RemoveAll(p => p == null);
                    trans.Commit();
                    return executedReaultLst;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 汇总拓展功能模块插入和删除处理
        /// </summary>
        /// <param name="formatNo">拓展模块的编号</param>
        /// <param name="message">错误信息</param>
        /// <returns>返回拓展功能模块对象</returns>
        public FormatSupportDto insertOrDelete(string formatNo, ref string message)
        {
            try
            {
                FormatSupportDto jd = new FormatSupportDto();
                // Each format toggles: a feature that exists is removed, one that is missing is
                // created, and jd reports the new state. An unknown formatNo returns a DTO with
                // the defaults, FormatNo 0 and IsOpened false.
                switch (formatNo)
                {
                    //餐饮
                    case "0":
                        List<t_sys_role_grant> data;
                        // If no grant row for any role starts with A, the feature is off, so every
                        // role gets its eligible A menus. Otherwise all A grants across all roles
                        // are deleted.
                        data = Repository.t_sys_role_grant.Where(p => p.menu_id.Substring(0, 1) == "A").ToList();
                        if (data == null || data.Count() == 0)
                        {
                            List<string> role_ids = Repository.t_sys_role.Select(a => a.role_id).ToList();
                            foreach (string role_id in role_ids)
                            {
                                List<t_sys_role_grant> role_grant = GetRightByRoleAndMoudle(role_id);
                                // The role's eligible list is narrowed to A menus, so opening this
                                // format does not also grant C4 menus.
                                role_grant = role_grant.Where(p => p.menu_id.Substring(0, 1) == "A").ToList();
                                role_grant.ForEach(p => p.grant0 = "1");
                                if (role_grant.Count > 0)
                                {
                                    using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                                    {
                                        Repository.Add(role_grant);
                                        Repository.Save();
                                        trans.Commit();  
                                    }
                                }
                            }
                            jd.FormatNo = 0;
                            jd.IsOpened = true;

                        }
                        else
                        {
                            using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                            {
                                Repository.Remove(data);
                                Repository.Save();
                                trans.Commit();  
                            }
                            jd.FormatNo = 0;
                            jd.IsOpened = false;

                        }
                        break;


                    case "1":
                        //理发

                        data = Repository.t_sys_role_grant.Where(p => p.menu_id.Substring(0, 2) == "C4").ToList();
                        // This is the same toggle for menu ids whose first two characters are C4,
                        // and it grants only C4 menus when opening.
                        if (data == null || data.Count() == 0)
                        {
                            List<string> role_ids = Repository.t_sys_role.Select(a => a.role_id).ToList();
                            foreach (string role_id in role_ids)
                            {
                                List<t_sys_role_grant> role_grant = GetRightByRoleAndMoudle(role_id);
                                role_grant = role_grant.Where(p => p.menu_id.Substring(0, 2) == "C4").ToList();
                                role_grant.ForEach(p => p.grant0 = "1");
                                if (role_grant.Count > 0)
                                {
                                    using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                                    {
                                        Repository.Add(role_grant);
                                        Repository.Save();
                                        trans.Commit();  
                                    }
                                }
                            }
                            jd.FormatNo = 1;
                            jd.IsOpened = true;

                        }
                        else
                        {
                            using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                            {
                                Repository.Remove(data);
                                Repository.Save();
                                trans.Commit();  
                            }
                            jd.FormatNo = 1;
                            jd.IsOpened = false;

                        }
                        break;

                    case "2":

                        // Format 2 toggles the enable_hq_pos row itself. A missing row is created
                        // with the value "1". An existing row is deleted whatever its value, and
                        // jd then reports the format as closed.
                        t_sys_system sys = Repository.t_sys_system.FirstOrDefault(p => p.sys_var_id == "enable_hq_pos");

                        if (sys == null)
                        {
                            sys = new t_sys_system();
                            sys.sys_var_id = "enable_hq_pos";
                            sys.sys_var_name = "enable_hq_pos";
                            sys.sys_var_value = "1";
                            using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                            {
                                Repository.Add(sys);
                                Repository.Save();
                                trans.Commit();  
                            }
                            jd.FormatNo = 2;
                            jd.IsOpened = true;
                        }
                        else
                        {
                            using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                            {
                                Repository.Remove(sys);
                                Repository.Save();
                                trans.Commit();  
                            }
                            jd.FormatNo = 2;
                            jd.IsOpened = false;
                        }

                        break;
                    default:
                        break;
                }
                return jd;
            }
            catch (Exception ex)
            {
                // On failure the error text goes to message and null is returned, so callers must
                // check for null. Commits made before the failure stay in place.
                message = ex.Message;
                return null;
            }
        }

    }
}
