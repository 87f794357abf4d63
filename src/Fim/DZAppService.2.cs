using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Data.SqlClient;
using EVMETOR.Common;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 代销结算应用服务类
    /// </summary>
    public class DZAppService : BaseSheetAppService<DZMasterDTO, DZDetailDTO, DZOrderDTO, t_fm_recpay_ly_master, t_fm_recpay_dz_detail>
    {
        /// <summary>
        /// Used both as the flag passed to the sheet-number service and as trans_no on new masters.
        /// </summary>
        const string SHEET_FLAG = "DZ";

        private BranchAppService _branchSrv;
        private ISheetNoService _sheetNoSrv;

        public DZAppService()
            : base(new DZValidator())
        {
            _branchSrv = new BranchAppService();
            _sheetNoSrv = new SheetNoService();
        }

        #region 审核后处理

        private bool UpdateDetailAfterApprove(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo, ref string err)
        {
            bool result = false;
            string pre = "反写账款明细表已结数量失败！";
            try
            {
                var flowIds = details.Distinct().Select(c => c.flow_id).ToList<decimal>();
                // Ledger lines already marked fully paid ("1") are left out. If every referenced
                // line is fully paid, this reports that the source flow cannot be found.
                var query = Repository.t_fm_recpay_dz_detail.Where(a => flowIds.Contains(a.flow_id) && a.paid_flag != "1");
                if (!query.Any())
                {
                    err = string.Format("{0}无法找到原单流水。", pre);
                    return result;
                }
                foreach (var oldFlow in query)
                {
                    oldFlow.al_qty = oldFlow.al_qty ?? 0;
                    oldFlow.dx_qty = oldFlow.dx_qty ?? 0;
                    // Find takes the first detail with this flow_id, so if two details share a
                    // flow_id, only the first one's cur_qty is added.
                    t_fm_recpay_dz_detail d = details.Find(c => c.flow_id == oldFlow.flow_id);
                    if (d == null) continue;
                    // Example: dx_qty 10, al_qty 6 and cur_qty 5 give 11, which fails the check
                    // below, and nothing from this step is saved.
                    oldFlow.al_qty = oldFlow.al_qty + (d.cur_qty ?? 0);
                    if (oldFlow.al_qty > oldFlow.dx_qty)
                    {
                        err = string.Format("{0}已结数量不能大于应结数量。批次【{1}】，货号【{2}】，机构编号【{3}】，单据编号【{4}】。", pre, oldFlow.batch_no, oldFlow.item_no, oldFlow.branch_no, oldFlow.sheet_no);
                        break;
                    }
                    // "1" means fully settled, "2" partly settled and "0" not settled. Example:
                    // dx_qty 10 gives "1" at al_qty 10, "2" at al_qty 4 and "0" at al_qty 0.
                    oldFlow.paid_flag = oldFlow.dx_qty == oldFlow.al_qty ? "1" : (oldFlow.dx_qty > oldFlow.al_qty && oldFlow.al_qty > 0) ? "2" : "0";
                }
                // Returning before Save keeps any quantities changed in the loop from being
                // written by this step.
                if (!string.IsNullOrEmpty(err)) return result;
                Repository.Save();
                result = true;
            }
            catch (Exception ex)
            {
                err = string.Format("{2}##{0}##{1}", ex.Message, ex.StackTrace, pre);
            }
            return result;
        }

        private bool UpdateBatchOutAfterApprove(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo, ref string err)
        {
            bool result = false;
            string pre = "反写出库表代销已结数量失败！";
            try
            {
                var flowIds = details.Distinct().Select(c => c.flow_no).ToList<decimal?>();
                // The cast lets Contains compare the non-nullable column with the List<decimal?>
                // built from flow_no.
                var query = Repository.t_im_batch_out.Where(a => flowIds.Contains((decimal?)a.flow_id) && a.paid_flag != "1");
                if (!query.Any())
                {
                    err = string.Format("{0}无法找到原单出库存流水。", pre);
                    return result;
                }
                foreach (var outFlow in query)
                {
                    // flow_no on the detail holds the outbound flow number (see CreateDetail), so
                    // an outbound row matches only when both its batch and its flow id agree.
                    t_fm_recpay_dz_detail d = details.Find(c => c.batch_no == outFlow.batch_no && c.flow_no == outFlow.flow_id);
                    if (d == null) continue;
                    outFlow.al_qty = (outFlow.al_qty ?? 0) + (d.cur_qty ?? 0);
                    // A null dx_qty makes this lifted comparison false, so no error is raised. The
                    // flag below then becomes "0", because both of its comparisons are also false.
                    if (outFlow.al_qty > outFlow.dx_qty)
                    {
                        err = string.Format("{0}已结数量不能大于应结数量。批次【{1}】，货号【{2}】，机构编号【{3}】。", pre, outFlow.batch_no, outFlow.item_no, outFlow.in_branch_no);
                        result = false;
                        break;
                    }
                    outFlow.paid_flag = outFlow.dx_qty == outFlow.al_qty ? "1" : (outFlow.dx_qty > outFlow.al_qty && outFlow.al_qty > 0) ? "2" : "0";
                }
                if (!string.IsNullOrEmpty(err)) return result;
                Repository.Save();
                result = true;
            }
            catch (Exception ex)
            {
                err = string.Format("{2}##{0}##{1}", ex.Message, ex.StackTrace, pre);
            }
            return result;
        }

        private bool UpdateBatchAfterApprove(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo, ref string err)
        {
            bool result = false;
            string pre = "反写入库表代销已结数量失败！";
            try
            {
                var batchNos = details.Distinct().Select(c => c.batch_no).ToList<string>();
                var query = Repository.t_im_batch.Where(a => batchNos.Contains(a.batch_no) && a.paid_flag != "1");
                // Only fully settled outbound rows ("1") are summed. Partly settled rows ("2") add
                // nothing to the batch total.
                var outFlows = Repository.t_im_batch_out.Where(a => batchNos.Contains(a.batch_no) && a.paid_flag == "1").ToList();
                foreach (var batchFlow in query)
                {
                    var tmList = outFlows.FindAll(c => c.batch_no == batchFlow.batch_no && c.item_no == batchFlow.item_no && c.in_branch_no == batchFlow.branch_no);
                    decimal? dxQty = 0;
                    foreach (var tm in tmList) dxQty = dxQty + tm.al_qty;
                    // al_qty is recomputed from the outbound rows rather than incremented.
                    // Example: two matching outbound rows with al_qty 3 and 5 give al_qty 8,
                    // whatever the batch held before.
                    batchFlow.al_qty = dxQty;
                    if (batchFlow.al_qty > batchFlow.dx_qty)
                    {
                        err = string.Format("{0}已结数量不能大于应结数量。批次【{1}】，货号【{2}】，机构编号【{3}】。", pre, batchFlow.batch_no, batchFlow.item_no, batchFlow.branch_no);
                        break;
                    }
                    // paid_flag is recomputed only when settle_qty is exactly 0. Otherwise it
                    // changes only to "2" under the condition below and is left as it was in every
                    // other case.
                    if (batchFlow.settle_qty != null && batchFlow.settle_qty == 0)
                    {
                        batchFlow.paid_flag = batchFlow.dx_qty == batchFlow.al_qty ? "1" : (batchFlow.dx_qty > batchFlow.al_qty && batchFlow.al_qty > 0) ? "2" : "0";
                    }
                    else if (batchFlow.al_qty > 0 && batchFlow.dx_qty < batchFlow.al_qty)
                    {
                        batchFlow.paid_flag = "2";
                    }
                }
                if (!string.IsNullOrEmpty(err)) return result;
                Repository.Save();
                result = true;
            }
            catch (Exception ex)
            {
                err = string.Format("{2}##{0}##{1}", ex.Message, ex.StackTrace, pre);
            }
            return result;
        }
        #endregion

        #region 重载方法

        protected override DZMasterDTO GetMasterDTO(t_fm_recpay_ly_master master)
        {
            List<string> sheetNos = new List<string>();
            sheetNos.Add(master.sheet_no);
            List<DZMasterDTO> list = GetMasters(sheetNos);
            // If the sheet is not found, an empty DTO is returned instead of null.
            if (list.Count > 0)
            {
                return list[0];
            }
            return new DZMasterDTO();
        }

        protected override List<Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_fm_recpay_ly_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        /// <summary>
        /// 获取汇总数据
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<DZDetailDTO> GetFooterDTO(List<DZDetailDTO> details)
        {
            // The footer always holds exactly one row labelled "合计". On null or empty input, its
            // totals stay null rather than 0.
            List<DZDetailDTO> footerList = new List<DZDetailDTO>();
            footerList.Add(new DZDetailDTO { item_no = "合计" });

            if (details == null || details.Count == 0) return footerList;
            decimal? saleQty = 0;
            decimal? dxQty = 0;
            decimal? alQty = 0;
            decimal? shouldQty = 0;
            decimal? curQty = 0;
            decimal? outQty = 0;
            decimal? outAmt = 0;
            decimal? settleAmt = 0;
            decimal? purchaseAmt = 0;
            foreach (DZDetailDTO dto in details)
            {
                // Null values are skipped, so a line with no sale_qty adds nothing instead of
                // turning the total null.
                if (dto.sale_qty != null) saleQty = saleQty + dto.sale_qty;
                if (dto.dx_qty != null) dxQty = dxQty + dto.dx_qty;
                if (dto.al_qty != null) alQty = alQty + dto.al_qty;
                if (dto.should_qty != null) shouldQty = shouldQty + dto.should_qty;
                if (dto.cur_qty != null) curQty = curQty + dto.cur_qty;
                if (dto.out_qty != null) outQty = outQty + dto.out_qty;
                if (dto.out_amt != null) outAmt = outAmt + dto.out_amt;
                if (dto.settle_amt != null) settleAmt = settleAmt + dto.settle_amt;
                if (dto.purchase_amt != null) purchaseAmt = purchaseAmt + dto.purchase_amt;
            }
            footerList[0].sale_qty = saleQty;
            footerList[0].dx_qty = dxQty;
            footerList[0].al_qty = alQty;
            footerList[0].should_qty = shouldQty;
            footerList[0].cur_qty = curQty;
            footerList[0].out_qty = outQty;
            footerList[0].out_amt = outAmt;
            footerList[0].settle_amt = settleAmt;
            footerList[0].purchase_amt = purchaseAmt;
            return footerList;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            Repository.t_fm_recpay_ly_master.Remove(Repository.t_fm_recpay_ly_master.FirstOrDefault(x => x.sheet_no == sheetNo));
            // The whole detail table is loaded, then filtered in memory on trimmed sheet numbers,
            // so stored values with padding still match. The master lookup above compares the
            // stored value without trimming.
            var detailList = Repository.t_fm_recpay_dz_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_dz_detail.RemoveRange(detailList);
            // Returns true when at least one row was removed.
            return Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override t_fm_recpay_ly_master CreateNewMaster(DZMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master.
            if (dto == null) return null;
            t_fm_recpay_ly_master mst = new t_fm_recpay_ly_master();
            mst.memo = dto.memo;
            mst.sup_no = dto.sup_no;
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.oper_date = dto.oper_date;
            mst.oper_id = dto.oper_id;
            mst.com_flag = "0";
            mst.time_stamp = dto.time_stamp;
            // The sheet number comes from the sheet-number service for the "DZ" flag and the
            // current branch, not from the DTO.
            mst.sheet_no = _sheetNoSrv.GetSheetNo(SHEET_FLAG, branchNo);
            mst.trans_no = SHEET_FLAG;
            mst.branch_flag = branchNo;
            mst.other2 = branchNo;
            mst.num1 = dto.num1;
            mst.num2 = dto.num2;
            mst.notax_amt = dto.notax_amt;
            mst.tax_amt = dto.tax_amt;
            mst.withtax_amt = dto.withtax_amt;
            mst.get_amt = dto.get_amt;
            // The sub-amount splits start at 0 and a missing sub_amt is stored as 0, so new sheets
            // carry no nulls in these columns.
            mst.get_amt_sub1 = 0;
            mst.get_amt_sub2 = 0;
            mst.get_amt_sub3 = 0;
            mst.sub_amt = dto.sub_amt ?? 0;
            mst.sheet_amt = dto.sheet_amt;
            mst.branch_no = dto.branch_no;
            mst.start_date = dto.start_date;
            mst.end_date = dto.end_date;
            mst.sum_amount = dto.sum_amount;
            mst.create_date = DateTime.Now;
            mst.create_operid = dto.oper_id;
            return mst;
        }

        protected override void DealNewReturnMasterDTO(DZMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.sup_no;
        }

        protected override void DealUpdateReturnMasterDTO(DZMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override t_fm_recpay_ly_master CreateUpdateMaster(DZMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_ly_master mst = new t_fm_recpay_ly_master();
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no;
            mst.branch_flag = branchNo;
            mst.sup_no = dto.sup_no;
            mst.get_amt = dto.get_amt;
            mst.sheet_amt = dto.sheet_amt;
            mst.notax_amt = dto.notax_amt;
            mst.tax_amt = dto.tax_amt;
            mst.withtax_amt = dto.withtax_amt;
            mst.sub_amt = dto.sub_amt;
            mst.sum_amount = dto.sum_amount;
            mst.num1 = dto.num1;
            mst.num2 = dto.num2;
            mst.memo = dto.memo;
            mst.oper_date = dto.oper_date;
            mst.oper_id = dto.oper_id;
            mst.time_stamp = dto.time_stamp;
            return mst;
        }

        protected override t_fm_recpay_dz_detail CreateDetail(string sheetNo, DZDetailDTO dto)
        {
            t_fm_recpay_dz_detail detail = new t_fm_recpay_dz_detail();
            detail.row_id = dto.row_id;
            detail.flow_id = dto.flow_id;
            detail.sheet_no = sheetNo;
            detail.branch_no = dto.branch_no;
            detail.item_no = dto.item_no;
            // The DTO's outbound flow number and inbound batch number become flow_no and batch_no.
            // These are the keys the approval steps use to find outbound and inbound rows.
            detail.flow_no = dto.out_flow_no;
            detail.trans_no = dto.out_trans_no;
            detail.voucher_no = dto.out_voucher_no;
            detail.oper_date = dto.out_oper_date;
            detail.out_qty = dto.out_qty;
            detail.out_price = dto.out_price;
            detail.out_amt = dto.out_amt;
            detail.batch_no = dto.in_batch_no;
            detail.in_oper_date = dto.in_oper_date;
            detail.in_trans_no = dto.in_trans_no;
            // settle_price is stored as in_price and purchase_tax as tax.
            detail.in_price = dto.settle_price;
            detail.tax = dto.purchase_tax;
            detail.acc_date = dto.in_acc_date;
            detail.dx_qty = dto.dx_qty;
            detail.al_qty = dto.al_qty;
            detail.cur_qty = dto.cur_qty;
            return detail;
        }

        protected override List<Expression<Func<t_fm_recpay_dz_detail, object>>> GetDetailUpdateProperties()
        {
            // When a sheet is edited, cur_qty is the only detail column written. Other detail
            // values stay as they were first saved.
            return new List<Expression<Func<t_fm_recpay_dz_detail, object>>>
            {
                e => e.cur_qty,
            };
        }

        protected override List<Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_ly_master, object>>>
            {
                e => e.branch_no,
                e => e.branch_flag,
                e => e.sup_no,
                e => e.get_amt,
                e => e.sheet_amt,
                e => e.sub_amt,
                e => e.notax_amt,
                e => e.tax_amt,
                e => e.withtax_amt,
                e => e.sub_amt,
                e => e.sum_amount,
                e => e.num1,
                e => e.num2,
                e => e.memo,
                e => e.oper_id,
                e => e.oper_date
            };
        }

        protected override void BeforeUpdateSave(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, List<t_fm_recpay_dz_detail> addedDetails, List<t_fm_recpay_dz_detail> deletedDetails, List<t_fm_recpay_dz_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override t_fm_recpay_ly_master CreateApproveMaster(DZMasterDTO dto, string operId, string branchNo)
        {
            // Sets the approver, approval time and Approved flag, which are the fields listed in
            // GetMasterApproveProperties.
            if (dto == null) return null;
            var master = new t_fm_recpay_ly_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.sup_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;//审核人
            master.branch_no = dto.branch_no;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        protected override void DealApproveReturnMasterDTO(DZMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Runs the base step first, then the ledger lines, outbound rows and inbound batches. It
        /// stops at the first failure and leaves its message in err.
        /// </summary>
        protected override bool AfterApprove(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo, ref string err)
        {
            bool isSuccess = base.AfterApprove(master, details, operId, branchNo, ref err);
            if (!isSuccess)
            {
                return false;
            }

            isSuccess = this.UpdateDetailAfterApprove(master, details, operId, branchNo ,ref err);
            if (!isSuccess)
            {
                return false;
            }

            isSuccess = this.UpdateBatchOutAfterApprove(master, details, operId, branchNo ,ref err);
            if (!isSuccess)
            {
                return false;
            }

            // Must run after UpdateBatchOutAfterApprove, because the inbound step rebuilds its
            // settled quantity from outbound rows that this step has already saved with paid_flag
            // "1".
            isSuccess = this.UpdateBatchAfterApprove(master, details, operId, branchNo ,ref err);
            if (!isSuccess)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
