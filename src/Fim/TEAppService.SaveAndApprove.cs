/*
 * Implements the save, delete and approve steps for "TE" sheets, which are stored as a
 * t_fm_recpay_master row with t_fm_recpay_detail rows. DTOs are mapped to entities on the way in
 * and back to DTOs on the way out. Before a new or updated sheet is saved, the master's sheet_amt
 * is set to the sum of the details' num2 values. An update deletes every stored detail line and
 * inserts the current ones. After approval, raw SQL updates the record sheet-flow rows and then
 * the record sheet rows, keyed by each detail's other2 value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class TEAppService
    {
        /// <summary>
        /// Builds the grid footer, which is always a single row labelled with the total text. It
        /// sums six amount columns over every detail; for example, should_amt values of 10 and 5
        /// give 15. A null or empty list yields the label alone, with default amounts.
        /// </summary>
        public override List<TEDetailDTO> GetFooterDTO(List<TEDetailDTO> details)
        {
            List<TEDetailDTO> ret = new List<TEDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal totShouldAmt = 0;
                decimal totAlreadyAmt=0;
                decimal totNotAmt=0;
                decimal totSheetAmt=0;
                decimal totOtherAmt=0;
                decimal totExtract_amt = 0;

                foreach (var detail in details)
                {
                    totShouldAmt += detail.should_amt;
                    totAlreadyAmt += detail.already_amt;
                    totNotAmt += detail.not_amt;
                    totSheetAmt += detail.sheet_amt;
                    totOtherAmt += detail.other_amt;
                    totExtract_amt += detail.extract_amt;
                }
                TEDetailDTO detailFooter = new TEDetailDTO();
                detailFooter.record_no = "合计";
                detailFooter.should_amt = totShouldAmt;
                detailFooter.already_amt = totAlreadyAmt;
                detailFooter.not_amt = totNotAmt;
                detailFooter.sheet_amt = totSheetAmt;
                detailFooter.other_amt = totOtherAmt;
                detailFooter.extract_amt = totExtract_amt;

                ret.Add(detailFooter);
            }
            // ret is empty here only when details was null or empty.
            if (ret.Count == 0)
            {
                TEDetailDTO detailFooter = new TEDetailDTO();
                detailFooter.record_no = "合计";
                ret.Add(detailFooter);
            }
            return ret;
        }
        /// <summary>
        /// Names the master columns written on approval. These match the fields that
        /// CreateApproveMaster fills: approve_flag, confirm_man and work_date.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_fm_recpay_master, object>>>
                       {
                           e => e.approve_flag,
                           e => e.confirm_man,
                           e => e.work_date
                       };
        }
        /// <summary>
        /// Runs the base approval hook, then the sheet-flow update, then the record-sheet update,
        /// and stops at the first one that returns false. The two local steps leave err untouched,
        /// so a failure in them comes back with no message.
        /// </summary>
        protected override bool AfterApprove(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo, ref string err)
        {
            if (!base.AfterApprove(master, details, operId, branchNo, ref err))
                return false;

            if (!UpdateSheetFlow(master, details))
            {
                return false;
            }

            if (!UpdateRecordSheet(details))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// For each detail, marks the sheet-flow rows of its record (detail.other2) as complete
        /// when they have code_type '2' and code_no equal to the master's supcust_no, and stamps
        /// the approving sheet number on them. Any exception is caught and turned into false.
        /// </summary>
        private bool UpdateSheetFlow(t_fm_recpay_master master, List<t_fm_recpay_detail> details)
        {
            try
            {
                // The SQL text is built once and reused for every detail; only the parameter
                // values change.
                StringBuilder sb = new StringBuilder();
                sb.Append("update t_rm_record_sheetflow ");
                sb.Append("set com_flag = '1',sheet_no = @sheet_no ");
                sb.Append("where record_no = @record_no and code_type = '2' and code_no = @code_no ");

                foreach (var detail in details)
                {
                    // A new parameter array is created for each detail because a SqlParameter
                    // cannot belong to more than one command at a time.
                    SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@sheet_no",master.sheet_no),
                    new SqlParameter("@record_no",detail.other2),
                    new SqlParameter("@code_no",master.supcust_no)};
                    this.Repository.Database.ExecuteSqlCommand(sb.ToString(), parameters);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
			}
        }

        /// <summary>
        /// Sets each referenced record sheet's status from its sheet-flow rows. It runs after
        /// UpdateSheetFlow, but it counts code_type '1' rows, not the code_type '2' rows that step
        /// changes.
        /// </summary>
        private bool UpdateRecordSheet(List<t_fm_recpay_detail> details)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("update t_rm_record_sheet ");
                // Status is '3' when the record has no code_type '1' row with com_flag '1', and
                // '2' otherwise. For example, zero matching rows gives '3' and two matching rows
                // give '2'.
                sb.Append("set status=(case (select count(1) from t_rm_record_sheetflow where record_no=@record_no and code_type='1' and com_flag='1') when 0 then '3' else '2' end) ");
                sb.Append("where record_no = @record_no ");

                foreach (var detail in details)
                {
                    SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@record_no",detail.other2)};
                    this.Repository.Database.ExecuteSqlCommand(sb.ToString(), parameters);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// BeforeUpdateSave runs first, so coin_no and sheet_amt are already set before any row is
        /// written. The added, deleted and updated lists only reach that hook, and the three Save
        /// calls are made separately. The method always returns true and never sets err.
        /// </summary>
        protected override bool SaveUpdate(t_fm_recpay_master master, List<t_fm_recpay_detail> details,
            List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails,
            List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            string sheetNo = master.sheet_no;

            // Every stored line of the sheet is removed, and all current details are inserted
            // afterwards, so the saved lines end up exactly equal to details. Stored sheet_no
            // is trimmed before comparing.
            var deleteds = (from x in Repository.t_fm_recpay_detail
                            where x.sheet_no.Trim() == sheetNo
                            select x).ToList();
            // ToList never returns null, so in practice this only skips the Remove and Save when
            // the sheet has no stored lines.
            if (deleteds != null && deleteds.Count > 0)
            {
                Repository.Remove(deleteds);
                Repository.Save();
            }
            if (details != null && details.Count > 0)
            {
                Repository.Add(details);
                Repository.Save();
            }
            // Only the columns in GetMasterUpdateProperties are written. Fields that
            // CreateUpdateMaster sets but that are not in the list, such as supcust_no and other3,
            // are not stored by this call.
            var properties = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, properties);
            Repository.Save();

            return true;
        }

        /// <summary>
        /// Trims the sheet number and looks up the master by exact match; if none is found, it sets
        /// err to a message naming the sheet and returns false. The master and its details are
        /// removed in one SaveChanges call, and the method reports success when at least one row
        /// was affected.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            //删除数据库记录
            var master = Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            Repository.t_fm_recpay_master.Remove(master);
            // ToList runs before Where, so every detail row is loaded and then filtered in memory
            // by exact equality with the trimmed number.
            var details = Repository.t_fm_recpay_detail.ToList().Where(x => x.sheet_no == sheetNo);
            Repository.t_fm_recpay_detail.RemoveRange(details);
            return Repository.SaveChanges() > 0;
        }
        /// <summary>
        /// Copies the master's pay_way into each detail's coin_no and totals num2, counting null as
        /// 0. For example, num2 values of 100, null and 50 give a sheet_amt of 150.
        /// </summary>
        protected override void BeforeNewSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);

            // 应收应付DETAIL的金额(与MASTER的相同)
            decimal tot_sheet_amt = 0;
            foreach (t_fm_recpay_detail detail in details)
            {
                detail.coin_no = master.pay_way;
                tot_sheet_amt += detail.num2 ?? 0;
            }
            // 单据金额归集(The 2 lines are IMPORTANT)
            master.sheet_amt = tot_sheet_amt;
        }
        /// <summary>
        /// Returns null for a null DTO. Otherwise it asks _sheetNoSrv for a new "TE" sheet number
        /// for the branch and starts the sheet unapproved with com_flag "0". agency_no is stored in
        /// supcust_no and reception_no in other3.
        /// </summary>
        protected override t_fm_recpay_master CreateNewMaster(TEMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_fm_recpay_master master = new t_fm_recpay_master();
            master.memo = dto.memo;
            master.supcust_no = dto.agency_no;

            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            master.sheet_no = _sheetNoSrv.GetSheetNo("TE", branchNo);
            master.trans_no = "TE";
            master.branch_flag = branchNo;
            master.create_date = dto.oper_date;
            master.other3 = dto.reception_no;
            master.create_operid = dto.oper_id;
            master.pay_way = dto.pay_way;

            return master;
        }
        /// <summary>
        /// Reverses the CreateNewMaster mapping so the client receives the generated sheet number,
        /// the computed sheet_amt and the stored agency and reception values.
        /// </summary>
        protected override void DealNewReturnMasterDTO(TEMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.agency_no = master.supcust_no;
            mstDTO.reception_no = master.other3;
        }
        /// <summary>
        /// Copies fewer fields than the new-sheet version: pay_way, agency_no and reception_no are
        /// not refreshed from the master.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TEMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// Builds a detached master that carries the key and the editable fields, and sets
        /// approve_flag back to NotApproved.
        /// </summary>
        protected override t_fm_recpay_master CreateUpdateMaster(TEMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_master master = new t_fm_recpay_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.agency_no;
            master.pay_way = dto.pay_way;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.other3 = dto.reception_no;

            return master;
        }
        /// <summary>
        /// Maps one DTO line to a stored line. record_no goes to other2, which the approval SQL
        /// uses as the record key; extract_amt goes to num1; already_amt goes to num2, which is
        /// summed into the master's sheet_amt. sheet_amt fills both sheet_amt and sheet_amt_native.
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, TEDetailDTO dto)
        {
            t_fm_recpay_detail detail = new t_fm_recpay_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = "",
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt,
                other1 = dto.memo,
                other2 = dto.record_no,
                other3 = dto.reception_no,
                chr_selected = dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.extract_amt,
                num2 = dto.already_amt
            };

            return detail;
        }
        /// <summary>
        /// Names the detail columns eligible for a property-level update: the two sheet amounts,
        /// other_amt and the memo held in other1.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_detail, object>>>
                       {
                           e => e.sheet_amt,
                           e => e.sheet_amt_native,
                           e => e.other_amt,
                           e => e.other1
                       };
        }

        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_master, object>>>
                       {
                           e => e.branch_flag,
                           e => e.memo,
                           e => e.other1,
                           e => e.sheet_amt,
                           e => e.pay_way,
                           e => e.oper_id,
                           e => e.oper_date
                       };
        }

        /// <summary>
        /// Does the same work as BeforeNewSave, but the running total is nullable.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details,
            List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails,
            List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // 应收应付DETAIL的金额(与MASTER的相同)
            decimal? tot_sheet_amt = 0;
            foreach (t_fm_recpay_detail detail in details)
            {
                detail.coin_no = master.pay_way;
                tot_sheet_amt += detail.num2;//(num2:本次核销金额)
            }
            // 单据金额归集(The 2 lines are IMPORTANT)
            master.sheet_amt = tot_sheet_amt;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it records the approving operator and the current
        /// local time and marks the master Approved; it copies the amount from the DTO rather than
        /// recomputing it.
        /// </summary>
        protected override t_fm_recpay_master CreateApproveMaster(TEMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_fm_recpay_master master = new t_fm_recpay_master();
            master.sheet_no = dto.sheet_no;
            master.sheet_amt = dto.sheet_amt;
            master.branch_flag = branchNo;
            master.pay_way = dto.pay_way;
            master.supcust_no = dto.agency_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.other3 = dto.reception_no;

            return master;
        }
        /// <summary>
        /// Fills the approval fields for the client and sets isApproved to true without checking
        /// the master's approve_flag.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(TEMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
