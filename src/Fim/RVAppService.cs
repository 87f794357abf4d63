/*
 * Supplies the RV-sheet hooks for BaseSheetAppService over t_fm_recpay_master and
 * t_fm_recpay_detail, turning DTOs into entities and entities back into DTOs. On create and
 * update, the detail lines are copied into entities. BeforeNewSave or BeforeUpdateSave then totals
 * their sheet_amt into the master and stamps each line's coin_no with the master's pay_way. The
 * Deal*ReturnMasterDTO methods copy stored values such as the sheet number, total and time stamp
 * back into the reply. On approval, the master is flagged and the linked
 * t_wm_sheet_detail_extension rows are marked paid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using common = EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RVAppService : BaseSheetAppService<RVMasterDTO, RVDetailDTO, RVOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {
        /// <summary>
        /// Made in the constructor and used only by CreateNewMaster, which draws a new "RV" sheet
        /// number for the given branch from it.
        /// </summary>
        ISheetNoService _sheetNoSrv;

        public RVAppService()
            : base(new RVValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Raises the stored print counter by one and saves at once; a null counter counts as 0, so
        /// the first print stores 1.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            t_fm_recpay_master master = this.Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            master.print_num = master.print_num.GetValueOrDefault() + 1;
            Repository.SaveChanges();
        }

        #region ISheetAppService<RVMasterDTO,RVDetailDTO> 成员

        protected override RVMasterDTO GetMasterDTO(t_fm_recpay_master master)
        {
            return new RVMasterDTO();
        }


        /// <summary>
        /// The Select runs as a query over the IQueryable before ToList. not_amt is sheet_amt minus
        /// sheet_amt_native minus other_amt, so 100 - 60 - 10 gives 30, and if any term is null the
        /// whole result is null and becomes 0. memo is read from other1, and the ck_ fields hold a
        /// second copy of chr_selected and sheet_amt.
        /// </summary>
        protected override List<RVDetailDTO> GetDetailDTO(IQueryable<t_fm_recpay_detail> details)
        {
            return details.Select(p => new RVDetailDTO
            {
                flow_id = p.flow_id,
                row_id = p.row_id,
                voucher_no = p.voucher_no,
                sheet_amt_native = p.sheet_amt_native,
                sheet_no = p.sheet_no,
                chr_selected = p.chr_selected,
                other_amt = p.other_amt ?? 0,
                other2 = p.other2,
                other3 = p.other3,
                num1 = p.num1 ?? 0,
                num2 = p.num2 ?? 0,
                branch_no = p.branch_no,
                not_amt = (p.sheet_amt - p.sheet_amt_native - p.other_amt) ?? 0,
                discount = p.discount ?? 0,
                sheet_amt = p.sheet_amt ?? 0,
                memo = p.other1,
                #region 重新支付
                ck_chr_selected = p.chr_selected,
                ck_sheet_amt = p.sheet_amt ?? 0
            #endregion
            }).ToList();
        }

        /// <summary>
        /// Always returns exactly one "合计" row. For a non-empty list it holds the sums of not_amt,
        /// sheet_amt, other_amt and sheet_amt_native, with a null native amount counting as 0. For
        /// a null or empty list only the label is set.
        /// </summary>
        public override List<RVDetailDTO> GetFooterDTO(List<RVDetailDTO> details)
        {
            List<RVDetailDTO> footer = new List<RVDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal discount = 0, extra_discount=0, not_amt = 0, sheet_amt = 0, other_amt=0, sheet_amt_native=0;
                foreach (RVDetailDTO detail in details)
                {
                    not_amt += detail.not_amt;
                    sheet_amt += detail.sheet_amt;
                    other_amt += detail.other_amt;
                    sheet_amt_native += detail.sheet_amt_native ?? 0;
                }

                footer.Add(new RVDetailDTO
                {
                    voucher_no = "合计",
                    not_amt = not_amt,
                    sheet_amt = sheet_amt,
                    other_amt = other_amt,
                    sheet_amt_native = sheet_amt_native
                });
            }

            if (footer.Count == 0)
                footer.Add(new RVDetailDTO { voucher_no = "合计" });

            return footer;
        }
        #endregion

        #region 钩子函数
        /// <summary>
        /// Master columns written on approval; CreateApproveMaster sets all three (approve_flag,
        /// confirm_man, work_date).
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_fm_recpay_master, object>>>()
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e=>e.work_date
            };
        }

        /// <summary>
        /// Trims the sheet number and fails with a message in err when no master matches. It then
        /// removes the master and every detail whose trimmed sheet_no equals it, and returns true
        /// only if SaveChanges wrote at least one row.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            var master = this.Repository.t_fm_recpay_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            this.Repository.t_fm_recpay_master.Remove(master);
            // ToList loads the detail rows first, so the Trim comparison runs in memory rather
            // than in the database query.
            var detailList = this.Repository.t_fm_recpay_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            this.Repository.t_fm_recpay_detail.RemoveRange(detailList);

            return Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// After the base step, each line takes the master's pay_way as coin_no, and the master
        /// total becomes the sum of line amounts with null as 0, so lines of 50, null and 25 give
        /// 75.
        /// </summary>
        protected override void BeforeNewSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? sumSheetAmt = 0m;
            foreach (var detail in details)
            {
                detail.coin_no = master.pay_way;
                sumSheetAmt += detail.sheet_amt.GetValueOrDefault(0);
            }
            master.sheet_amt = sumSheetAmt;

        }
        /// <summary>
        /// A null DTO yields null. A new master starts not approved with a freshly generated sheet
        /// number. create_date and create_operid repeat the DTO's oper_date and oper_id, and the
        /// DTO's branch_no goes into other2, while branch_flag takes the branchNo argument.
        /// </summary>
        protected override t_fm_recpay_master CreateNewMaster(RVMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_fm_recpay_master master = new t_fm_recpay_master();

            master.memo = dto.memo;
            master.supcust_no = dto.VipId;
            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            master.sheet_no = _sheetNoSrv.GetSheetNo("RV", branchNo);
            master.trans_no = "RV";
            master.branch_flag = branchNo;
            master.create_date = dto.oper_date;
            master.other2 = dto.branch_no;
            master.create_operid = dto.oper_id;
            master.pay_way = dto.pay_way;
            return master;
        }

        /// <summary>
        /// Copies the generated sheet number, computed total, print count, pay_way and supcust_no
        /// back to the reply; the operator fields come from the arguments, not from the stored
        /// master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(RVMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.VipId= master.supcust_no ;
        }
        /// <summary>
        /// Same as the new-sheet reply except that pay_way and VipId are left as the request sent
        /// them.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(RVMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Builds a fresh entity keyed by the DTO's sheet_no instead of drawing a new number.
        /// </summary>
        protected override t_fm_recpay_master CreateUpdateMaster(RVMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_master master = new t_fm_recpay_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.VipId;
            master.pay_way = dto.pay_way;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.other2 = dto.branch_no;
            return master;
        }
        /// <summary>
        /// memo is stored in other1, the reverse of GetDetailDTO. not_amt and the ck_ fields are
        /// not stored, since GetDetailDTO derives them when reading.
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, RVDetailDTO dto)
        {
            return new t_fm_recpay_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt_native,
                other1 = dto.memo,
                other2 = dto.other2,
                other3 = dto.other3,
                chr_selected = dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.num1,
                num2 = dto.num2,
            };
        }
        /// <summary>
        /// The detail columns listed for update are sheet_amt, sheet_amt_native, other_amt and
        /// other1.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_detail, object>>>()
            {
                e=>e.sheet_amt,
                e=>e.sheet_amt_native,
                e=>e.other_amt,
                e=>e.other1
            };
        }
        /// <summary>
        /// supcust_no and other2 are set by CreateUpdateMaster but are not in this list.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_master, object>>>()
            {
                e=>e.branch_flag,
                e=>e.memo,
                e=>e.other1,
                e=>e.sheet_amt,
                e=>e.pay_way,//付款方式
                e=>e.oper_id,
                e=>e.oper_date
            };
        }
        protected override void BeforeUpdateSave(t_fm_recpay_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            // The total is taken over the full details list, not only over the added or updated
            // lines.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // A line with a null sheet_amt counts as 0, as on the new-sheet path.
            decimal? sumSheetAmt = 0m;
            foreach (var detail in details)
            {
                detail.coin_no = master.pay_way;
                sumSheetAmt += detail.sheet_amt ?? 0;
            }
            master.sheet_amt = sumSheetAmt;
        }

        /// <summary>
        /// Marks the sheet approved, records operId as confirm_man and stamps work_date from the
        /// local server clock.
        /// </summary>
        protected override t_fm_recpay_master CreateApproveMaster(RVMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_fm_recpay_master master = new t_fm_recpay_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = branchNo;
            master.pay_way = dto.pay_way;
            master.supcust_no = dto.VipId;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.other2 = dto.branch_no;
            return master;
        }

       /// <summary>
       /// confirm_man and its name come from the caller's arguments, not from the master.
       /// </summary>
       protected override void DealApproveReturnMasterDTO(RVMasterDTO mstDTO, t_fm_recpay_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
       /// <summary>
       /// Gathers the row_id of each detail and loads the extension rows whose flow_id is among
       /// them. It sets is_paid on each, saves, and then returns the base result. With no details
       /// the list is empty and Save still runs.
       /// </summary>
       protected override bool AfterApprove(t_fm_recpay_master master, List<t_fm_recpay_detail> details, string operId, string branchNo, ref string err)
       {
           var flowIds = details.Select(u => u.row_id);
           var list = Repository.t_wm_sheet_detail_extension.Where(u => flowIds.Contains(u.flow_id)).ToList();

           list.ForEach(u => u.is_paid = true);

           Repository.Update(list);
           Repository.Save();

           return base.AfterApprove(master, details, operId, branchNo, ref err);
       }
        #endregion
    }
}
