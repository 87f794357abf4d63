/*
 * Builds, checks and saves sheets made of one master row, item detail rows and branch rows, and
 * turns saved rows back into DTOs. Insert and Modify follow the same path. They build the master
 * entity from the DTO, build detail and branch rows keyed by its sheet number, and stop early if
 * any item number repeats. Inside one database transaction they then run the before hook,
 * validation, save and after hook, and commit. After the commit, DealReturnDtoAfterSave replaces
 * the caller's DTO with one rebuilt from the saved entity, filling in operator, VIP type and
 * branch names looked up through the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VSAppService : BaseDataAppService<VSMasterDTO, t_rm_vip_speprice_master>
    {

        /// <summary>
        /// Each service is created in the constructor. _sheetNoSrv supplies the sheet number for
        /// every new master in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _grantSrv;
        private IPriceService _priceSrv;
        private VBValidator _vbValidator;

        public VSAppService()
            : base()
        {
            _sheetNoSrv = new SheetNoService();
            _vbValidator = new VBValidator();
            _grantSrv = new OperGrantService();
            _sysSetSrv = new SysSettingService();
            _priceSrv = new PriceService();
        }


        /// <summary>
        /// Copies the master's columns into a DTO, then looks up display names. Each lookup runs
        /// only when its code is non-blank. A code with no matching record gets an empty name,
        /// while a blank code leaves the name property unassigned. For example, ConfirmMan "" skips
        /// the operator lookup entirely.
        /// </summary>
        protected VSMasterDTO GetMasterDto(t_rm_vip_speprice_master master)
        {
            VSMasterDTO dto = new VSMasterDTO
            {
                SheetNo = master.sheet_no,
                SheetMemo = master.sheet_memo,
                BeginDate = master.begin_date,
                EndDate = master.end_date,
                VipType = master.vip_type,
                OperDate = master.oper_date,
                OperMan = master.oper_man,
                ConfirmDate = master.confirm_date,
                ConfirmMan = master.confirm_man,
                StopDate = master.stop_date,
                StopMan = master.stop_man,
                total_limit_qty = master.total_limit_qty,
                vip_limit_qty = master.vip_limit_qty,
                day_limit_qty = master.day_limit_qty
            };

            if (!string.IsNullOrWhiteSpace(dto.OperMan))
            {
                var oper = Repository.t_sys_operator.Find(dto.OperMan);
                dto.OperManName = oper == null ? string.Empty : oper.oper_name;
            }
            if (!string.IsNullOrWhiteSpace(dto.ConfirmMan))
            {
                var oper = Repository.t_sys_operator.Find(dto.ConfirmMan);
                dto.ConfirmManName = oper == null ? string.Empty : oper.oper_name;
            }
            if (!string.IsNullOrWhiteSpace(dto.StopMan))
            {
                var oper = Repository.t_sys_operator.Find(dto.StopMan);
                dto.StopManName = oper == null ? string.Empty : oper.oper_name;
            }
            if (!string.IsNullOrWhiteSpace(dto.VipType))
            {
                var type = Repository.t_rm_vip_type.Find(dto.VipType);
                dto.VipTypeName = (type == null ? string.Empty : type.type_name);
            }

            return dto;
        }

        /// <summary>
        /// The projection is part of the query, so the rows are read when ToList runs. Only the
        /// item number and sheet number are carried into each DTO.
        /// </summary>
        protected List<VSDetailDTO> GetDetailDto(IQueryable<t_rm_vip_speprice_detail> details)
        {
            return details.Select(u => new VSDetailDTO
            {
                item_no = u.item_no,
                SheetNo = u.sheet_no
            }).ToList();
        }

        public List<VSDetailDTO> GetFooterDTO(List<VSDetailDTO> details)
        {
            List<VSDetailDTO> fdetails = new List<VSDetailDTO>();
            return fdetails;
        }
        /// <summary>
        /// Returns the branch numbers stored for the sheet, which may include the literal "ALL"
        /// that DealReturnDtoAfterSave treats specially.
        /// </summary>
        public List<string> QueryBranchList(string planNo)
        {
            return Repository.t_rm_vip_speprice_branch
                .Where(u => u.sheet_no == planNo)
                .Select(u => u.branch_no).ToList();
        }

        /// <summary>
        /// A vip_type of "ALL" in any letter case (for example "all") skips the lookup. A null or
        /// empty type also goes straight to the base check. Any other value must match a
        /// t_rm_vip_type.type_id, otherwise the message says the VIP level does not exist and the
        /// insert is refused.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_rm_vip_speprice_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!string.IsNullOrEmpty(entity.vip_type))
            {
                if (entity.vip_type.ToUpper() != "ALL")
                {
                    var query = from l in Repository.t_rm_vip_type
                                where l.type_id == entity.vip_type
                                select l;
                    if (query.Count() <= 0)
                    {
                        message = string.Format("会员等级【{0}】不存在！", entity.vip_type);
                        return false;
                    }
                }
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Same VIP type rule as ValidateBeforeInsert, applied before a modify.
        /// </summary>
        protected override bool ValidateBeforeModify(t_rm_vip_speprice_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!string.IsNullOrEmpty(entity.vip_type))
            {
                if (entity.vip_type.ToUpper() != "ALL")
                {
                    var query = from l in Repository.t_rm_vip_type
                                where l.type_id == entity.vip_type
                                select l;
                    if (query.Count() <= 0)
                    {
                        message = string.Format("会员等级【{0}】不存在！", entity.vip_type);
                        return false;
                    }
                }
            }
            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override VSMasterDTO Insert(VSMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null DTO throws to the caller instead of returning an error string, because this
            // check sits outside the try. A null details list would throw inside the try and come
            // back as the error message.
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // The sheet number is generated here, before the transaction opens, and every
                // detail and branch row is keyed to it.
                var entity = CreateNewMaster(data, operId, branchNo);

                var details = data.details.Select(u => CreateDetail(entity.sheet_no, u)).ToList();


                var branches = CreateBranches(data, entity.sheet_no);

                // Pairwise duplicate check on item numbers. For items A, B, A, the pass with m=0
                // and n=2 matches, flag becomes true, and the outer loop stops on its next pass.
                var flag = false;
                for (int m = 0; m < details.Count; m++)
                {
                    if (flag == true)
                    {
                        break;
                    }
                    for (int n = m + 1; n < details.Count; n++)
                    {
                        if (details[m].item_no == details[n].item_no)
                        {
                            flag = true;
                            break;
                        }
                    }
                }

                if (flag == true)
                {
                    error = "不能录入重复的商品，请检查";
                    return null;
                }
                using (var transaction = Repository.Database.BeginTransaction())
                {
                   
                    try
                    {
                        // These checks run inside the try, so a missing operId or branchNo is
                        // caught below, the transaction is rolled back, and the exception text is
                        // returned as the error.
                        if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
                        if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

                        BeforeInsert(entity, operId, operName, branchNo, branchName);

                        // Uses the overridden ValidateBeforeInsert above, so an unknown VIP type
                        // fails here with error set.
                        if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                        {
                            transaction.Rollback();
                            return null;
                        }

                        // SaveNewEntity fills error itself when it returns false.
                        if (!SaveNewEntity(entity, details, branches, operId, branchNo, ref error))
                        {
                            return null;
                        }

                        AfterInsert(entity, operId, operName, branchNo, branchName);

                        //提交事务
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        error = ex.Message;
                        return null;
                    }
                }
                //处理返回DTO
                DealReturnDtoAfterSave(ref data, entity, branches, details);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Reassigns the caller's DTO through ref, so the returned object reflects the saved entity
        /// rather than the input. Branch names come only from t_bd_branch_info rows whose numbers
        /// appear in the sheet.
        /// </summary>
        protected void DealReturnDtoAfterSave(ref VSMasterDTO dto, t_rm_vip_speprice_master entity, List<t_rm_vip_speprice_branch> branches, List<t_rm_vip_speprice_detail> details)
        {
            dto = GetMasterDto(entity);

            var branchNos = branches.Select(u => u.branch_no).ToList();
            var branchInfos = Repository.t_bd_branch_info.Where(u => branchNos.Contains(u.branch_no))
                .Select(u => new VSMasterDTO.BranchInfo
                {
                    BranchNo = u.branch_no,
                    BranchName = u.branch_name
                }).ToList();
            // "ALL" is put first with only a number and no name. For example, branches ["001",
            // "ALL"] give a list starting with an "ALL" entry, followed by whatever info row
            // exists for "001".
            if (branchNos.Contains("ALL"))
            {
                branchInfos.Insert(0, new VSMasterDTO.BranchInfo
                {
                    BranchNo = "ALL"
                });
            }

            dto.BranchNoList = branchInfos;
            dto.details = details.Select(u => new VSDetailDTO
            {
                SheetNo = u.sheet_no,
                item_no = u.item_no
            }).ToList();
        }
        /// <summary>
        /// Saves details, then branches, then the master, each group with its own Save call, within
        /// the caller's open transaction. Empty or null detail and branch lists are skipped. Any
        /// exception is turned into err with a false result rather than rethrown.
        /// </summary>
        protected virtual bool SaveNewEntity(t_rm_vip_speprice_master master, List<t_rm_vip_speprice_detail> details,
            List<t_rm_vip_speprice_branch> branches, string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }
                if (branches != null && branches.Count > 0)
                {
                    Repository.Add(branches);
                    Repository.Save();
                }
                Repository.Add(master);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Builds a fresh master from the DTO. Its sheet number comes from the "VS" sequence for
        /// the given branch, and the operator and current time are stamped on it. Confirm and stop
        /// fields are left unset, and mode_type is taken from the DTO's model_type.
        /// </summary>
        protected t_rm_vip_speprice_master CreateNewMaster(VSMasterDTO dto, string operId, string branchNo)
        {
            return new t_rm_vip_speprice_master
            {
                sheet_no = _sheetNoSrv.GetSheetNo("VS", branchNo),
                sheet_memo = dto.SheetMemo,
                begin_date = dto.BeginDate,
                end_date = dto.EndDate,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.VipType,
                day_limit_qty = dto.day_limit_qty,
                total_limit_qty = dto.total_limit_qty,
                vip_limit_qty = dto.vip_limit_qty,
                mode_type =dto.model_type
            };
        }

        /// <summary>
        /// modify
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override VSMasterDTO Modify(VSMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // As in Insert, a null DTO throws instead of returning an error string.
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // Unlike Insert, the entity keeps the DTO's existing sheet number, so details and
                // branches are keyed to the sheet being edited.
                var entity = CreateUpdateEntity(data, operId, branchNo);

                var details = data.details.Select(u => CreateDetail(entity.sheet_no, u)).ToList();


                var branches = CreateBranches(data, entity.sheet_no);

                var flag = false;
                for (int m = 0; m < details.Count; m++)
                {
                    if (flag == true)
                    {
                        break;
                    }
                    for (int n = m + 1; n < details.Count; n++)
                    {
                        if (details[m].item_no == details[n].item_no)
                        {
                            flag = true;
                            break;
                        }
                    }
                }

                if (flag == true)
                {
                    error = "不能录入重复的商品，请检查";
                    return null;
                }

                // Unlike Insert, there is no catch inside this block. An exception leaves the
                // using block with the transaction uncommitted, and the outer catch turns it into
                // the error message.
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }
                    // Detail and branch rows are passed in the opposite order from SaveNewEntity's
                    // parameters: branches first, then details.
                    SaveUpdate(entity, branches, details, operId, branchNo, ref error);
                    AfterModify(entity, operId, operName, branchNo, branchName);

                    //提交事务
                    transaction.Commit();
                }

                DealReturnDtoAfterSave(ref data, entity, branches, details);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Builds the replacement master straight from the DTO, carrying its confirm and stop
        /// values through unchanged. oper_man and oper_date are reset to the current operator and
        /// time on every modify.
        /// </summary>
        protected t_rm_vip_speprice_master CreateUpdateEntity(VSMasterDTO dto, string operId, string branchNo)
        {
            return new t_rm_vip_speprice_master
            {
                sheet_no = dto.SheetNo,
                sheet_memo = dto.SheetMemo,
                begin_date = dto.BeginDate,
                end_date = dto.EndDate,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.VipType,
                confirm_man = dto.ConfirmMan,
                confirm_date = dto.ConfirmDate,
                stop_man = dto.StopMan,
                stop_date = dto.StopDate,
                mode_type = dto.model_type,
                day_limit_qty = dto.day_limit_qty,
                total_limit_qty = dto.total_limit_qty,
                vip_limit_qty = dto.vip_limit_qty
            };
        }

    }
}
