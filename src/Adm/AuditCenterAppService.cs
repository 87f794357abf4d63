/*
 * Supports an approval workflow: it lists approval-enabled projects, reads the audit-flow rows of
 * a sheet, saves an auditor's decision, and checks whether the operator's approval limit covers
 * the amount at stake. AuditSave writes the flow row and then calls UpdateSheetStatus, which
 * reflects the decision into the approve_flag column of the business sheet's own table. Both
 * writes share one database transaction, so a failure in either rolls both back.
 * CheckIsValidToAudit is separate and only reads. It uses the project master's is_amt and amt_type
 * to pick between no check, a check against the sheet's amount, or a check against the supplier's
 * or customer's open balance. All data access goes through the inherited Repository context.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public class AuditCenterAppService : BaseAppService
    {
        /// <summary>
        /// Returns only projects whose trans_type matches and whose is_audited flag is "1",
        /// projected to id and name. The query runs only when ToList enumerates it.
        /// </summary>
        public List<ProjectDTO> LoadProjects(string transType)
        {
            IQueryable<ProjectDTO> query = Queryable.Select<t_au_project_master, ProjectDTO>(Queryable.Where<t_au_project_master>(Repository.t_au_project_master, t => t.trans_type == transType && t.is_audited == "1"), t => new ProjectDTO()
            {
                sheet_id = t.sheet_id,
                sheet_name = t.sheet_name
            });
            return Enumerable.ToList<ProjectDTO>(query);
        }

        public JArray LoadAuditFlowsNew(string sheet_id, string au_id, string sheetNo)
        {
            // SqlQuery binds the three values as parameters for {0}, {1} and {2}, so they are not
            // spliced into the SQL text. LIKE with a plain value matches exactly unless the caller
            // supplies wildcards such as %.
            string sql = "SELECT * FROM t_au_sheet_auditflow where sheet_id like {0} and au_id like {1} and sheet_no like {2}";
            // Null arguments are sent as empty strings, because a null parameter would make every
            // LIKE comparison unknown.
            DbRawSqlQuery<t_au_sheet_auditflow> dbRawSqlQuery = this.Repository.Database.SqlQuery<t_au_sheet_auditflow>(sql, sheet_id ?? "", au_id ?? "", sheetNo ?? "");
            // Materialises the entities and serialises each one through Json.NET, so the result
            // carries every column of t_au_sheet_auditflow.
            return JArray.FromObject(Enumerable.ToList<t_au_sheet_auditflow>(dbRawSqlQuery));
        }

        /// <summary>
        /// Finds the flow row for one sheet number at one approval step (au_id); operId and
        /// branchNo are not read. When no row exists, it returns null and sets error to a message
        /// asking the user to refresh because the sheet was deleted.
        /// </summary>
        public AuditFlowDTO QueryFlow(string sheet_no, int au_id, string operId, string branchNo, ref string error)
        {
            IQueryable<AuditFlowDTO> query = Queryable.Select<t_au_sheet_auditflow, AuditFlowDTO>(Queryable.Where<t_au_sheet_auditflow>(Repository.t_au_sheet_auditflow, t => t.sheet_no == sheet_no && t.au_id == au_id), t => new AuditFlowDTO()
            {
                flow_id = t.flow_id,
                is_audited = t.is_audited,
                is_pass = t.is_pass,
                memo = t.memo
            });
            AuditFlowDTO auditFlowDto = Queryable.FirstOrDefault<AuditFlowDTO>(query);
            if (auditFlowDto == null)
                error = "单据已被删除，请刷新重试！";
            return auditFlowDto;
        }

        /// <summary>
        /// Both Save calls run inside one transaction. Any exception rolls back the flow update and
        /// the sheet-flag update together, puts the exception message in error and returns false.
        /// </summary>
        public bool AuditSave(AuditFlowDTO flow, string operId, string branchNo, ref string error)
        {
            using (DbContextTransaction transaction = this.Repository.Database.BeginTransaction())
            {
                try
                {
                    // The entity carries only the key and the decision fields. The property list
                    // passed alongside it names the columns to write, so the other columns of the
                    // row are not listed.
                    t_au_sheet_auditflow newSheetAuditflow = this.CreateAuditFlow(flow, operId, branchNo);
                    this.Repository.UpdateProperties<t_au_sheet_auditflow>(newSheetAuditflow, this.GetAuditFlowUpdateProperties());
                    this.Repository.Save();
                    // UpdateSheetStatus reads the flow row back by flow_id to decide the new flag.
                    // This depends on the preceding Save having written is_audited and is_pass
                    // inside this transaction.
                    this.UpdateSheetStatus(flow);
                    this.Repository.Save();
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    error = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Copies the decision from the DTO and stamps the operator and the current local time.
        /// branchNo is accepted but not stored.
        /// </summary>
        private t_au_sheet_auditflow CreateAuditFlow(AuditFlowDTO flow, string operId, string branchNo)
        {
            return new t_au_sheet_auditflow()
            {
                flow_id = flow.flow_id,
                is_audited = flow.is_audited,
                is_pass = flow.is_pass,
                memo = flow.memo,
                oper_id = operId,
                oper_date = new DateTime?(DateTime.Now)
            };
        }

        /// <summary>
        /// Names the same six columns that CreateAuditFlow sets. The two lists need to stay in step
        /// when a field is added.
        /// </summary>
        private List<Expression<Func<t_au_sheet_auditflow, object>>> GetAuditFlowUpdateProperties()
        {
            return new List<Expression<Func<t_au_sheet_auditflow, object>>>()
            {
                e => e.flow_id,
                e => e.is_audited,
                e => e.is_pass,
                e => e.memo,
                e => e.oper_id,
                e => e.oper_date
            };
        }

        /// <summary>
        /// Maps the saved decision onto the sheet's approve_flag. A pass at the final step gives
        /// "3", a pass at an earlier step gives "2", and a rejection gives "0". The target table
        /// comes from t_au_project_master, joined on sheet_id. For example, with steps au_id 1, 2
        /// and 3, passing step 2 gives max 3 ≠ 2, so the flag is "2"; passing step 3 gives "3".
        /// </summary>
        private void UpdateSheetStatus(AuditFlowDTO flow)
        {
            // FirstOrDefault returns null when no flow with this flow_id joins to a project
            // master.
            var sheet = (from f in this.Repository.t_au_sheet_auditflow
                         join m in this.Repository.t_au_project_master on f.sheet_id equals m.sheet_id
                         where f.flow_id == flow.flow_id
                         select new
                         {
                             is_audited = f.is_audited,
                             is_pass = f.is_pass,
                             table_name = m.table_name,
                             sheet_no = f.sheet_no,
                             au_id = f.au_id
                         }).FirstOrDefault();
            // sql and parameters stay empty unless one of the two audited cases below applies.
            string sql = "";
            object[] parameters = new object[0];
            if (sheet.is_audited == "1" && sheet.is_pass == "1")
            {
                string s = "2";
                // The final step is taken to be the highest au_id among all flow rows with this
                // sheet_no, across every sheet_id.
                if (Queryable.Max<t_au_sheet_auditflow, int>(Queryable.Where<t_au_sheet_auditflow>(this.Repository.t_au_sheet_auditflow, e => e.sheet_no == sheet.sheet_no), e => e.au_id) == sheet.au_id)
                    s = "3";
                // The table name is formatted into the text because SQL Server identifiers cannot
                // be bound as parameters. The IF EXISTS check against syscolumns turns the update
                // into a no-op for tables that have no approve_flag column.
                sql = string.Format("IF EXISTS(SELECT 1 FROM syscolumns WHERE name = 'approve_flag' AND id = object_id('{0}'))\r\n                                      BEGIN\r\n                                          UPDATE {0} SET approve_flag = '{1}' WHERE sheet_no=@sheet_no\r\n                                      END", sheet.table_name, s);
                // Only sheet_no is bound; a null value is sent as DBNull so the parameter is still
                // typed and present.
                parameters = new object[] { new SqlParameter("@sheet_no", (object)sheet.sheet_no ?? DBNull.Value) };
            }
            else if (sheet.is_audited == "1" && sheet.is_pass == "0")
            {
                // A rejection at any step resets the sheet's flag to "0", whichever step rejected
                // it.
                sql = string.Format("IF EXISTS(SELECT 1 FROM syscolumns WHERE name = 'approve_flag' AND id = object_id('{0}'))\r\n                                      BEGIN\r\n                                          UPDATE {0} SET approve_flag = '0' WHERE sheet_no=@sheet_no\r\n                                      END", sheet.table_name);
                parameters = new object[] { new SqlParameter("@sheet_no", (object)sheet.sheet_no ?? DBNull.Value) };
            }
            // Runs on the same Database object, so it takes part in the transaction that AuditSave
            // began with BeginTransaction.
            this.Repository.Database.ExecuteSqlCommand(sql, parameters);
        }

        /// <summary>
        /// Returns true when no limit applies, or false with a message when the operator's
        /// check_amt is below the relevant amount. It throws ArgumentException when a required
        /// configuration or flow row is missing. When is_amt is "0" or amt_type is "2", it passes
        /// without a check. With amt_type "0", the limit is compared against the sheet amount; with
        /// "1", against the party's open balance. Any other amt_type, or a step whose is_pointed is
        /// not "1", falls through to true. operId selects the operator's limit row, and branchNo is
        /// not read.
        /// </summary>
        public bool CheckIsValidToAudit(string sheet_id, int au_id, string sheet_no, string supcust_no, string supcust_flag, string operId, string branchNo, ref string message)
        {
            t_au_project_master tauProjectMaster = Queryable.FirstOrDefault<t_au_project_master>(Repository.t_au_project_master, e => e.sheet_id == sheet_id);
            if (tauProjectMaster == null)
                throw new ArgumentException(string.Format("【{0}】类型单据的审批流程设置数据不存在！", sheet_id));
            if (tauProjectMaster.is_amt == "0")
                return true;
            if (tauProjectMaster.amt_type == "2")
                return true;

            if (tauProjectMaster.amt_type == "0")
            {
                t_au_project_detail tauProjectDetail = Queryable.FirstOrDefault<t_au_project_detail>(Repository.t_au_project_detail, e => e.sheet_id == sheet_id && e.au_id == au_id);
                if (tauProjectDetail == null)
                    throw new ArgumentException(string.Format("【{0}-{1}】环节设置数据不存在！", sheet_id, au_id));
                if (tauProjectDetail.is_pointed == "1")
                {
                    t_au_project_operlist tauProjectOperlist = Queryable.FirstOrDefault<t_au_project_operlist>(Repository.t_au_project_operlist, e => e.sheet_id == sheet_id && e.au_id == au_id && e.oper_id == operId);
                    if (tauProjectOperlist == null)
                        throw new ArgumentException(string.Format("【{0}】审批人设置数据不存在！", operId));
                    decimal? checkAmt = tauProjectOperlist.check_amt;
                    // A check_amt of exactly 0 means no limit. A null check_amt is not treated
                    // this way; it makes isEnough false later.
                    if (checkAmt.HasValue && checkAmt.Value == 0M)
                        return true;
                    t_au_sheet_auditflow auSheetAuditflow = Queryable.FirstOrDefault<t_au_sheet_auditflow>(Repository.t_au_sheet_auditflow, e => e.sheet_id == sheet_id && e.sheet_no == sheet_no && e.au_id == au_id);
                    if (auSheetAuditflow == null)
                        throw new ArgumentException(string.Format("【{0}-{1}】单据审批流数据不存在！", sheet_no, au_id));
                    // A flow row with no sheet_amt has nothing to compare, so it passes.
                    if (!auSheetAuditflow.sheet_amt.HasValue)
                        return true;
                    // Passes when the limit is at least the amount. For example, check_amt 5000
                    // passes sheet_amt 5000 but fails sheet_amt 5000.01.
                    bool isEnough = checkAmt.HasValue && !(checkAmt.Value < auSheetAuditflow.sheet_amt.Value);
                    if (!isEnough)
                    {
                        message = string.Format("您的审批额度【单据额度值：{0}】不足，不能进行审批！", tauProjectOperlist.check_amt.Value.ToString());
                        return false;
                    }
                }
            }
            else if (tauProjectMaster.amt_type == "1")
            {
                // Without a supplier/customer flag there is no account whose balance can be
                // measured, so the check passes.
                if (string.IsNullOrEmpty(supcust_flag))
                    return true;
                t_au_project_detail tauProjectDetail = Queryable.FirstOrDefault<t_au_project_detail>(Repository.t_au_project_detail, e => e.sheet_id == sheet_id && e.au_id == au_id);
                if (tauProjectDetail == null)
                    throw new ArgumentException(string.Format("【{0}-{1}】环节设置数据不存在！", sheet_id, au_id));
                if (tauProjectDetail.is_pointed == "1")
                {
                    t_au_project_operlist tauProjectOperlist = Queryable.FirstOrDefault<t_au_project_operlist>(Repository.t_au_project_operlist, e => e.sheet_id == sheet_id && e.au_id == au_id && e.oper_id == operId);
                    if (tauProjectOperlist == null)
                        throw new ArgumentException(string.Format("【{0}】审批人设置数据不存在！", operId));
                    decimal? checkAmt = tauProjectOperlist.check_amt;
                    if (checkAmt.HasValue && checkAmt.Value == 0M)
                        return true;

                    // The flag chooses the ledger direction: "S" (supplier) uses pay_type -1, and
                    // "C" (customer) uses pay_type 1. Any other flag keeps 0 and skips both
                    // adjustment blocks below.
                    int pay_type = 0;
                    if (supcust_flag == "S")
                        pay_type = -1;
                    else if (supcust_flag == "C")
                        pay_type = 1;

                    // The join to t_bd_supcust_info keeps only ledger rows whose party exists in
                    // the party master.
                    IQueryable<t_fm_recpay_flow> recpayFlows = from t in Repository.t_fm_recpay_flow
                                                               join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                               where t.supcust_no == supcust_no && t.pay_type == pay_type
                                                               select t;
                    // Outstanding per row is should_amt minus both already-paid amounts, with null
                    // treated as 0. SUM over no rows gives null, which the next line replaces with
                    // 0.
                    decimal? totalAmt = Queryable.Sum<t_fm_recpay_flow>(recpayFlows, e => e.should_amt - (e.already_amt.HasValue ? e.already_amt.Value : 0M) - (e.already_amt2.HasValue ? e.already_amt2.Value : 0M));
                    totalAmt = totalAmt.HasValue ? totalAmt : 0M;

                    // Adds pending supplier documents that are not yet approved (approve_flag "0")
                    // and are in audit_status "1" or "4". The sheet now being audited is included
                    // whatever its status. Return orders (RO) and payments (PB) reduce the
                    // balance; purchase-ins (PI), fee charges (FG) and DX/LY sheets increase it.
                    // Each sum defaults to 0 so the final addition never yields null.
                    if (supcust_flag == "S")
                    {
                        IQueryable<t_pm_sheet_master> returnOrders = from t in Repository.t_pm_sheet_master
                                                                     join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                                     where t.supcust_no == supcust_no && t.trans_no == "RO" && t.approve_flag == "0"
                                                                           && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                     select t;
                        decimal? returnOrderSum = Queryable.Sum<t_pm_sheet_master>(returnOrders, e => e.sheet_amt);
                        decimal? returnOrderAmt = returnOrderSum.HasValue ? returnOrderSum * -1 : 0M;

                        IQueryable<t_pm_sheet_master> purchaseIns = from t in Repository.t_pm_sheet_master
                                                                    join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                                    where t.supcust_no == supcust_no && t.trans_no == "PI" && t.approve_flag == "0"
                                                                          && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                    select t;
                        decimal? purchaseInSum = Queryable.Sum<t_pm_sheet_master>(purchaseIns, e => e.sheet_amt);
                        decimal? purchaseInAmt = purchaseInSum.HasValue ? purchaseInSum : 0M;

                        IQueryable<t_fm_charge_master> feeCharges = from t in Repository.t_fm_charge_master
                                                                    join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                                    where t.supcust_no == supcust_no && t.trans_no == "FG" && t.approve_flag == "0"
                                                                          && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                    select t;
                        decimal? feeSum = Queryable.Sum<t_fm_charge_master>(feeCharges, e => e.sheet_amt);
                        decimal? feeAmt = feeSum.HasValue ? feeSum : 0M;

                        IQueryable<t_fm_charge_master> payments = from t in Repository.t_fm_charge_master
                                                                  join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                                  where t.supcust_no == supcust_no && t.trans_no == "PB" && t.approve_flag == "0"
                                                                        && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                  select t;
                        decimal? paymentSum = Queryable.Sum<t_fm_charge_master>(payments, e => e.sheet_amt);
                        decimal? paymentAmt = paymentSum.HasValue ? paymentSum * -1 : 0M;

                        // This table identifies the supplier by sup_no rather than supcust_no.
                        IQueryable<t_fm_recpay_ly_master> lySheets = from t in Repository.t_fm_recpay_ly_master
                                                                     join s in Repository.t_bd_supcust_info on t.sup_no equals s.supcust_no
                                                                     where t.sup_no == supcust_no && (t.trans_no == "DX" || t.trans_no == "LY") && t.approve_flag == "0"
                                                                           && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                     select t;
                        decimal? lySum = Queryable.Sum<t_fm_recpay_ly_master>(lySheets, e => e.sheet_amt);
                        decimal? lyAmt = lySum.HasValue ? lySum : 0M;

                        // For example, outstanding 10000, pending purchase-in 3000, return order
                        // 500 and payment 2000 give 10000 + (-500) + 3000 + (-2000) = 10500.
                        totalAmt = totalAmt + returnOrderAmt + purchaseInAmt + paymentAmt + feeAmt + lyAmt;
                    }
                    else if (supcust_flag == "C")
                    {
                        // For a customer, fee charges (FC) and sale-outs (SO) increase the
                        // balance, while receipts (RC) and return-ins (RI) reduce it. The same
                        // approve_flag, audit_status and current-sheet filters apply as for
                        // suppliers.
                        IQueryable<t_fm_charge_master> feeCharges = from t in Repository.t_fm_charge_master
                                                                    join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                                    where t.supcust_no == supcust_no && t.trans_no == "FC" && t.approve_flag == "0"
                                                                          && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                    select t;
                        decimal? feeSum = Queryable.Sum<t_fm_charge_master>(feeCharges, e => e.sheet_amt);
                        decimal? feeAmt = feeSum.HasValue ? feeSum : 0M;

                        IQueryable<t_fm_charge_master> receipts = from t in Repository.t_fm_charge_master
                                                                  join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                                  where t.supcust_no == supcust_no && t.trans_no == "RC" && t.approve_flag == "0"
                                                                        && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                  select t;
                        decimal? receiptSum = Queryable.Sum<t_fm_charge_master>(receipts, e => e.sheet_amt);
                        decimal? receiptAmt = receiptSum.HasValue ? receiptSum * -1 : 0M;

                        IQueryable<t_wm_sheet_master> returnIns = from t in Repository.t_wm_sheet_master
                                                                  join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                                  where t.supcust_no == supcust_no && t.trans_no == "RI" && t.approve_flag == "0"
                                                                        && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                  select t;
                        decimal? returnInSum = Queryable.Sum<t_wm_sheet_master>(returnIns, e => e.sheet_amt);
                        decimal? returnInAmt = returnInSum.HasValue ? returnInSum * -1 : 0M;

                        IQueryable<t_wm_sheet_master> saleOuts = from t in Repository.t_wm_sheet_master
                                                                 join s in Repository.t_bd_supcust_info on t.supcust_no equals s.supcust_no
                                                                 where t.supcust_no == supcust_no && t.trans_no == "SO" && t.approve_flag == "0"
                                                                       && (t.audit_status == "1" || t.audit_status == "4" || t.sheet_no == sheet_no)
                                                                 select t;
                        decimal? saleOutSum = Queryable.Sum<t_wm_sheet_master>(saleOuts, e => e.sheet_amt);
                        decimal? saleOutAmt = saleOutSum.HasValue ? saleOutSum : 0M;

                        // For example, outstanding 8000, a fee of 200, a receipt of 1000, a
                        // return-in of 300 and a sale-out of 1500 give 8000 + 200 − 1000 − 300 +
                        // 1500 = 8400.
                        totalAmt = totalAmt + feeAmt + receiptAmt + returnInAmt + saleOutAmt;
                    }

                    // The balance including the pending documents must not exceed the limit. For
                    // example, check_amt 10000 against a total of 10500 fails, and the message
                    // shows the limit 10000.
                    bool isEnough = checkAmt.HasValue && !(checkAmt.Value < totalAmt);
                    if (!isEnough)
                    {
                        message = string.Format("您的审批额度【账款额度值：{0}】不足，不能进行审批！", tauProjectOperlist.check_amt.Value.ToString());
                        return false;
                    }
                }
            }

            // Reached when the limit covers the amount, when the step is not operator-pointed, or
            // when amt_type is none of the handled values.
            return true;
        }
    }
}
