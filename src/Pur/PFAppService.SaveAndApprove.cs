/*
 * Saves and approves sheets made of one t_pf_sheet_master row and its t_pf_sheet_detail rows.
 * AfterNewSave runs after a new sheet is stored: for some branches it adds one audit-flow row per
 * step, and it then reloads the master's time_stamp. SaveUpdate removes, adds and updates detail
 * rows, then writes the master's editable columns, saving after each step. ApproveSheet converts
 * the DTOs and validates them, then opens a transaction and runs BeforeApprove, the approval
 * column update and AfterApprove before it commits. Failures come back as null or false with the
 * message in err; the argument checks are the exception and throw.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PFAppService
    {

        protected virtual bool AfterNewSave(t_pf_sheet_master master, List<t_pf_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                bool result = true;
                // Only the first four characters of branchNo pick the branch. A shorter branchNo
                // makes Substring throw, and the catch turns that into err and false.
                var bb = (from m in Repository.t_bd_branch_info
                          where m.branch_no == branchNo.Substring(0, 4)

                          select new
                          {
                              m.branch_header,
                              m.trade_type
                          }
                          ).FirstOrDefault();
                if (bb != null)
                {
                    // Audit rows are built when no branch row exists, or when its header is "0000"
                    // and its trade_type is not "1". For example, header "0000" with trade_type
                    // "2" keeps result true.
                    if (bb.branch_header != "0000" || bb.trade_type == "1")
                    {
                        result = false;
                    }
                }
                if (result == true)
                {
                    // Reads real_cnt from an audited project row whose sheet_id equals trans_no.
                    // It is null when no such row exists or the column is null, and then no audit
                    // rows are written.
                    int? planaudit = (from m in Repository.t_au_project_master
                                      where (m.sheet_id == master.trans_no && m.is_audited == "1")
                                      select m.real_cnt
                                               ).FirstOrDefault();
                    if (planaudit != null)
                    {
                        List<t_au_sheet_auditflow> mlist = new List<t_au_sheet_auditflow>();
                        // Builds one step per number from 1 to real_cnt. A real_cnt of 3 gives
                        // au_id 1, 2 and 3, each unaudited and not passed. A count of 0 or less
                        // leaves the list empty.
                        for (int i = 1; i <= planaudit; i++)
                        {
                            t_au_sheet_auditflow model = new t_au_sheet_auditflow();
                            model.sheet_id = master.trans_no;
                            model.au_id = i;
                            model.sheet_no = master.sheet_no;
                            model.is_audited = "0";
                            model.is_pass = "0";
                            model.creator = master.oper_id;
                            model.create_date = master.oper_date;
                            mlist.Add(model);
                        }
                        Repository.Add(mlist);
                        Repository.Save();
                    }
                }
                // Reads the stored time_stamp back onto the caller's master, so later writes carry
                // the current row value.
                var db = (from m1 in Repository.Set<t_pf_sheet_master>()
                          where m1.sheet_no == master.sheet_no
                          select m1.time_stamp
                                ).FirstOrDefault();
                master.time_stamp = db;
                // Returns true whether or not audit rows were written; only an exception gives
                // false.
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }



       
        protected virtual bool SaveUpdate(t_pf_sheet_master master, List<t_pf_sheet_detail> details, List<t_pf_sheet_detail> addedDetails, List<t_pf_sheet_detail> deletedDetails, List<t_pf_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // SaveUpdate has no try block, so exceptions from here on reach the caller. Each step
            // below saves on its own, so earlier steps stay written if a later one fails, unless
            // the caller wraps the call in a transaction.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            //处理需要删除的明细行
            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                Repository.Remove(deletedDetails);
                Repository.Save();
            }

            //处理需要新增的明细行
            if (addedDetails != null && addedDetails.Count > 0)
            {
                Repository.Add(addedDetails);
                Repository.Save();
            }

            //处理需要更新的明细行
            if (updatedDetails != null && updatedDetails.Count > 0)
            {

                var detailUpdateProperties = GetDetailUpdateProperties();
                // Only the detail columns listed in GetDetailUpdateProperties are written; other
                // columns of those rows are left as stored.
                Repository.UpdateProperties(updatedDetails, detailUpdateProperties);
                Repository.Save();
            }

           
            //处理单据主表
            var masterUpdateProperties = GetMasterUpdateProperties();
            // The master is written last, limited to its editable columns; the approval columns
            // are not touched here.
            Repository.UpdateProperties(master, masterUpdateProperties);
            Repository.Save();
            return true;
        }

        /// <summary>
        /// Columns a user may change on an existing sheet, as used by SaveUpdate.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pf_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var result = new List<System.Linq.Expressions.Expression<Func<t_pf_sheet_master, object>>>();
            result.Add(e => e.memo);
            result.Add(e => e.supcust_no);
            result.Add(e => e.branch_list);
            result.Add(e => e.start_date);
            result.Add(e => e.end_date);
            result.Add(e => e.dm_flag);
            return result;
        }


        protected List<System.Linq.Expressions.Expression<Func<t_pf_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var result = new List<System.Linq.Expressions.Expression<Func<t_pf_sheet_detail, object>>>(){
                    e => e.item_no,
                    e => e.old_price,
                    e => e.new_price,
                    e => e.spec_saleprice
            };


            return result;
        }




        public override PFMasterDTO ApproveSheet(PFMasterDTO mstDTO, List<PFDetailDTO> detDTOs,
                                             string operId, string operName,
                                             string branchNo, string branchName, ref string err,
                                             FocusHelper focus = null)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                var master = CreateApproveMaster(mstDTO, operId, branchNo);
                // Each detail DTO is mapped to an entity before validation, so the validator and
                // the hooks see entities rather than DTOs.
                var details = detDTOs.Select(d => d.ConvertTo<PFDetailDTO, t_pf_sheet_detail>()).ToList();
                var validator = new PFValidator();
                // Validation runs before any transaction opens; on failure the validator fills err
                // and null is returned.
                if (!validator.ValidateBeforeApprove(master, details, ref err, focus))
                    return null;

                using (var dbcontextTransaction = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // Returning null here leaves the using block without Commit, and disposing
                        // an uncommitted transaction rolls it back.
                        if (!BeforeApprove(master, details, operId, branchNo, ref err))
                            return null;

                        var updateProperties = GetMasterApproveProperties();
                        Repository.UpdateProperties(master, updateProperties);
                        Repository.Save();

                        if (!AfterApprove(master, details, operId, branchNo, ref err))
                            return null;
                        
                        // Commits only after both hooks and the approval update succeed, so a
                        // failing AfterApprove undoes the approval columns too.
                        dbcontextTransaction.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException ex)//[ConcurrencyCheck]
                    {
                        dbcontextTransaction.Rollback();
                        // Sent when the row changed after the sheet was loaded, that is, the
                        // concurrency check failed during Save.
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        dbcontextTransaction.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }

                //Apply the new timestamp & SheetStatus
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                // mstDTO is returned after DealApproveReturnMasterDTO has updated it, so the
                // caller gets the new approval state.
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException ex)//[ConcurrencyCheck]
            {
                // These outer handlers catch failures outside the transaction block, such as in
                // CreateApproveMaster, the DTO conversion, validation or
                // DealApproveReturnMasterDTO.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// The only master columns written on approval: the flag, the approver and the work date.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pf_sheet_master, object>>> GetMasterApproveProperties()
        {
            var result = new List<System.Linq.Expressions.Expression<Func<t_pf_sheet_master, object>>>();
            result.Add(e => e.approve_flag);
            result.Add(e => e.confirm_man);
            result.Add(e => e.work_date);
            return result;
        }

    }
}
