using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>One row the write-off procedure pr_batch_hx_loop answers per call: what the call handled.</summary>
    public class pr_batch_hx_loop_result
    {
        /// <summary>出库流水处理笔数: the stock-flow rows written off (or parked) by the call.</summary>
        public int deal_cnt { get; set; }
        /// <summary>批次出库笔数: the batch-out rows written.</summary>
        public int out_cnt { get; set; }
        /// <summary>挂单笔数: the rows parked in t_im_batch_suspend for want of a batch.</summary>
        public int suspend_cnt { get; set; }
        /// <summary>The last flow_id handled (0 when nothing was left).</summary>
        public decimal max_flow_id { get; set; }
    }

    public partial class DZGuideAppService
    {
        /// <summary>
        /// 核销工作流程: per pass, the next size unflagged flows of saleFilters (saleOrderBy as GetSaleFlows takes it)
        /// are first offset against the pending rows of the other direction (suspendFilters, suspendOrderBy) as the
        /// anti-reversal does; what is left is matched against the open batches (WriteOffCore), which writes the
        /// batch-out rows or parks the rest. Each pass is one transaction; a failed pass is rolled back and told in err.
        /// </summary>
        private void WriteOffWorker(decimal flowId, int size, int limit, List<Expression<Func<t_im_flow, bool>>> saleFilters,
            List<Expression<Func<t_im_batch_suspend, bool>>> suspendFilters, ref StringBuilder err, int saleOrderBy, int suspendOrderBy)
        {
            int batch;
            FormatBatch(limit, size, out batch);
            List<t_bd_branch_info_dx> branchs = GetBranchs();
            for (int i = 0; i < batch; i++)
            {
                List<t_im_flow> saleFlows = GetSaleFlows(saleFilters, size, saleOrderBy);
                if (saleFlows == null || saleFlows.Count == 0)
                    continue;
                List<string> itemNos = saleFlows.Select(c => c.item_no).Distinct().ToList();
                var filters = new List<Expression<Func<t_im_batch_suspend, bool>>>(suspendFilters) { c => itemNos.Contains(c.item_no) };
                List<t_im_batch_suspend> suspendFlows = GetSuspendFlows(filters, limit, suspendOrderBy);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        var batchOutFlows = new List<t_im_batch_out>();
                        foreach (t_im_flow saleFlow in saleFlows)
                        {
                            decimal? realQty = saleFlow.real_qty;
                            AntiReversalMain(saleFlow, suspendFlows, branchs);
                            if (saleFlow.real_qty.GetValueOrDefault() != 0)
                                WriteOffCore(saleFlow, branchs, ref batchOutFlows);
                            saleFlow.real_qty = realQty;
                        }
                        InsertBatchOutFlow(batchOutFlows);
                        UpdateSaleFlowBatchFlag(saleFlows);
                        Repository.Save();
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                        tran.Rollback();
                        err.AppendFormat("核销失败！##{0}##{1}。", ex.Message, ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// 挂单核销: the pending rows whose item has an open batch are written off as flows of their own sheet, trans_no,
        /// branch, day, quantity and price (out_amt / out_qty); a row no batch takes is parked again by WriteOffCore.
        /// One transaction; a failure is rolled back and told in err.
        /// </summary>
        private void WriteOffSuspendDataCore(List<t_im_batch> batchFlows, List<t_im_batch_suspend> suspendFlows, List<t_bd_branch_info_dx> branchs, ref StringBuilder err)
        {
            if (suspendFlows == null || suspendFlows.Count == 0)
                return;
            HashSet<string> batchItems = new HashSet<string>(batchFlows.Select(b => b.item_no));
            using (var tran = Repository.Database.BeginTransaction())
            {
                try
                {
                    var batchOutFlows = new List<t_im_batch_out>();
                    foreach (t_im_batch_suspend suspendFlow in suspendFlows.Where(s => batchItems.Contains(s.item_no) && s.out_qty.GetValueOrDefault() != 0))
                    {
                        decimal? price = suspendFlow.out_amt / suspendFlow.out_qty;
                        var flow = new t_im_flow
                        {
                            voucher_no = suspendFlow.voucher_no,
                            trans_no = suspendFlow.trans_no,
                            branch_no = suspendFlow.branch_no,
                            item_no = suspendFlow.item_no,
                            oper_date = suspendFlow.oper_date,
                            memo = suspendFlow.memo,
                            // FormatQty gives a return's quantity back negated, as it was parked.
                            real_qty = suspendFlow.trans_no == "RI" ? -suspendFlow.out_qty : suspendFlow.out_qty,
                            sale_price = price,
                            price = price
                        };
                        DeleteSuspendFlow(suspendFlow);
                        WriteOffCore(flow, branchs, ref batchOutFlows);
                    }
                    InsertBatchOutFlow(batchOutFlows);
                    Repository.Save();
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    tran.Rollback();
                    err.AppendFormat("核销失败！##{0}##{1}。", ex.Message, ex.StackTrace);
                }
            }
        }
    }
}
