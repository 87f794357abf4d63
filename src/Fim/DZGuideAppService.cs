/*
 * Deducts inventory flow quantities from batch stock. It keeps three stores: a breakpoint table, a
 * pending (suspend) table for quantities not yet matched, and batch-out records for each
 * deduction. The public methods gate and drive a run. CheckIsPeekSheeting and IsHavingWriteOff
 * decide whether one may start, UpdateStatus sets the breakpoint status, WriteOff calls
 * pr_batch_hx_loop in chunks and then GetLatestBreakpoint, and GetPreNumber counts flows waiting
 * up to a date. The private methods match flow rows against pending rows in memory
 * (AntiReversalMain, AntiReversalWorker, AntiReversalCore) and against batch rows (WriteOffCore).
 * They stage every change in the shared EF context until Save, and expression builders pick the
 * transaction types each pass reads.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using System.Data;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class DZGuideAppService : BaseAppService
    {
        /// <summary>
        /// Receives the single flow_id column, which SqlQuery maps by name in both GetMaxFlowId
        /// overloads.
        /// </summary>
        class GetMaxFlowIdDTO
        {
            public decimal flow_id { set; get; }
        }

        /// <summary>
        /// 判断是否可以操作
        /// </summary>
        /// <returns></returns>
        public bool CheckIsPeekSheeting() {
            // Counts sheet headers stored in the last ten minutes in t_pm_sheet_master and
            // t_im_sheet_master. UNION ALL returns the two counts as two rows in that order, and
            // NOLOCK lets the read skip waiting on open writes.
            string sql = @"
SELECT COUNT(1) AS C FROM t_pm_sheet_master WITH(NOLOCK) WHERE oper_date > DATEADD(MINUTE,-10,GETDATE())
UNION ALL
SELECT COUNT(1) AS C FROM t_im_sheet_master WITH(NOLOCK) WHERE oper_date > DATEADD(MINUTE,-10,GETDATE())
";
            // A separate SqlConnection, built from the EF connection string, runs this query
            // outside the context's connection and any of its transactions. The finally block
            // always closes it.
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open) {
                conn.Open();
            }
            try {
                SqlCommand selectCommand = new SqlCommand(sql, conn);
                DataTable dt = new DataTable();
                System.Data.SqlClient.SqlDataAdapter sda = new SqlDataAdapter(selectCommand);
                sda.Fill(dt);
                // True means busy. Exactly two rows are needed, and either count above 40 is
                // enough. Example: 5 and 41 give true, 40 and 40 give false, and any other row
                // count gives false.
                if (dt != null && dt.Rows.Count == 2) {
                    if (SIConverter.TryInt(dt.Rows[0][0], 0) > 40 || SIConverter.TryInt(dt.Rows[1][0], 0) > 40) {
                        return true;
                    }

                }
                return false;
            } catch (Exception ex) {
                Logger.Error(ex);
                // The exception is logged and thrown again, so a failed query never comes back as
                // false.
                throw ex;
            } finally {
                conn.Close();
            }
        }

        /// <summary>
        /// 获取最新断点
        /// </summary>
        /// <returns></returns>
        public DZBreakpointDTO GetLatestBreakpoint()
        {
            DZBreakpointDTO dto = new DZBreakpointDTO();
            // The newest breakpoint is chosen by oper_date, then by flow_id for ties. An empty
            // table yields a blank DTO, so write_off_number can still be set.
            dto = Repository.t_sys_batch_breakpoint
                .OrderByDescending(b => b.oper_date)
                .ThenByDescending(b => b.flow_id)
                .Select(b => new DZBreakpointDTO
                {
                    flow_id = b.flow_id,
                    oper_date = b.oper_date
                }
                ).FirstOrDefault();
            if (dto == null)
            {
                dto = new DZBreakpointDTO();
            }
            // flow_id starts at 0, so the first branch runs and GetFlowDataExpression receives
            // null, which adds no flow_id bound. SuspendFlowTotal stays 0, so write_off_number
            // equals the result of GetSaleFlowTotal.
            decimal? flow_id = new decimal?(0);
            Int32 SaleFlowTotal = 0;
            Int32 SuspendFlowTotal = 0;
            if (flow_id.HasValue && flow_id.GetValueOrDefault() == 0) {
                flow_id = null;
                SaleFlowTotal = GetSaleFlowTotal(GetFlowDataExpression(flow_id));
            } else {
                SaleFlowTotal = GetSaleFlowTotal(GetFlowDataExpression(flow_id));
            }
            dto.write_off_number = SaleFlowTotal + SuspendFlowTotal;
            return dto;
        }

        /// <summary>
        /// 是否有核销记录
        /// </summary>
        /// <returns></returns>
        public bool IsHavingWriteOff()
        {
            // Only a newest-breakpoint status of "1" counts; no rows gives null and so false.
            string status = Repository.t_sys_batch_breakpoint
                .OrderByDescending(b => b.oper_date)
                .ThenByDescending(b => b.flow_id)
                .Select(b => b.status).FirstOrDefault();
            if (status == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UpdateStatus(int status)
        {
            try
            {
                // With no WHERE clause, every breakpoint row takes the new status. It is passed as
                // text, so 1 is stored as "1", the value IsHavingWriteOff looks for.
                string sql = "update t_sys_batch_breakpoint set [status] = @status ";

                SqlParameter[] parameters =
                {
                    new SqlParameter("@status", status.ToString())
                };

                base.Repository.Database.ExecuteSqlCommand(sql, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Errors are logged and turned into false; nothing is rethrown.
                return false;
            }
        }

        /// <summary>
        /// 核销
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="limit"></param>
        /// <param name="operID"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public DZBreakpointDTO WriteOff(decimal flowId, int limit, string operID, string branchNo, ref string msg)
        {
            DZBreakpointDTO dto = new DZBreakpointDTO();
            StringBuilder sb = new StringBuilder();
            // minlimit is the largest row count sent to pr_batch_hx_loop per call; a limit of 0 is
            // treated as 2000.
            int minlimit = 500;
            if (limit == 0) {
                limit = 2000;
            }

            //预计核销的最大flowid          
            decimal maxFlowId = GetMaxFlowId(flowId);
            // maxFlowId is 0 only when no t_im_flow row lies above flowId. In that case the run
            // goes on if pending suspend rows exist, and otherwise stops with msg set and an empty
            // DTO. When newer flows exist, the suspend table is not counted.
            if (maxFlowId == 0)
            {
                //没有找到符合条件的数据,再查询挂单待核销记录
                //只要挂单待核销记录
                int SuspendFlowTotal = GetSuspendFlowTotal();
                if (SuspendFlowTotal == 0)
                {
                    msg = string.Format("没有需要核销的数据！");
                    return dto;
                }
            }

            //获取核销记录集合
            try {
                SqlParameter[] parameters = null;
                // The GUID only tags the log lines of this run.
                string oper_id = Guid.NewGuid().ToString("N");
                Logger.InfoFormat("从flow_id={0} 开始，批处理数据行数 {1} 标识 {2}", flowId, limit, oper_id);
                // Each pass sends the smaller of limit and 500, then subtracts 500. Example: limit
                // 1200 sends 500, 500 and 200; a limit of 0, turned into 2000, sends four passes
                // of 500. A negative limit skips the loop.
                while (limit > 0)
                {
                    if (limit > minlimit)
                    {
                        parameters = new SqlParameter[]
                        {
                            new SqlParameter("@per_cnt", minlimit)
                        };
                        Logger.InfoFormat("从flow_id={0} 开始，批处理数据行数 {1} 本次处理行数 {2} 标识 {3}", flowId, limit, minlimit, oper_id);
                    }
                    else
                    {
                        parameters = new SqlParameter[]
                        {
                            new SqlParameter("@per_cnt", limit)
                        };
                        Logger.InfoFormat("从flow_id={0} 开始，批处理数据行数 {1} 本次处理行数 {2} 标识 {3}", flowId, limit, limit, oper_id);
                    }
                    // Each chunk commits separately. Chunks done before a failure stay committed,
                    // the failing one rolls back, and its exception is rethrown to the outer
                    // catch. The procedure gets only @per_cnt; flowId serves the early check and
                    // the logs.
                    using (var dbContextTransaction = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            List<pr_batch_hx_loop_result> dtos = Repository.Database.SqlQuery<pr_batch_hx_loop_result>("pr_batch_hx_loop @per_cnt", parameters).ToList();
                            dbContextTransaction.Commit();

                            Logger.Info(dtos);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                            dbContextTransaction.Rollback();
                            throw ex;
                        }
                    }
                    limit -= minlimit;
                }
                // The returned DTO comes from the breakpoint table after the procedure runs; the
                // procedure's own result rows are only logged.
                dto = GetLatestBreakpoint();
                return dto;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On failure, the caller gets the blank DTO, and msg holds the message and stack
                // trace.
                msg = string.Format("核销失败！##{0}##{1}", ex.Message, ex.StackTrace);
                return dto;
            }
        }

        public string GetPreNumber(DateTime writeDate, string operID, string branchNo)
        {
            try
            {
                // lastMaxId is the largest breakpoint flow_id. Here flow_id is ordered first,
                // whereas GetLatestBreakpoint orders by oper_date first.
                var ent = new {
                    lastMaxId = Repository.t_sys_batch_breakpoint
                .OrderByDescending(q => q.flow_id)
                .ThenByDescending(q => q.oper_date)
                .Select(q => q.flow_id).FirstOrDefault() };
                var MaxId = GetMaxFlowId(writeDate);
                // Counts flow rows after the last breakpoint, up to the last flow recorded by
                // writeDate. Example: lastMaxId 100 and MaxId 130 count the existing rows 101 to
                // 130. If MaxId is not above lastMaxId, the count is 0.
                int cnt = Repository.t_im_flow.AsNoTracking().Where(t => t.flow_id > ent.lastMaxId && t.flow_id <= MaxId).Select(t => t.flow_id).Count();
                return cnt.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any failure is logged and reported as "0".
                return "0";
            }

        }

        /// <summary>
        /// 反冲销
        /// </summary>
        /// <param name="saleFlow"></param>
        /// <param name="suspendFlows"></param>
        /// <returns></returns>
        private void AntiReversalCore(t_im_flow saleFlow, List<t_im_batch_suspend> suspendFlows, List<Expression<Func<t_im_batch_suspend, bool>>> filters)
        {
            // suspendFlows is already in memory, so the expressions run as compiled delegates over
            // the list, not as SQL. The list keeps its members; only the out_qty values and
            // tracked states of matched entries change.
            IQueryable<t_im_batch_suspend> outFlow = suspendFlows.AsQueryable();
            foreach (Expression<Func<t_im_batch_suspend, bool>> filter in filters)
            {
                outFlow = outFlow.Where(filter);
            }
            List<t_im_batch_suspend> outFlows = outFlow.ToList();
            if (outFlows == null || outFlows.Count == 0)
            {
                return;
            }
            // saleFlow.real_qty is spent in place across matching entries, and the loop stops once
            // it is 0. Entries for other items are skipped after trimming both item numbers.
            foreach (t_im_batch_suspend suspendFlow in outFlows)
            {
                if (saleFlow.real_qty == 0)
                {
                    break;
                }
                if (suspendFlow.item_no.Trim() != saleFlow.item_no.Trim())
                {
                    continue;
                }
                decimal? sale_qty = FormatQty(saleFlow);
                // A pending sale-type entry (SO, RI, PT, LP, TC) is never offset by an OO or PD
                // flow.
                if (GetSaleTransNo().Contains(suspendFlow.trans_no) && GetWarehouseTransNo().Contains(saleFlow.trans_no)) {
                    continue;
                }
                decimal? sus_out_qty = suspendFlow.out_qty;
                // Both sides are signed: FormatQty gives the flow's direction, and out_qty was
                // stored signed when the entry was inserted. The sum is therefore what remains
                // net. Example: a sale of 5 against a pending return of -5 gives 0, which clears
                // both and ends the loop.
                decimal? result = sale_qty + sus_out_qty;
                if (result == 0)
                {
                    saleFlow.real_qty = 0;
                    DeleteSuspendFlow(suspendFlow);
                    break;
                }
                if (result < 0)
                {
                    // Example: a sale of 3 against a pending return of -5 gives -2. The sale is
                    // used up, and the entry keeps out_qty -2.
                    if (sale_qty > 0)
                    {
                        saleFlow.real_qty = 0;
                        suspendFlow.out_qty = suspendFlow.out_qty + sale_qty;
                        break;
                    }
                    // A negative sale outweighs a positive entry: the entry is deleted and the
                    // flow keeps the remainder in the sign of its stored real_qty. Example: RI
                    // with real_qty 4 gives sale_qty -4, and against pending 3 the result is -1.
                    // Since real_qty 4 differs from -4, real_qty becomes 1 and matching goes on.
                    saleFlow.real_qty = saleFlow.real_qty == sale_qty ? result : -result;
                    DeleteSuspendFlow(suspendFlow);
                }
                else
                {
                    // Example: a sale of 5 against pending -3 gives 2. The entry is deleted and 2
                    // carries on to the next entry.
                    if (sale_qty > 0)
                    {
                        saleFlow.real_qty = result;
                        DeleteSuspendFlow(suspendFlow);
                    }
                    else
                    {
                        // Example: an RI of 2 (sale_qty -2) against pending 5 gives 3. out_qty
                        // becomes 3 and the return is used up.
                        suspendFlow.out_qty = suspendFlow.out_qty + sale_qty;
                        saleFlow.real_qty = 0;
                    }
                }
            }
        }

        /// <summary>
        /// 仓库反冲销流程
        /// </summary>
        /// <param name="flow"></param>
        /// <param name="suspendFlows"></param>
        /// <param name="filters"></param>
        /// <param name="branchs"></param>
        private void AntiReversalWorker(t_im_flow flow, List<t_im_batch_suspend> suspendFlows, List<Expression<Func<t_im_batch_suspend, bool>>> filters, List<t_bd_branch_info_dx> branchs)
        {
            // Matching runs in up to three tiers, each only while quantity remains. First come
            // pending entries of the flow's own branch, then those of its delivery center, then
            // those of branch 0000.
            var saleFlow = new { flow = flow };
            // Branches are compared on the first four characters of the trimmed branch_no. Both
            // sides therefore need at least four characters, or Substring throws
            // ArgumentOutOfRangeException.
            Expression<Func<t_im_batch_suspend, bool>> branchFilter = c => c.branch_no.Trim().Substring(0, 4) == saleFlow.flow.branch_no.Trim().Substring(0, 4);
            // The filters list passed in is modified here. Callers build a fresh list for each
            // call, so no branch filter carries into another pass.
            filters.Add(branchFilter);
            AntiReversalCore(saleFlow.flow, suspendFlows, filters);
            //仓库未反冲扣,如果存在调出中心值大于部分,则按调出中心再次冲扣
            if (saleFlow.flow.real_qty == 0)
            {
                return;
            }
            // pos is the first open branch whose four-character prefix matches the flow's branch.
            // Its apply_branch_no names the center, and 0000 there is treated as none.
            var pos = branchs.Where(c => c.branch_no.Trim().Substring(0, 4) == saleFlow.flow.branch_no.Trim().Substring(0, 4))
                .FirstOrDefault();
            if (pos != null && !String.IsNullOrEmpty(pos.apply_branch_no) && pos.apply_branch_no.Trim() != "0000")
            {
                // The center must have trade_type "2" and a branch_no equal to the first four
                // characters of apply_branch_no.
                var deliveryCenter = branchs.Where(c => c.trade_type == "2" && c.branch_no == pos.apply_branch_no.Trim().Substring(0, 4))
                    .FirstOrDefault();
                if (deliveryCenter != null)
                {
                    // The own-branch filter is swapped out, so the second pass sees only the
                    // center's entries.
                    filters.Remove(branchFilter);
                    branchFilter = c => c.branch_no.Trim().Substring(0, 4) == deliveryCenter.branch_no.Trim().Substring(0, 4);
                    filters.Add(branchFilter);
                    AntiReversalCore(saleFlow.flow, suspendFlows, filters);
                }
            }
            //以上都没有扣完,则再通过调出中心0000 匹配销售暂存表数据
            if (saleFlow.flow.real_qty == 0)
            {
                return;
            }
            // Removes the current branch filter, whether own-branch or center, before the last
            // pass against branch 0000.
            filters.Remove(branchFilter);
            filters.Add(c => c.branch_no.Trim().Substring(0, 4) == "0000");
            AntiReversalCore(saleFlow.flow, suspendFlows, filters);
        }

        /// <summary>
        /// 仓库反冲销
        /// </summary>
        /// <param name="flow"></param>
        /// <param name="suspendFlows"></param>
        /// <param name="branchs"></param>
        private void AntiReversalWarehouse(t_im_flow flow, List<t_im_batch_suspend> suspendFlows, List<t_bd_branch_info_dx> branchs)
        {
            // Only pending OO and PD entries with positive quantity are candidates here.
            List<Expression<Func<t_im_batch_suspend, bool>>> filters = GetSuspendOutWarehouseDataExpression();
            AntiReversalWorker(flow, suspendFlows, filters, branchs);
        }

        /// <summary>
        /// 销售反冲销
        /// </summary>
        /// <param name="flow"></param>
        /// <param name="suspendFlows"></param>
        /// <param name="branchs"></param>
        private void AntiReversalSale(t_im_flow flow, List<t_im_batch_suspend> suspendFlows, List<t_bd_branch_info_dx> branchs)
        {
            // Only pending SO, PT, LP and TC entries with positive quantity are candidates here.
            List<Expression<Func<t_im_batch_suspend, bool>>> filters = GetSuspendOutSaleDataExpression();
            AntiReversalWorker(flow, suspendFlows, filters, branchs);
        }

        /// <summary>
        /// 反冲销起始节点
        /// </summary>
        /// <param name="flow"></param>
        /// <param name="suspendFlows"></param>
        /// <param name="branchs"></param>
        private void AntiReversalMain(t_im_flow flow, List<t_im_batch_suspend> suspendFlows, List<t_bd_branch_info_dx> branchs)
        {
            // Does nothing for a null flow or an empty candidate list. Otherwise sale entries are
            // used first, and warehouse entries only for what remains.
            if (flow == null || suspendFlows == null || suspendFlows.Count == 0) {
                return;
            }
            AntiReversalSale(flow, suspendFlows, branchs);
            //销售未反冲扣则进行仓库反冲扣存在仓库暂存数据用完销售数量的情况
            if (flow.real_qty == 0)
            {
                return;
            }
            AntiReversalWarehouse(flow, suspendFlows, branchs);
        }

        /// <summary>
        /// 处理暂存表反冲销的核心流程
        /// </summary>
        /// <param name="suspendFlows"></param>
        /// <param name="saleFlows"></param>
        private void SuspendDataCore(List<t_im_batch_suspend> suspendFlows, List<t_im_flow> saleFlows, List<t_bd_branch_info_dx> branchs, ref StringBuilder err)
        {
            // Offsets, new pending rows, deletions and batch flags for one batch go through a
            // single Save inside one transaction.
            using (var dbContextTransaction = Repository.Database.BeginTransaction())
            {
                try
                {
                    List<t_im_flow> insertSaleFlows = new List<t_im_flow>();
                    List<Action> restores = new List<Action>();
                    if (suspendFlows == null || suspendFlows.Count == 0)
                    {
                        //无可反冲记录的销售流水直接进行待核销处理
                        insertSaleFlows.AddRange(saleFlows);
                    }
                    else
                    {
                        //暂存明细数据,匹配销售数据
                        foreach (t_im_flow saleFlow in saleFlows)
                        {
                            // copyQty is the quantity before matching, and the insert test uses
                            // it. Every flow whose original quantity was non-zero or null is
                            // inserted, carrying the remainder left by AntiReversalMain made
                            // non-negative. FormatQty in InsertSuspendFlow then applies the sign
                            // of its transaction type.
                            decimal? copyQty = saleFlow.real_qty;
                            AntiReversalMain(saleFlow, suspendFlows, branchs);
                            if (copyQty != 0 || copyQty == null)
                            {
                                if (saleFlow.real_qty < 0)
                                {
                                    saleFlow.real_qty = -saleFlow.real_qty;
                                }
                                insertSaleFlows.Add(saleFlow);
                            }
                            // The lambda captures this iteration's saleFlow and copyQty, and runs
                            // only after InsertSuspendFlow has read the remainders.
                            restores.Add(() => saleFlow.real_qty = copyQty);
                        }
                    }
                    if (insertSaleFlows.Count > 0)
                    {
                        //销售挂单待核销流水
                        InsertSuspendFlow(insertSaleFlows);
                    }
                    // After the restore the tracked flows hold their original real_qty again, so
                    // Save writes batch_flag "1" and leaves the quantity unchanged.
                    restores.ForEach(r => r());
                    //修改业务流水,反冲销状态成功
                    UpdateSaleFlowBatchFlag(saleFlows);

                    // Save writes, before Commit, the new pending rows, the deletions, the out_qty
                    // changes on pending rows and the flow flags.
                    base.Repository.Save();

                    dbContextTransaction.Commit();
                    suspendFlows = null;
                    insertSaleFlows = null;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    dbContextTransaction.Rollback();
                    // Rollback does not clear the shared context, so tracked entries are reset
                    // here. Added entries are detached, and modified or deleted ones get their
                    // original values and become unchanged. Without this, the next batch's Save
                    // would write this batch's changes. The error goes to err and is not rethrown,
                    // so the remaining batches still run.
                    foreach (var entry in Repository.ChangeTracker.Entries().ToList())
                    {
                        if (entry.State == System.Data.Entity.EntityState.Added)
                        {
                            entry.State = System.Data.Entity.EntityState.Detached;
                        }
                        else if (entry.State == System.Data.Entity.EntityState.Modified || entry.State == System.Data.Entity.EntityState.Deleted)
                        {
                            entry.CurrentValues.SetValues(entry.OriginalValues);
                            entry.State = System.Data.Entity.EntityState.Unchanged;
                        }
                    }
                    err.AppendFormat("核销失败！##{0}##{1}。", ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// 处理暂存表反冲销的工作流程
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="size"></param>
        /// <param name="limit"></param>
        /// <param name="outFilters"></param>
        /// <param name="suspendFilters"></param>
        /// <param name="err"></param>
        private void SuspendDataWorker(decimal flowId, int size, int limit, List<Expression<Func<t_im_flow, bool>>> outFilters, List<Expression<Func<t_im_batch_suspend, bool>>> suspendFilters, ref StringBuilder err)
        {
            int total = 0;
            int batch = 0;
            total = limit;
            // limit sets the number of passes and size the flows per pass. Example: limit 2000 and
            // size 500 give four passes.
            FormatBatch(total, size, out batch);
            // Open branches are loaded once for all passes.
            List<t_bd_branch_info_dx> branchs = GetBranchs();
            //按批次执行挂单待核销匹配
            for (int i = 0; i < batch; i++)
            {
                // Each pass reads up to size flows without batch_flag "1". A successful pass flags
                // them, so the next, identical query reaches new rows.
                List<t_im_flow> saleFlows = GetSaleFlows(outFilters, size);
                if (saleFlows == null || saleFlows.Count == 0)
                {
                    // An empty pass does not end the loop; the remaining passes still run their
                    // queries.
                    continue;
                }
                var saleFlow = new
                {
                    itemNos = saleFlows.Select(c => c.item_no).ToList()
                };
                // The caller's suspend filters are copied, so the item filter added here stays
                // local to this pass.
                List<Expression<Func<t_im_batch_suspend, bool>>> filters = new List<Expression<Func<t_im_batch_suspend, bool>>>(suspendFilters);
                // Candidates are limited to the items of this pass; Contains over the item list
                // becomes an IN test in SQL.
                if (saleFlow.itemNos != null && saleFlow.itemNos.Count > 0)
                {
                    filters.Add(c => saleFlow.itemNos.Contains(c.item_no));
                }
                // Up to limit candidate pending rows are read, not size.
                List<t_im_batch_suspend> suspendFlows = GetSuspendFlows(filters, limit);
                // The candidate rows come from the same context, so deletions and out_qty changes
                // made during matching are saved by SuspendDataCore.
                SuspendDataCore(suspendFlows, saleFlows, branchs, ref err);
                saleFlows = null;
                saleFlow = null;
                filters = null;
                suspendFlows = null;
            }
        }

        /// <summary>
        /// 获取销售数据并进行反冲销
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="size"></param>
        /// <param name="limit"></param>
        private void SuspendOutData(decimal flowId, int size, int limit, ref StringBuilder err)
        {
            // Outgoing flows get pending return-type rows as candidates.
            List<Expression<Func<t_im_flow, bool>>> outFilters = GetFlowOutDataExpression(flowId);
            List<Expression<Func<t_im_batch_suspend, bool>>> suspendFilters = GetSuspendReturnDataExpression();
            SuspendDataWorker(flowId, size, limit, outFilters, suspendFilters, ref err);
        }

        /// <summary>
        /// 获取退货数据并进行反冲销
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="size"></param>
        /// <param name="limit"></param>
        private void SuspendReturnData(decimal flowId, int size, int limit, ref StringBuilder err)
        {
            // Return flows (RO, RI, PT with sale_way B) get pending outgoing rows as candidates.
            List<Expression<Func<t_im_flow, bool>>> outFilters = GetFlowReturnDataExpression(flowId);
            List<Expression<Func<t_im_batch_suspend, bool>>> suspendFilters = GetSuspendOutDataExpression();
            SuspendDataWorker(flowId, size, limit, outFilters, suspendFilters, ref err);
        }

        /// <summary>
        /// 获取销售和退货数据并进行反冲销
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="size"></param>
        /// <param name="limit"></param>
        private void SuspendData(decimal flowId, int size, int limit, ref StringBuilder err)
        {
            // Outgoing flows finish all their passes before returns start.
            SuspendOutData(flowId, size, limit, ref err);
            SuspendReturnData(flowId, size, limit, ref err);
        }
        //核销入口
        private void WriteOffData(decimal flowId, int size, int limit, ref StringBuilder err) {
            // Pending rows are written off first, then outgoing flows, then returns; each step
            // runs its own batched passes.
            WriteOffSuspendData(size, limit, ref err);
            WriteOffSaleData(flowId, size, limit, ref err);
            WriteOffReturnData(flowId, size, limit, ref err);
        }
        /// <summary>
        /// 核销
        /// </summary>
        /// <param name="saleFlow"></param>
        /// <param name="branchs"></param>
        /// <param name="batchOutFlows"></param>
        /// <returns></returns>
        private void WriteOffCore(t_im_flow saleFlow, List<t_bd_branch_info_dx> branchs, ref List<t_im_batch_out> batchOutFlows) {
            // A null or zero real_qty is rejected with ArgumentNullException, since the deduction
            // below needs a quantity.
            if (saleFlow.real_qty == null || saleFlow.real_qty.GetValueOrDefault() == 0) {
                throw new ArgumentNullException("real_qty", "核销批次时出库流水real_qty缺少值。");
            }
            // Batch rows with non-zero settle_qty are reloaded on each call. They come through the
            // context, so changes made below are saved by the caller's Save.
            List<t_im_batch> batchFlows = GetBatchFlows();
            // batchFlow starts as an empty object, not null, so later tests check for null (from
            // Find) and for an empty batch_no.
            t_im_batch batchFlow = new t_im_batch();
            #region 最高优先级匹配业务单号
            //如果为: 销售退货,PLU修改,PLU修改(部份退商品)
            if ("RO,GO".Contains(saleFlow.trans_no)) {
                List<t_im_batch> tmpBatchFlows = null;
                // For RO and GO, the flow's voucher_no names a t_pm_sheet_master sheet. That
                // sheet's own voucher_no is tried as the batch number, together with supplier,
                // item and branch.
                t_pm_sheet_master master = Repository.t_pm_sheet_master.Where(c => c.sheet_no == saleFlow.voucher_no).FirstOrDefault();
                if (master != null && !String.IsNullOrEmpty(master.voucher_no)) {
                    //按原始单据号核销
                    batchFlow = batchFlows.Find(c => c.batch_no == master.voucher_no && c.supcust_no == master.supcust_no && c.item_no == saleFlow.item_no && c.branch_no == saleFlow.branch_no);
                }
                // Without an exact batch, the newest batch by oper_date for the same supplier,
                // item and branch is taken.
                if (batchFlow == null || String.IsNullOrEmpty(batchFlow.batch_no)) {
                    //业务单安供应商,商品,机构找原始业务单核销
                    tmpBatchFlows = batchFlows.FindAll(c => c.supcust_no == master.supcust_no && c.item_no == saleFlow.item_no && c.branch_no == saleFlow.branch_no)
                        .OrderByDescending(c => c.oper_date).ToList();
                    if (tmpBatchFlows != null && tmpBatchFlows.Count > 0) {
                        batchFlow = tmpBatchFlows[0];
                    }
                }
            }
            #endregion
            #region 如果没有业务单,则安商品和机构查找核销
            if (batchFlow == null || String.IsNullOrEmpty(batchFlow.batch_no)) {
                // The fallback for all types is a batch with the same trimmed item and branch.
                batchFlow = batchFlows.Find(c => c.item_no.Trim() == saleFlow.item_no.Trim() && c.branch_no.Trim() == saleFlow.branch_no.Trim());
                if (batchFlow == null) {
                    // Next, the delivery center's batches are tried. The center is found by taking
                    // the open branch equal to the flow branch's first four characters, then its
                    // apply_branch_no (not 0000) as a trade_type "2" branch.
                    t_bd_branch_info_dx branch = branchs.Where(c => c.branch_no.Trim() == saleFlow.branch_no.Trim().Substring(0, 4)).FirstOrDefault();
                    //门店优先从本门店所属配送中心销售暂存表匹配销售数据
                    if (branch != null
                        //只能发现自己所属配送中心
                        && !String.IsNullOrEmpty(branch.apply_branch_no)
                        && branch.apply_branch_no.Trim() != "0000") {
                        t_bd_branch_info_dx deliveryCenter = branchs.Where(c => c.trade_type == "2" && c.branch_no.Trim() == branch.apply_branch_no.Trim().Substring(0, 4)).FirstOrDefault();
                        if (deliveryCenter != null) {
                            batchFlow = batchFlows.Find(c => c.item_no.Trim() == saleFlow.item_no.Trim()
                                && c.branch_no.Trim().Substring(0, 4) == deliveryCenter.branch_no.Trim().Substring(0, 4));
                        }
                    }
                }
                //如果都没有则通过调出中心再次从销售暂存表匹配销售数据
                if (batchFlow == null) {
                    // The last fallback is a batch for the item under branch 0000.
                    batchFlow = batchFlows.Find(c => c.item_no.Trim() == saleFlow.item_no.Trim() && c.branch_no.Trim().Substring(0, 4) == "0000");
                }
            }
            #endregion
            // Deduction happens only for a found batch with a batch number and non-zero
            // settle_qty. Otherwise the whole flow becomes a pending row.
            if (batchFlow != null && !String.IsNullOrEmpty(batchFlow.batch_no) && batchFlow.settle_qty != 0) {
                #region 存在销售暂存表数据
                decimal? real_qty = null;
                decimal? settle_qty = batchFlow.settle_qty;
                decimal? price = GetPrice(saleFlow);
                #region 待核销流水抵扣批次表中的库存数据
                t_im_batch_out batchOutFlow = new t_im_batch_out();
                // Example: settle_qty 4 and real_qty 4 use 4 and exhaust the batch. RO and GO
                // never add to out_qty or out_amt; they are counted in ro_qty below.
                if (saleFlow.real_qty == batchFlow.settle_qty) {
                    if (!"RO,GO".Contains(saleFlow.trans_no)) {
                        batchFlow.out_qty = batchFlow.out_qty + settle_qty;
                        batchFlow.out_amt = batchFlow.out_amt + settle_qty * price;
                    }
                    real_qty = settle_qty;
                } else if (settle_qty < saleFlow.real_qty) {
                    if (!"RO,GO".Contains(saleFlow.trans_no)) {
                        batchFlow.out_qty = batchFlow.out_qty + settle_qty;
                        batchFlow.out_amt = batchFlow.out_amt + settle_qty * price;
                    }
                    saleFlow.real_qty = saleFlow.real_qty - settle_qty;
                    InsertSuspendFlow(saleFlow);
                    real_qty = settle_qty;
                } else if (settle_qty > saleFlow.real_qty) {
                    if (!"RO,GO".Contains(saleFlow.trans_no)) {
                        batchFlow.out_qty = batchFlow.out_qty + saleFlow.real_qty;
                        batchFlow.out_amt = batchFlow.out_amt + saleFlow.real_qty * price;
                    }
                    real_qty = saleFlow.real_qty;
                }
                #endregion
                #region 待核销流水抵扣批次表累计统计
                // real_qty here is the amount used. The substring tests pick the running totals
                // for sales, warehouse moves or RO/GO, each valued at the flow's price.
                if ("SO,RI,PT,LP".Contains(saleFlow.trans_no)) {
                    batchFlow.sale_qty = batchFlow.sale_qty + real_qty;
                    batchFlow.sale_amt = batchFlow.sale_amt + real_qty * price;
                }
                if ("OO,PD,TC".Contains(saleFlow.trans_no)) {
                    batchFlow.oo_qty = batchFlow.oo_qty + real_qty;
                    batchFlow.oo_amt = batchFlow.oo_amt + real_qty * price;
                }
                if ("RO,GO".Contains(saleFlow.trans_no)) {
                    batchFlow.ro_qty = batchFlow.ro_qty + real_qty;
                    batchFlow.ro_amt = batchFlow.ro_amt + real_qty * price;
                }
                // Batches with sale_way "B" also count non-RO/GO usage in dx_qty.
                if ("B".Equals(batchFlow.sale_way)) {
                    if (!"RO,GO".Contains(saleFlow.trans_no)) {
                        batchFlow.dx_qty = batchFlow.dx_qty + real_qty;
                    }
                }
                #endregion
                #region 设置批次表-剩余库存
                // settle_qty is recomputed from the totals rather than decremented: in_qty minus
                // out_qty minus ro_qty, with null totals taken as 0. Example: in 10, out 6 and ro
                // 1 give 3.
                batchFlow.settle_qty = batchFlow.in_qty - (batchFlow.out_qty ?? 0) - (batchFlow.ro_qty ?? 0);
                // paid_flag becomes "1" once no stock is left and dx_qty equals a positive al_qty.
                if (batchFlow.settle_qty == 0 && (batchFlow.dx_qty == batchFlow.al_qty && batchFlow.dx_qty > 0)) {
                    batchFlow.paid_flag = "1";
                }
                #endregion
                #region 保存批次表出库流水数据
                saleFlow.batch_flag = "1";
                // Only non-RO/GO flows produce a batch-out row. It copies the batch's keys and the
                // flow's voucher and records the amount used at the flow's price. The row goes
                // into the caller's list and is saved later.
                if (!"RO,GO".Contains(saleFlow.trans_no)) {
                    batchOutFlow.batch_no = batchFlow.batch_no;
                    batchOutFlow.in_trans_no = batchFlow.trans_no;
                    batchOutFlow.in_branch_no = batchFlow.branch_no;
                    batchOutFlow.supcust_no = batchFlow.supcust_no;
                    batchOutFlow.sale_way = batchFlow.sale_way;
                    batchOutFlow.voucher_no = saleFlow.voucher_no;
                    batchOutFlow.trans_no = saleFlow.trans_no;
                    batchOutFlow.item_no = saleFlow.item_no;
                    batchOutFlow.oper_date = saleFlow.oper_date;
                    batchOutFlow.out_qty = real_qty;
                    batchOutFlow.out_amt = price * batchOutFlow.out_qty;
                    batchOutFlow.dx_qty = "B".Equals(batchFlow.sale_way) ? real_qty : 0;
                    batchOutFlow.al_qty = 0;
                    batchOutFlow.paid_flag = "0";
                    batchOutFlows.Add(batchOutFlow);
                }
                #endregion
                #endregion
                // A matched flow returns here; the InsertSuspendFlow below runs only when no
                // usable batch was found.
                return;
            }
            //如果都没有则新增挂单流水
            InsertSuspendFlow(saleFlow);
            saleFlow.batch_flag = "1";
        }
        //批量核销入口方法
        private void WriteOffSuspendData(int size, int limit, List<Expression<Func<t_im_batch_suspend, bool>>> filters, ref StringBuilder err, int orderBy = 0) {
            int total = 0;
            int batch = 0;
            total = limit;
            // The pass count is limit divided by size, rounded up, and at least one.
            FormatBatch(total, size, out batch);
            List<t_bd_branch_info_dx> branchs = GetBranchs();
            // Batch rows are loaded once here for all passes, while WriteOffCore reloads them per
            // flow.
            List<t_im_batch> batchFlows = GetBatchFlows();
            //补充 核销条件,商品必须存在批次表中还有库存
            var batchFlow = new {
                itemNos = batchFlows.Select(c => c.item_no).ToList()
            };
            // The item filter is appended to the caller's list, so only pending rows for items
            // with open batch stock are read. Callers build a fresh list each time.
            filters.Add(c => batchFlow.itemNos.Contains(c.item_no));
            //按批次执行挂单待核销匹配
            for (int i = 0; i < batch; i++) {
                // Each pass reads up to size pending rows in the order chosen by orderBy, and
                // hands them with the batch rows and branches to WriteOffSuspendDataCore.
                List<t_im_batch_suspend> suspendFlows = GetSuspendFlows(filters, size, orderBy);
                WriteOffSuspendDataCore(batchFlows, suspendFlows, branchs, ref err);
            }
        }
        //暂存核销
        private void WriteOffSuspendSaleData(int size, int limit, ref StringBuilder err) {
            // Pending outgoing rows are read in default order (0).
            List<Expression<Func<t_im_batch_suspend, bool>>> filters = GetSuspendOutDataExpression();
            WriteOffSuspendData(size, limit, filters, ref err, 0);
        }
        //暂存退货
        private void WriteOffSuspendReturnData(int size, int limit, ref StringBuilder err) {
            // Pending return rows are read newest oper_date first (1).
            List<Expression<Func<t_im_batch_suspend, bool>>> filters = GetSuspendReturnDataExpression();
            WriteOffSuspendData(size, limit, filters, ref err, 1);
        }
        //暂存核销
        private void WriteOffSuspendData(int size, int limit, ref StringBuilder err) {
            WriteOffSuspendSaleData(size, limit, ref err);
            WriteOffSuspendReturnData(size, limit, ref err);
        }
        //核销入口
        private void WriteOffSaleData(decimal flowId, int size, int limit, ref StringBuilder err) {
            // Outgoing flows use pending return filters. The two numbers are passed to
            // WriteOffWorker in the reverse order from WriteOffReturnData.
            List<Expression<Func<t_im_flow, bool>>> saleFilters = GetFlowOutDataExpression(flowId);
            List<Expression<Func<t_im_batch_suspend, bool>>> suspendFilters = GetSuspendReturnDataExpression();
            WriteOffWorker(flowId, size, limit, saleFilters, suspendFilters, ref err, 0, 1);
        }
        //退货核销
        private void WriteOffReturnData(decimal flowId, int size, int limit, ref StringBuilder err) {
            List<Expression<Func<t_im_flow, bool>>> saleFilters = GetFlowReturnDataExpression(flowId);
            List<Expression<Func<t_im_batch_suspend, bool>>> suspendFilters = GetSuspendOutSaleDataExpression();
            WriteOffWorker(flowId, size, limit, saleFilters, suspendFilters, ref err, 1, 0);
        }
        /// <summary>
        /// 获取出库流水总笔数
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        private int GetSaleFlowTotal(List<Expression<Func<t_im_flow, bool>>> filters) {
            int total = 0;
            decimal flow_id = 0;
            // The latest breakpoint is taken by oper_date, then flow_id; with no rows, flow_id
            // stays 0.
            var dumpFlows = base.Repository.t_sys_batch_breakpoint.OrderByDescending(b => b.oper_date).ThenByDescending(b => b.flow_id).Select(b => b.flow_id);
            flow_id = dumpFlows.Count() > 0 ? Convert.ToDecimal(dumpFlows.FirstOrDefault()) : 0;
            // The result depends only on that breakpoint and t_im_flow: the highest flow_id above
            // the breakpoint, cast to int, or 0 when there is none.
            total = (int)base.Repository.t_im_flow.Where(b => b.flow_id > flow_id).OrderByDescending(b => b.flow_id).Select(b => b.flow_id).FirstOrDefault();
            return total;
        }

        /// <summary>
        /// 获取批次数
        /// </summary>
        /// <returns></returns>
        private int GetBatchFlowTotal()
        {
            int total = 0;
            // Counts batch rows that still have stock (settle_qty above 0).
            total = base.Repository.t_im_batch.Where(b => b.settle_qty != null && b.settle_qty > new decimal(0)).Select(b => new
            {
                flow_id = b.flow_id
            }).Count();
            return total;
        }

        /// <summary>
        /// 获取暂存流水记录笔数
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        private int GetSuspendFlowTotal(List<Expression<Func<t_im_batch_suspend, bool>>> filters = null)
        {
            int total = 0;
            // Without filters the whole suspend table is counted; each filter adds an AND
            // condition to the SQL.
            var query = base.Repository.t_im_batch_suspend.Select(b => b);
            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    query = query.Where(filter);
                }
            }
            total = query.Count();
            return total;
        }
        /// <summary>
        /// 根据条件从t_im_flow表中获取出,退,损数据
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="limit"></param>
        /// <param name="orderBy">0 - 平常降序; 1- 调整降序</param>
        /// <returns></returns>
        private List<t_im_flow> GetSaleFlows(List<Expression<Func<t_im_flow, bool>>> filters, int? limit, int? orderBy = 0) {
            List<t_im_flow> saleFlows = new List<t_im_flow>();
            // Rows already flagged batch_flag "1" are always excluded before the caller's filters
            // apply.
            var query = base.Repository.t_im_flow.Where(b => b.batch_flag != "1").Select(b => b);
            if (filters != null) {
                foreach (var filter in filters) {
                    query = query.Where(filter);
                }
            }
            if (limit != null) {
                // orderBy 1 takes the newest oper_date first. Otherwise Take runs without ORDER
                // BY, and SQL Server then guarantees no row order.
                if (orderBy != null && orderBy == 1) {
                    saleFlows = query.OrderByDescending(c => c.oper_date).Take(SIConverter.TryInt(limit)).ToList();
                } else {
                    saleFlows = query.Take(SIConverter.TryInt(limit)).ToList();
                }
            } else {
                if (orderBy != null && orderBy == 1) {
                    saleFlows = query.OrderByDescending(c => c.oper_date).ToList();
                } else {
                    saleFlows = query.ToList();
                }
            }
            return saleFlows;
        }
        /// <summary>
        /// 获取暂存记录
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="limit"></param>
        /// <param name="orderBy">0 - 平常降序; 1- 调整降序</param>
        /// <returns></returns>
        private List<t_im_batch_suspend> GetSuspendFlows(List<Expression<Func<t_im_batch_suspend, bool>>> filters, int? limit = null, int orderBy = 0)
        {
            List<t_im_batch_suspend> saleFlows = new List<t_im_batch_suspend>();
            // Works like GetSaleFlows but without the batch_flag filter; a null limit reads every
            // matching row.
            var query = base.Repository.t_im_batch_suspend.Select(b => b);
            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    query = query.Where(filter);
                }
            }

            if (limit != null)
            {
                if (orderBy == 1)
                {
                    saleFlows = query.OrderByDescending(c => c.oper_date).Take(SIConverter.TryInt(limit)).ToList();
                }
                else
                {
                    saleFlows = query.Take(SIConverter.TryInt(limit)).ToList();
                }
            }
            else
            {
                if (orderBy == 1)
                {
                    saleFlows = query.OrderByDescending(c => c.oper_date).ToList();
                }
                else
                {
                    saleFlows = query.ToList();
                }
            }
            return saleFlows;
        }

        /// <summary>
        /// 获取当前批次表记录
        /// </summary>
        /// <returns></returns>
        private List<t_im_batch> GetBatchFlows()
        {
            List<t_im_batch> batchFlows = new List<t_im_batch>();
            // Loads every batch row with non-zero settle_qty into memory; callers search this list
            // with Find and LINQ to Objects.
            var query = base.Repository.t_im_batch.Where(b => b.settle_qty != new decimal(0));
            batchFlows = query.ToList();
            return batchFlows;
        }

        private List<t_bd_branch_info_dx> GetBranchs()
        {
            // Loads only open branches (IsClose "0"), projected to the four fields used for branch
            // and delivery-center lookups.
            return base.Repository.t_bd_branch_info.Where(c => c.IsClose == "0")
                .Select(c => new t_bd_branch_info_dx
                {
                    branch_no = c.branch_no,
                    apply_branch_no = c.apply_branch_no,
                    branch_header = c.branch_header,
                    trade_type = c.trade_type
                }).ToList();
        }

        private List<t_pm_sheet_master_dx> GetMasters(List<string> voucherNos)
        {
            // Returns approved sheets (approve_flag "1") whose sheet_no is in the list; Contains
            // becomes an IN test in SQL.
            return base.Repository.t_pm_sheet_master
                    .Where(c => c.approve_flag == "1" && voucherNos.Contains(c.sheet_no))
                    .Select(c => new t_pm_sheet_master_dx
                    {
                        supcust_no = c.supcust_no,
                        voucher_no = c.voucher_no,
                        sheet_no = c.sheet_no
                    }).ToList();
        }

        private List<string> GetSaleTransNo()
        {
            // A new list is built per call; AntiReversalCore checks pending entries' trans_no
            // against it.
            return new List<string>(){
                "SO","RI","PT","LP","TC"
            };
        }

        private List<string> GetWarehouseTransNo()
        {
            return new List<string>(){
                "OO","PD"
            };
        }

        /// <summary>
        /// 出库数据过滤条件
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private List<Expression<Func<t_im_flow, bool>>> GetFlowDataExpression(decimal? flowId = null)
        {
            List<Expression<Func<t_im_flow, bool>>> filters = new List<Expression<Func<t_im_flow, bool>>>();
            // Covers both directions plus the PI and GI types; an optional flowId adds flow_id <=
            // flowId.
            filters.Add(c => c.trans_no == "RO" || c.trans_no == "SO" || c.trans_no == "RI" || c.trans_no == "PT" || c.trans_no == "LP" || c.trans_no == "PI" || c.trans_no == "GI" || c.trans_no == "OO" || c.trans_no == "PD" || c.trans_no == "GO");
            if (flowId != null)
            {
                filters.Add(c => c.flow_id <= flowId);
            }
            return filters;
        }

        /// <summary>
        /// 销售退货及完美退货过滤条件
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private List<Expression<Func<t_im_flow, bool>>> GetFlowReturnDataExpression(decimal? flowId = null)
        {
            List<Expression<Func<t_im_flow, bool>>> filters = new List<Expression<Func<t_im_flow, bool>>>();
            // Return flows are RO, RI, and PT only with sale_way B, the same PT case that
            // FormatQty negates.
            filters.Add(c => c.trans_no == "RO" || c.trans_no == "RI" || (c.trans_no == "PT" && c.sale_way == "B"));
            if (flowId != null)
            {
                filters.Add(c => c.flow_id <= flowId);
            }
            return filters;
        }

        /// <summary>
        /// 出库过滤条件
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private List<Expression<Func<t_im_flow, bool>>> GetFlowOutDataExpression(decimal? flowId = null)
        {
            List<Expression<Func<t_im_flow, bool>>> filters = new List<Expression<Func<t_im_flow, bool>>>();
            // OO and PD count only with db_no "-", and PT only with sale_way A or C.
            filters.Add(c => c.trans_no == "SO" || (c.trans_no == "PT" && c.sale_way == "C") || (c.trans_no == "PT" && c.sale_way == "A")
            || c.trans_no == "LP" || (c.trans_no == "OO" && c.db_no == "-") || (c.trans_no == "PD" && c.db_no == "-") || c.trans_no == "TC");
            if (flowId != null)
            {
                filters.Add(c => c.flow_id <= flowId);
            }
            return filters;
        }

        private List<Expression<Func<t_im_batch_suspend, bool>>> GetSuspendReturnDataExpression(decimal? flowId = null)
        {
            List<Expression<Func<t_im_batch_suspend, bool>>> filters = new List<Expression<Func<t_im_batch_suspend, bool>>>();
            // Pending rows store signed quantities, so PT returns are recognised by out_qty < 0.
            // RO and RI need no sign test.
            filters.Add(c => c.trans_no == "RO" || c.trans_no == "RI" || (c.trans_no == "PT" && c.out_qty < 0));
            if (flowId != null)
            {
                filters.Add(c => c.flow_id <= flowId);
            }
            return filters;
        }

        /// <summary>
        /// 销售出库过滤条件
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private List<Expression<Func<t_im_batch_suspend, bool>>> GetSuspendOutDataExpression(decimal? flowId = null)
        {
            List<Expression<Func<t_im_batch_suspend, bool>>> filters = new List<Expression<Func<t_im_batch_suspend, bool>>>();
            // PT, OO and PD pending rows count as outgoing only with positive out_qty; SO, LP and
            // TC count at any sign.
            filters.Add(c => c.trans_no == "SO" || (c.trans_no == "PT" && c.out_qty > 0)
            || c.trans_no == "LP" || (c.trans_no == "OO" && c.out_qty > 0) || (c.trans_no == "PD" && c.out_qty > 0) || c.trans_no == "TC");
            if (flowId != null)
            {
                filters.Add(c => c.flow_id <= flowId);
            }
            return filters;
        }

        /// <summary>
        /// 只查询 门店销售,门店配货
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private List<Expression<Func<t_im_batch_suspend, bool>>> GetSuspendOutSaleDataExpression(decimal? flowId = null)
        {
            List<Expression<Func<t_im_batch_suspend, bool>>> filters = new List<Expression<Func<t_im_batch_suspend, bool>>>();
            // Every type here needs out_qty > 0, whereas GetSuspendOutDataExpression accepts SO,
            // LP and TC at any sign.
            filters.Add(c => (c.trans_no == "SO" && c.out_qty > 0) || (c.trans_no == "PT" && c.out_qty > 0)
            || (c.trans_no == "LP" && c.out_qty > 0) || (c.trans_no == "TC" && c.out_qty > 0));
            if (flowId != null)
            {
                filters.Add(c => c.flow_id <= flowId);
            }
            return filters;
        }

        /// <summary>
        /// 过滤仓库按单
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private List<Expression<Func<t_im_batch_suspend, bool>>> GetSuspendOutWarehouseDataExpression(decimal? flowId = null)
        {
            List<Expression<Func<t_im_batch_suspend, bool>>> filters = new List<Expression<Func<t_im_batch_suspend, bool>>>();
            // Leaves only the warehouse types OO and PD, with positive out_qty.
            filters.Add(c => (c.trans_no == "OO" && c.out_qty > 0) || (c.trans_no == "PD" && c.out_qty > 0));
            if (flowId != null)
            {
                filters.Add(c => c.flow_id <= flowId);
            }
            return filters;
        }

        private decimal? FormatQty(t_im_flow item)
        {
            decimal? real_qty = null;
            // RI, and PT with sale_way B, are negated. PT with a sale_way other than A, B or C
            // gives null, and other types pass through. Example: RI with real_qty 3 gives -3; SO
            // with 3 gives 3.
            switch (item.trans_no)
            {
                case "RI":
                    {
                        real_qty = -item.real_qty;
                        break;
                    }
                case "PT":
                    {
                        if (item.sale_way == "A" || item.sale_way == "C")
                        {
                            real_qty = item.real_qty;
                        }
                        else if (item.sale_way == "B")
                        {
                            real_qty = -item.real_qty;
                        }
                        break;
                    }
                default:
                    {
                        real_qty = item.real_qty;
                        break;
                    }
            }
            return real_qty;
        }

        private decimal? GetPrice(t_im_flow item)
        {
            decimal? price = null;
            // The tests are substring checks on comma-separated text. Sale types use sale_price,
            // and OO, PD, TC, RO and GO use price. Anything else gives null, so amounts built from
            // it are null.
            if ("SO,RI,PT,LP".Contains(item.trans_no)) {
                price = item.sale_price;
            } else if ("OO,PD,TC".Contains(item.trans_no)) {
                price = item.price;
            } else if ("RO,GO".Contains(item.trans_no)) {
                price = item.price;
            }
            return price;
        }

        private void FormatBatch(int total, int limit, out int batch)
        {
            int mod = 0;
            // Returns total divided by limit, rounded up, and at least 1. Example: total 1200 and
            // limit 500 give 2 with remainder 200, so 3; total 0 gives 1. With total above limit,
            // a limit of zero makes the division throw.
            if (total <= limit)
            {
                batch = 1;
                return;
            }
            batch = total / limit;
            mod = total % limit;
            if (mod > 0)
            {
                batch = batch + 1;
            }
        }

        private void UpdateSaleFlowBatchFlag(List<t_im_flow> flows)
        {
            // Marks the tracked flows. The flag is written at the next Save and keeps GetSaleFlows
            // from reading them again.
            foreach (var item in flows)
            {
                item.batch_flag = "1";
            }
        }

        /// <summary>
        /// 获取最大流水号
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private decimal GetMaxFlowId(decimal flowId)
        {
            // Returns the highest flow_id above flowId, or 0 when there is none; WriteOff treats 0
            // as "no new flows".
            string sql = @"
                select top 1 flow_id from t_im_flow as a where 1=1 and a.flow_id > @flow_id order by a.flow_id desc
            ";
            List<GetMaxFlowIdDTO> dtos = base.Repository.Database.SqlQuery<GetMaxFlowIdDTO>(sql, new SqlParameter[] {
                new SqlParameter("@flow_id", flowId)
            }).ToList();
            if (dtos != null && dtos.Count > 0)
            {
                return dtos[0].flow_id;
            }
            return 0;
        }

        private decimal GetMaxFlowId(DateTime writeDate)
        {
            // Returns the highest flow_id with oper_date at or before writeDate, read with NOLOCK,
            // or 0 when none. GetPreNumber uses it as its upper bound.
            string sql = string.Format(@"
select top 1 flow_id from t_im_flow with(nolock) where oper_date <= @oper_date
order by flow_id desc");
            List<GetMaxFlowIdDTO> dtos = base.Repository.Database.SqlQuery<GetMaxFlowIdDTO>(sql, new SqlParameter[] {
                 new SqlParameter("@oper_date", writeDate)
            }).ToList();
            if (dtos != null && dtos.Count > 0)
            {
                return dtos[0].flow_id;
            }
            return 0;
        }

        /// <summary>
        /// 插入断点
        /// </summary>
        /// <param name="item"></param>
        private void InsertBreakpoint(t_sys_batch_breakpoint item)
        {
            // A breakpoint is added only if none has the same flow_id. Save runs at once, not
            // together with a caller's batch.
            var flow = base.Repository.t_sys_batch_breakpoint.Where(c => c.flow_id == item.flow_id)
                .FirstOrDefault();
            if (flow == null)
            {
                base.Repository.t_sys_batch_breakpoint.Add(item);
                base.Repository.Save();
            }
        }

        //批量插入出库
        private void InsertBatchOutFlow(List<t_im_batch_out> batchOutFlows)
        {
            // Only stages the rows; they are written at the next Save.
            base.Repository.t_im_batch_out.AddRange(batchOutFlows);
        }

        /// <summary>
        /// 删除挂单
        /// </summary>
        /// <param name="suspendFlow"></param>
        private void DeleteSuspendFlow(t_im_batch_suspend suspendFlow)
        {
            // Attach makes the context track the entry so Remove can mark it deleted; the row is
            // removed at the next Save.
            base.Repository.t_im_batch_suspend.Attach(suspendFlow);
            base.Repository.t_im_batch_suspend.Remove(suspendFlow);
        }

        /// <summary>
        /// 生成挂单待核销记录
        /// </summary>
        /// <param name="saleFlows"></param>
        private void InsertSuspendFlow(List<t_im_flow> saleFlows)
        {
            List<t_im_batch_suspend> suspendFlows = new List<t_im_batch_suspend>();
            foreach (var saleFlow in saleFlows)
            {
                t_im_batch_suspend sf = new t_im_batch_suspend();
                sf.voucher_no = saleFlow.voucher_no;
                sf.trans_no = saleFlow.trans_no;
                sf.branch_no = saleFlow.branch_no;
                sf.item_no = saleFlow.item_no;
                sf.oper_date = saleFlow.oper_date;
                // out_qty keeps the sign from FormatQty, which the suspend filters rely on. A null
                // quantity or price leaves out_amt null. Example: RI with real_qty 2 at sale_price
                // 10 gives out_qty -2 and out_amt -20.
                sf.out_qty = FormatQty(saleFlow);
                sf.out_amt = sf.out_qty * GetPrice(saleFlow);
                sf.memo = saleFlow.memo;
                suspendFlows.Add(sf);
            }
            base.Repository.t_im_batch_suspend.AddRange(suspendFlows);
        }

        /// <summary>
        /// 生成挂单待核销记录
        /// </summary>
        /// <param name="saleFlow"></param>
        private void InsertSuspendFlow(t_im_flow saleFlow)
        {
            // Wraps a single flow so the list overload does the mapping, as WriteOffCore needs for
            // remainders and unmatched flows.
            List<t_im_flow> saleFlows = new List<t_im_flow>();
            saleFlows.Add(saleFlow);
            InsertSuspendFlow(saleFlows);
        }
    }
}
