/*
 * Maintains shift definitions and technician weekly plans through the Repository data context.
 * Shifts are soft-deleted by setting class_del, and both shift lookups hide flagged rows. Deletion
 * is refused while any technician plan uses the shift on a weekday. Saving a shift writes the
 * header and replaces all of its time rows in one transaction, with the header's flow_id linking
 * the two. Technician plans are inserted or updated in one call after a check that rejects
 * resigned technicians, and the delete, save and plan calls return false with err set when their
 * check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class ScheduleDefineAppService
    {
        /// <summary>
        /// 删除班次前置验证
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private bool BeforeDeleteById(List<decimal> ids, ref string err)
        {
            // A shift counts as in use if its id appears in any of the seven weekday slots of any
            // technician plan; empty slots are compared as 0. For example, ids [5] matches a plan
            // whose we_wed is 5.
            bool isExites = Repository.t_bd_technician_classes.Any(e => ids.Contains(e.we_mon ?? 0) || ids.Contains(e.we_tues ?? 0) || ids.Contains(e.we_wed ?? 0) || ids.Contains(e.we_thur ?? 0) || ids.Contains(e.we_fri ?? 0) || ids.Contains(e.we_sat ?? 0) || ids.Contains(e.we_sun ?? 0));
            if (isExites)
            {
                err = "该班次已用于技师排班，请先对技师排班进行调整后再进行删除操作！";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 删除班次
        /// </summary>
        /// <param name="ids">基础数据班次主键</param>
        /// <param name="err">错误信息</param>
        /// <returns></returns>
        public bool DeleteById(List<decimal> ids, ref string err)
        {
           
            // When the check fails, nothing is flagged and err carries the message.
            if (!BeforeDeleteById(ids, ref err))
            {
                return false;
            }
            // Ids with no matching row are skipped; an empty ids list passes the check, flags
            // nothing and still returns true. Rows stay in the table with class_del set to "1",
            // which the find methods filter out.
            List<t_bd_base_classes> list= Repository.t_bd_base_classes.Where(e=>ids.Contains(e.flow_id)).ToList();
            list.ForEach(e =>
            {
                e.class_del = "1";
            });
            Repository.SaveChanges();
            return true;
        }
        /// <summary>
        /// 保存基础数据班次和班次明细
        /// </summary>
        /// <param name="classinfo"></param>
        /// <param name="times"></param>
        /// <param name="addTimes"></param>
        /// <param name="delTimes"></param>
        /// <returns></returns>
        public bool SaveScheduleInfo(bool isAdd,string curBranchNo, ref string err,t_bd_base_classes classinfo, List<t_bd_class_time> times,List<t_bd_class_time> addTimes,List<t_bd_class_time> delTimes)
        {
            // Only OptimisticConcurrencyException is turned into err below; any other exception,
            // including one rethrown after a rollback, reaches the caller.
            try
            {
                //判断是新增还是修改
                if (classinfo.flow_id <= 0)
                {
                    //新增之前的验证
                    if (!BeforeNewSave(classinfo, times, ref err))
                    {
                        // A header whose flow_id is zero or below is treated as new; when its
                        // pre-insert check fails, nothing is written.
                        return false;
                    }
                    //新增
                    using (var tx = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            Repository.Add(classinfo);
                            // The header is saved on its own first so that its flow_id, read on
                            // the next line, can be copied onto each time row before those rows
                            // are added.
                            Repository.SaveChanges();
                            decimal flowId = classinfo.flow_id;
                            times.ForEach(e => e.flow_id = flowId);
                            Repository.Add(times);
                            Repository.SaveChanges();
                            // Both saves commit together; on failure, the rollback also undoes the
                            // header insert.
                            tx.Commit();
                        }
                        catch (Exception ex)
                        {
                            tx.Rollback();
                            throw ex;
                        }
                    }

                }
                else
                {
                    //修改之前的验证
                    if (!BeforeUpdateSave(classinfo, ref err))
                    {
                        return false;
                    }
                    using (var tx = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            //先删除这个基础数据班次所有班次明细
                            List<t_bd_class_time> oldTimes = Repository.t_bd_class_time.Where(e => e.flow_id == classinfo.flow_id).ToList();
                            // Every stored time row for the shift is removed and times is added
                            // back, so times must hold the complete list, not only the changes; an
                            // empty times leaves the shift with no time rows.
                            oldTimes.ForEach(e => Repository.Remove(e));
                            Repository.SaveChanges();
                            // The header update and the new rows are written by the save below, in
                            // the same transaction as the removal, so a failure restores the old
                            // rows.
                            Repository.Update(classinfo);
                            
                            times.ForEach(e => e.flow_id=classinfo.flow_id);
                            Repository.Add(times);
                            Repository.SaveChanges();
                            tx.Commit();
                        }
                        catch (Exception ex)
                        {
                            tx.Rollback();
                            throw ex;
                        }
                    }
                }
                // Reached only after one of the two transactions commits.
                return true;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException ex)
            {
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 修改之前的前置验证
        /// </summary>
        /// <param name="cla"></param>
        /// <returns></returns>
        private bool BeforeUpdateSave(t_bd_base_classes cla, ref string err)
        {
            // The stored branch is read with raw SQL so the check compares against the database
            // value, not the edited entity.
            System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("@flow_id",System.Data.SqlDbType.Decimal){Value=cla.flow_id,Precision=16,Scale=0},
            };
            List<ScheduleDefineDTO> list = Repository.Database.SqlQuery<ScheduleDefineDTO>("select branch_no from t_bd_base_classes where flow_id = @flow_id",parameters).ToList();
            if (list != null && list.Count > 0)
            {
                // Only a change of branch is checked; if no stored row is found or the branch is
                // unchanged, the update passes.
                if (list[0].branch_no != cla.branch_no)
                {
                    parameters = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("branch_no",System.Data.SqlDbType.VarChar,8){Value=list[0].branch_no},
                    new System.Data.SqlClient.SqlParameter("class_id",System.Data.SqlDbType.Decimal,16){Value=cla.flow_id},
                    new System.Data.SqlClient.SqlParameter("cla_date",System.Data.SqlDbType.DateTime){Value=DateTime.Now.Date},
                      };
                    // Rejects the change when any technician of the old branch has a schedule row
                    // for this shift dated today or later. For example, moving a shift from branch
                    // B01 to ALL fails while a B01 technician is scheduled on it tomorrow;
                    // past-dated rows do not block.
                    List<ScheduleDefineDTO> listCla = Repository.Database.SqlQuery<ScheduleDefineDTO>("select top(1) b.branch_no from  t_bd_technician_cla a left join t_bd_technician_info b on a.technician_no = b.technician_no where b.branch_no = @branch_no and a.class_id = @class_id and cla_date >= @cla_date", parameters).ToList();
                    if (listCla != null && listCla.Count > 0)
                    {
                        err = "该班次已用于排班管理，请先对技师排班进行调整后再进行修改操作！";
                        return false;
                    }
                }
            }
            
            return true;
        }
        /// <summary>
        /// 查询班次
        /// </summary>
        /// <returns></returns>
        public List<ScheduleDefineDTO> FindScheduleByBranchNo(string branchNo)
        {
            // Passing "ALL" returns shifts of every branch; any other value returns that branch's
            // shifts plus those defined for "ALL". Only id and name are filled.
            var list = Repository.t_bd_base_classes.Where(e => (e.branch_no == branchNo || e.branch_no == "ALL" || branchNo == "ALL") && e.class_del != "1").Select(e => new ScheduleDefineDTO()
            {
                flow_id = e.flow_id,
                class_name = e.class_name
            });
            return list.ToList();
        }
        /// <summary>
        /// 根据flow查询
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        public ScheduleDefineDTO FindScheduleInfoById(decimal flowId)
        {
            // branch_name is the fixed all-branches label for "ALL" and is otherwise looked up
            // from branch info; ui_time lists each time row as "begin~end".
            var list = Repository.t_bd_base_classes.Where(e => e.flow_id == flowId && e.class_del != "1").Select(e => new ScheduleDefineDTO()
            {
                flow_id = e.flow_id,
                class_name = e.class_name,
                branch_no = e.branch_no,
                branch_name = e.branch_no == "ALL" ? "所有分店" : (Repository.t_bd_branch_info.FirstOrDefault(b => b.branch_no == e.branch_no).branch_name),
                ui_time = Repository.t_bd_class_time.Where(c => c.flow_id == e.flow_id).Select(c=>c.begin_time+"~"+c.end_time).AsEnumerable().ToList()
            }).ToList();
            // Returns null when the id does not exist or the shift is soft-deleted.
            if (list.Count > 0)
            {
                return list[0];
            }
            return null;

        }

        /// <summary>
        /// 技师排班
        /// </summary>
        /// <param name="tc"></param>
        /// <returns></returns>
        public bool ScheduleSetting(t_bd_technician_classes tc, ref string err)
        {
            try
            {
                if (!BeforeScheduleSetting(tc, ref err))
                {
                    return false;
                }
                // Add marks the plan as new; when it already has a flow_id, its state is switched
                // to Modified so the save updates the existing row instead of inserting one.
                Repository.t_bd_technician_classes.Add(tc);
                if (tc.flow_id > 0)
                {
                    this.Repository.Entry(tc).State = System.Data.Entity.EntityState.Modified;
                }
                Repository.SaveChanges();
               
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a failed save, is reported through err rather than
                // thrown.
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 技师排班之前的验证
        /// </summary>
        /// <param name="tc"></param>
        /// <returns></returns>
        private bool BeforeScheduleSetting(t_bd_technician_classes tc,ref string err)
        {
            // The resignation check runs for every plan, new or existing. A technician
            // with no info row passes.
            {
                t_bd_technician_info info = Repository.t_bd_technician_info.FirstOrDefault(e => e.technician_no == tc.technician_no);
                if (info != null)
                {
                    // A job value of "0" marks the technician as resigned, and the technician's
                    // name goes into the message.
                    if (info.job=="0")
                    {
                        err = string.Format("该技师[{0}]已离职，不能进行排班！", info.technician_name);
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Returns a technician's plan, or null when there is none; with several rows for one
        /// technician, the one returned depends on the database since no order is applied.
        /// </summary>
        public t_bd_technician_classes FindScheduleSettingByTechnicianNo(string technicianNo)
        {
            return Repository.t_bd_technician_classes.Where(e => e.technician_no == technicianNo).FirstOrDefault();
        }
    }
}
