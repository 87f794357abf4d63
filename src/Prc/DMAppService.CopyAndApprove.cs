/*
 * Copies and approves DM sheets, working on sheet master and detail records through Repository.
 * CopySheet reads an existing sheet's master and its detail lines joined with item data into DTOs,
 * so they can seed a new sheet. ApproveSheet turns the DTOs into entities and validates them. It
 * then saves the master's approval fields inside a database transaction, bracketed by the
 * overridable BeforeApprove and AfterApprove hooks. It reports failure by returning null and
 * setting err.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using OptimisticConcurrencyException = System.Data.Entity.Core.OptimisticConcurrencyException;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Prc;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Prc;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Prc.Implement;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class DMAppService
    {
        /// <summary>
        /// Returns true only when the master is found; retDetail is replaced only in that case.
        /// </summary>
        public bool CopySheet(string sheetno, ref DMMasterDTO retMaster, ref List<DMDetailDTO> retDetail)
        {
            try
            {
                if (string.IsNullOrEmpty(sheetno))
                    return false;
                retMaster = GetMaster(sheetno);
                if (retMaster != null)
                {
                    // The inner join drops any detail line whose item_no has no row in
                    // t_bd_item_info. Only this match trims sheetno; the GetMaster call above gets
                    // it untrimmed.
                    var details = from p in Repository.t_dm_sheet_detail
                                  join i in Repository.t_bd_item_info on p.item_no equals i.item_no
                                  where p.sheet_no == sheetno.Trim()
                                  select new DMDetailDTO
                                  {
                                      sheet_no = p.sheet_no,
                                      item_no = p.item_no,
                                      item_subno = i.item_subno,
                                      item_name = i.item_name,
                                      unit_no = i.unit_no,
                                      item_size = i.item_size,
                                      spec = i.purchase_spec ?? 0,
                                      old_price = p.old_saleprice,
                                      spec_saleprice = p.spec_saleprice,
                                      limit_qty = p.limit_qty,
                                      rate_flag = p.rate_flag == "1"?"启用":"不启用",
                                      sup_rate=p.sup_rate,
                                      pre_saleqty = p.pre_saleqty
                                  };
                    retDetail = details.ToList();
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Any query failure yields false, though retMaster may already hold the master.
                return false;
            }
        }

        /// <summary>
        /// Runs inside the open transaction before anything is saved. Returning false (with err
        /// set) ends the approval with null and nothing committed.
        /// </summary>
        protected virtual bool BeforeApprove(t_dm_sheet_master master, List<t_dm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        public override DMMasterDTO ApproveSheet(DMMasterDTO mstDTO, List<DMDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            try
            {
                var master = CreateApproveMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(CreateApproveDetail).ToList();
                var validator = new DMValidator();
                // Validation runs before any transaction is opened, so a rejected sheet touches no
                // data.
                if (!validator.ValidateBeforeApprove(master, details, ref err, focus))
                    return null;

                var dbTransaction = Repository.Database.BeginTransaction();
                try
                {
                    // An early return here, or after AfterApprove below, reaches the finally
                    // without Commit, so disposing the transaction discards its work.
                    if (!BeforeApprove(master, details, operId,branchNo, ref err))
                        return null;

                    var msProps = GetMasterApproveProperties();
                    // Only the properties listed by GetMasterApproveProperties are written to the
                    // master.
                    Repository.UpdateProperties(master, msProps);
                    Repository.Save();

                    if (!AfterApprove(master, details, operId,branchNo, ref err))
                        return null;
                    dbTransaction.Commit();
                }
                catch (OptimisticConcurrencyException)
                {
                    // Raised when the stored row was changed after it was read. The caller gets
                    // null and a message asking the user to reopen the sheet.
                    dbTransaction.Rollback();
                    err = "此单据已被其它用户修改，请重新打开！";
                    return null;
                }
                catch (Exception ex)
                {
                    dbTransaction.Rollback();
                    err = ex.Message;
                    return null;
                }
                finally
                {
                    if (dbTransaction != null)
                        dbTransaction.Dispose();
                }
                // The caller's DTO is updated only after a successful commit; on every failure
                // path it is left unchanged.
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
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
        /// Approval writes exactly the approval flag, the confirming operator and the confirm date.
        /// </summary>
        protected override List<Expression<Func<t_dm_sheet_master, object>>> GetMasterApproveProperties()
        {
            var properties = new List<Expression<Func<t_dm_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.confirm_date);
            return properties;
        }

        /// <summary>
        /// Runs after the master is saved but before commit, so work done here commits or rolls
        /// back together with the approval.
        /// </summary>
        protected virtual bool AfterApprove(t_dm_sheet_master master, List<t_dm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>
        /// Empty hook for derived classes; nothing in this class calls it.
        /// </summary>
        protected virtual void BeforeStop(t_dm_sheet_master master, List<t_dm_sheet_detail> details, string operId, string branchNo)
        {

        }
    }
}
