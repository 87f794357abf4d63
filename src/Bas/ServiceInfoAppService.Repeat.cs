/*
 * Deletes services in bulk, clears a service's picture, and saves a service together with its
 * branch links. Each operation can be refused first by a check that returns false and leaves the
 * reason in err. Deletes and saves are staged on the shared Repository context and written by one
 * SaveChanges call. SaveServiceInfo stamps the branch, the time and the service id onto every
 * branch row before it picks the add path or the update path. BeforeAddGroup limits how many
 * service groups may be created by counting the existing rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class ServiceInfoAppService : BaseAppService
    {
        /// <summary>
        /// 根据编码删除主从表数据
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool DeleteById(List<string> ids, ref string err)
        {
            // BeforeDeleteById refuses the whole batch if any id is still used by an active
            // stored-value record, and then nothing is deleted.
            if (!BeforeDeleteById(ids, ref err)) return false;

            var entities = new List<t_bd_service_info>();
            // Stubs that carry only the key are enough for a delete, so no row is loaded first. An
            // empty ids list makes no stubs, and SaveChanges then writes nothing.
            ids.ForEach(e => entities.Add(new t_bd_service_info { service_id = e }));

            entities.ForEach(e =>
            {
                // If an id appears twice, the second Attach throws, because the context already
                // tracks an entity with that key.
                Repository.t_bd_service_info.Attach(e);
                Repository.Entry(e).State = EntityState.Deleted;
            });
            Repository.SaveChanges();
            return true;
        }
        /// <summary>
        /// 删除图片
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public bool DelPic(string serviceId)
        {

            // The picture is set to an empty string rather than NULL. oper_date takes the database
            // server's clock through getdate(), not the application's clock.
            string sql = "update t_bd_service_info set service_pic='',oper_date=getdate() where service_id=@service_id";
            // The parameter is declared as VarChar with size 4, so SqlClient sends at most four
            // characters of the bound value.
            SqlParameter[] parameters = {
					   new SqlParameter("@service_id", SqlDbType.VarChar,4)
					  				   };
            parameters[0].Value = serviceId;

            // The affected-row count is discarded, so the method returns true even when no row
            // matches serviceId.
            Repository.Database.ExecuteSqlCommand(sql, parameters.ToArray());
            return true;
        }
        /// <summary>
        /// 保存服务业务
        /// </summary>
        /// <param name="isAdd"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="err"></param>
        /// <param name="serviceinfo"></param>
        /// <param name="branches"></param>
        /// <param name="addBranches"></param>
        /// <param name="delBranches"></param>
        /// <returns></returns>
        public bool SaveServiceInfo(bool isAdd, string curBranchNo, ref string err, t_bd_service_info serviceinfo,
            List<t_bd_service_branch> branches, List<t_bd_service_branch> addBranches, List<t_bd_service_branch> delBranches)
        {
            // The branch number and the local time are written onto the entity before any check
            // runs, so they stay set even when a check then returns false.
            serviceinfo.branch_no = curBranchNo;
            serviceinfo.oper_date = DateTime.Now;
            var serviceid = serviceinfo.service_id;

            // Every branch row is bound to the service being saved, including the rows that are
            // about to be removed, so rows built without a service_id still match it.
            branches.ForEach(e => e.service_id = serviceid);
            addBranches.ForEach(e => e.service_id = serviceid);
            delBranches.ForEach(e => e.service_id = serviceid);


            try
            {

                // A new service gets the duplicate-code check and inserts its header with all
                // branches. An update applies only the added and removed branch rows and leaves
                // the other rows as they are.
                if (isAdd)
                {
                    if (!BeforeNewSave(serviceinfo, branches, ref err))
                        return false;
                    Repository.Add(serviceinfo);
                    Repository.Add(branches);
                    Repository.SaveChanges();
                }
                else
                {
                    if (!BeforeUpdateSave(serviceinfo, branches, addBranches, delBranches, ref err))
                        return false;

                    Repository.Update(serviceinfo);
                    Repository.Add(addBranches);
                    Repository.Remove(delBranches);
                    Repository.SaveChanges();

                }

                return true;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException ex)
            {
                // Only optimistic-concurrency failures become an err message with a false result.
                // Any other exception from the save reaches the caller.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存前预处理
        /// </summary>
        /// <param name="serviceinfo"></param>
        /// <param name="branches"></param>
        /// <param name="addBranches"></param>
        /// <param name="delBranches"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        bool BeforeUpdateSave(t_bd_service_info serviceinfo, List<t_bd_service_branch> branches,
            List<t_bd_service_branch> addBranches, List<t_bd_service_branch> delBranches, ref string err)
        {

            // This check always approves, so an update is stopped only by the concurrency catch.
            return true;
        }
        private bool BeforeAddGroup(t_bd_service_group g, ref string err)
        {
            // The count covers every group in the table. With 10 groups the check passes; it
            // refuses only once the count is 11 or more.
            var num = Repository.t_bd_service_group.Count();
            if (num > 10)
            {
                err = $"最多只能添加10个服务分组!";
                return false;
            }
            else
                return true;
        }

    }
}
