/*
 * Handles plan masters and their cert lines as one unit: insert, modify and delete write the
 * master together with its t_vip_jd_plan_cert rows inside a single database transaction, and
 * ApproveSheet and StopSheet move approve_flag from "0" to "1" or to "2". Insert and Modify follow
 * the same order: build entities, open the transaction, stamp, validate, write, Save, run the
 * after-hook, Commit, then fill the returned DTO. A failed validation rolls back and returns null
 * or false with the reason in error, and caught exceptions report their message the same way. A
 * null argument throws ArgumentNullException before the try block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class JDPlanAppService : Core.BaseInfoAppService<JDPlanDTO, JDPlanDetailDTO, t_vip_jd_plan_master>
    {
        protected ISheetNoService _sheetNoSrv;

        public JDPlanAppService()
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Returns an empty master; Insert below builds its master through CreateNewMaster instead
        /// of this hook.
        /// </summary>
        protected override t_vip_jd_plan_master CreateEntity(JDPlanDetailDTO dto, string operId)
        {
            var entity = new t_vip_jd_plan_master();
            return entity;
        }

        /// <summary>
        /// Fallback used by Delete when no stored row has the plan_no; the stub carries only the
        /// key.
        /// </summary>
        protected override t_vip_jd_plan_master CreateEntityForDelete(JDPlanDTO dto)
        {
            var entity = new t_vip_jd_plan_master()
            {
                plan_no = dto.plan_no
            };
            return entity;
        }

        protected override Expression<Func<JDPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<JDPlanDTO, object>> defaultOrderByExpression = t => t.plan_no;
            return defaultOrderByExpression;
        }

        #region 事件
        /// <summary>
        /// Creates a plan together with its cert lines. The master and its plan_no are built before
        /// the transaction opens, so each cert row is tied to the new number before anything is
        /// written.
        /// </summary>
        public override JDPlanDetailDTO Insert(JDPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                var master = this.CreateNewMaster(data, operId, branchNo);
                var detailForCerts = data.DetailsForCert;
                var certs = detailForCerts.Select(t => this.CreateDetailsForCert(t, master.plan_no)).ToList();

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    // BeforeInsert stamps oper_man and oper_date before validation, so
                    // ValidateBeforeInsert sees the finished entity.
                    this.BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!this.ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        // Nothing has been added yet when this runs; the caller gets null with the
                        // reason already in error.
                        transaction.Rollback();
                        return null;
                    }

                    this.Repository.Add<t_vip_jd_plan_master>(master);
                    // An empty cert list skips the add, so a plan can be saved with no cert lines.
                    if (certs.Any())
                    {
                        this.Repository.Add<t_vip_jd_plan_cert>(certs);
                    }
                    // Save writes the master and cert rows together; AfterInsert runs before
                    // Commit, so anything it writes joins the same transaction, and an exception
                    // there leaves the transaction uncommitted.
                    this.Repository.Save();
                    this.AfterInsert(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                // Runs only after a successful commit and copies the generated plan_no and audit
                // fields into data, which is then returned to the caller.
                this.DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                // Any failure inside the try, including one from Save, ends here: the message is
                // reported through error and null is returned instead of rethrowing.
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Replaces a plan's master and its whole set of cert lines: existing cert rows for plan_no
        /// are removed and the submitted ones added, so an empty DetailsForCert leaves the plan
        /// with no cert lines.
        /// </summary>
        public override JDPlanDetailDTO Modify(JDPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                var master = this.CreateUpdateMaster(data);
                var detailForCerts = data.DetailsForCert;
                var certs = detailForCerts.Select(t => this.CreateDetailsForCert(t, master.plan_no)).ToList();
                // The current cert rows are loaded by plan_no before the transaction opens; these
                // are the rows removed below.
                var deleteCerts = this.Repository.t_vip_jd_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();

                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    // Stamps operator and time first, then ValidateBeforeModify checks that no
                    // stored row with this plan_no has left state "0".
                    this.BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!this.ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }
                    this.Repository.Update<t_vip_jd_plan_master>(master);
                    // Remove then Add rewrites unchanged lines too; both go through one Save
                    // inside the transaction, so old and new lines are committed together or not
                    // at all.
                    this.Repository.Remove<t_vip_jd_plan_cert>(deleteCerts);
                    this.Repository.Add<t_vip_jd_plan_cert>(certs);
                    this.Repository.Save();
                    this.AfterModify(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                this.DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        protected override bool ValidateBeforeDelete(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag == "1")
            {
                message = "已审核的方案不允许删除，如要删除请先终止方案！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the master and every cert row with its plan_no in one Save. If no stored master
        /// matches, CreateEntityForDelete supplies a stub whose approve_flag is null, so the
        /// approval check passes for it.
        /// </summary>
        public override bool Delete(JDPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                var entity = this.Repository.t_vip_jd_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no)
                    ?? this.CreateEntityForDelete(data);
                var deleteCerts = this.Repository.t_vip_jd_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    // Master and cert rows are removed in the same Save and transaction, so a
                    // failure before Commit leaves both uncommitted.
                    this.Repository.Remove<t_vip_jd_plan_master>(entity);
                    this.Repository.Remove<t_vip_jd_plan_cert>(deleteCerts);
                    this.Repository.Save();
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
        /// Approves a stored plan: the row is loaded by plan_no, checked to be in state "0", set to
        /// "1" with approver and time by CreateApproveMaster, and saved. Because
        /// CreateApproveMaster changes the loaded instance, the update writes the same object that
        /// was read.
        /// </summary>
        public bool ApproveSheet(JDPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                var entity = this.Repository.t_vip_jd_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    var master = this.CreateApproveMaster(entity, operId);
                    this.Repository.Update<t_vip_jd_plan_master>(master);
                    this.Repository.Save();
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
        /// Only "0" may be approved; for example, an already approved "1" or a stopped "2" plan
        /// returns false with a message.
        /// </summary>
        protected bool ValidateBeforeApprove(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag != "0")
            {
                message = "已审核或已终止的方案不允许审核！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops a stored plan the same way ApproveSheet approves one, but through
        /// ValidateBeforeStop and CreateStopMaster, which set state "2" with stop_man and
        /// stop_date.
        /// </summary>
        public bool StopSheet(JDPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                var entity = this.Repository.t_vip_jd_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var transaction = this.Repository.Database.BeginTransaction())
                {
                    if (!this.ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    var master = this.CreateStopMaster(entity, operId);
                    this.Repository.Update<t_vip_jd_plan_master>(master);
                    this.Repository.Save();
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
        /// Any state except "2" may be stopped, so a plan can be stopped whether or not it was
        /// approved.
        /// </summary>
        protected bool ValidateBeforeStop(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag == "2")
            {
                message = "已终止的方案不允许终止！";
                return false;
            }
            return true;
        }
        #endregion

        #region Function
        /// <summary>
        /// Base preparation runs first; then oper_man and oper_date are set, and
        /// DealReturnDTOAfterInsert later copies them back to the DTO.
        /// </summary>
        protected override void BeforeInsert(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        /// <summary>
        /// Checks that vip_type and branch_no name existing records unless they are "ALL". The
        /// value is upper-cased first, so "all" or "All" also skips the lookup. For example,
        /// vip_type "A1" with no t_rm_vip_type row whose type_id is "A1" fails with the level
        /// message, and the branch check is not reached.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            int count = 0;
            if (!entity.vip_type.ToUpper().Equals("ALL"))
            {
                count = this.Repository.t_rm_vip_type.Count(x => x.type_id == entity.vip_type);
                if (count == 0)
                {
                    message = string.Format("会员等级[{0}]不存在", entity.vip_type);
                    return false;
                }
            }

            // The branch check runs only after the level check has passed, so at most one message
            // is reported.
            if (!entity.branch_no.ToUpper().Equals("ALL"))
            {
                count = this.Repository.t_bd_branch_info.Count(x => x.branch_no == entity.branch_no);
                if (count == 0)
                {
                    message = string.Format("门店[{0}]不存在", entity.branch_no);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// New masters start in state "0"; plan_no comes from the sheet number service using "JD"
        /// and the branchNo argument rather than dto.branch_no.
        /// </summary>
        public virtual t_vip_jd_plan_master CreateNewMaster(JDPlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            var master = new t_vip_jd_plan_master()
            {
                plan_name = dto.plan_name,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                plan_memo = dto.plan_memo,
                vip_type = dto.vip_type,
                branch_no = dto.branch_no,
                approve_flag = "0",
                plan_no = _sheetNoSrv.GetSheetNo("JD", branchNo)
            };
            return master;
        }

        /// <summary>
        /// After the base hook runs, copies the generated plan_no, the operator id and name, and
        /// the stamped oper_date into the DTO.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(JDPlanDetailDTO dto, t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        protected override void BeforeModify(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_man = operId;
        }

        /// <summary>
        /// Same level and store checks as on insert. A stored row that is already approved or
        /// stopped cannot be modified.
        /// </summary>
        protected override bool ValidateBeforeModify(t_vip_jd_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            int count = 0;
            // Counts stored rows with this plan_no whose flag is not "0"; any match means the plan
            // is approved or stopped and may not be edited. A plan_no with no stored row counts 0
            // and passes this check.
            count = this.Repository.t_vip_jd_plan_master.Count(x => x.plan_no == entity.plan_no && x.approve_flag != "0");
            if (count > 0)
            {
                message = "已审核或已终止的方案不允许修改！";
                return false;
            }
            // Uses the same "ALL" handling as on insert: the level and store lookups run only for
            // specific values.
            if (!entity.vip_type.ToUpper().Equals("ALL"))
            {
                count = this.Repository.t_rm_vip_type.Count(x => x.type_id == entity.vip_type);
                if (count == 0)
                {
                    message = string.Format("会员等级[{0}]不存在", entity.vip_type);
                    return false;
                }
            }

            if (!entity.branch_no.ToUpper().Equals("ALL"))
            {
                count = this.Repository.t_bd_branch_info.Count(x => x.branch_no == entity.branch_no);
                if (count == 0)
                {
                    message = string.Format("门店[{0}]不存在", entity.branch_no);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps dto.plan_no as the key of the row to update and sets approve_flag to "0", the only
        /// stored state that ValidateBeforeModify lets through.
        /// </summary>
        public virtual t_vip_jd_plan_master CreateUpdateMaster(JDPlanDetailDTO dto)
        {
            if (dto == null)
                return null;
            var master = new t_vip_jd_plan_master()
            {
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                plan_memo = dto.plan_memo,
                plan_name = dto.plan_name,
                vip_type = dto.vip_type,
                branch_no = dto.branch_no,
                approve_flag = "0",
                plan_no = dto.plan_no
            };
            return master;
        }

        public t_vip_jd_plan_master CreateApproveMaster(t_vip_jd_plan_master master, string operId)
        {
            if (master == null)
                return null;

            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// Marks the passed instance as stopped ("2") and records who stopped it and when; a null
        /// master gives null.
        /// </summary>
        public t_vip_jd_plan_master CreateStopMaster(t_vip_jd_plan_master master, string operId)
        {
            if (master == null)
                return null;

            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// The plan_no comes from the caller, so every line of one plan shares its master's key;
        /// only cert_code and send_num are taken from the detail.
        /// </summary>
        public t_vip_jd_plan_cert CreateDetailsForCert(JDPlanDetailForCert detailDto, string plan_no)
        {
            if (detailDto == null)
                return null;
            var detail = new t_vip_jd_plan_cert()
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num,
            };
            return detail;
        }
        #endregion
    }
}
