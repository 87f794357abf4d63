/*
 * Decides whether a write-off run may start, runs it in chunks through the pr_batch_hx_loop stored
 * procedure, and offsets flow rows against pending rows in t_im_batch_suspend. CheckIsPeekSheeting
 * and IsHavingWriteOff are gates, UpdateStatus sets the breakpoint status, and WriteOff ends by
 * reading the latest breakpoint. The in-memory path runs from SuspendDataCore to AntiReversalMain,
 * then to AntiReversalSale and AntiReversalWarehouse, and then through AntiReversalWorker to
 * AntiReversalCore. That path changes quantities on tracked entities and stages inserts and
 * deletions in the shared EF context. Nothing reaches the database until Repository.Save runs
 * inside the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Core.Dto.Integrate;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Web;
using EVMETOR.ESHOP5.Common;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Fim {
    /// <summary>
    /// 2018-07-18 17:16:30
    /// 连锁商品进销存--代送进销存--指导价处理相关
    /// </summary>
    public partial class DZGuideAppService : BaseAppService {
        /// <summary>
        /// 判断是否可以操作
        /// </summary>
        /// <returns></returns>
        public bool CheckIsPeekSheeting() {
            // Counts sheet headers written in the last ten minutes in two tables. UNION ALL keeps
            // both counts as separate rows even when they are equal. NOLOCK reads without waiting
            // on open writes.
            string sql = @"
SELECT COUNT(1) AS C FROM t_pm_sheet_master WITH(NOLOCK) WHERE oper_date > DATEADD(MINUTE,-10,GETDATE())
UNION ALL
SELECT COUNT(1) AS C FROM t_im_sheet_master WITH(NOLOCK) WHERE oper_date > DATEADD(MINUTE,-10,GETDATE())
";
            // The query runs on its own SqlConnection, built from the EF connection string, so it
            // stays outside any context transaction; the finally block closes it.
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(this.Repository.Database.Connection.ConnectionString);
            if (conn.State != ConnectionState.Open) {
                conn.Open();
            }
            try {
                SqlCommand selectCommand = new SqlCommand(sql, conn);
                DataTable dt = new DataTable();
                System.Data.SqlClient.SqlDataAdapter sda = new SqlDataAdapter(selectCommand);
                sda.Fill(dt);
                // Exactly two rows are expected: first t_pm_sheet_master, then t_im_sheet_master.
                // Either count above 40 reports busy. Example: counts 12 and 41 return true; 40
                // and 40 return false; any other row count returns false.
                if (dt != null && dt.Rows.Count == 2) {
                    if (SIConverter.TryInt(dt.Rows[0][0], 0) > 40 || SIConverter.TryInt(dt.Rows[1][0], 0) > 40) {
                        return true;
                    }

                }
                return false;
            } catch (Exception ex) {
                Logger.Error(ex);
                // The error is logged and thrown again, so a failed query never reads as "not
                // busy".
                throw ex;
            } finally {
                conn.Close();
            }
        }
        /// <summary>
        /// 判断是否进行核销和开启核销功能
        /// </summary>
        /// <returns></returns>
        public bool IsHavingWriteOff() {
            // Reads the status of the newest breakpoint, ordered by oper_date and then by flow_id
            // for ties. An empty table gives null and therefore false.
            var query1 = this.Repository.t_sys_batch_breakpoint.OrderByDescending(b => b.oper_date)
                            .ThenByDescending(b => b.flow_id)
                            .Select(b => b.status);
            string writeoffFlag = query1.FirstOrDefault();
            if (writeoffFlag == "1") {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 开启核销
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool UpdateStatus(int status) {
            try {
                // With no WHERE clause, every breakpoint row takes the new status. The status is
                // sent as text, so 1 is stored as "1", the value IsHavingWriteOff compares with.
                string sql = @"update t_sys_batch_breakpoint set [status] = @status ";
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@status", status.ToString()) };
                Repository.Database.ExecuteSqlCommand(sql, parameters);
                return true;
            } catch (Exception e) {
                Logger.Error(e);
                // Failures are logged and reported as false rather than thrown.
                return false;
            }
        }

        /// <summary>
        /// 2018-07-28 16:58:32
        /// 自动核销
        /// </summary>
        /// <param name="flowId">批处理商品上一次处理的最大流水号</param>
        /// <param name="limit">处理总量</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public DZBreakpointDTO WriteOff(decimal flowId, int limit, string operID, string branchNo, ref string msg) {
            DZBreakpointDTO result = new DZBreakpointDTO();
            StringBuilder err = new StringBuilder();
            // Each procedure call handles at most 500 rows; a limit of 0 means 2000.
            int per_limit = 500;
            if (limit == 0) {
                limit = 2000;
            }
            #region 直接核销
            // GetMaxFlowId returns 0 only when no flow row lies above flowId. Only then is the
            // suspend table counted, and the run stops with a message when that count is 0 too.
            // When newer flows exist, pending rows are not checked.
            var maxFlowId = GetMaxFlowId(flowId);
            if (maxFlowId == 0) {
                var report = GetSuspendFlowTotal();
                if (report == 0) {
                    msg = string.Format(@"没有需要核销的数据！");
                    return result;
                }
            }
            #endregion
            #region 批处理
            try {
                System.Data.SqlClient.SqlParameter[] parameters = null;
                // The new identifier only links the log lines of one run.
                string identify = Guid.NewGuid().ToString("N");
                Logger.InfoFormat("从flow_id={0} 开始，批处理数据行数 {1} 标识 {2}", flowId, limit, identify);
                // limit drops by 500 each pass, so the last pass sends the remainder. Example:
                // limit 1200 sends 500, 500 and 200, and the loop ends at -300. A negative limit
                // skips the loop but still reads the breakpoint.
                for (; limit > 0; limit -= per_limit) {
                    if (limit > per_limit) {
                        parameters = new System.Data.SqlClient.SqlParameter[]{
                        new System.Data.SqlClient.SqlParameter("@per_cnt", per_limit),
                    };
                        Logger.InfoFormat("从flow_id={0} 开始，批处理数据行数 {1} 本次处理行数 {2} 标识 {3}", flowId, limit, per_limit, identify);
                    }
                    else {
                        parameters = new System.Data.SqlClient.SqlParameter[]{
                        new System.Data.SqlClient.SqlParameter("@per_cnt", limit ),
                    };
                        Logger.InfoFormat("从flow_id={0} 开始，批处理数据行数 {1} 本次处理行数 {2} 标识 {3}", flowId, limit, limit, identify);
                    }
                    // Each chunk commits in its own transaction, so chunks committed before a
                    // failure stay applied. The failing chunk is rolled back and its exception
                    // rethrown to the outer catch. flowId appears only in logs; the procedure
                    // receives just @per_cnt.
                    using (var trans = this.Repository.Database.BeginTransaction()) {
                        try {
                            var queryResult = this.Repository.Database.SqlQuery<pr_batch_hx_loop_result>("pr_batch_hx_loop @per_cnt", parameters).ToList();

                            trans.Commit();
                            Logger.Info(queryResult);
                        } catch (Exception e) {
                            Logger.Error(e);
                            trans.Rollback();
                            throw e;
                        }
                    }
                }
                // 查询出核销最后的断点信息
                result = GetLatestBreakpoint();
                return result;
            } catch (Exception e) {
                Logger.Error(e);
                // On failure, msg carries the error text and stack trace, and the returned DTO is
                // the empty one created at the start.
                msg = string.Format(@"核销失败！##{0}##{1}", e.Message, e.StackTrace);
                return result;
            }
            #endregion
        }

        #region 反冲


        //反冲核心部分
        private void AntiReversalCore(t_im_flow saleFlow, List<t_im_batch_suspend> suspendFlows, List<Expression<Func<t_im_batch_suspend, bool>>> filters) {
            // suspendFlows is an in-memory list, so AsQueryable runs the filter expressions as
            // compiled delegates over it, not as SQL. The list keeps its members; only matched
            // entries change.
            var collection = suspendFlows.AsQueryable();
            foreach (var filter in filters) {
                collection = collection.Where(filter);
            }
            var filteredSuspendFlows = collection.ToList();
            if (filteredSuspendFlows == null || filteredSuspendFlows.Count == 0) {
                return;
            }
            // The sale row's real_qty is spent in place across entries, and matching stops once it
            // is zero or null. Entries for other items are skipped after both item numbers are
            // trimmed.
            foreach (var suspendFlow in filteredSuspendFlows) {
                if (saleFlow.real_qty == null || saleFlow.real_qty == 0) {
                    break;
                }
                if (suspendFlow.item_no.Trim() != saleFlow.item_no.Trim()) {
                    continue;
                }
                //相同的forward和return进行抵消
                if (GetSaleTransNo().Contains(suspendFlow.trans_no) && GetWarehouseTransNo().Contains(saleFlow.trans_no)) {
                    continue;
                }

                // saleQty gets its sign from FormatQty, and outQty was stored signed by
                // InsertSuspendFlow, so their sum nets opposite directions. Example: a sale of 5
                // against a pending return of -5 gives spot 0, which clears both.
                var saleQty = FormatQty(saleFlow);
                var outQty = suspendFlow.out_qty;
                var spot = saleQty + outQty;
                if (spot == 0) {
                    saleFlow.real_qty = 0;
                    DeleteSuspendFlow(suspendFlow);
                    break;
                } else if (spot < 0) {
                    if (saleQty > 0) {
                        saleFlow.real_qty = 0;
                        suspendFlow.out_qty += saleQty;
                        break;
                    } else {
                        // A negative sale outweighs a positive pending entry. The entry is deleted
                        // and the sale keeps the remainder in its stored sign, so matching continues
                        // with the next entry.
                        saleFlow.real_qty = saleFlow.real_qty == saleQty ? spot : -spot;
                        DeleteSuspendFlow(suspendFlow);
                    }
                } else {
                    // Example: a sale of 5 against a pending return of -3 gives spot 2. The entry
                    // is deleted and the sale carries 2 into the next entry.
                    if (saleQty > 0) {
                        saleFlow.real_qty = spot;
                        DeleteSuspendFlow(suspendFlow);
                    } else {
                        // This branch adds the sign-adjusted saleQty, so out_qty keeps the
                        // remainder for every transaction type.
                        suspendFlow.out_qty += saleQty;
                        saleFlow.real_qty = 0;
                    }
                }
            }
        }

        //统仓数据
        private void AntiReversalWarehouse(t_im_flow flow, List<t_im_batch_suspend> suspendFlows, List<t_bd_branch_info_dx> branchs) {
            // Limits candidates to pending OO and PD entries with positive quantity, then runs the
            // branch-tiered search in AntiReversalWorker.
            var filters = GetSuspendOutWarehouseDataExpression();
            AntiReversalWorker(flow, suspendFlows, filters, branchs);
        }
        //门店数据
        private void AntiReversalSale(t_im_flow flow, List<t_im_batch_suspend> suspendFlows, List<t_bd_branch_info_dx> branchs) {
            // Limits candidates to pending SO, PT, LP and TC entries with positive quantity.
            var filters = GetSuspendOutSaleDataExpression();
            AntiReversalWorker(flow, suspendFlows, filters, branchs);
        }

        //主方法，反冲onthway数据
        private void AntiReversalMain(t_im_flow flow, List<t_im_batch_suspend> suspendFlows, List<t_bd_branch_info_dx> branchs) {
            // Sale-type entries are tried first. Warehouse entries only see the real_qty left
            // after that pass.
            if (flow == null || suspendFlows == null || suspendFlows.Count == 0) {
                return;
            }
            AntiReversalSale(flow, suspendFlows, branchs);
            if (flow.real_qty == null || flow.real_qty == 0) {
                return;
            }
            AntiReversalWarehouse(flow, suspendFlows, branchs);
        }

        #endregion

        //核销当前流水数据
        private void SuspendDataCore(List<t_im_batch_suspend> suspendFlows, List<t_im_flow> saleFlows, List<t_bd_branch_info_dx> branchs, ref StringBuilder err) {
            // Offsets, new pending rows, deletions, batch flags and the save for one batch share a
            // single transaction.
            using (var trans = this.Repository.Database.BeginTransaction()) {
                try {
                    var suspendFlowSqlData = new List<t_im_flow>();//需要新增的数据
                    var restores = new List<Action>();
                    if (suspendFlows == null || suspendFlows.Count == 0) {
                        //委托方直接新增
                        suspendFlowSqlData.AddRange(saleFlows);
                    } else {
                        foreach (var saleFlow in saleFlows) {
                            // existFlag holds the quantity from before matching, and the insert
                            // decision uses it. The inserted row takes the remainder left by
                            // AntiReversalMain, made non-negative so that FormatQty can reapply
                            // the sign of its transaction type.
                            var existFlag = saleFlow.real_qty;
                            AntiReversalMain(saleFlow, suspendFlows, branchs);
                            if (existFlag != 0) {
                                if (saleFlow.real_qty < 0) {
                                    saleFlow.real_qty = -saleFlow.real_qty;
                                }
                                suspendFlowSqlData.Add(saleFlow);
                            }
                            // The caller-visible quantity is restored only after the insert list
                            // has been read.
                            restores.Add(() => saleFlow.real_qty = existFlag);
                        }
                    }
                    if (suspendFlowSqlData.Count > 0) {
                        InsertSuspendFlow(suspendFlowSqlData);
                    }
                    // Because the restore comes before UpdateSaleFlowBatchFlag and Save, the
                    // tracked flow rows are saved with their original quantity and batch_flag "1".
                    restores.ForEach(r => r());
                    UpdateSaleFlowBatchFlag(saleFlows);
                    this.Repository.Save();
                    trans.Commit();
                    suspendFlows = null;
                    suspendFlowSqlData = null;
                } catch (Exception e) {
                    Logger.Error(e);
                    trans.Rollback();
                    // After rollback the shared context is reset by hand: added entities are
                    // detached, and modified or deleted ones take back their original values.
                    // Without this, the next batch's Save would write this batch's changes. The
                    // error goes to err and is not rethrown, so later batches still run.
                    foreach (var entry in this.Repository.ChangeTracker.Entries().ToList()) {
                        if (entry.State == System.Data.Entity.EntityState.Added) {
                            entry.State = System.Data.Entity.EntityState.Detached;
                        } else if (entry.State == System.Data.Entity.EntityState.Modified || entry.State == System.Data.Entity.EntityState.Deleted) {
                            entry.CurrentValues.SetValues(entry.OriginalValues);
                            entry.State = System.Data.Entity.EntityState.Unchanged;
                        }
                    }
                    err.AppendFormat(@"核销失败！##{0}##{1}。", e.Message, e.StackTrace);
                }
            }
        }
        /// <summary>
        /// Outgoing flow rows (SO, PT A/C, LP, TC, and OO/PD with db_no "-") are fetched and given
        /// pending return-type rows as candidates.
        /// </summary>
        private void SuspendOutData(decimal flowId, int size, int limit, ref StringBuilder err) {
            var flowFilters = GetFlowOutDataExpression(flowId);
            var suspendFilters = GetSuspendReturnDataExpression();
            //委托方数据上传，实际处理销售数据
            SuspendDataWorker(flowId, size, limit, flowFilters, suspendFilters, ref err);
        }
        /// <summary>
        /// Return flow rows (RO, RI, PT with sale_way B) are given pending outgoing rows as
        /// candidates.
        /// </summary>
        private void SuspendReturnData(decimal flowId, int size, int limit, ref StringBuilder err) {
            var flowFilters = GetFlowReturnDataExpression(flowId);
            var suspendFilters = GetSuspendOutDataExpression();
            //委托方数据上传，实际处理销售数据
            SuspendDataWorker(flowId, size, limit, flowFilters, suspendFilters, ref err);
        }
        /// <summary>
        /// Outgoing rows finish all their batched passes before return rows start.
        /// </summary>
        private void SuspendData(decimal flowId, int size, int limit, ref StringBuilder err) {
            SuspendOutData(flowId, size, limit, ref err);
            SuspendReturnData(flowId, size, limit, ref err);
        }

        /// <summary>
        /// Pending rows are written off first, then outgoing flows, then returns.
        /// </summary>
        private void WriteOffData(decimal flowId, int size, int limit, ref StringBuilder err) {
            WriteOffSuspendData(size, limit, ref err);
            WriteOffSaleData(flowId, size, limit, ref err);
            WriteOffReturnData(flowId, size, limit, ref err);
        }
        /// <summary>
        /// The trailing argument sets the row order in GetSuspendFlows. Pending outgoing rows use
        /// 0, the default order; the return variant passes 1, newest oper_date first.
        /// </summary>
        private void WriteOffSuspendSaleData(int size, int limit, ref StringBuilder err) {
            var suspendFilters = GetSuspendOutDataExpression();
            //委托方数据上传，实际处理销售数据
            WriteOffSuspendData(size, limit, suspendFilters, ref err, 0);
        }
        private void WriteOffSuspendReturnData(int size, int limit, ref StringBuilder err) {
            var suspendFilters = GetSuspendReturnDataExpression();
            //委托方数据上传，实际处理销售数据
            WriteOffSuspendData(size, limit, suspendFilters, ref err, 1);
        }
        private void WriteOffSuspendData(int size, int limit, ref StringBuilder err) {
            WriteOffSuspendSaleData(size, limit, ref err);
            WriteOffSuspendReturnData(size, limit, ref err);
        }
        /// <summary>
        /// Outgoing flows are paired with pending return filters, and returns with pending sale
        /// filters. The two trailing numbers passed to WriteOffWorker are swapped between the two
        /// variants.
        /// </summary>
        private void WriteOffSaleData(decimal flowId, int size, int limit, ref StringBuilder err) {
            var flowFilters = GetFlowOutDataExpression(flowId);
            var suspendFilters = GetSuspendReturnDataExpression();
            //委托方数据上传，实际处理销售数据
            WriteOffWorker(flowId, size, limit, flowFilters, suspendFilters, ref err, 0, 1);
        }
        private void WriteOffReturnData(decimal flowId, int size, int limit, ref StringBuilder err) {
            var flowFilters = GetFlowReturnDataExpression(flowId);
            var suspendFilters = GetSuspendOutSaleDataExpression();
            //委托方数据上传，实际处理销售数据
            WriteOffWorker(flowId, size, limit, flowFilters, suspendFilters, ref err, 1, 0);
        }

        /// <summary>
        /// With no filters, the whole suspend table is counted; each filter adds an AND condition
        /// to the SQL.
        /// </summary>
        private int GetSuspendFlowTotal(List<Expression<Func<t_im_batch_suspend, bool>>> filters = null) {
            int total = 0;
            var suspendFlowQuery = this.Repository.t_im_batch_suspend.Select(b => b);
            if (filters != null) {
                foreach (var filter in filters) {
                    suspendFlowQuery = suspendFlowQuery.Where(filter);
                }
            }
            total = suspendFlowQuery.Count();
            return total;
        }

        /// 2018-07-19 11:32:57
        /// 与销售相关的交易类型
        private List<string> GetSaleTransNo() {
            // A new list is built on each call. AntiReversalCore uses it with GetWarehouseTransNo
            // to keep sale-type pending entries from offsetting OO or PD flows.
            return new List<string> {
                "SO","RI","PT","LP","TC"
            };
        }
        /// 2018-07-19 11:32:57
        /// 与上下架相关的交易类型
        private List<string> GetWarehouseTransNo() {
            return new List<string> {
                "OO","PD"
            };
        }

        /// <summary>
        /// 格式化数量
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private decimal? FormatQty(t_im_flow item) {
            // RI, and PT with sale_way B, come back negated. PT with any sale_way other than A, B
            // or C gives null. Example: RI with real_qty 3 gives -3, and SO with 3 gives 3.
            decimal? qty = null;
            switch (item.trans_no) {
                case "RI":
                    qty = -item.real_qty;//销售退
                    break;
                case "PT":
                    if (item.sale_way == "A" || item.sale_way == "C") {
                        qty = item.real_qty;//积分退
                    } else if (item.sale_way == "B") {
                        qty = -item.real_qty;//积分退
                    }
                    break;
                default:
                    qty = item.real_qty;
                    break;
            }
            return qty;
        }

        //从流水表获取价格，保存在停顿表里
        private decimal? GetPrice(t_im_flow item) {
            decimal? price = null;
            // Contains here is a substring test on the comma-separated text. SO, RI, PT and LP use
            // sale_price, while OO, PD, TC, RO and GO use price. Anything else gives null, which
            // makes any amount computed from it null.
            if ("SO,RI,PT,LP".Contains(item.trans_no)) {
                price = item.sale_price;
            } else if ("OO,PD,TC".Contains(item.trans_no)) {//解决4位门店的客户端上传的PD类型流水上架价格为0的问题
                price = item.price;
            } else if ("RO,GO".Contains(item.trans_no)) {
                price = item.price;
            }
            return price;
        }

        /// <summary>
        /// 2018-07-27 19:02:59
        /// 需要处理的总批次
        /// </summary>
        /// <param name="total"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        private void FormatBatch(int total, int limit, out int batch) {
            // Returns the chunk count, rounded up and never below 1. Example: total 1200 and limit
            // 500 give 2 with remainder 200, so 3; total 0 gives 1. When total exceeds limit,
            // limit must be positive or the integer division throws.
            int lave = 0;
            if (total <= limit) {
                batch = 1;
            } else {
                batch = total / limit;
                lave = total % limit;
                if (lave > 0) {
                    batch = batch + 1;
                }
            }
        }

        /// <summary>
        /// 更新处理标记
        /// </summary>
        /// <param name="flows"></param>
        private void UpdateSaleFlowBatchFlag(List<t_im_flow> flows) {
            // Only the tracked entities change. The flag reaches the database at the next Save,
            // after which GetSaleFlows skips these rows.
            foreach (var item in flows) {
                item.batch_flag = "1";
            }
        }

        /// <summary>
        /// 2016-04-25 13:09:54
        /// 获取最大的流水号
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        private decimal GetMaxFlowId(decimal flowId) {
            // Returns the highest flow_id above the given one, or 0 when there is none. WriteOff
            // treats 0 as "no new flows".
            string sql = @"
                select top 1 flow_id from t_im_flow as a where 1=1 and a.flow_id > @flow_id order by a.flow_id desc
            ";
            var result = Repository.Database.SqlQuery<GetMaxFlowIdDTO>(sql, new SqlParameter("@flow_id", flowId)).ToList();
            if (result != null && result.Count > 0) {
                return result[0].flow_id;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// 2016-04-25 13:09:54
        /// 获取最大的流水号
        /// </summary>
        /// <param name="writeDate"></param>
        /// <returns></returns>
        private decimal GetMaxFlowId(DateTime writeDate) {
            // Returns the highest flow_id whose oper_date is at or before writeDate, read without
            // locks, or 0 when none.
            string sql = string.Format(@"
select top 1 flow_id from t_im_flow with(nolock) where oper_date <= @oper_date
order by flow_id desc");

            var result = Repository.Database.SqlQuery<GetMaxFlowIdDTO>(sql, new SqlParameter("@oper_date", writeDate)).ToList();
            if (result != null && result.Count > 0) {
                return result[0].flow_id;
            } else {
                return 0;
            }
        }

        #region 数据插入操作

        /// <summary>
        /// 批处理下架记录
        /// </summary>
        private void InsertBatchOutFlow(List<t_im_batch_out> batchOutFlows) {
            // Only stages the rows in the context; they are written at the next Save.
            this.Repository.t_im_batch_out.AddRange(batchOutFlows);
        }

        /// <summary>
        /// 删除停顿记录
        /// </summary>
        /// <param name="suspendFlow"></param>
        private void DeleteSuspendFlow(t_im_batch_suspend suspendFlow) {
            // Attach makes the context track the entry so Remove can mark it deleted. The row is
            // deleted at the next Save, inside the caller's transaction.
            this.Repository.t_im_batch_suspend.Attach(suspendFlow);
            this.Repository.t_im_batch_suspend.Remove(suspendFlow);
        }
        /// <summary>
        /// 插入停顿记录
        /// </summary>
        /// <param name="saleFlows"></param>
        private void InsertSuspendFlow(List<t_im_flow> saleFlows) {
            List<t_im_batch_suspend> saveSuspends = new List<t_im_batch_suspend>();
            foreach (var saleFlow in saleFlows) {
                var suspendFlow = new t_im_batch_suspend();
                suspendFlow.voucher_no = saleFlow.voucher_no;
                suspendFlow.trans_no = saleFlow.trans_no;
                suspendFlow.branch_no = saleFlow.branch_no;
                suspendFlow.item_no = saleFlow.item_no;
                suspendFlow.oper_date = saleFlow.oper_date;
                // out_qty is signed through FormatQty, so returns are stored negative; the suspend
                // filters test this with out_qty < 0 or > 0. A null quantity or price makes
                // out_amt null. Example: RI with real_qty 2 and sale_price 10 gives out_qty -2 and
                // out_amt -20.
                suspendFlow.out_qty = FormatQty(saleFlow);
                suspendFlow.out_amt = suspendFlow.out_qty * GetPrice(saleFlow);
                suspendFlow.memo = saleFlow.memo;
                saveSuspends.Add(suspendFlow);
            }
            this.Repository.t_im_batch_suspend.AddRange(saveSuspends);
        }
        //插入停顿表
        private void InsertSuspendFlow(t_im_flow saleFlow) {

            // Wraps a single flow so the list overload does the mapping.
            List<t_im_flow> saleFlows = new List<t_im_flow>();
            saleFlows.Add(saleFlow);
            InsertSuspendFlow(saleFlows);
        }

        #endregion
        /// <summary>
        /// Receives the single flow_id column, which SqlQuery maps by name.
        /// </summary>
        private class GetMaxFlowIdDTO {
            public decimal flow_id { get; set; }
        }
    }
}
