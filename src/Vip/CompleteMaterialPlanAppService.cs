/*
 * Manages plans held as one t_vip_ws_plan_master row plus three child tables (project, cert and
 * stored rows) that are tied to it only by plan_no. Insert, Modify and Delete each build or load
 * the master and its child rows first, then validate and write them all inside one database
 * transaction, so the rows are committed together or not at all. ApproveSheet moves approve_flag
 * from empty or "0" to "1", and StopSheet moves it from "1" to "2". Modify writes "0" again, so an
 * edited plan must be approved again. LoadCodeDetail reads a plan's cert rows, joined with
 * gift-cert base data, for paged display. Most public operations catch exceptions and report them
 * through the ref error string, returning null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CompleteMaterialPlanAppService : BaseInfoAppService<CompleteMaterialPlanDTO, CompleteMaterialPlanDetailDTO, t_vip_ws_plan_master>
    {

        /// <summary>
        /// Supplies new plan numbers in CreateNewMaster. It is protected, so a subclass can swap in
        /// another numbering service after the constructor runs.
        /// </summary>
        protected ISheetNoService _sheetNoSrv;

        public CompleteMaterialPlanAppService()
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Plan lists are sorted by plan_no unless the caller chooses another order.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<CompleteMaterialPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            System.Linq.Expressions.Expression<Func<CompleteMaterialPlanDTO, object>> exp = t => t.plan_no;
            return exp;
        }

        /// <summary>
        /// The base check runs first and its result is kept. The member-level check can only turn a
        /// pass into a fail, and when it does, its message replaces any message the base set.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_ws_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            bool retValue = base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);

            // "ALL" matches in any letter case, so a plan for every member level skips the lookup.
            // Any other value must be an existing type_id in t_rm_vip_type.
            if (!"ALL".Equals(entity.vip_type, StringComparison.OrdinalIgnoreCase))
            {
                int vipCount = this.Repository.t_rm_vip_type.Count(x => x.type_id == entity.vip_type);
                if (vipCount == 0)
                {
                    message = "输入的会员等级不存在";
                    return false;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns the same DTO it received, now filled with the generated plan number and operator
        /// data, or null with error set when validation fails or anything throws.
        /// </summary>
        public override CompleteMaterialPlanDetailDTO Insert(CompleteMaterialPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // The master is built first because its generated plan_no is stamped onto every
                // child row created below.
                var master = CreateNewMaster(data, operId, branchNo);
                var projects = data.projects;
                var details = data.detail;
                var storeds = data.stored;
                var newProjects = new List<t_vip_ws_plan_project>();
                var newDetails = new List<t_vip_ws_plan_cert>();
                var newStoreds = new List<t_vip_ws_plan_stored>();
                // A null or empty child list in the DTO simply leaves the matching table
                // untouched. These steps run outside the transaction, so a failure here, such as a
                // null end_date, is caught before any database work starts.
                if (projects != null && projects.Count() > 0)
                    newProjects = projects.Select(t => CreateProjects(t, master.plan_no)).ToList();
                if (details != null && details.Count() > 0)
                    newDetails = details.Select(t => CreateDetails(t, master.plan_no)).ToList();
                if (storeds != null && storeds.Count() > 0)
                    newStoreds = storeds.Select(t => CreateStoreds(t, master.plan_no)).ToList();

                using (var tran = this.Repository.Database.BeginTransaction())
                {
                    // BeforeInsert runs before validation, so validation sees the entity after any
                    // changes the hook makes.
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return null;
                    }
                    // The master and its three child lists are added together and written by the
                    // single Save below. If Save or AfterInsert throws, Commit is never reached,
                    // and disposing the uncommitted transaction discards the writes.
                    this.Repository.Add(master);
                    if (newProjects != null && newProjects.Count() > 0)
                    {
                        this.Repository.Add(newProjects);
                    }
                    if (newDetails != null && newDetails.Count() > 0)
                    {
                        this.Repository.Add(newDetails);
                    }
                    if (newStoreds != null && newStoreds.Count() > 0)
                    {
                        this.Repository.Add(newStoreds);
                    }
                    this.Repository.Save();
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    tran.Commit();
                }

                // Runs only after Commit, so the DTO is updated only for data that was actually
                // stored.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);

                return data;
            }
            catch (Exception exp)
            {
                error = exp.Message;
                return null;
            }
        }

        #region 修改
        /// <summary>
        /// Applies the same member-level rule as ValidateBeforeInsert. It does not look at
        /// approve_flag, so approved or stopped plans can still be edited here.
        /// </summary>
        protected override bool ValidateBeforeModify(t_vip_ws_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            bool retValue = base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);

            if (!"ALL".Equals(entity.vip_type, StringComparison.OrdinalIgnoreCase))
            {
                int vipCount = this.Repository.t_rm_vip_type.Count(x => x.type_id == entity.vip_type);
                if (vipCount == 0)
                {
                    message = "输入的会员等级不存在";
                    return false;
                }
            }

            return retValue;
        }
        /// <summary>
        /// Treats the DTO as the full new state of the plan. Every existing project, cert and
        /// stored row is deleted and rebuilt from the DTO, and the master is overwritten from DTO
        /// fields.
        /// </summary>
        public override CompleteMaterialPlanDetailDTO Modify(CompleteMaterialPlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                var master = CreateUpdateMaster(data);
                var projects = data.projects;
                var newProjects = new List<t_vip_ws_plan_project>();
                var removeProject = new List<t_vip_ws_plan_project>();
                if (projects != null && projects.Count() > 0)
                    newProjects = projects.Select(t => CreateProjects(t, master.plan_no)).ToList();
                // Existing rows are loaded whether or not the DTO carries a list, so a DTO with a
                // null or empty list clears that child table for the plan.
                removeProject = this.Repository.t_vip_ws_plan_project.Where(t => t.plan_no == master.plan_no).ToList();

                var details = data.detail;
                var newDetails = new List<t_vip_ws_plan_cert>();
                var removeDetail = new List<t_vip_ws_plan_cert>();
                if (details != null && details.Count() > 0)
                    newDetails = details.Select(t => CreateDetails(t, master.plan_no)).ToList();
                removeDetail = this.Repository.t_vip_ws_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();

                var storeds = data.stored;
                var newStoreds= new List<t_vip_ws_plan_stored>();
                var removeStored= new List<t_vip_ws_plan_stored>();
                if (storeds != null && storeds.Count() > 0)
                    newStoreds = storeds.Select(t => CreateStoreds(t, master.plan_no)).ToList();
                removeStored = this.Repository.t_vip_ws_plan_stored.Where(t => t.plan_no == master.plan_no).ToList();

                using (var tran = this.Repository.Database.BeginTransaction())
                {
                    BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return null;
                    }
                    // Removes run before adds for each child table, so a row that keeps the same
                    // key is first removed and then added again. All of it happens in one Save.
                    this.Repository.Update(master);
                    if (removeProject != null && removeProject.Count() > 0)
                        this.Repository.Remove(removeProject);
                    if (newProjects != null && newProjects.Count() > 0)
                        this.Repository.Add(newProjects);
                    if (removeDetail != null && removeDetail.Count() > 0)
                        this.Repository.Remove(removeDetail);
                    if (newDetails != null && newDetails.Count() > 0)
                        this.Repository.Add(newDetails);
                    if (removeStored != null && removeStored.Count() > 0)
                        this.Repository.Remove(removeStored);
                    if (newStoreds != null && newStoreds.Count() > 0)
                        this.Repository.Add(newStoreds);
                    this.Repository.Save();
                    AfterModify(master, operId, operName, branchNo, branchName);
                    tran.Commit();
                }
                DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception exp)
            {
                error = exp.Message;
                return null;
            }
        }
        #endregion

        #region 删除
        /// <summary>
        /// Only data.plan_no is used. The master is a new entity carrying just that key, and the
        /// child rows are found by the same number.
        /// </summary>
        public override bool Delete(CompleteMaterialPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                var master = CreateEntityForDelete(data);
                var projects = this.Repository.t_vip_ws_plan_project.Where(t => t.plan_no == data.plan_no).ToList();
                var details = this.Repository.t_vip_ws_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();
                var storeds = this.Repository.t_vip_ws_plan_stored.Where(t => t.plan_no == data.plan_no).ToList();

                using (var tran = this.Repository.Database.BeginTransaction())
                {
                    // ValidateBeforeDelete comes from the base class and receives the key-only
                    // entity, not the stored row.
                    if (!ValidateBeforeDelete(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    // The child lists are passed to Remove even when they are empty. The master
                    // and children go in the same Save and transaction.
                    this.Repository.Remove(master);
                    this.Repository.Remove(projects);
                    this.Repository.Remove(details);
                    this.Repository.Remove(storeds);
                    this.Repository.Save();
                    tran.Commit();
                }

                return true;
            }
            catch (Exception exp)
            {
                error = exp.Message;
                return false;
            }
        }
        #endregion

        #region 审核
        /// <summary>
        /// Loads the stored master, checks its state and sets approval fields on that same instance
        /// before updating it. Any exception becomes the error message and a false result.
        /// </summary>
        public virtual bool ApproveSheet(CompleteMaterialPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                var master = this.Repository.t_vip_ws_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var tran = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeApprove(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    var newMaster = CreateApproveMaster(master, operId);
                    this.Repository.Update(newMaster);
                    this.Repository.Save();
                    tran.Commit();
                }
                return true;

            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Approval is allowed only while approve_flag is null, empty or "0". For example, "1"
        /// (approved) or "2" (stopped) is rejected with the status message.
        /// </summary>
        protected virtual bool ValidateBeforeApprove(t_vip_ws_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!string.IsNullOrEmpty(entity.approve_flag) && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }
            return true;
        }
        #endregion

        #region 终止
        /// <summary>
        /// Follows the same load, validate, update and commit sequence as ApproveSheet, but moves
        /// the plan to the stopped state.
        /// </summary>
        public virtual bool StopSheet(CompleteMaterialPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                var master = this.Repository.t_vip_ws_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var tran = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(master, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    var newMaster = CreateStopMaster(master, operId);
                    this.Repository.Update(newMaster);
                    this.Repository.Save();
                    tran.Commit();
                }
                return true;

            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Only an approved plan, with approve_flag exactly "1", can be stopped. Unapproved, empty
        /// or already stopped plans are refused.
        /// </summary>
        protected virtual bool ValidateBeforeStop(t_vip_ws_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }
        #endregion

        #region  虚方法
        /// <summary>
        /// Builds an unapproved master ("0") with a fresh plan number from the sheet-number
        /// service, using the "WS" argument and the operator's branch. The operator and the current
        /// time are recorded as creator and creation time.
        /// </summary>
        public virtual t_vip_ws_plan_master CreateNewMaster(CompleteMaterialPlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // end_date is reset to 23:59:59 of its own day, so the plan lasts through the whole
            // last day. For example, an end date at 10:00 becomes 23:59:59 on that same day. The
            // date is rebuilt through ToShortDateString and DateTime.Parse, and a null end_date
            // throws at .Value.
            t_vip_ws_plan_master master = new t_vip_ws_plan_master
            {
                plan_no = _sheetNoSrv.GetSheetNo("WS", branchNo),
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                send_type = dto.send_type,
                vip_type = dto.vip_type,
                oper_man = operId,
                oper_date = DateTime.Now,
                chk_amt = dto.chk_amt,
                chk_acc = dto.chk_acc,
                chk_cert = dto.chk_cert,
                chk_stored = dto.chk_stored,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt
            };
            return master;
        }
        /// <summary>
        /// Copies the stored plan number and creation data back into the caller's DTO. This lets
        /// Insert's caller see the number that was generated during the insert.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(CompleteMaterialPlanDetailDTO dto, t_vip_ws_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// Builds a full replacement master from the DTO. Creator fields come from the DTO instead
        /// of the current operator, and approve_flag is forced back to "0".
        /// </summary>
        public virtual t_vip_ws_plan_master CreateUpdateMaster(CompleteMaterialPlanDetailDTO dto)
        {
            if (dto == null)
                return null;
            t_vip_ws_plan_master master = new t_vip_ws_plan_master
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                vip_type = dto.vip_type,
                send_type = dto.send_type,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                chk_stored = dto.chk_stored,
                send_amt = dto.send_amt,
                send_acc = dto.send_acc,
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man
            };
            return master;
        }

        /// <summary>
        /// Changes the loaded entity in place rather than copying it: approve_flag becomes "1", and
        /// the approving operator and time are recorded. A null master gives null.
        /// </summary>
        public virtual t_vip_ws_plan_master CreateApproveMaster(t_vip_ws_plan_master master, string operId)
        {
            if (master == null)
                return null;

            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// Changes the loaded entity in place: approve_flag becomes "2", and the stopping operator
        /// and time are recorded.
        /// </summary>
        public virtual t_vip_ws_plan_master CreateStopMaster(t_vip_ws_plan_master master, string operId)
        {
            if (master == null)
                return null;

            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }
        /// <summary>
        /// Links one project to the plan. Like the other child builders, it returns null for a null
        /// DTO item.
        /// </summary>
        public virtual t_vip_ws_plan_project CreateProjects(CompleteMaterialPlanProjectDTO projectDto, string plan_no)
        {
            if (projectDto == null)
                return null;
            t_vip_ws_plan_project project = new t_vip_ws_plan_project
            {
                plan_no = plan_no,
                project_no = projectDto.project_no
            };
            return project;
        }

        /// <summary>
        /// Records which cert code the plan issues and how many (send_num). The cert amount and
        /// type are not stored here; LoadCodeDetail reads them from base data.
        /// </summary>
        public virtual t_vip_ws_plan_cert CreateDetails(CompleteMaterialPlanCertDTO detailDto, string plan_no)
        {
            if (detailDto == null)
                return null;
            t_vip_ws_plan_cert detail = new t_vip_ws_plan_cert
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num
            };
            return detail;
        }
        
        /// <summary>
        /// Links a server number and branch to the plan.
        /// </summary>
        public virtual t_vip_ws_plan_stored CreateStoreds(CompleteMaterialPlanStoredDTO storedDto, string plan_no)
        {
            if (storedDto == null)
                return null;
            t_vip_ws_plan_stored stored = new t_vip_ws_plan_stored
            {
                plan_no = plan_no,
                server_no = storedDto.server_no,
                branch_no =storedDto.branch_no
            };
            return stored;
        }
        protected override t_vip_ws_plan_master CreateEntity(CompleteMaterialPlanDetailDTO dto, string operId)
        {
            t_vip_ws_plan_master entity = new t_vip_ws_plan_master();
            return entity;
        }
        /// <summary>
        /// Only the key is set. Delete uses this entity for validation and removal.
        /// </summary>
        protected override t_vip_ws_plan_master CreateEntityForDelete(CompleteMaterialPlanDTO dto)
        {
            t_vip_ws_plan_master entity = new t_vip_ws_plan_master()
            {
                plan_no = dto.plan_no
            };
            return entity;
        }
        #endregion

        #region 特殊处理
        /// <summary>
        /// Returns one page of a plan's cert rows, or all of them. total is the full row count
        /// before paging.
        /// </summary>
        public virtual List<CompleteMaterialPlanCertDTO> LoadCodeDetail(string planNo,int? pageIndex, int? pageSize, out int total)
        {
            // This is an inner join, so cert rows without a matching t_rm_giftcert_baseinfo entry
            // are left out of both the list and total.
            var source = from t in this.Repository.t_vip_ws_plan_cert
                         join g in this.Repository.t_rm_giftcert_baseinfo
                         on t.cert_code equals g.cert_code
                         select new
                         {
                             t,
                             g
                         };
            source = source.Where(t => t.t.plan_no == planNo);

            // The cert type code is turned into a display label. "2" gives the discount-coupon
            // label, "1" gives the claim-coupon label, and any other value, including null, gives
            // the cash-voucher label.
            var query = source.Select(t => new CompleteMaterialPlanCertDTO
            {
                cert_code = t.t.cert_code,
                cert_amt = t.g.cert_amt,
                cert_type = t.g.cert_type == "2" ? "折扣券" : (t.g.cert_type == "1" ? "领用券" : "代金券"),
                send_num = t.t.send_num
            });
            total = query.Count();
            // Paging happens only when both values are given, and pageIndex is 1-based. For
            // example, pageIndex 3 with pageSize 20 skips 40 rows and takes the next 20.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Rows are ordered by the label text and then by cert_code, so the order follows
                // the display strings rather than the raw type codes.
                var detail = query.OrderBy(t => new
                {
                    t.cert_type,
                    t.cert_code
                }).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();

                return detail;
            }
            else
            {
                // Without both paging values, every matching row is returned in the same order.
                var detail = query.OrderBy(t => new
                {
                    t.cert_type,
                    t.cert_code
                }).ToList();

                return detail;
            }
        }
        #endregion
    }
}
