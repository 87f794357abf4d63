/*
 * Manages service items and their groups. It checks and deletes services, saves a service with its
 * linked branches, pages service lists, loads one service with its branch names, and lists, adds,
 * renames and deletes groups. Each operation reads and writes through the shared Repository
 * context and ends in one SaveChanges. Failed checks are reported through the err reference and a
 * false return instead of an exception. A service cannot be deleted while an active stored-value
 * record points at it, and a group cannot be deleted while it still holds services, so the
 * dependent rows must be cleared first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ServiceInfoAppService : BaseAppService
    {
        /// <summary>
        /// 删除之前判断，判断服务项目是否被计次方案引用
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public bool BeforeDeleteById(List<string> ids,ref string err)
        {
            // The check is untracked and read-only. ids.Contains turns into an IN list in SQL. The
            // first active record (stop_flag "0") whose server_id is in ids blocks the whole
            // delete, and its server_no is put into the message.
            var storevip = Repository.t_rm_vip_storedinfo.AsNoTracking().FirstOrDefault(e => e.stop_flag == "0" && ids.Contains(e.server_id));
            if (storevip != null)
            {
                err = string.Format("该服务项目已被计次方案[{0}]引用，不能删除！",storevip.server_no);
                return false;
            }
            return true;
        }

        public bool DeleteById(List<string> ids,ref string err) 
        {
            if (!BeforeDeleteById(ids,ref err))
            {
                return false;
            }
            var entities = new List<t_bd_service_info>();
            // Each id becomes a stub holding only the key. If an id has no matching row,
            // SaveChanges throws because the delete affects zero rows. Nothing here catches that
            // exception.
            ids.ForEach(e => entities.Add(new t_bd_service_info() { service_id = e }));
            entities.ForEach(e =>
            {
                Repository.t_bd_service_info.Attach(e);
                Repository.Entry(e).State = System.Data.Entity.EntityState.Deleted;
            });
            Repository.SaveChanges();
            return true;
        }

        public bool DelPic(string serviceId)
        {
            // The picture is cleared with raw SQL, so no entity has to be loaded. The SQL bypasses
            // the tracked context, so a service_info entity already loaded in that context keeps
            // its old service_pic.
            string sql = "update t_bd_service_info set service_pic='',oper_date=getdate() where service_id=@service_id";
            SqlParameter[] parm = new SqlParameter[]{
            new SqlParameter("@service_id",System.Data.SqlDbType.VarChar,4)
            };
            parm[0].Value = serviceId;
            Repository.Database.ExecuteSqlCommand(sql, parm.ToArray());
            return true;
        }

        public bool SaveServiceInfo(bool isAdd, string curBranchNo, ref string err, t_bd_service_info serviceinfo, List<t_bd_service_branch> branches, List<t_bd_service_branch> addBranches, List<t_bd_service_branch> delBranches) 
        {
            // Both stamps are applied before the add or update check runs, so they are set on the
            // caller's object even when the save is refused.
            serviceinfo.branch_no = curBranchNo;
            serviceinfo.oper_date = System.DateTime.Now;

            string serviceid = serviceinfo.service_id;

            branches.ForEach(e => e.service_id = serviceid);
            addBranches.ForEach(e => e.service_id = serviceid);
            delBranches.ForEach(e => e.service_id = serviceid);
            try
            {
                if (isAdd)
                {
                    if (!BeforeNewSave(serviceinfo,branches,ref err))
                    {
                        return false;
                    }
                    // The header and the whole branches list are inserted together by one
                    // SaveChanges call.
                    Repository.Add(serviceinfo);
                    Repository.Add(branches);
                    Repository.SaveChanges();
                }
                else
                {
                    if (!BeforeUpdateSave(serviceinfo, branches, addBranches, delBranches, ref err))
                    {
                        return false;
                    }
                    // Update marks the header as modified. Only addBranches and delBranches change
                    // the branch table; on this path, branches is used only as an argument to the
                    // update check.
                    Repository.Update(serviceinfo);
                    Repository.Add(addBranches);
                    Repository.Remove(delBranches);
                    Repository.SaveChanges();
                }
                return true;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException ex)
            {
                // A concurrency conflict is turned into a message. Failures of any other type
                // reach the caller unchanged.
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 保存服务项目之前的操作
        /// 1.判断重复性
        /// </summary>
        /// <param name="serviceinfo"></param>
        /// <returns></returns>
        private bool BeforeNewSave(t_bd_service_info serviceinfo, List<t_bd_service_branch> branches,ref string err)
        {
            try
            {
                // This lookup is tracked by the context, unlike the delete check. An existing
                // service_id refuses the add, and any query error is returned through err instead
                // of being thrown.
                var exinfo = Repository.t_bd_service_info.FirstOrDefault(e => e.service_id == serviceinfo.service_id);
                if (exinfo != null)
                {
                    err = "服务编码已存在,请重新填写！";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 更新之前的额外操作
        /// </summary>
        /// <param name="serviceinfo"></param>
        /// <param name="branches"></param>
        /// <param name="addBranches"></param>
        /// <param name="delBranches"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool BeforeUpdateSave(t_bd_service_info serviceinfo, List<t_bd_service_branch> branches, List<t_bd_service_branch> addBranches, List<t_bd_service_branch> delBranches,ref string err) 
        {
            // This check always passes, so nothing extra is checked before an update.
            return true;
        }

        public List<ServiceInfoDTO> LoadServiceInfo(List<Expression<Func<t_bd_service_info, bool>>> wheres, int? pageIndex, int? pageSize, Expression<Func<ServiceInfoDTO, object>> orderBy, bool asc, out int total)
        {
            // A null pageIndex or pageSize passes both checks and is handed on as null to
            // PropertyAccess.Page. Only a negative index, or a page size of zero or below, is
            // rejected.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var list = new List<ServiceInfoDTO>();
            // Both paging arguments are passed as null here. The page is cut later from the
            // projected query, and total is whatever Query reports through its out parameter.
            var sl = Repository.Query(wheres, e => e.service_id, false, null, null, out total);
            // Only the four list columns are projected, so service_pic and memo stay null in list
            // results.
            var resl = sl.Select(m => new ServiceInfoDTO
            {
                service_id = m.service_id,
                service_name = m.service_name,
                group_id = m.group_id,
                service_status = m.service_status
            });
            // The caller's ordering replaces the default one (service_id descending); the page is
            // taken after it.
            if (orderBy != null)
            {
                if (asc)
                {
                    resl = resl.OrderBy(orderBy);
                }
                else
                {
                    resl = resl.OrderByDescending(orderBy);
                }
            }
            // ToList runs the query. The result is always a non-null list, which is empty when the
            // page has no rows.
            var lt = PropertyAccess.Page(resl, pageIndex, pageSize).ToList<ServiceInfoDTO>();

            if (lt != null && lt.Count > 0)
            {
                list.AddRange(lt);
            }
            return list;
        }

        public ServiceInfoDTO FindServiceInfoById(string serviceid) 
        {
            var model = new ServiceInfoDTO();
            // Branch names come from a cross join of the service's branch links with
            // t_bd_branch_info, filtered on equal branch_no. This works as an inner join, so a
            // link whose branch_no has no branch row is dropped from branches.
            var entity = Repository.t_bd_service_info.Where(info => info.service_id == serviceid).Select(info => new ServiceInfoDTO
            {
                service_id = info.service_id,
                service_name = info.service_name,
                service_pic =info.service_pic,
                service_status =info.service_status,
                memo = info.memo,
                group_id =info.group_id,
                branches = Repository.t_bd_service_branch.Where(bb=> bb.service_id == info.service_id)
                .SelectMany(bb => Repository.t_bd_branch_info, (bb, b) => new { bb, b }).Where(h => h.bb.branch_no == h.b.branch_no)
                .Select(h => new ServiceInfoBranchDTO
                {
                    service_id = h.bb.service_id,
                    branch_no =h.bb.branch_no,
                    branch_name = h.b.branch_name
                }).ToList<ServiceInfoBranchDTO>()
            }).FirstOrDefault();
            // When no service matches, an empty DTO is returned instead of null. Callers detect a
            // miss by checking for a null service_id, not a null result.
            if (entity != null)
            {
                return entity;
            }
            return model;
        }
        /// <summary>
        /// 查询所有分组
        /// </summary>
        /// <returns></returns>
        public List<ServiceGroupDTO> GetAllGroup()
        {
            var list = new List<ServiceGroupDTO>();
            // Each group is left-joined to the services grouped by group_id, so count is the
            // number of services with that group_id. The query starts from the group table, so
            // services whose group_id matches no group are never listed. Only group_id, group_name
            // and count are filled; the group property stays null.
            var found = Repository.t_bd_service_group.GroupJoin(Repository.t_bd_service_info.GroupBy(e => e.group_id), e => e.group_id, info => info.Key, (g, left) => new { g, left }).SelectMany(gl => gl.left.DefaultIfEmpty<IGrouping<string, t_bd_service_info>>(), (gl, info) => new ServiceGroupDTO
            {
                group_id = gl.g.group_id,
                group_name = gl.g.group_name,
                count = info.Count<t_bd_service_info>()
            });
            var lt = found.ToList<ServiceGroupDTO>();
            if (lt.Any<ServiceGroupDTO>())
            {
                list.AddRange(lt);
            }
            return list;
        }

        /// <summary>
        /// 添加一个分组
        /// </summary>
        /// <param name="group"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool AddGroup(t_bd_service_group group, ref string err)
        {
            try
            {
                // The limit check runs before the duplicate check. When BeforeAddGroup returns
                // false, it has already written the reason into err.
                if (BeforeAddGroup(group, ref err))
                {
                    // Duplicates are detected by group_id only, so two groups may share the same
                    // group_name.
                    var existGroup = Repository.t_bd_service_group.FirstOrDefault(e => e.group_id == group.group_id);
                    if (existGroup != null)
                    {
                        err = string.Format("已存在编号为[{0}]的服务项目,请重新输入!", group.group_id);
                        return false;
                    }
                    Repository.t_bd_service_group.Add(group);
                    Repository.SaveChanges();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        private bool BeforeAddGroup(t_bd_service_group g, ref string err)
        {
            // The limit is checked against every row in the table. With 9 groups the check passes
            // and a tenth is added; with 10 groups it fails.
            var count = Repository.t_bd_service_group.Count();
            if (count >= 10)
            {
                err = string.Format("最多只能添加10个服务分组!");
                return false;
            }
            else
            {
                return true;
            }
        }
        public bool ModifyGroup(t_bd_service_group group, ref string err)
        {
            try
            {
                // The existence check is untracked, so it does not clash with the caller's group
                // object, which is attached under the same key just below.
                var ex = Repository.t_bd_service_group.AsNoTracking().FirstOrDefault(e => e.group_id == group.group_id);
                if (ex == null)
                {
                    err = string.Format("该分组[{0}]已不存在,请刷新页面!", group.group_id);
                    return false;
                }
                // Setting the state to Modified attaches the caller's detached object. The
                // property list names only group_name, and that list is handed to
                // UpdateProperties.
                Repository.Entry(group).State = System.Data.Entity.EntityState.Modified;
                List<Expression<Func<t_bd_service_group, object>>> updatedProperties = new List<Expression<Func<t_bd_service_group, object>>>();
                updatedProperties.Add(e => e.group_name);
                Repository.UpdateProperties(group, updatedProperties);
                Repository.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        public bool DelGroup(t_bd_service_group group, ref string err) 
        {
            try
            {
                // Any() is evaluated in SQL. A group that still holds at least one service is
                // refused.
                var existservice = Repository.t_bd_service_info.Where(e => e.group_id == group.group_id).Any();
                if (existservice)
                {
                    err = string.Format("该分组[{0}]下存在服务项目，请先清理该组下的服务项目！",group.group_id);
                    return false;
                }
                // The caller's object is passed to Remove. Any exception from removing or saving
                // comes back in err with a false result.
                Repository.Remove(group);
                Repository.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
    }
}
