/*
 * Handles VF sheets within a generic master/detail sheet service. Hooks build master and detail
 * entities from DTOs for create, update and approve. They also set the master's sheet_amt to the
 * sum of detail fee_amount values before saving, and copy saved values back to the returned DTO.
 * Public methods work on the repository directly: they delete a sheet with its details, increment
 * the print counter, load details with payment names, and page the order list. The sheet number
 * service is built in the constructor and used only when a new master is created.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VFAppSerivce
        : BaseSheetAppService<VFMasterDTO, VFDetailDTO, VFOrderDTO, t_vf_sheet_master, t_vf_sheet_detail>
    {
        /// <summary>
        /// Issues sheet numbers; only CreateNewMaster calls it, with the "VF" prefix and the
        /// caller's branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Passes a VFValidator to the base class and creates the sheet number service before any
        /// hook can run.
        /// </summary>
        public VFAppSerivce()
            : base(new VFValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Finds the master by exact sheet_no and adds one to print_num, with null counted as 0:
        /// null becomes 1 and 3 becomes 4. The change is saved immediately.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            var master = this.Repository.t_vf_sheet_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            master.print_num = (master.print_num ?? 0) + 1;

            Repository.SaveChanges();
        }

        /// <summary>
        /// Returns a constant true for every VF sheet, overriding the base setting.
        /// </summary>
        public override bool SheetPrtHideDetail
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns a blank DTO; no value from master is copied into it.
        /// </summary>
        protected override VFMasterDTO GetMasterDTO(t_vf_sheet_master master)
        {
            VFMasterDTO dto = new VFMasterDTO();

            return dto;
        }

        /// <summary>
        /// Only the approval flag and the confirmer's id and date are named for the approve step;
        /// CreateApproveMaster fills all three.
        /// </summary>
        protected override List<Expression<Func<t_vf_sheet_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_vf_sheet_master, object>>>
            {
                e=>e.approve_flag,
                e=>e.confirm_id,
                e=>e.confirm_date
            };
        }

        /// <summary>
        /// Always returns exactly one "合计" row. For a non-empty list it holds the fee_amount sum,
        /// with null counted as zero: 12.5, null and 7 give 19.5.
        /// </summary>
        public override List<VFDetailDTO> GetFooterDTO(List<VFDetailDTO> details)
        {
            List<VFDetailDTO> dtos = new List<VFDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal amount = 0;

                foreach (var dto in details)
                {
                    amount += dto.fee_amount ?? 0;
                }

                VFDetailDTO dtoTatal = new VFDetailDTO();
                dtoTatal.charge_no = "合计";
                dtoTatal.fee_amount = amount;
                dtos.Add(dtoTatal);
            }

            // Reached only when details is null or empty; the total row is still returned so the
            // grid always has a footer, with fee_amount left unset.
            if (dtos.Count == 0) { VFDetailDTO dtoTatal = new VFDetailDTO(); dtoTatal.charge_no = "合计"; dtos.Add(dtoTatal); }
            return dtos;
        }

        /// <summary>
        /// Trims sheetNo, then removes its master (if found) and every detail whose trimmed
        /// sheet_no matches, all saved in one call. Returns true only when SaveChanges reports at
        /// least one affected row, so an unknown number gives false. err is never assigned here.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            var master = Repository.t_vf_sheet_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master != null) Repository.t_vf_sheet_master.Remove(master);

            // ToList brings the detail rows into memory before filtering, so Trim runs in C# and
            // stored numbers with padding still match the trimmed argument.
            var details = Repository.t_vf_sheet_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
           Repository.t_vf_sheet_detail.RemoveRange(details);

            return Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_vf_sheet_master master, List<t_vf_sheet_detail> details, string operId, string branchNo)
        {
            // Base preparation runs first; sheet_amt is then replaced with the detail total, where
            // a null fee_amount counts as 0.
            base.BeforeNewSave(master, details, operId, branchNo);

            decimal? SheetAmt = 0;
            foreach (var item in details)
            {
                SheetAmt += item.fee_amount ?? 0;
            }

            master.sheet_amt = SheetAmt;
        }

        /// <summary>
        /// Returns null for a null DTO. The new master is NotApproved, takes oper_id from the
        /// caller's operId rather than the DTO, and gets a fresh number and trans_no "VF";
        /// sheet_amt is left for BeforeNewSave.
        /// </summary>
        protected override t_vf_sheet_master CreateNewMaster(VFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_vf_sheet_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;

            master.card_id = dto.card_id;
            master.pay_way = dto.pay_way;

            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.pay_date = dto.pay_date;
            master.time_stamp = dto.time_stamp;
            // The number is issued for branchNo, the caller's branch, not for dto.branch_no.
            master.sheet_no = _sheetNoSrv.GetSheetNo("VF", branchNo);

            master.trans_no = "VF";
            master.oper_id = operId;
            master.order_man = dto.order_man;

            return master;
        }

        /// <summary>
        /// Sends back the generated sheet number and saved values such as stamp, total, print
        /// count, card and pay way; the operator id and name are taken from the arguments.
        /// </summary>
        protected override void DealNewReturnMasterDTO(VFMasterDTO mstDTO,
            t_vf_sheet_master master, string operId, string operName, string branchNo, string branchName)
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
        /// Copies the same fields as the new-sheet hook except card_id and pay_way, which the DTO
        /// keeps unchanged.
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
        /// Keeps the DTO's sheet_no, stores the caller's branchNo in branch_flag, and resets
        /// approve_flag to NotApproved. oper_id comes from the DTO here, whereas CreateNewMaster
        /// uses operId.
        /// </summary>
        protected override t_vf_sheet_master CreateUpdateMaster(VFMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_vf_sheet_master();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;

            master.card_id = dto.card_id;
            master.pay_date = dto.pay_date;
            master.pay_way = dto.pay_way;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_man = dto.order_man;
            return master;
        }

        /// <summary>
        /// Links the detail to the sheetNo argument instead of any sheet_no on the DTO, so every
        /// row carries the master's number.
        /// </summary>
        protected override t_vf_sheet_detail CreateDetail(string sheetNo, VFDetailDTO dto)
        {
            return new t_vf_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                fee_amount = dto.fee_amount,
                charge_no = dto.charge_no,
                memo=dto.memo
            };

        }

        /// <summary>
        /// Existing detail rows are named for update only on fee_amount and memo.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_vf_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_vf_sheet_detail, object>>> 
            {
                e=>e.fee_amount,
                e=>e.memo
            };
        }

        /// <summary>
        /// Lists the master columns for an update. sheet_amt is included, so the total set in
        /// BeforeUpdateSave is among them. sheet_no, time_stamp, approve_flag, print_num and
        /// trans_no are not in the list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_vf_sheet_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_vf_sheet_master, object>>> 
            {
                e=>e.branch_no,
                e=>e.branch_flag,
                e=>e.memo,
                e=>e.sheet_amt,
                e=>e.card_id,
                e=>e.pay_date,
                e=>e.pay_way,
                e=>e.oper_date,
                e=>e.oper_id,
                e=>e.order_man
            };
        }

        protected override void BeforeUpdateSave(t_vf_sheet_master master, List<t_vf_sheet_detail> details,
            List<t_vf_sheet_detail> addedDetails, List<t_vf_sheet_detail> deletedDetails, List<t_vf_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // After the base step, the total is taken over every row in details; the added,
            // deleted and updated lists are only passed to the base.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            decimal? SheetAmt = 0;
            foreach (var item in details)
            {
                SheetAmt += item.fee_amount ?? 0;
            }
            master.sheet_amt = SheetAmt;
        }

        /// <summary>
        /// Returns null for a null DTO. The approver is operId, and confirm_date and oper_date both
        /// take the server's current local time.
        /// </summary>
        protected override t_vf_sheet_master CreateApproveMaster(VFMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_vf_sheet_master();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;

            master.card_id = dto.card_id;

            master.time_stamp = dto.time_stamp;
            master.confirm_id = operId;
            master.confirm_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.order_man = dto.order_man;
            master.pay_way = dto.pay_way;

            master.oper_date = DateTime.Now;

            return master;
        }

        /// <summary>
        /// Marks the DTO approved; work_date reports the oper_date set at approval, and the
        /// confirmer's id and name come from the arguments.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(VFMasterDTO mstDTO, t_vf_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.oper_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Left-joins each detail of the sheet to payment rows whose pay_way equals the detail's
        /// charge_no. charge_name falls back to charge_no when none match. A detail appears once
        /// per matching payment row. flow_id and row_id are not filled.
        /// </summary>
        public List<VFDetailDTO> GetDetailBySheetNo(string sheetNo)
        {
            var details = (from e in this.Repository.t_vf_sheet_detail
                           where e.sheet_no == sheetNo
                           from p in Repository.t_bd_payment_info.Where(x => x.pay_way == e.charge_no).DefaultIfEmpty()
                           select new VFDetailDTO
                           {
                               sheet_no = e.sheet_no,
                               charge_no = e.charge_no,
                               fee_amount = e.fee_amount,
                               memo=e.memo,
                               charge_name = (p == null) ? e.charge_no : p.pay_name
                           }).ToList();

            return details;
        }

        /// <summary>
        /// A negative pageIndex or a pageSize of zero or less throws; null values skip these
        /// checks. The masters are filtered by wheres and projected through GetOrderDTO, which
        /// receives dic.
        /// </summary>
        public List<VFOrderDTO> GetOrders(Dictionary<string, object> dic,
            List<Expression<Func<t_vf_sheet_master, bool>>> wheres, int? pageIndex, int? pageSize, Expression<Func<VFOrderDTO, object>> orderBy, bool asc, out int total)
        {
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<VFOrderDTO> lstOrders = new List<VFOrderDTO>();

            // Total is counted here, newest oper_date first; the page is taken here only when no
            // orderBy is given, else from the rows it orders below.
            IQueryable<t_vf_sheet_master> srcQurey = this.Repository.Query(wheres, e => e.oper_date, false, orderBy == null ? pageIndex : null, orderBy == null ? pageSize : null, out total);

            // Turns the filtered masters into order DTOs, passing dic along to the projection.
            var displayQuery = GetOrderDTO(srcQurey, dic);
            if (orderBy != null)
            {
                if (asc)
                {
                    displayQuery = displayQuery.OrderBy(orderBy);
                }
                else
                {
                    displayQuery = displayQuery.OrderByDescending(orderBy);
                }
                // Paging here needs both values, and pageIndex is 1-based: page 3 of size 10 skips
                // 20 rows and takes 10. If either value is missing, all sorted rows are returned.
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    displayQuery = displayQuery.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
                }
            }
            var list = displayQuery.ToList();
            // The method never returns null; an empty query gives an empty list.
            if (list != null && list.Count > 0)
            {
                lstOrders.AddRange(list);
            }
            return lstOrders;
        }


    }
}
