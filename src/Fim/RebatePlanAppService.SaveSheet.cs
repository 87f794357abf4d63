/*
 * Saves rebate plan sheets, each a master row, its detail rows and the branches it covers, using
 * parameterised SQL inside one database transaction per save, and reads them back. SaveSheet picks
 * a new or an update save from whether the incoming master has a rebate_no, runs the validator
 * before opening the transaction, then calls the before, save and after steps in that order. The
 * save step writes details and master, and the after step rewrites the branch rows from the
 * master's pipe-separated branch_no. GetRebateRange joins those branch rows back into the same
 * pipe-separated form. ValidateItems separately narrows a looked-up item list for the caller's
 * branch or area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Data.SqlClient;
using System.Data.Entity.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity.Validation;
using EVMETOR.ESHOP5.Domain;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using System.Data.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.AutoMapper;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RebatePlanAppService
    {
        /// <summary>
        /// Returns how many of the looked-up items remain usable and hands them back through
        /// validItems. A message is set only when nothing was found. A single match is always
        /// accepted. Several matches are filtered by branch_price.
        /// </summary>
        private int ValidateItems(List<DistinctInnerItemInfo> items, string itemNo, out List<DistinctInnerItemInfo> validItems,
            string areaNo, string branchNo, bool isAreaLogin, ref string msg)
        {
            validItems = new List<DistinctInnerItemInfo>();
            // A null list is treated like an empty one, so the not-found message below covers both
            // cases.
            items = items == null ? new List<DistinctInnerItemInfo>() : items;
            if (items.Count == 0)
            {
                // The message names the requested itemNo, and the zero return lets the caller
                // stop.
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (items.Count == 1)
            {
                // With only one candidate no price filter runs, so an item whose branch_price is
                // "0" is still returned here.
                validItems = items;
            }
            else
            {
                // validItems is the same list object as items, so the removals below also change
                // the list the caller passed in.
                validItems = items;
                // For any branch other than "0000", entries priced "0" for the branch are dropped.
                // For example, barcodes A, B, C with B priced "0" leave A and C, and the count
                // returned is 2.
                if (branchNo != "0000")
                {
                    List<DistinctInnerItemInfo> invalidItems = validItems.
                        FindAll(c => c.branch_price == "0");   
                    // Removal matches on barcode, not on the entry itself, so every entry sharing
                    // a barcode with a zero-priced entry is dropped too.
                    validItems.RemoveAll(c => invalidItems.Find(x => x.barcode == c.barcode) != null);
                }
                else if (isAreaLogin)
                {
                    // Looks up the area that branch "0000" belongs to, so an area login can be
                    // compared against it.
                    string headAreaNo = new CommonAppService().QueryBranchAreasByBranchId("0000").id;
                    // An area login in the same area as branch "0000" keeps every item. Any other
                    // area gets the same zero-price filter as a branch.
                    if (areaNo != headAreaNo)
                    { 
                        var invalidItems = validItems.
                            FindAll(c => c.branch_price == "0");
                        validItems.RemoveAll(c => invalidItems.Find(x => x.barcode == c.barcode) != null);
                    }
                }                         
            }
            return validItems.Count;
        }

        #region 数据库操作
        #region 业务单据保存操作
        /// <summary>
        /// 保存主细表（以下DTO，都不能为空）
        /// </summary>
        /// <param name="mstDTO">主表DTO</param>
        /// <param name="detDTOs">细表DTOs</param>
        /// <param name="addedDetDTOs">与原记录相比，新增的细表</param>
        /// <param name="deletedDetDTOs">与原记录相比，删除的细表</param>
        /// <param name="updatedDetDTOs">与原记录相比，修改的细表</param>
        /// <param name="operId">操作人ID</param>
        /// <param name="operName">操作人姓名</param>
        /// <param name="branchNo">商家编码</param>
        /// <param name="branchName">商家名称</param>
        /// <param name="err">返回错误信息</param>
        /// <param name="focus">验证焦点</param>
        /// <returns>返回总DTO</returns>
        public override RebatePlanMasterDTO SaveSheet(RebatePlanMasterDTO mstDTO, List<RebatePlanDetailDTO> detDTOs,
            List<RebatePlanDetailDTO> addedDetDTOs, List<RebatePlanDetailDTO> deletedDetDTOs, List<RebatePlanDetailDTO> updatedDetDTOs,
            string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // These four arguments are required and throw instead of returning an error. The
            // added, deleted and updated lists may be null.
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            try
            {
                // An empty rebate_no means the sheet has never been stored, so it takes the insert
                // path. Otherwise the existing rows are replaced.
                if (string.IsNullOrEmpty(mstDTO.rebate_no))
                {
                    var master = CreateNewMaster(mstDTO, operId, branchNo);
                    // Each detail is built with the master's rebate_no, so the inserted rows
                    // belong to this master.
                    var details = detDTOs.Select(c => Creater.CreateDetailByDTO(c, master.rebate_no)).ToList();
                    // Validation runs before any transaction is opened. On failure err is already
                    // filled by the validator, and null is returned with nothing written.
                    if (!_rbVal.ValidateBeforeNewSave(master, details, ref err, focus)) return null;
                    // The before, save and after steps share this one transaction, so detail,
                    // master and branch rows are committed together or not at all.
                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {                  
                            this.BeforeNewSave(master, details, operId, branchNo);
                            // Returning here leaves the using block without Commit. The
                            // transaction is disposed uncommitted, so the rows written so far are
                            // not kept.
                            if (!this.SaveNew(master, details, operId, branchNo, ref  err)) return null;
                            if (!this.AfterNewSave(master, details, operId, branchNo, ref  err)) return null;
                            tran.Commit();
                        }
                        catch (Exception e)
                        {
                            // Rolls back, then rethrows so the outer handlers turn the exception
                            // into err and a null result.
                            tran.Rollback();
                            throw e;
                        }
                    }
                    // Runs only after a successful commit. The caller's own mstDTO is then
                    // returned, not a new object.
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else
                {
                    //master
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(c => Creater.CreateDetailByDTO(c, master.rebate_no)).ToList();
                    // A null change list stays null rather than becoming empty, and the validator
                    // and save steps receive it that way.
                    var addedDetails = addedDetDTOs == null ? null : addedDetDTOs.Select(c => Creater.CreateDetailByDTO(c, master.rebate_no)).ToList();
                    var deletedDetails = deletedDetDTOs == null ? null : deletedDetDTOs.Select(c => Creater.CreateDetailByDTO(c, master.rebate_no)).ToList();
                    var updatedDetails = updatedDetDTOs == null ? null : updatedDetDTOs.Select(c => Creater.CreateDetailByDTO(c, master.rebate_no)).ToList();
                    // The update validator gets the full detail list plus the three change lists.
                    if (!_rbVal.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails,
                                                        ref err, focus)) return null;
                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {                           
                            this.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
                            if (!this.SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref  err)) return null;
                            if (!this.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref  err)) return null;
                            tran.Commit();
                        }
                        catch (Exception e)
                        {
                            tran.Rollback();
                            throw e;
                        }
                    }
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception e)
            {
                // Any other failure, including one rethrown after a rollback, is reported only
                // through err, with a null return.
                err = e.Message;
                return null;
            }
        }

        /// <summary>
        /// 业务单据保存数据之后
        /// </summary>
        /// <param name="master">业务单据主表实体</param>
        /// <param name="details">业务单据细表实体</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">操作商家编码</param>
        /// <param name="err">返回错误信息</param>
        /// <returns>操作成功或者失败</returns>
        protected override bool AfterNewSave(t_rm_rebate_master master, List<t_rm_rebate_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // branch_no holds branch codes separated by '|', for example "0001|0002", which
                // gives two rows. An empty string gives one row with an empty branch_no.
                var lstBranch = master.branch_no.Split('|').ToList();
                // The SQL text is built once and reused for every branch.
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("insert into t_rm_rebate_branch ");
                sbSql.Append("(rebate_no,branch_no) ");
                sbSql.Append("values(@rebate_no,@branch_no) ");
                foreach (string branch in lstBranch)
                {
                    // New parameters are created on each pass because a SqlParameter cannot be
                    // added to a second command's parameter collection.
                    SqlParameter[] parameters ={
                                    new SqlParameter("@rebate_no",master.rebate_no),                        
                                    new SqlParameter("@branch_no",branch)
                                              };
                    // Runs on Repository.Database, so it takes part in the transaction SaveSheet
                    // opened.
                    Repository.Database.ExecuteSqlCommand(sbSql.ToString(), parameters);
                }
                return true;
            }
            catch (Exception e)
            {
                // A failure, including a null branch_no, is returned as false with the message,
                // which makes SaveSheet return null without committing.
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 业务单据保存数据之后
        /// </summary>
        /// <param name="master">业务单据主表实体</param>
        /// <param name="details">业务单据细表实体</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">操作商家编码</param>
        /// <param name="err">返回错误信息</param>
        /// <returns>操作成功或者失败</returns>
        protected override bool AfterUpdateSave(t_rm_rebate_master master,
            List<t_rm_rebate_detail> details, List<t_rm_rebate_detail> addedDetails, List<t_rm_rebate_detail> deletedDetails, List<t_rm_rebate_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            try
            {
                // Every branch row of the plan is deleted first, so the insert below replaces the
                // whole range instead of merging into it.
                string sql = "delete from t_rm_rebate_branch where rebate_no = @rebate_no";
                // A null rebate_no is sent as an empty string so the parameter is always supplied.
                // That delete then matches no rows.
                Repository.Database.ExecuteSqlCommand(sql, new SqlParameter("@rebate_no", master.rebate_no ?? string.Empty));
                // Rebuilds the range from the same pipe-separated branch_no format the new-sheet
                // path uses.
                var lstBranch = master.branch_no.Split('|').ToList();
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("insert into t_rm_rebate_branch ");
                sbSql.Append("(rebate_no,branch_no) ");
                sbSql.Append("values(@rebate_no,@branch_no) ");
                foreach (string branch in lstBranch)
                {
                    // New parameters are created on each pass, for the same reason as in
                    // AfterNewSave.
                    SqlParameter[] parameters ={
                                    new SqlParameter("@rebate_no",master.rebate_no),                        
                                    new SqlParameter("@branch_no",branch)
                                              };
                    Repository.Database.ExecuteSqlCommand(sbSql.ToString(), parameters);
                }
                return true;
            }
            catch (Exception e)
            {
                // Failures come back as false with err set, and SaveSheet then returns null
                // without committing.
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存新的业务单据到数据库
        /// </summary>
        /// <param name="master">业务单据主表数据库实体</param>
        /// <param name="details">业务单据细表集合</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">商家编码</param>
        /// <param name="err">返回保存出错信息</param>
        /// <returns>Success or Fail</returns>
        protected override bool SaveNew(t_rm_rebate_master master, List<t_rm_rebate_detail> details,
            string operId, string branchNo, ref string err)
        {
            // Details are inserted before the master. Both statements run in SaveSheet's
            // transaction, so the order does not leave a partial sheet once the transaction is
            // rolled back.
            try
            {
                //detail 操作
                if (details != null && details.Count > 0)
                {
                    // The statement text is shared by every detail row. Each row gets its own
                    // parameter array.
                    string sqlDet = "insert into t_rm_rebate_detail (rebate_no,obj_type,obj_no,bigReg_rate,reg_rate,branch_rate,chr_selected) values(@rebate_no,@obj_type,@obj_no,@bigReg_rate,@reg_rate,@branch_rate,@chr_selected)";
                    foreach (t_rm_rebate_detail detail in details)
                    {
                        SqlParameter[] parametersDet = { 
                                                   new SqlParameter("@rebate_no",master.rebate_no),
                                                   new SqlParameter("@obj_type",detail.obj_type),
                                                   new SqlParameter("@obj_no",detail.obj_no),
                                                   new SqlParameter("@bigReg_rate",(object)detail.bigReg_rate ?? DBNull.Value),
                                                   new SqlParameter("@reg_rate",(object)detail.reg_rate ?? DBNull.Value),
                                                   new SqlParameter("@branch_rate",(object)detail.branch_rate ?? DBNull.Value),
                                                   new SqlParameter("@chr_selected",(object)detail.chr_selected ?? DBNull.Value)
                                               };
                        Repository.Database.ExecuteSqlCommand(sqlDet, parametersDet);
                    }
                }

                //master 操作
                string sqlMas = "insert into t_rm_rebate_master (rebate_no,rebate_name,rebate_memo,begin_date,end_date,oper_id,oper_date,confirm_man,stop_man,rebate_type,approve_flag,print_num) values(@rebate_no,@rebate_name,@rebate_memo,@begin_date,@end_date,@oper_id,@oper_date,@confirm_man,@stop_man,@rebate_type,@approve_flag,@print_num)";
                // rebate_name, dates, oper_id, rebate_type, approve_flag and print_num are passed
                // as they are. Only rebate_memo, confirm_man and stop_man are turned into
                // DBNull.Value when null.
                SqlParameter[] parametersMas ={
                                    new SqlParameter("@rebate_no",master.rebate_no),
                                    new SqlParameter("@rebate_name",master.rebate_name),
                                    new SqlParameter("@rebate_memo",(object)master.rebate_memo ?? DBNull.Value),
                                    new SqlParameter("@begin_date",master.begin_date),
                                    new SqlParameter("@end_date",master.end_date),
                                    new SqlParameter("@oper_id",master.oper_id),
                                    new SqlParameter("@oper_date",master.oper_date),
                                    new SqlParameter("@confirm_man",(object)master.confirm_man ?? DBNull.Value),
                                    new SqlParameter("@stop_man",(object)master.stop_man ?? DBNull.Value),
                                    new SqlParameter("@rebate_type",master.rebate_type),
                                    new SqlParameter("@approve_flag",master.approve_flag),
                                    new SqlParameter("@print_num",master.print_num)
                                              };
                Repository.Database.ExecuteSqlCommand(sqlMas, parametersMas);
                return true;
            }
            catch (Exception e)
            {
                // An exception from any insert becomes false plus its message.
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 更新业务单据到数据库
        /// </summary>
        /// <param name="master">业务单据主表数据库实体</param>
        /// <param name="details">业务单据细表集合</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">商家编码</param>
        /// <param name="err">返回更新出错信息</param>
        /// <returns>Success or Fail</returns>
        protected override bool SaveUpdate(t_rm_rebate_master master, List<t_rm_rebate_detail> details,
            List<t_rm_rebate_detail> addedDetails, List<t_rm_rebate_detail> deletedDetails, List<t_rm_rebate_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            // Every existing detail of the sheet is deleted first, then the complete details list
            // is inserted again. The result always matches details exactly.
            string sql = "delete from t_rm_rebate_detail where rebate_no = @rebate_no";
            // A null rebate_no is passed as an empty string, which deletes nothing.
            Repository.Database.ExecuteSqlCommand(sql, new SqlParameter("@rebate_no", master.rebate_no ?? string.Empty));

            //detail 操作
            if (details != null && details.Count > 0)
            {
                string sqlDet = "insert into t_rm_rebate_detail (rebate_no,obj_type,obj_no,bigReg_rate,reg_rate,branch_rate,chr_selected) values(@rebate_no,@obj_type,@obj_no,@bigReg_rate,@reg_rate,@branch_rate,@chr_selected)";
                // Each detail row is inserted under the master's rebate_no, whatever value the
                // detail itself carried.
                foreach (t_rm_rebate_detail detail in details)
                {
                    SqlParameter[] parametersDet ={ 
                                                   new SqlParameter("@rebate_no",master.rebate_no),
                                                   new SqlParameter("@obj_type",detail.obj_type),
                                                   new SqlParameter("@obj_no",detail.obj_no),
                                                   new SqlParameter("@bigReg_rate",(object)detail.bigReg_rate ?? DBNull.Value),
                                                   new SqlParameter("@reg_rate",(object)detail.reg_rate ?? DBNull.Value),
                                                   new SqlParameter("@branch_rate",(object)detail.branch_rate ?? DBNull.Value),
                                                   new SqlParameter("@chr_selected",(object)detail.chr_selected ?? DBNull.Value)
                                               };
                    Repository.Database.ExecuteSqlCommand(sqlDet, parametersDet);
                }
            }

            //master 操作
            string sqlMas = "update t_rm_rebate_master set " +
                "rebate_name=@rebate_name,rebate_memo=@rebate_memo,begin_date=@begin_date,end_date=@end_date,oper_id=@oper_id,oper_date=@oper_date," +
                "rebate_type=@rebate_type where rebate_no=@rebate_no ";
            // Every updated column is sent as DBNull.Value when null, so a missing value clears
            // the column instead of failing.
            SqlParameter[] parametersMas = {
                                    new SqlParameter("@rebate_no",master.rebate_no),
                                    new SqlParameter("@rebate_name",(object)master.rebate_name ?? DBNull.Value),
                                    new SqlParameter("@rebate_memo",(object)master.rebate_memo ?? DBNull.Value),
                                    new SqlParameter("@begin_date",(object)master.begin_date ?? DBNull.Value),
                                    new SqlParameter("@end_date",(object)master.end_date ?? DBNull.Value),
                                    new SqlParameter("@oper_id",(object)master.oper_id ?? DBNull.Value),
                                    new SqlParameter("@oper_date",(object)master.oper_date ?? DBNull.Value),
                                    new SqlParameter("@rebate_type",(object)master.rebate_type ?? DBNull.Value)
                                              };
            // There is no try/catch here. A database error goes up to SaveSheet's transaction
            // handler, which rolls back and reports it through err.
            Repository.Database.ExecuteSqlCommand(sqlMas, parametersMas);
            // Reaching this line always means success. Failures arrive as exceptions, not as
            // false.
            return true;
        }
        #endregion

        #region 业务查询操作
       
        /// <summary>
        /// Returns the id and name of each branch whose branch_no is in branchNoList. Branch
        /// numbers with no matching row are left out, not reported.
        /// </summary>
        public List<BranchDTO> QueryBranchesById(List<string> branchNoList,
            string CurrentBranchNo, bool IsAreaLogin, string CurrentAreaNo)
        {            
            // The Contains call is turned into an IN filter, so the matching runs in the database.
            // The query runs when ToList is called.
            var branches = Repository.t_bd_branch_info.Where(t=> branchNoList.Contains(t.branch_no))
                        .Select(q => new BranchDTO
                        {
                            id = q.branch_no,
                            name = q.branch_name
                        });
            return branches.ToList();
        }

        /// <summary>
        /// Returns the branch codes stored for the plan in the same '|'-separated form that the
        /// after-save methods split. A plan with no branch rows gives an empty string.
        /// </summary>
        public string GetRebateRange(string rebate_no,string CurrentBranchNo, bool IsAreaLogin, string CurrentAreaNo)
        {
            List<string> lstRange = Repository.t_rm_rebate_branch.Where(t => t.rebate_no == rebate_no).Select(t => t.branch_no).ToList();
            // Row order is whatever the database returns, because the query has no ordering.
            return string.Join("|", lstRange);
        }

        /// <summary>
        /// 根据查询条件返回细表（用于单据编辑、复核、查询）
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="pageIndex">指定页，值小于0表示不分页</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="sort">排序字段名称</param>
        /// <param name="asc">指定排序类型</param>
        /// <param name="total">总数</param>
        /// <returns>返回细表查询集</returns>
        protected override IQueryable<t_rm_rebate_detail> GetInnerDetails(string sheetNo,
            int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // The only filter is the sheet number, so every detail of that sheet is a candidate
            // before paging.
            var conditions = new List<Expression<Func<t_rm_rebate_detail, bool>>>();
            conditions.Add(d => d.rebate_no == sheetNo);
            // SortExpression turns the sort field name into the ordering passed on with asc.
            var order = SortExpression(sort);

            // Repository.Query applies the condition, ordering and paging and sets total through
            // its out parameter.
            var details = Repository.Query(conditions, order, asc, pageIndex, pageSize, out total);

            return details;
        }
        #endregion
        #endregion
    }
}
