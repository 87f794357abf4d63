/*
 * Manages a plan record made of one master row and two child tables (time rows and cert rows)
 * linked by plan_no, covering insert, modify, delete, approve and stop, plus paged loading of time
 * rows. The write methods share one pattern: build entities from the DTO, open a database
 * transaction on Repository, run a Validate hook that rolls back and fills the ref message on
 * failure, apply changes, call Save, then commit. A null argument throws; any other exception is
 * caught and its message returned through error with a null or false result. Status lives in
 * approve_flag and moves from NotApproved to Approved to Stopped, and each hook checks it. New
 * plan numbers come from _sheetNoSrv with the prefix "BS" and the branch number.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Vip.BabyMarketingPlan
{
    public partial class BSPlanAppService
    {
        /// <summary>
        /// 参数服务接口
        /// </summary>
        protected ISysSettingService _sysSetSrv;

        /// <summary>
        /// 流水服务接口
        /// </summary>
        protected ISheetNoService _sheetNoSrv;





        /// <summary>
        /// 根据方案号和页数、页面大小获取详细子表数据
        /// </summary>
        /// <param name="planNo">方案号</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="total">总数，一般用于分页查询</param>
        /// <returns></returns>
        public List<BSPlanDetailForTime> LoadDetailsForTime(
            string planNo,
            int? pageIndex, int? pageSize, out int total)
        {
            // Always overwritten by one of the branches below.
            List<BSPlanDetailForTime> result = new List<BSPlanDetailForTime>();

            IQueryable<BSPlanDetailForTime> allDetails;
            // A deferred query that projects each stored time row into the DTO, with birth_range
            // as the stored string. Nothing runs against the database until ToList or Count is
            // called below.
            allDetails = Repository.t_vip_bs_plan_time
                .Where(detail => detail.plan_no == planNo)
                .Select(detail => new BSPlanDetailForTime()
                {
                    time_guid = detail.time_guid,
                    plan_no = detail.plan_no,
                    birth_days = detail.birth_days,
                    birth_range = detail.birth_range
                });

            // Paging applies only when both values are given; pageIndex counts from 1, so
            // pageIndex 3 with pageSize 20 skips 40 rows and takes 20. LINQ to Entities requires
            // the OrderBy before Skip, and ordering by time_guid keeps the pages stable between
            // calls.
            if (pageIndex != null && pageSize != null)
            {
                result = allDetails
                .OrderBy(t => t.time_guid)
                .Skip(pageSize.Value * (pageIndex.Value - 1))
                .Take(pageSize.Value)
                .ToList();
                // A separate count query over every row of the plan, so total is the full size and
                // not the page size.
                total = allDetails.Count();
            }
            else
            {
                result = allDetails
                .OrderBy(t => t.time_guid)
                .ToList();
                // Without paging all rows are loaded, so total is simply the list length.
                total = result.Count;
            }

            return result;
        }


        /// <summary>
        /// The base hook runs first, so the operator id and the current time written afterwards
        /// take precedence over anything it sets.
        /// </summary>
        protected override void BeforeInsert(
            t_vip_bs_plan_master entity,
            string operId, string operName,
            string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = System.DateTime.Now;
        }

        /// <summary>
        /// CreateUpdateMaster leaves oper_man unset, so this hook is where the modifying operator
        /// is recorded on the rebuilt master.
        /// </summary>
        protected override void BeforeModify(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = System.DateTime.Now;
            entity.oper_man = operId;
        }

        /// <summary>
        /// The base class uses this ordering, by plan number, whenever no other order is given.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<BSPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            System.Linq.Expressions.Expression<Func<BSPlanDTO, object>> ob = t => t.plan_no;
            return ob;
        }


        /// <summary>
        /// 保存记录
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override BSPlanDetailDTO Insert(BSPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }

            try
            {
                // Builds the master and takes a new plan number from the sheet number service
                // before the transaction opens.
                t_vip_bs_plan_master master = CreateNewMaster(data, operId, branchNo);
                List<BSPlanDetailForTime> detailsForTime = data.DetailsForTime;
                List<BSPlanDetailForCert> detailsForCert = data.DetailsForCert;
                // Each child row takes the newly generated plan_no, not any number in the DTO. If
                // DetailsForTime or DetailsForCert is null, Select throws and the catch turns it
                // into error.
                List<t_vip_bs_plan_time> entityTimeTicheng = detailsForTime.Select(t => CreateDetailsForTime(t, master.plan_no)).ToList();
                List<t_vip_bs_plan_cert> entityCertTicheng = detailsForCert.Select(t => CreateDetailsForCert(t, master.plan_no)).ToList();

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    // Stamping runs before validation, so the hook sees the final oper_man and
                    // oper_date.
                    BeforeInsert(master, operId, operName, branchNo, branchName);

                    #region 验证单据头

                    // On failure the hook has already put its message into error; the rollback
                    // leaves nothing written.
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    #endregion

                    Repository.Add(master);
                    // Adding is skipped for an empty list, so a plan with no time rows or no cert
                    // rows saves just the master.
                    if (entityTimeTicheng.Any())
                    {
                        Repository.Add(entityTimeTicheng);
                    }
                    if (entityCertTicheng.Any())
                    {
                        Repository.Add(entityCertTicheng);
                    }

                    // The master and both child sets go out in one Save. AfterInsert runs before
                    // Commit, so any database work it does joins the same transaction.
                    Repository.Save();
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                // Runs after the commit, so it works on the saved master, including its generated
                // plan_no.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                // Leaving the using block without Commit disposes the transaction, which rolls
                // back any uncommitted work.
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 修改单据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override BSPlanDetailDTO Modify(BSPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            try
            {
                // The master is rebuilt from the DTO rather than loaded, and always carries
                // NotApproved. The stored status is therefore checked by querying the database
                // inside ValidateBeforeModify.
                t_vip_bs_plan_master master = CreateUpdateMaster(data);
                List<BSPlanDetailForTime> detailsForTime = data.DetailsForTime;
                List<BSPlanDetailForCert> detailsForCert = data.DetailsForCert;
                List<t_vip_bs_plan_time> entityTimeTicheng = detailsForTime.Select(t => CreateDetailsForTime(t, master.plan_no)).ToList();
                List<t_vip_bs_plan_cert> entityCertTicheng = detailsForCert.Select(t => CreateDetailsForCert(t, master.plan_no)).ToList();

                // The current child rows are loaded before the transaction so they can be removed
                // wholesale below.
                List<t_vip_bs_plan_time> oldEntityTimeTicheng = Repository.t_vip_bs_plan_time
                    .Where(t => t.plan_no == master.plan_no).ToList();
                List<t_vip_bs_plan_cert> oldEntityCertTicheng = Repository.t_vip_bs_plan_cert
                    .Where(t => t.plan_no == master.plan_no).ToList();

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    BeforeModify(master, operId, operName, branchNo, branchName);

                    #region 验证单据头

                    // Rejects plans whose stored status is Approved or Stopped before anything is
                    // written.
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    #endregion


                    Repository.Update(master);

                    // Child rows are replaced, not merged: every stored time and cert row for the
                    // plan is removed and the DTO's rows are added. Any row missing from the DTO
                    // is therefore deleted.
                    Repository.Remove(oldEntityTimeTicheng);
                    Repository.Add(entityTimeTicheng);
                    Repository.Remove(oldEntityCertTicheng);
                    Repository.Add(entityCertTicheng);


                    // Master update and child replacement are saved together, and AfterModify runs
                    // before Commit inside the same transaction.
                    Repository.Save();
                    AfterModify(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }
                 DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        protected override bool ValidateBeforeModify(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Checks the stored row, not the incoming entity, since the rebuilt entity always says
            // NotApproved. Only after this check passes does the base validation run.
            if (Repository.t_vip_bs_plan_master.Count(t => t.plan_no == entity.plan_no && (t.approve_flag == approve_flag.Approved || t.approve_flag == approve_flag.Stopped)) > 0)
            {
                message = "已审核或已终止的方案不允许修改！";
                return false;
            }
            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Only Approved plans are blocked, so NotApproved and Stopped plans can both be deleted.
        /// The base validation is not called here.
        /// </summary>
        protected override bool ValidateBeforeDelete(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag == approve_flag.Approved)
            {
                message = "已审核的方案不允许删除，如要删除请先终止方案！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Delete(BSPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }

            try
            {
                // Uses the stored master when it exists; otherwise CreateEntityForDelete builds
                // one from the DTO, and that entity's flag is what validation checks.
                t_vip_bs_plan_master entity = Repository.t_vip_bs_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no) ?? CreateEntityForDelete(data);

                List<t_vip_bs_plan_time> oldEntityTimeTicheng = Repository.t_vip_bs_plan_time
                   .Where(t => t.plan_no == data.plan_no).ToList();
                List<t_vip_bs_plan_cert> oldEntityCertTicheng = Repository.t_vip_bs_plan_cert
                   .Where(t => t.plan_no == data.plan_no).ToList();


                using (var transaction = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // The master and both child sets are removed in one Save within the
                    // transaction.
                    Repository.Remove(entity);
                    Repository.Remove(oldEntityTimeTicheng);
                    Repository.Remove(oldEntityCertTicheng);


                    Repository.Save();
                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool ApproveSheet(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }

            try
            {
                // Only plan_no is read from the DTO. If no row matches, oldEntity is null and the
                // flag check in ValidateBeforeApprove throws, which the catch turns into error.
                t_vip_bs_plan_master oldEntity = Repository.t_vip_bs_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeApprove(oldEntity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }



                    // Changes the loaded entity in place and hands the same instance to Update.
                    var newEntity = CreateApproveMaster(oldEntity, operId);
                    Repository.Update(newEntity);
                    Repository.Save();

                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Approval is allowed only from NotApproved, so approving twice or approving a stopped
        /// plan fails.
        /// </summary>
        protected bool ValidateBeforeApprove(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag != approve_flag.NotApproved)
            {
                message = "已审核或已终止的方案不允许审核！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 终止单据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool StopSheet(BSPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }

            try
            {
                // Looks up the stored master by plan_no; a missing row reaches ValidateBeforeStop
                // as null, throws there, and ends in the catch.
                t_vip_bs_plan_master oldEntity = Repository.t_vip_bs_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(oldEntity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }



                    // Sets the status to Stopped and records the stopping operator and time on the
                    // loaded entity.
                    var newEntity = CreateStopMaster(oldEntity, operId);
                    Repository.Update(newEntity);
                    Repository.Save();

                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Only an already stopped plan is refused, so both NotApproved and Approved plans can be
        /// stopped.
        /// </summary>
        protected bool ValidateBeforeStop(t_vip_bs_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag == approve_flag.Stopped)
            {
                message = "已终止的方案不允许终止！";
                return false;
            }
            return true;
        }


        /// <summary>
        /// 创建新的单据
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public virtual t_vip_bs_plan_master CreateNewMaster(BSPlanDetailDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master; Insert would then fail when reading master.plan_no,
            // and the catch reports it.
            if (dto == null)
            {
                return null;
            }
            // New plans always start NotApproved. The operator fields set here are written again
            // by BeforeInsert.
            return new t_vip_bs_plan_master()
            {
                plan_name = dto.plan_name,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                plan_memo = dto.plan_memo,
                vip_type=dto.vip_type,
                oper_man = operId,
                approve_flag = approve_flag.NotApproved,
                plan_no = _sheetNoSrv.GetSheetNo("BS", branchNo),
                cal_type = dto.cal_type,
                oper_date = System.DateTime.Now
            };
        }


        /// <summary>
        /// Rebuilds a master from the DTO, keyed by dto.plan_no, with the status forced to
        /// NotApproved. It leaves oper_man for BeforeModify and does not set the confirm or stop
        /// fields.
        /// </summary>
        public virtual t_vip_bs_plan_master CreateUpdateMaster(BSPlanDetailDTO dto)
        {
            if (dto == null)
            {
                return null;
            }
            return new t_vip_bs_plan_master()
            {
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                cal_type=dto.cal_type,
                plan_memo = dto.plan_memo,
                plan_name = dto.plan_name,
                
                vip_type=dto.vip_type,
                approve_flag = approve_flag.NotApproved,
                oper_date = System.DateTime.Now,
                plan_no = dto.plan_no,
            };
        }

        /// <summary>
        /// Mutates and returns the passed master, marking it Approved with the approving operator
        /// and the current time; null in gives null out.
        /// </summary>
        public t_vip_bs_plan_master CreateApproveMaster(t_vip_bs_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            master.approve_flag = approve_flag.Approved;
            master.confirm_man = operId;
            master.confirm_date = System.DateTime.Now;
            return master;
        }

        /// <summary>
        /// Mutates and returns the passed master, marking it Stopped with the stopping operator and
        /// the current time; null in gives null out.
        /// </summary>
        public t_vip_bs_plan_master CreateStopMaster(t_vip_bs_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            master.approve_flag = approve_flag.Stopped;
            master.stop_man = operId;
            master.stop_date = System.DateTime.Now;
            return master;
        }

        /// <summary>
        /// Maps one time DTO to an entity under the given plan number, which takes precedence over
        /// any plan_no the DTO carries.
        /// </summary>
        public t_vip_bs_plan_time CreateDetailsForTime(BSPlanDetailForTime detailDto, string plan_no)
        {
            if(detailDto == null)
            {
                return null;
            }
            var details = new t_vip_bs_plan_time()
            {
                time_guid = detailDto.time_guid,
                plan_no = plan_no,
                birth_days = detailDto.birth_days,                
            };
            // The range is stored as "begin,end" only when both ends are non-zero: begin 30 and
            // end 90 gives "30,90". If either end is 0, birth_range is left unset.
            if (detailDto.birth_range_begin!=0 && detailDto.birth_range_end !=0)
            {
                details.birth_range = string.Format("{0},{1}", detailDto.birth_range_begin, detailDto.birth_range_end);
            }
            return details;
        }

        /// <summary>
        /// Maps one cert DTO to an entity, copying its fields and taking plan_no from the parameter
        /// so the row follows the master's number.
        /// </summary>
        public t_vip_bs_plan_cert CreateDetailsForCert(BSPlanDetailForCert detailDto, string plan_no)
        {
            if(detailDto == null)
            {
                return null;
            }
            var details = new t_vip_bs_plan_cert()
            {
                time_guid = detailDto.time_guid,
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num,
                pre_day = detailDto.pre_day,
            };
            return details;
        }

    }
}
