/*
 * Supplies the VF-sheet hooks that a generic master/detail sheet service calls when a sheet is
 * created, updated or approved. The Create methods each build a new master or detail entity from a
 * DTO. The Before*Save hooks set the master's sheet_amt to the sum of the detail fee_amount
 * values. The Deal*Return* methods copy the saved master's values onto the DTO sent back to the
 * caller. The Get*Properties lists name the columns involved in approval and detail updates. The
 * sheet number service is created in the constructor and used only when a new master is built.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VFAppSerivce : BaseSheetAppService<VFMasterDTO, VFDetailDTO, VFOrderDTO, t_vf_sheet_master, t_vf_sheet_detail>
    {
        /// <summary>
        /// Issues sheet numbers; CreateNewMaster asks it for one with the "VF" prefix and the
        /// caller's branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Gives the base class its validator and creates the sheet number service that
        /// CreateNewMaster depends on.
        /// </summary>
        public VFAppSerivce() : base(new VFValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Overrides the base flag with a constant true for every VF sheet.
        /// </summary>
        public override bool SheetPrtHideDetail
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns an empty DTO without reading any field of master, so nothing from the entity
        /// reaches the caller through this hook.
        /// </summary>
        protected override VFMasterDTO GetMasterDTO(t_vf_sheet_master master)
        {
            return new VFMasterDTO();
        }

        /// <summary>
        /// Lists only the approval flag and the confirmer's id and date, the fields
        /// CreateApproveMaster fills for the approve step.
        /// </summary>
        protected override List<Expression<Func<t_vf_sheet_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_vf_sheet_master, object>>>(){
                   e=>e.approve_flag,
                   e=>e.confirm_id,
                   e=>e.confirm_date
               };
        }

        /// <summary>
        /// Always returns exactly one row with charge_no "合计". With details, that row carries the
        /// fee_amount sum, with null counted as zero: 10, null and 5.5 give 15.5. With a null or
        /// empty list, its amount is left unset.
        /// </summary>
        public override List<VFDetailDTO> GetFooterDTO(List<VFDetailDTO> details)
        {
            var list = new List<VFDetailDTO>();
            if (details != null && details.Count > 0)
            {
                var sheetAmount = 0M;
                foreach (var item in details)
                {
                    sheetAmount += item.fee_amount ?? 0;
                }
                var footer = new VFDetailDTO();
                footer.charge_no = "合计";
                footer.fee_amount = sheetAmount;
                list.Add(footer);
            }
            // Reached only for null or empty input, so the total row still appears but has no
            // fee_amount.
            if (list.Count == 0)
            {
                var footer = new VFDetailDTO();
                footer.charge_no = "合计";
                list.Add(footer);
            }
            return list;
        }

        protected override void BeforeNewSave(t_vf_sheet_master master, List<t_vf_sheet_detail> details, string operId, string branchNo)
        {
            // The base preparation runs first, then sheet_amt is overwritten with the detail
            // total; a null fee_amount adds 0, so amounts 20 and null give 20.
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? sheet_amt=0;
            foreach (var detail in details)
            {
                sheet_amt += (detail.fee_amount??0);
            }
            master.sheet_amt = sheet_amt;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it returns a NotApproved master whose number
        /// comes from the sheet number service rather than the DTO, with trans_no fixed to "VF".
        /// sheet_amt is not set here; BeforeNewSave sets it from the details.
        /// </summary>
        protected override t_vf_sheet_master CreateNewMaster(VFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var mst = new t_vf_sheet_master();
            mst.branch_no = dto.branch_no;
            mst.memo = dto.memo;
            mst.card_id = dto.card_id;
            mst.pay_way = dto.pay_way;
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.oper_date = dto.oper_date;
            mst.oper_id = dto.oper_id;
            mst.pay_date = dto.pay_date;
            mst.time_stamp = dto.time_stamp;
            // The number is requested for branchNo, the caller's branch, which can differ from the
            // dto.branch_no stored above.
            mst.sheet_no = _sheetNoSrv.GetSheetNo("VF", branchNo);
            mst.trans_no = "VF";
            mst.oper_id = dto.oper_id;
            mst.order_man = dto.order_man;
            return mst;
        }

        /// <summary>
        /// Copies the stored number, stamp, total, print count, card and pay way back to the DTO;
        /// the operator id and name come from the caller's arguments, not from the master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(VFMasterDTO mstDTO, t_vf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.card_id = master.card_id;
            mstDTO.pay_way = master.pay_way;
        }

        /// <summary>
        /// Returns the same fields as the new-sheet hook except card_id and pay_way, which keep
        /// whatever the DTO already held.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(VFMasterDTO mstDTO, t_vf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Keeps the DTO's sheet_no, records the caller's branchNo in branch_flag, and resets
        /// approve_flag to NotApproved on every update.
        /// </summary>
        protected override t_vf_sheet_master CreateUpdateMaster(VFMasterDTO dto, string operId, string branchNo)
        {
            var mst = new t_vf_sheet_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no;
            mst.branch_flag = branchNo;
            mst.memo = dto.memo;
            mst.card_id = dto.card_id;
            mst.pay_date = dto.pay_date;
            mst.pay_way = dto.pay_way;
            mst.oper_date = dto.oper_date;
            mst.oper_id = dto.oper_id;
            mst.time_stamp = dto.time_stamp;
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.order_man = dto.order_man;
            return mst;
        }

        /// <summary>
        /// Ties the row to the sheetNo argument rather than to any sheet_no on the DTO, so details
        /// follow the master's number.
        /// </summary>
        protected override t_vf_sheet_detail CreateDetail(string sheetNo, VFDetailDTO dto)
        {
            var detail = new t_vf_sheet_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                fee_amount = dto.fee_amount,
                charge_no = dto.charge_no,
                memo = dto.memo
            };
            return detail;
        }

        /// <summary>
        /// Only fee_amount and memo are named for existing detail rows; charge_no and the row keys
        /// are not in the list.
        /// </summary>
        protected override List<Expression<Func<t_vf_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_vf_sheet_detail, object>>>(){
                e=>e.fee_amount,
                e=>e.memo
            };
        }

        protected override void BeforeUpdateSave(t_vf_sheet_master master, List<t_vf_sheet_detail> details, List<t_vf_sheet_detail> addedDetails, List<t_vf_sheet_detail> deletedDetails, List<t_vf_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // After the base step, the total covers every row in details; the added, deleted and
            // updated lists are passed only to the base.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? sheet_amt = 0;
            foreach (var detail in details)
            {
                sheet_amt += (detail.fee_amount ?? 0);
            }
            master.sheet_amt = sheet_amt;
        }

        /// <summary>
        /// Returns null for a null DTO. The approver is the calling operId, and confirm_date and
        /// oper_date both take the server's current local time.
        /// </summary>
        protected override t_vf_sheet_master CreateApproveMaster(VFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var mst = new t_vf_sheet_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no;
            mst.branch_flag = dto.branch_flag;
            mst.card_id = dto.card_id;
            mst.time_stamp = dto.time_stamp;
            mst.confirm_id = operId;
            mst.confirm_date = DateTime.Now;
            mst.oper_date = DateTime.Now;
            mst.approve_flag = ApproveFlag.Approved;
            mst.order_man = dto.order_man;
            mst.pay_way = dto.pay_way;
            return mst;
        }

        /// <summary>
        /// work_date reports the oper_date stamped at approval; the confirmer's id and name come
        /// from the caller's arguments.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(VFMasterDTO mstDTO, t_vf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.oper_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.isApproved = true;
        }
    }
}
