/*
 * Manages plans stored as one t_vip_fa_plan_master row keyed by plan_no plus t_vip_fa_plan_detail
 * rows, each pairing a code_no with a push_amt. Insert, Modify and Delete build entities from
 * DTOs, then run hooks, validation and repository writes inside one database transaction. When
 * validation fails they roll back and return null or false, and any exception becomes the error
 * text. A plan's approve_flag is "0" on creation, "1" after ApproveSheet and "2" after StopSheet,
 * and ValidateBeforeApprove and ValidateBeforeStop guard those steps. LoadCodeDetail reads a
 * plan's details back, naming each code from the class, brand or item table that matches the push
 * type, with optional paging.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Uses VipFenxiaoTichengDTO for ordering, delete, approve and stop, and
    /// VipFenxiaoTichengDetailDTO for insert and modify, where it also carries the detail list. The
    /// stored entity is t_vip_fa_plan_master.
    /// </summary>
    public class VipFenxiaoTichengAppService : BaseInfoAppService<VipFenxiaoTichengDTO, VipFenxiaoTichengDetailDTO, t_vip_fa_plan_master>
    {
        protected ISysSettingService _sysSetSrv;
        IOperGrantService _operGrant;
        /// <summary>
        /// Supplies new plan numbers in CreateNewMaster.
        /// </summary>
        protected ISheetNoService _sheetNoSrv;

        /// <summary>
        /// The services are constructed directly here, so each instance of this class holds its own
        /// service objects.
        /// </summary>
        public VipFenxiaoTichengAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }

        #region IAppLifeDataProcess 成员
        /// <summary>
        /// 插入之前
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        protected override void BeforeInsert(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base hook runs first, then operator and time are assigned. CreateNewMaster
            // already set both, and this refreshes oper_date to the moment just before validation.
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);

            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        /// <summary>
        /// 修改之前
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        protected override void BeforeModify(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // Nothing is added on modify. The operator fields come unchanged from the DTO through
            // CreateUpdateMaster.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        /// <summary>
        /// 默认排序表达式
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<VipFenxiaoTichengDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists are ordered by plan number unless a caller supplies another order.
            Expression<Func<VipFenxiaoTichengDTO, object>> expression = t => t.plan_no;
            return expression;
        }
        #endregion

        public override VipFenxiaoTichengDetailDTO Insert(VipFenxiaoTichengDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // This check sits outside the try block, so a null argument reaches the caller as an
            // exception rather than as error text.
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // The plan number is generated before anything is saved, so each detail row can
                // carry it as its plan_no when it is built on the next lines.
                t_vip_fa_plan_master master = CreateNewMaster(data, operId, branchNo);//主单创建
                var list = data.detail;
                // A null data.detail makes Select throw inside the try block, so the call ends
                // with error set and a null return.
                var detailList = list.Select(t => CreateDetails(t, master.plan_no)).ToList();//子单创建

                using (var scope = Repository.Database.BeginTransaction())
                {
                    // BeforeInsert runs before validation, so the validator sees the operator
                    // fields already filled in.
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        // Validation failure leaves error as the validator set it and returns
                        // null. No rows have been added at this point.
                        scope.Rollback();
                        return null;
                    }

                    Repository.Add(master);

                    // With no details the master is saved alone.
                    if (detailList != null && detailList.Count() > 0)
                    {
                        Repository.Add(detailList);
                    }

                    // One Save writes the master and its details together. AfterInsert runs before
                    // Commit, inside the same transaction scope.
                    Repository.Save();
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    scope.Commit();
                }

                // Runs only after a successful commit. It copies the generated plan_no, operator
                // and oper_date onto the incoming DTO, and that same DTO object is returned.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception e)
            {
                // On any exception the using block disposes the uncommitted transaction, and the
                // caller gets null with the exception message.
                error = e.Message;
                return null;
            }
        }

        public override VipFenxiaoTichengDetailDTO Modify(VipFenxiaoTichengDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // The entity is built from the DTO, not loaded from storage. Fields
                // CreateUpdateMaster does not set, such as approve_flag and the confirm and stop
                // fields, keep default values on this object.
                t_vip_fa_plan_master master = CreateUpdateMaster(data);//主单创建
                var list = data.detail;
                var detailList = list.Select(t => CreateDetails(t, master.plan_no)).ToList();//子单创建
                //删除
                var detailListold = Repository.t_vip_fa_plan_detail.Where(t => t.plan_no == master.plan_no).ToList();

                using (var scope = Repository.Database.BeginTransaction())
                {
                    BeforeModify(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        scope.Rollback();
                        return null;
                    }

                    Repository.Update(master);

                    
                        // Details are replaced wholesale: every stored row of the plan is removed
                        // and the submitted set added. A detail missing from the DTO is deleted,
                        // and an empty list leaves the plan with no details.
                        Repository.Remove(detailListold);
                    
                        Repository.Add(detailList);
                  

                    // Master update, removals and additions are written by a single Save and
                    // committed together after AfterModify.
                    Repository.Save();
                    AfterModify(master, operId, operName, branchNo, branchName);
                    scope.Commit();
                }

                // Runs after the commit, and the same DTO is then returned to the caller.
                DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        public override bool Delete(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // Deletion needs only the key, so the entity carries nothing but plan_no.
                t_vip_fa_plan_master master = CreateEntityForDelete(data);//主单创建
                var detailList = Repository.t_vip_fa_plan_detail.Where(t => t.plan_no == data.plan_no).ToList();//明细删除

                using (var scope = Repository.Database.BeginTransaction())
                {
                    // No BeforeDelete hook is called here; only ValidateBeforeDelete decides
                    // whether the delete proceeds.
                    if (!ValidateBeforeDelete(master, operId, operName, branchNo, branchName, ref error))
                    {
                        scope.Rollback();
                        return false;
                    }

                    // Master and details are removed under one Save, so either both disappear or,
                    // on an exception, neither is committed.
                    Repository.Remove(master);
                    Repository.Remove(detailList);
                    Repository.Save();
                    scope.Commit();
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        #region 单据操作方法
        /// <summary>
        /// 单据审核
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool ApproveSheet(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // Loads the stored row. If no plan matches, master is null, ValidateBeforeApprove
                // throws on reading approve_flag, and the catch returns false with that message.
                t_vip_fa_plan_master master = Repository.t_vip_fa_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var scope = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeApprove(master, operId, operName, branchNo, branchName, ref error))
                    {
                        scope.Rollback();
                        return false;
                    }
                    // CreateApproveMaster changes the loaded instance in place, so master2 is the
                    // same object as master.
                    t_vip_fa_plan_master master2 = CreateApproveMaster(master, operId);
                    Repository.Update(master2);
                    Repository.Save();
                    scope.Commit();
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
        /// 审核之前的单据状态验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected virtual bool ValidateBeforeApprove(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Approval is allowed when approve_flag is null, empty or "0". For example, "1"
            // (already approved) or "2" (stopped) is rejected with the message below.
            if (!string.IsNullOrEmpty(entity.approve_flag) && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 方法提取 单据状态修改为'终止'
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool StopSheet(VipFenxiaoTichengDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // As in ApproveSheet, a missing plan leaves master null, and the validator's
                // access turns that into a false return with the exception message.
                t_vip_fa_plan_master master = Repository.t_vip_fa_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var scope = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(master, operId, operName, branchNo, branchName, ref error))
                    {
                        scope.Rollback();
                        return false;
                    }
                    // Sets approve_flag to "2" and records who stopped the plan and when, on the
                    // loaded instance.
                    t_vip_fa_plan_master master2 = CreateStopMaster(master, operId);
                    Repository.Update(master2);
                    Repository.Save();
                    scope.Commit();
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
        /// 终止之前的单据状态验证
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected virtual bool ValidateBeforeStop(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only an approved plan ("1") can be stopped. For example, a new plan with "0" must
            // first go through ApproveSheet.
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }
        #endregion

        #region
        /// <summary>
        /// 创建提成主单
        /// </summary>
        /// <returns></returns>
        public virtual t_vip_fa_plan_master CreateNewMaster(VipFenxiaoTichengDetailDTO dto, string operId,string branchNo)
        {
            if (dto == null)
                return null;

            // New plans start unapproved ("0") with a number from GetSheetNo using "FA" and the
            // branch. end_date.Value throws when no end date is given, and a null push_type throws
            // in ToUpper.
            var master = new t_vip_fa_plan_master()
            {
                plan_no = _sheetNoSrv.GetSheetNo("FA",branchNo),
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                oper_man = operId,
                oper_date = DateTime.Now,
                push_type = dto.push_type.ToUpper(),
                push_way = dto.push_way,
                vip_type=dto.vip_type,
                share_cardid_flag=dto.share_cardid_flag
            };
            return master;
        }

        protected override void DealReturnDTOAfterInsert(VipFenxiaoTichengDetailDTO dto, t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            // After the base handling, the generated plan number, operator id and name, and save
            // time are copied back so the caller sees what was stored.
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// 创建修改主单
        /// </summary>
        /// <returns></returns>
        public virtual t_vip_fa_plan_master CreateUpdateMaster(VipFenxiaoTichengDetailDTO dto)
        {
            // Returns null for a null DTO, and Modify would then throw on master.plan_no inside
            // its try block. The end date is normalized to 23:59:59 exactly as on insert.
            if (dto == null)
                return null;

            var master = new t_vip_fa_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                push_type = dto.push_type.ToUpper(),
                push_way = dto.push_way,
                vip_type=dto.vip_type,
                oper_date = dto.oper_date,
                oper_man=dto.oper_man,
                share_cardid_flag=dto.share_cardid_flag
            };
            return master;
        }
        /// <summary>
        /// 审核主单
        /// </summary>
        /// <returns></returns>
        public virtual t_vip_fa_plan_master CreateApproveMaster(t_vip_fa_plan_master master, string operId)
        {
            // Returns null when given null. Otherwise it marks the plan approved ("1") and stamps
            // confirm_man and confirm_date.
            if (master == null)
                return null;
            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// 停用主单
        /// </summary>
        /// <returns></returns>
        public virtual t_vip_fa_plan_master CreateStopMaster(t_vip_fa_plan_master master, string operId)
        {
            // Marks the plan stopped ("2") and stamps stop_man and stop_date on the same instance
            // it receives.
            if (master == null)
                return null;
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }


        /// <summary>
        /// 创建提成子单
        /// </summary>
        /// <param name="detailDto"></param>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public virtual t_vip_fa_plan_detail CreateDetails(VipFenxiaoTichengCodeDTO detailDto, string plan_no)
        {
            // A null detail DTO becomes a null element in the list that Insert and Modify build.
            if (detailDto == null)
                return null;

            var detail = new t_vip_fa_plan_detail
            {
                plan_no = plan_no,
                code_no = detailDto.code_no.Trim(),
                push_amt=detailDto.push_amt
            };

            return detail;
        }

        protected override t_vip_fa_plan_master CreateEntity(VipFenxiaoTichengDetailDTO dto, string operId)
        {
            // Returns a blank entity with no fields set. Insert and Modify in this class build
            // their masters through CreateNewMaster and CreateUpdateMaster instead.
            var mastert = new t_vip_fa_plan_master();
            return mastert;
        }

        protected override t_vip_fa_plan_master CreateEntityForDelete(VipFenxiaoTichengDTO dto)
        {
            // Only plan_no is needed to identify the row to remove.
            var master = new t_vip_fa_plan_master
            {
                plan_no = dto.plan_no
            };
            return master;
        }

        protected override bool ValidateBeforeInsert(t_vip_fa_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Adds no checks of its own; insert validation is whatever the base class performs.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        #endregion


        /// <summary>
        /// 详情数据
        /// </summary>
        /// <param name="planNo"></param>
        /// <param name="pushType"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<VipFenxiaoTichengCodeDTO> LoadCodeDetail(string planNo, string pushType, int? pageIndex, int? pageSize, out int total)
        {
            // pushType is trimmed and upper-cased before matching. A null pushType throws here,
            // outside any try block.
            string pushTypeTemp = pushType.Trim().ToUpper();
            IQueryable<VipFenxiaoTichengCodeDTO> querableList = null;
            switch (pushTypeTemp)
            {
                case "C":
                    // Class codes: the inner join drops any detail whose code_no has no matching
                    // item_clsno, so such rows are missing from both total and the result.
                    querableList = from q1 in Repository.t_vip_fa_plan_detail
                                   join c in Repository.t_bd_item_cls on q1.code_no equals c.item_clsno
                                   where q1.plan_no == planNo
                                   select new VipFenxiaoTichengCodeDTO
                                   {
                                       code_no = q1.code_no,
                                       code_name = c.item_clsname,
                                       push_amt = q1.push_amt.HasValue ? q1.push_amt.Value : 0.00M,
                                   };
                    break;
                case "B":
                    // Brand codes are named from item_brandname. Unmatched codes are dropped by
                    // the join, as in the class case.
                    querableList = from q1 in Repository.t_vip_fa_plan_detail
                                   join c in Repository.t_bd_item_brand on q1.code_no equals c.item_brand
                                   where q1.plan_no == planNo
                                   select new VipFenxiaoTichengCodeDTO
                                   {
                                       code_no = q1.code_no,
                                       code_name = c.item_brandname,
                                       push_amt = q1.push_amt.HasValue ? q1.push_amt.Value : 0.00M,
                                   };
                    break;
                case "I":
                    // Item codes are matched on item_no and named from item_name.
                    querableList = from q1 in Repository.t_vip_fa_plan_detail
                                   join c in Repository.t_bd_item_info on q1.code_no equals c.item_no
                                   where q1.plan_no == planNo
                                   select new VipFenxiaoTichengCodeDTO
                                   {
                                       code_no = q1.code_no,
                                       code_name = c.item_name,
                                       push_amt = q1.push_amt.HasValue ? q1.push_amt.Value : 0.00M,
                                   };
                    break;
                default:
                    // Any other push type reads the details without a join, so every row is
                    // returned and code_name is left unset.
                    querableList = from t in Repository.t_vip_fa_plan_detail
                                   where t.plan_no == planNo
                                   select new VipFenxiaoTichengCodeDTO
                                   {
                                       code_no = t.code_no,
                                       push_amt = t.push_amt.HasValue ? t.push_amt.Value : 0.00M,
                                   };
                    break;
            }
            // total counts every matching row before paging, so a caller can compute the page
            // count from it.
            total = querableList.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based. For example, pageIndex 3 with pageSize 20 skips 40 rows
                // and returns rows 41 to 60 in code_no order.
                List<VipFenxiaoTichengCodeDTO> result = querableList.OrderBy(t => t.code_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
                return result;
            }
            else
            {
                // Paging applies only when both values are given. If either is missing, all rows
                // are returned in code_no order.
                List<VipFenxiaoTichengCodeDTO> result = querableList.OrderBy(t => t.code_no).ToList();
                return result;
            }

        }
    }
}
