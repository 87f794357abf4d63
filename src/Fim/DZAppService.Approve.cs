/*
 * After a settlement sheet is approved, writes its settled quantities back to account detail rows,
 * outbound batch rows and then inbound batch rows. Each step loads matching rows not yet flagged
 * fully settled, refuses a settled quantity above the due quantity, sets paid_flag ("1" full, "2"
 * partial, "0" none) and saves only if no error occurred. A failing step returns false with a
 * message in err, and AfterApprove stops at the first such step. The partial class also overrides
 * sheet deletion and the list of master columns written on update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Data.SqlClient;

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
    public partial class DZAppService
    {



        #region 审核后处理

        /// <summary>
        /// Adds each detail's cur_qty to al_qty on the open account detail row with the same
        /// flow_id. For example, dx_qty 10, al_qty 4 and cur_qty 6 give al_qty 10 and flag "1";
        /// cur_qty 3 gives 7 and flag "2".
        /// </summary>
        private bool UpdateDetailAfterApprove(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo, ref string err)
        {
            bool result = false;
            string pre = "反写账款明细表已结数量失败！";
            try
            {
                var flowIds = details.Distinct().Select(c => c.flow_id).ToList<decimal>();
                // Rows already flagged "1" are not loaded, so a detail pointing at a fully settled
                // row is skipped rather than rejected.
                var query = Repository.t_fm_recpay_dz_detail.Where(a => flowIds.Contains(a.flow_id) && a.paid_flag != "1");
                // No open row at all for any flow id counts as failure, and nothing is saved.
                if (!query.Any())
                {
                    err = string.Format("{0}无法找到原单流水。", pre);
                    return result;
                }
                foreach (var oldFlow in query)
                {
                    // Null quantities become 0 so the sum and comparisons below have values to
                    // work on.
                    oldFlow.al_qty = oldFlow.al_qty ?? 0;
                    oldFlow.dx_qty = oldFlow.dx_qty ?? 0;
                    t_fm_recpay_dz_detail d = details.Find(c => c.flow_id == oldFlow.flow_id);
                    if (d == null) continue;
                    oldFlow.al_qty = oldFlow.al_qty + (d.cur_qty ?? 0);
                    // The first row that would go over its due quantity sets err and ends the
                    // loop; the check after the loop then returns false without calling Save.
                    if (oldFlow.al_qty > oldFlow.dx_qty)
                    {
                        err = string.Format("{0}已结数量不能大于应结数量。批次【{1}】，货号【{2}】，机构编号【{3}】，单据编号【{4}】。", pre, oldFlow.batch_no, oldFlow.item_no, oldFlow.branch_no, oldFlow.sheet_no);
                        break;
                    }
                    // Equal quantities mean fully settled, a positive amount below due means
                    // partial, and anything else, including al_qty 0, means unsettled.
                    oldFlow.paid_flag = oldFlow.dx_qty == oldFlow.al_qty ? "1" : (oldFlow.dx_qty > oldFlow.al_qty && oldFlow.al_qty > 0) ? "2" : "0";
                }
                // This relies on err being null or empty on entry; any earlier text in err makes
                // the method return false without saving.
                if (!string.IsNullOrEmpty(err)) return result;
                Repository.Save();
                result = true;
            }
            catch (Exception ex)
            {
                // The message is built as prefix, then exception message, then stack trace,
                // separated by "##".
                err = string.Format("{2}##{0}##{1}", ex.Message, ex.StackTrace, pre);
            }
            return result;
        }

        /// <summary>
        /// Same pattern for outbound stock rows: a detail's flow_no is matched to the outbound
        /// flow_id, and cur_qty is added to that row's al_qty.
        /// </summary>
        private bool UpdateBatchOutAfterApprove(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo, ref string err)
        {
            bool result = false;
            string pre = "反写出库表代销已结数量失败！";
            try
            {
                var flowIds = details.Distinct().Select(c => c.flow_no).ToList<decimal?>();
                var query = Repository.t_im_batch_out.Where(a => flowIds.Contains(a.flow_id) && a.paid_flag != "1");
                if (!query.Any())
                {
                    err = string.Format("{0}无法找到原单出库存流水。", pre);
                    return result;
                }
                foreach (var outFlow in query)
                {
                    // A match needs both the batch number and the flow to agree, so rows of the
                    // same flow in another batch are left unchanged.
                    t_fm_recpay_dz_detail d = details.Find(c => c.batch_no == outFlow.batch_no && c.flow_no == outFlow.flow_id);
                    if (d == null) continue;
                    outFlow.al_qty = (outFlow.al_qty ?? 0) + (d.cur_qty ?? 0);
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

        /// <summary>
        /// Unlike the two steps above, the inbound al_qty is recomputed rather than increased: it
        /// becomes the sum of al_qty over the settled or partly settled outbound rows with the same
        /// batch, item and branch. For example, two such outbound rows with 3 and 4 give al_qty 7.
        /// </summary>
        private bool UpdateBatchAfterApprove(t_fm_recpay_ly_master master, List<t_fm_recpay_dz_detail> details, string operId, string branchNo, ref string err)
        {
            bool result = false;
            string pre = "反写入库表代销已结数量失败！";
            try
            {
                var batchNos = details.Distinct().Select(c => c.batch_no).ToList<string>();
                // Inbound rows flagged "1" are excluded; an empty result is not an error here, so
                // the method saves and returns true.
                var query = Repository.t_im_batch.Where(a => batchNos.Contains(a.batch_no) && a.paid_flag != "1");
                // Fully settled ("1") and partly settled ("2") outbound rows are summed.
                var outFlows = Repository.t_im_batch_out.Where(a => batchNos.Contains(a.batch_no) && (a.paid_flag == "1" || a.paid_flag == "2")).ToList();
                foreach (var batchFlow in query)
                {
                    var tmList = outFlows.FindAll(c => c.batch_no == batchFlow.batch_no && c.item_no == batchFlow.item_no && c.in_branch_no == batchFlow.branch_no);
                    // The sum is nullable, so one outbound row with a null al_qty makes the whole
                    // total null.
                    decimal? dxQty = 0;
                    foreach (var tm in tmList) dxQty = dxQty + tm.al_qty;
                    batchFlow.al_qty = dxQty;
                    if (batchFlow.al_qty > batchFlow.dx_qty)
                    {
                        err = string.Format("{0}已结数量不能大于应结数量。批次【{1}】，货号【{2}】，机构编号【{3}】。", pre, batchFlow.batch_no, batchFlow.item_no, batchFlow.branch_no);
                        break;
                    }
                    // The flag is fully recomputed only when settle_qty is exactly 0. Otherwise
                    // only the partial case sets "2", and a row whose al_qty is 0 or reaches
                    // dx_qty keeps its previous flag.
                    if (batchFlow.settle_qty != null && batchFlow.settle_qty == 0)
                    {
                        batchFlow.paid_flag = batchFlow.dx_qty == batchFlow.al_qty ? "1" : (batchFlow.dx_qty > batchFlow.al_qty && batchFlow.al_qty > 0) ? "2" : "0";
                    }
                    else if (batchFlow.al_qty > 0 && batchFlow.al_qty < batchFlow.dx_qty)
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




        /// <summary>
        /// Trims the sheet number, removes the master and all detail rows whose trimmed sheet_no
        /// matches, and commits both removals in one SaveChanges call. Returns true only if at
        /// least one row was written.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            var master = Repository.t_fm_recpay_ly_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            Repository.t_fm_recpay_ly_master.Remove(master);
            // ToList loads the whole detail table first, so the Trim comparison runs in memory
            // rather than in SQL.
            var detailList = Repository.t_fm_recpay_dz_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_dz_detail.RemoveRange(detailList);
            return Repository.SaveChanges() > 0;
        }








        /// <summary>
        /// Master columns that the base update writes back. Columns not listed here keep their
        /// stored values when a sheet is edited.
        /// </summary>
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




        /// <summary>
        /// Runs the base post-approval work first, then the three write-backs in order. Each step
        /// fills err itself, so this method only passes its false result on.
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
            // "1" or "2".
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
