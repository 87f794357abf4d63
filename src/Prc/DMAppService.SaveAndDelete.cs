/*
 * Reads, saves and deletes sheets made of a master row in t_dm_sheet_master and detail rows in
 * t_dm_sheet_detail. SaveSheet picks its path from the master DTO's sheet_no: empty means insert,
 * anything else means update. Each path turns the DTOs into entities, validates them with
 * DMValidator, and runs the save and after-save steps inside one database transaction. It then
 * writes the results back into the same DTO. DeleteSheet removes the detail, branch, master, audit
 * and daily audit rows in one transaction, and calls AfterDelete only after the commit. Apart from
 * the argument checks, failures are reported through the ref err string with a null or false
 * result.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Prc.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 限时促销
    /// </summary>
    public partial class DMAppService



    {
        /// <summary>
        /// 查询单据明细
        /// </summary>
        public override List<t_dm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Matches sheet_no exactly and runs the query at once; a sheet with no details gives
            // an empty list, not null.
            return Repository.t_dm_sheet_detail
                .Where(t => t.sheet_no == sheetNo)
                .ToList();
        }

        #region -- 重写保存方法 --


        /// <summary>
        /// 获取明细DTO
        /// </summary>
        protected override List<DMDetailDTO> GetDetailDTO(IQueryable<t_dm_sheet_detail> details)
        {
            // The inner join drops any detail whose item_no has no t_bd_item_info row. The first
            // ToList runs the query in the database, so the flow_id sort happens in memory. A
            // rate_flag of "1" shows as "启用", and any other value, null included, shows as "不启用".
            // Every row gets isValid = true, and in_price comes from the item's price, not from
            // the detail.
            var dto = details
                .Join(Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) =>
                    new DMDetailDTO()
                    {
                        sheet_no = p.sheet_no,
                        flow_id = p.flow_id,
                        item_no = p.item_no,
                        item_name = i.item_name,
                        item_size = i.item_size,
                        item_subno = i.item_subno,
                        item_rem = i.item_rem,
                        item_supcust = i.item_supcust,
                        old_price = p.old_saleprice,
                        spec_saleprice = p.spec_saleprice,
                        limit_qty = p.limit_qty,
                        rate_flag = p.rate_flag == "1" ? "启用" : "不启用",
                        sup_rate = p.sup_rate,
                        pre_saleqty = p.pre_saleqty,
                        in_price = i.price,
                        isValid = true
                    })
                .ToList()
                .OrderBy(p=>p.flow_id)
                .ToList();
            return dto;
        }

        /// <summary>
        /// 保存主从表数据（连主表一起批量更新，提高保存效率）
        /// 注：使用前请先更新从表数据
        /// </summary>
        public override DMMasterDTO SaveSheet(
            DMMasterDTO mstDTO, 
            List<DMDetailDTO> detDTOs, 
            List<DMDetailDTO> addedDetDTOs,
            List<DMDetailDTO> deletedDetDTOs, 
            List<DMDetailDTO> updatedDetDTOs,
            string operId, string operName, string branchNo, string branchName, 
            ref string err, FocusHelper focus = null)
        {
            // These checks sit outside the try, so they throw to the caller instead of being
            // turned into err.
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                var validator = new DMValidator();

                // ---->>> 保存新单
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    // A null or empty sheet_no lands here. The details are built from
                    // master.sheet_no, so the master has to be created first.
                    var master = CreateNewMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            // 完成保存前的处理
                            BeforeNewSave(master, details, operId, branchNo);
                            // Validation runs after BeforeNewSave, so it sees any changes that
                            // hook makes. It also runs inside the transaction, so returning null
                            // leaves the transaction uncommitted, and disposing it rolls back
                            // without a commit.
                            if (!validator.ValidateBeforeNewSave(master, details, ref err, focus)) return null;

                            // 保存
                            if (!this.SaveNew(master, details, operId, branchNo, ref err)) return null;

                            // 完成保存后的处理
                            if (!this.AfterNewSave(master, details, operId, mstDTO.branch_no, ref err)) return null;

                            // Commits only when BeforeNewSave, validation, SaveNew and
                            // AfterNewSave have all passed.
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // After the rollback the exception goes to the outer handlers. An
                            // OptimisticConcurrencyException still reaches its own catch there.
                            tran.Rollback();
                            throw ex;
                        }
                    }

                    // 将数据库生成的新编码返回给客户端
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }

                // ---->>> 保存更新
                else
                {
                    // Any non-empty sheet_no is treated as an update. Each of the added, deleted
                    // and updated lists stays null when its DTO list is null, instead of becoming
                    // empty. These lists take mstDTO.sheet_no, while details takes
                    // master.sheet_no.
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    var added = addedDetDTOs == null ? null : addedDetDTOs.Select(d => CreateDetail(mstDTO.sheet_no, d)).ToList();
                    var deleted = deletedDetDTOs == null ? null : deletedDetDTOs.Select(d => CreateDetail(mstDTO.sheet_no, d)).ToList();
                    var updated = updatedDetDTOs == null ? null : updatedDetDTOs.Select(d => CreateDetail(mstDTO.sheet_no, d)).ToList();

                    // In the update path validation runs before the transaction opens, so a failed
                    // check touches the database inside no transaction.
                    if (!validator.ValidateBeforeUpdateSave(master, details, added, updated, deleted, ref err, focus)) return null;

                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            // 保存
                            if (!this.SaveUpdate(master, details, added, deleted, updated, operId, branchNo, ref err)) 
                                return null;

                            // 完成保存后的处理
                            if (!AfterUpdateSave(master, details, added, deleted, updated, 
                                operId, mstDTO.branch_no, ref err))
                                return null;

                            // Commits only after SaveUpdate and AfterUpdateSave both return true.
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            throw ex;
                        }
                    }

                    // 将数据库生成的新编码返回给客户端
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }

                // Returns the caller's own DTO instance, which DealNewReturnMasterDTO or
                // DealUpdateReturnMasterDTO has already updated in place.
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                // A concurrency conflict becomes a fixed message asking the user to reopen the
                // sheet, with a null result.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception e)
            {
                // Any other failure, including one rethrown from a rollback, only passes its
                // message back through err.
                err = e.Message;
                return null;
            }
        }

        /// <summary>
        /// 保存前的处理
        /// </summary>
        protected void BeforeNewSave(t_dm_sheet_master master, List<t_dm_sheet_detail> details, string operId, string branchNo)
        {
        }


        #endregion

        #region -- 重写删除方法 --

        /// <summary>
        /// 删除指定单据
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // As in SaveSheet, bad arguments throw before any database work.
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                var validator = new DMValidator();

                // The transaction opens before validation, so a false result from
                // ValidateBeforeDelete just disposes it with nothing changed.
                using (var tran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // 验证
                        if (!validator.ValidateBeforeDelete(sheetNo, ref err))
                            return false;

                        // 删除前的处理
                        BeforeDelete(sheetNo, operId, branchNo);

                        #region -- 删除从表 --

                        {
                            // Each statement gets sheetNo as its only positional parameter, bound
                            // to @p0 in the SQL text. The order is detail, branch, master, audit,
                            // then daily audit. All five share the transaction, so a failure in a
                            // later delete undoes the earlier ones.
                            var sql = GetDeleteDetailSql(sheetNo);
                            Repository.Database.ExecuteSqlCommand(sql, sheetNo);
                        }

                        #endregion

                        #region -- 删除分部店表 --

                        {
                            var sql = GetDeleteBranchSql(sheetNo);
                            Repository.Database.ExecuteSqlCommand(sql, sheetNo);
                        }

                        #endregion

                        #region -- 删除主表 --

                        {
                            var sql = this.GetDeleteMasterSql(sheetNo);
                            Repository.Database.ExecuteSqlCommand(sql, sheetNo);
                        }

                        #endregion

                        #region -- 删除审核记录 --

                        {
                            var sql = this.GetDeleteAuditSql(sheetNo);
                            Repository.Database.ExecuteSqlCommand(sql, sheetNo);
                        }

                        #endregion

                        #region -- 删除每天汇总的审核记录 --

                        {
                            var sql = this.GetDeleteAuditMasterSql(sheetNo);
                            Repository.Database.ExecuteSqlCommand(sql, sheetNo);
                        }

                        #endregion

                        // Everything up to this point is one unit of work. AfterDelete runs only
                        // once the commit has succeeded.
                        tran.Commit(); // 提交

                        AfterDelete(sheetNo, operId, branchNo);

                        return true;
                    }
                    catch (Exception e)
                    {
                        // Rolls back the deletes done so far and reports the message instead of
                        // throwing.
                        tran.Rollback();
                        err = e.Message;
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures raised outside the inner block, such as from creating the
                // validator or beginning the transaction.
                err = e.Message;
                return false;
            }
        }

        private string GetDeleteBranchSql(string sheetNo)
        {
            return "DELETE FROM t_dm_sheet_branch WHERE sheet_no=@p0";
        }

        #endregion
    }
}
