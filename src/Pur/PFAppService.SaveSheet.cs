/*
 * Saves a price-change sheet, a master with its detail rows, and builds the detail DTOs shown for
 * it. SaveSheet takes the insert path when the master has no sheet_no and the update path
 * otherwise. Each path builds entities, validates them, and runs its save hooks inside one
 * database transaction. It hands back the caller's master DTO on success, or null with err set on
 * failure. GetDetailDTO joins detail rows with item info to fill the display fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Pur.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PFAppService


    {

        /// <summary>
        /// This is an inner join on item_no, so a detail row whose item has no t_bd_item_info
        /// record is left out. Both price and old_price take the row's old_price, while
        /// old_saleprice comes from the item's current sale_price.
        /// </summary>
        protected override List<PFDetailDTO> GetDetailDTO(IQueryable<t_pf_sheet_detail> details, bool isSub = true)
        {
            var resultQ = details.Join(
                this.Repository.t_bd_item_info,
                p => p.item_no,
                i => i.item_no,
                (p, i) => new PFDetailDTO 
                { 
                    sheet_no = p.sheet_no, 
                    flow_id = p.flow_id, 
                    row_id = p.row_id,
                    item_no = p.item_no, 
                    item_name = i.item_name, 
                    item_size = i.item_size, 
                    item_subno = i.item_subno, 
                    item_rem = i.item_rem,
                    item_supcust = i.item_supcust,
                    price = p.old_price,
                    old_price = p.old_price,
                    new_price=p.new_price,
                    old_saleprice = i.sale_price,
                    spec_saleprice = p.spec_saleprice,
                    combine_sta=i.combine_sta
                });

            // The query runs first, then the rows are sorted by row_id in memory.
            return resultQ.ToList().OrderBy(p => p.row_id).ToList();
        }

        /// <summary>
        /// Returns mstDTO, filled by the Deal*ReturnMasterDTO helpers, on success. On any
        /// validation, save or hook failure it returns null and leaves the reason in err.
        /// </summary>
        public override PFMasterDTO SaveSheet(PFMasterDTO mstDTO, List<PFDetailDTO> detDTOs, List<PFDetailDTO> addedDetDTOs, List<PFDetailDTO> deletedDetDTOs, List<PFDetailDTO> updatedDetDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // The master, the detail list, operId and branchNo are required. The added, deleted
            // and updated lists may be null.
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (String.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (String.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                var validator = new PFValidator();
                if (String.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    // The master is created before the details because every new detail takes
                    // master.sheet_no.
                    var master = CreateNewMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(p => CreateDetail(master.sheet_no, p)).ToList();

                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            // BeforeNewSave runs before validation, so validation sees what that
                            // hook changed. Every early return of null leaves the transaction
                            // uncommitted when it is disposed.
                            BeforeNewSave(master, details, operId, branchNo);
                            if (!validator.ValidateBeforeNewSave(master, details, ref err, focus))
                                return null;

                            if (!SaveNew(master, details, operId, branchNo, ref err))
                                return null;

                            if (!AfterNewSave(master, details, operId, branchNo, ref err))
                                return null;

                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            // The rollback comes before the rethrow, and the exception then
                            // reaches the outer handlers.
                            throw ex;
                        }
                    }
                    // This runs only after Commit, so the DTO reflects data that was saved.
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else
                {
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    // Update details are mapped straight from their DTOs with no sheet_no
                    // assignment, unlike new details, which are built through CreateDetail.
                    var details = detDTOs.Select(p => p.Map<t_pf_sheet_detail>()).ToList();
                    // A null change list stays null rather than becoming empty, and the validator
                    // and hooks receive it that way.
                    var addedDetails = addedDetDTOs == null ? null : addedDetDTOs.Select(p => p.Map<t_pf_sheet_detail>()).ToList();
                    var deletedDetails = deletedDetDTOs == null ? null : deletedDetDTOs.Select(p => p.Map<t_pf_sheet_detail>()).ToList();
                    var updatedDetails = updatedDetDTOs == null ? null : updatedDetDTOs.Select(p => p.Map<t_pf_sheet_detail>()).ToList();

                    // Unlike the insert path, validation runs before the transaction opens.
                    if (!validator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus))
                        return null;

                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                                return null;

                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                                return null;

                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            throw ex;
                        }
                    }
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // A concurrency conflict gets a fixed message instead of the exception text.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                // Any other exception, including one rethrown after a rollback, becomes an error
                // message and a null result.
                err = ex.Message;
                return null;
            }
        }


    }
}
