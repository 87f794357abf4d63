/*
 * Saves, approves and reads self-purchase applications, each a master row with item lines. Modify
 * and Approve parse the posted JSON into DTOs and turn them into entities. They then do all their
 * reads and writes inside one database transaction, rolling back and reporting through error at
 * the first refusal. Any exception also ends in error rather than being thrown; only a null data
 * throws. The query helpers return deferred IQueryables joined to supplier, branch and item names,
 * and GetMasterDTO uses them to read a saved application back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class SelfpurchaseAppAppService
    {
        /// <summary>
        /// 修改: the application's new supplier, memo and item lines (data: master, detail); an
        /// application already approved is refused. Returns the application as saved, or null
        /// with the reason in error.
        /// </summary>
        public virtual SelfpurchaseAppDTO Modify(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // A missing "master" or "detail" key makes the dictionary indexer throw, and the
                // catch turns that into error and a null result.
                var masterDto = data["master"].ToObject<SelfpurchaseAppDTO>();
                var detailDtos = data["detail"].ToObject<List<SelfpurchaseAppDetailDTO>>();
                var masterEntity = this.CreateEntity(masterDto, operId);
                var detailEntities = this.CreateDetails(masterDto, detailDtos, operId);
                using (var tran = this.Repository.Database.BeginTransaction())
                {
                    // The application is looked up by sp_no. Only approve_flag "1" blocks editing,
                    // so a rejected application ("2") can still be modified.
                    var stored = this.Repository.Set<t_bd_selfpurchase_master>().FirstOrDefault(e => e.sp_no == masterEntity.sp_no);
                    if (stored == null || stored.approve_flag == "1")
                    {
                        error = stored == null ? string.Format("申请{0}不存在！", masterEntity.sp_no) : "状态为[同意]的申请不能修改！";
                        tran.Rollback();
                        return null;
                    }
                    // BeforeModify runs before validation, so ValidateBeforeModify sees the
                    // entities as BeforeModify left them.
                    this.BeforeModify(masterEntity, detailEntities, operId, operName, branchNo, branchName);
                    if (!this.ValidateBeforeModify(masterEntity, detailEntities, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return null;
                    }
                    // Only these four columns are copied onto the stored row. Its branch, approval
                    // flag and confirmation fields keep their stored values.
                    stored.supcust_no = masterEntity.supcust_no;
                    stored.sp_memo = masterEntity.sp_memo;
                    stored.oper_id = masterEntity.oper_id;
                    stored.oper_date = masterEntity.oper_date;
                    // The old lines are deleted by direct SQL, which runs at once, and the new
                    // lines are then written by Save. Both happen inside the transaction, and
                    // leaving the using block without Commit rolls it back, so a failure before
                    // Commit keeps the old lines.
                    this.Repository.Database.ExecuteSqlCommand(this.GetDeleteDetailSql(masterEntity.sp_no));
                    this.Repository.Add(detailEntities);
                    this.Repository.Save();
                    tran.Commit();
                }
                // The application is read back after the commit, so the result carries the stored
                // supplier and branch names.
                return GetMasterDTO(masterEntity.sp_no);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 审核: approves (approve true) or rejects the applications of data["master"]. Approval
        /// checks each line's item and hands the branch's items to the applied supplier (branch
        /// prices and branch stock); rejection only marks the application "2". Applications
        /// already approved are refused.
        /// </summary>
        public virtual bool Approve(Dictionary<string, JToken> data, bool approve, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                // Every listed application is handled in order within one transaction, and the
                // first one that is missing or already approved rolls back all of them. With three
                // applications where the second is already approved, the first one's changes are
                // undone, error names the second, and false is returned.
                var masters = data["master"].ToObject<List<SelfpurchaseAppDTO>>();
                var entities = this.CreateEntityForApprove(masters, operId, approve);
                using (var tran = this.Repository.Database.BeginTransaction())
                {
                    foreach (var entity in entities)
                    {
                        var spNo = entity.sp_no;
                        var stored = this.Repository.Set<t_bd_selfpurchase_master>().FirstOrDefault(e => e.sp_no == spNo);
                        if (stored == null || stored.approve_flag == "1")
                        {
                            error = stored == null ? string.Format("申请{0}不存在！", spNo) : string.Format("申请{0}已经审核！", spNo);
                            tran.Rollback();
                            return false;
                        }
                        // Branch and supplier are taken from the stored row, not from the request,
                        // so the approval SQL acts on what was saved.
                        entity.branch_no = stored.branch_no;
                        entity.supcust_no = stored.supcust_no;
                        if (approve)
                        {
                            var details = this.Repository.Set<t_bd_selfpurchase_detail>().Where(e => e.sp_no == spNo).ToList();
                            // Approval validates the stored lines, not posted ones. It then runs
                            // the master SQL and the stock SQL built from the entity, in that
                            // order.
                            if (!this.ValidateBeforeDetailsForApprove(details, ref error))
                            {
                                tran.Rollback();
                                return false;
                            }
                            this.Repository.Database.ExecuteSqlCommand(this.GetApproveMasterSql(entity));
                            this.Repository.Database.ExecuteSqlCommand(this.GetApproveMasterSqlStock(entity));
                        }
                        else
                        {
                            // Rejection changes only the flag, confirmer and confirm date on the
                            // tracked row, saved at once. Save runs inside the transaction, so a
                            // later refusal in the same call still undoes it.
                            stored.approve_flag = entity.approve_flag;
                            stored.confirm_id = entity.confirm_id;
                            stored.confirm_date = entity.confirm_date;
                            this.Repository.Save();
                        }
                    }
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>The self-purchase applications with their supplier's and branch's names.</summary>
        protected IQueryable<SelfpurchaseAppDTO> CreateBaseEntityDTO(IQueryable<t_bd_selfpurchase_master> masters)
        {
            // Left joins: an application whose supplier or branch row is missing still appears,
            // with a null name. The query is not run here, so callers can filter or page it
            // further.
            return from m in masters
                   join s in Repository.t_bd_supcust_info on m.supcust_no equals s.supcust_no into sj
                   from s in sj.DefaultIfEmpty()
                   join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bj
                   from b in bj.DefaultIfEmpty()
                   select new SelfpurchaseAppDTO
                   {
                       sp_no = m.sp_no,
                       sp_memo = m.sp_memo,
                       supcust_no = m.supcust_no,
                       supcust_name = s.sup_name,
                       approve_flag = m.approve_flag,
                       branch_no = m.branch_no,
                       branch_name = b.branch_name,
                       oper_id = m.oper_id,
                       oper_date = m.oper_date,
                       confirm_id = m.confirm_id,
                       confirm_date = m.confirm_date
                   };
        }

        /// <summary>The item lines of the given applications, with the items' names, units and sizes.</summary>
        protected IQueryable<SelfpurchaseAppDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_selfpurchase_master> masters)
        {
            // The join to the lines is inner, so an application with no lines adds no rows. The
            // item join is left, so a line with an unknown item keeps its sp_no, item_no and
            // sup_rate, with null item fields.
            return from m in masters
                   join d in Repository.Set<t_bd_selfpurchase_detail>() on m.sp_no equals d.sp_no
                   join i in Repository.t_bd_item_info on d.item_no equals i.item_no into ij
                   from i in ij.DefaultIfEmpty()
                   select new SelfpurchaseAppDetailDTO
                   {
                       sp_no = d.sp_no,
                       item_no = d.item_no,
                       sup_rate = d.sup_rate,
                       item_subno = i.item_subno,
                       item_name = i.item_name,
                       unit_no = i.unit_no,
                       item_size = i.item_size
                   };
        }

        /// <summary>The items that can be applied for: neither eliminated ("2") nor stopped for purchase ("3").</summary>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The condition is returned as an expression, so the query provider can turn it into
            // SQL.
            return new List<Expression<Func<InnerItemInfo, bool>>>
            {
                t => t.sale_flag != "2" && t.sale_flag != "3"
            };
        }

        /// <summary>Whether the branch may see suppliers (the shared lookup's rule).</summary>
        private bool branchIsSupVisible(string currentBranchNo)
        {
            return new Common.CommonAppService().branchIsSupVisible(currentBranchNo);
        }

        /// <summary>The application as saved, or null.</summary>
        protected SelfpurchaseAppDTO GetMasterDTO(string spNo)
        {
            // Returns null when no application has that number.
            return CreateBaseEntityDTO(Repository.Set<t_bd_selfpurchase_master>().Where(m => m.sp_no == spNo)).FirstOrDefault();
        }
    }
}
