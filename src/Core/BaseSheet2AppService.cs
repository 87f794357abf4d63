/*
 * Runs the master/detail sheet operations (save, approve, stop, print count, delete and list) on
 * top of the shared Repository, with the injected validator deciding whether each change may go
 * ahead. Saving, approving and stopping first turn the DTOs into entities through the abstract
 * Create methods. They then validate and write inside a database transaction that is committed
 * only when every step and hook reports success, so an early return leaves the writes uncommitted.
 * Afterwards the Deal...Return methods copy results from the master back onto the caller's DTO,
 * which is what the public methods return. Columns are read and written by name through
 * PropertyAccess, so the generic types only need matching property names. Failures come back as
 * null or false, with a message in err.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 单据应用服务基类（二）: the sheet flow of BaseSheetAppService for sheets whose DTOs are not
    /// sheet DTOs and whose lines are made from the master itself (CreateDetail takes the master,
    /// so a line can take any of its keys). The DTO's sheet_no tells a new sheet (empty) from a
    /// stored one.
    /// </summary>
    public abstract class BaseSheet2AppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> : BaseAppService
        where TMasterDTO : class
        where TDetailDTO : class
        where TMaster : class
        where TDetail : class
    {
        /// <summary>
        /// Name of the DTO property whose emptiness sends SaveSheet down the insert path instead of
        /// the update path.
        /// </summary>
        private const string SheetNoColumn = "sheet_no";
        private readonly ISheetValidator<TMaster, TDetail> _sheetVal;

        protected BaseSheet2AppService(ISheetValidator<TMaster, TDetail> sheetVal)
        {
            // Checked here, so a missing validator fails when the service is built rather than at
            // its first save, approve, stop or delete.
            if (sheetVal == null)
                throw new ArgumentNullException("sheetVal");
            _sheetVal = sheetVal;
        }

        /// <summary>单据验证器：the validator handed to the constructor.</summary>
        protected ISheetValidator<TMaster, TDetail> SheetValidator
        {
            get { return _sheetVal; }
        }

        #region 子类实现的转换

        protected abstract TMaster CreateNewMaster(TMasterDTO dto, string operId, string branchNo);

        protected abstract TMaster CreateUpdateMaster(TMasterDTO dto, string operId, string branchNo);

        /// <summary>DTO 到明细实体, keyed from the master.</summary>
        protected abstract TDetail CreateDetail(TMaster master, TDetailDTO p);

        /// <summary>汇总栏。</summary>
        public abstract List<TDetailDTO> GetFooterDTO(List<TDetailDTO> details);

        /// <summary>审核：the update master with approve_flag, confirm_man and work_date set.</summary>
        protected virtual TMaster CreateApproveMaster(TMasterDTO dto, string operId, string branchNo)
        {
            // Builds on CreateUpdateMaster, so an override of that method also shapes the approve
            // master; the three columns set here are the same ones that GetMasterApproveProperties
            // writes by default.
            TMaster master = CreateUpdateMaster(dto, operId, branchNo);
            PropertyAccess.Set(master, "approve_flag", ApproveFlag.Approved);
            PropertyAccess.Set(master, "confirm_man", operId);
            // Cast to DateTime? so the value fits a nullable work_date; DateTime.Now is the local
            // time of the machine running the service.
            PropertyAccess.Set(master, "work_date", (DateTime?)DateTime.Now);
            return master;
        }

        /// <summary>终止：the update master with order_status set to stopped.</summary>
        protected virtual TMaster CreateStopMaster(TMasterDTO dto, string operId, string branchNo)
        {
            TMaster master = CreateUpdateMaster(dto, operId, branchNo);
            PropertyAccess.Set(master, "order_status", OrderStatus.Stop);
            return master;
        }

        /// <summary>打印次数：a master carrying the columns of the same name of the DTO.</summary>
        protected virtual TMaster CreateIncPrintNumMaster(TMasterDTO dto, string operId, string branchNo)
        {
            // Starts from a fresh TMaster, so only the columns the DTO shares by name are filled;
            // IncPrintNum reads print_num from this object.
            return PropertyAccess.Copy(dto, Activator.CreateInstance<TMaster>());
        }

        /// <summary>
        /// Copies the stored master's columns back over the DTO, so values set while saving reach
        /// the caller; the update, approve and stop versions below do the same.
        /// </summary>
        protected virtual void DealNewReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            PropertyAccess.Copy(master, mstDTO);
        }

        protected virtual void DealUpdateReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            PropertyAccess.Copy(master, mstDTO);
        }

        protected virtual void DealApproveReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            PropertyAccess.Copy(master, mstDTO);
        }

        protected virtual void DealStopReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            PropertyAccess.Copy(master, mstDTO);
        }

        protected virtual void DealIncPrintNumMasterReturnDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            // Only the count and the time stamp go back, so the rest of the caller's DTO stays as
            // it was sent.
            PropertyAccess.Set(mstDTO, "print_num", PropertyAccess.Get(master, "print_num"));
            PropertyAccess.Set(mstDTO, "time_stamp", PropertyAccess.Get(master, "time_stamp"));
        }

        /// <summary>单据列表行：each master projected by column name.</summary>
        protected virtual IQueryable<TOrderDTO> GetOrderDTO(IQueryable<TMaster> masters)
        {
            // Returns a query rather than a list, so the sort, count and page in GetOrders are
            // applied to this query before any rows are read.
            return PropertyAccess.Project<TMaster, TOrderDTO>(masters);
        }

        #endregion

        #region 写入的列

        /// <summary>修改时写入的主表列；null writes every column.</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterUpdateProperties()
        {
            // Null makes both SaveUpdate and WriteColumns update the whole master entity instead
            // of chosen properties.
            return null;
        }

        /// <summary>修改时写入的明细列；null writes every column.</summary>
        protected virtual List<Expression<Func<TDetail, object>>> GetDetailUpdateProperties()
        {
            return null;
        }

        protected virtual List<Expression<Func<TMaster, object>>> GetMasterApproveProperties()
        {
            return Columns("approve_flag", "confirm_man", "work_date");
        }

        protected virtual List<Expression<Func<TMaster, object>>> GetMasterStopProperties()
        {
            return Columns("order_status");
        }

        private static List<Expression<Func<TMaster, object>>> Columns(params string[] names)
        {
            // A name for which PropertyAccess.Selector gives null is dropped. For example, on a
            // master without confirm_man, approval writes only approve_flag and work_date.
            return names.Select(n => PropertyAccess.Selector<TMaster>(n)).Where(e => e != null).ToList();
        }

        private void WriteColumns(TMaster master, List<Expression<Func<TMaster, object>>> columns)
        {
            // An explicit list marks only those properties for writing; null falls back to
            // updating the whole entity.
            if (columns == null)
                Repository.Update(master);
            else
                Repository.UpdateProperties(master, columns);
        }

        #endregion

        #region 保存

        /// <summary>保存单据: new when the DTO's sheet_no is empty, else an update.</summary>
        public virtual TMasterDTO SaveSheet(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, List<TDetailDTO> addedDetDTOs,
            List<TDetailDTO> deletedDetDTOs, List<TDetailDTO> updatedDetDTOs, string operId, string operName,
            string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // These argument checks sit before the try, so they throw to the caller instead of
            // being turned into an err message.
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
                // sheet_no is read by name from the DTO. Null or empty chooses the insert path,
                // and any other value chooses the update path.
                if (string.IsNullOrEmpty(PropertyAccess.Get(mstDTO, SheetNoColumn) as string))
                {
                    TMaster master = CreateNewMaster(mstDTO, operId, branchNo);
                    // Lines are built from the master before anything is stored, so CreateDetail
                    // sees the master just as CreateNewMaster made it.
                    List<TDetail> details = detDTOs.Select(d => CreateDetail(master, d)).ToList();
                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        // On the new path the hook runs first and validation follows, both inside
                        // the transaction, so the validator checks whatever BeforeNewSave left.
                        BeforeNewSave(master, details, operId, branchNo);
                        // Any false return here leaves the using block without Commit, so rows
                        // already written by SaveNew are not committed.
                        if (!SheetValidator.ValidateBeforeNewSave(master, details, ref err, focus))
                            return null;
                        if (!SaveNew(master, details, operId, branchNo, ref err))
                            return null;
                        if (!AfterNewSave(master, details, operId, branchNo, ref err))
                            return null;
                        tran.Commit();
                    }
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else
                {
                    TMaster master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    List<TDetail> details = detDTOs.Select(d => CreateDetail(master, d)).ToList();
                    // A null change list stays null rather than becoming empty; SaveUpdate skips
                    // null lists, and the hooks receive them as given.
                    List<TDetail> addedDetails = addedDetDTOs == null ? null : addedDetDTOs.Select(d => CreateDetail(master, d)).ToList();
                    List<TDetail> deletedDetails = deletedDetDTOs == null ? null : deletedDetDTOs.Select(d => CreateDetail(master, d)).ToList();
                    List<TDetail> updatedDetails = updatedDetDTOs == null ? null : updatedDetDTOs.Select(d => CreateDetail(master, d)).ToList();
                    // Unlike the new path, validation here runs before the transaction opens and
                    // before BeforeUpdateSave can change anything.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus))
                        return null;
                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
                        // SaveUpdate has no catch of its own, so a database error there reaches
                        // the catch below and goes through Failure.
                        if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            return null;
                        if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            return null;
                        tran.Commit();
                    }
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                return mstDTO;
            }
            catch (Exception ex)
            {
                // Failure maps a concurrency conflict anywhere in the exception chain to a fixed
                // message asking the user to reopen the sheet; other errors keep the outer
                // message.
                err = Failure(ex);
                return null;
            }
        }

        /// <summary>Writes a new sheet: the master, then its lines; a failure returns false with err.</summary>
        protected virtual bool SaveNew(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // The master gets its own Save before the lines are added. An empty or null line
                // list writes the master alone.
                Repository.Add(master);
                Repository.Save();
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the outer message is kept, so a concurrency error raised in SaveNew is not
                // mapped by Failure, because it never reaches the caller's catch.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>Writes an update: deleted lines removed, added inserted, updated and the master written.</summary>
        protected virtual bool SaveUpdate(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Order of writes: removed lines, then added lines, then changed lines, then the
            // master, each followed by its own Save; null or empty lists are skipped.
            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                Repository.Remove(deletedDetails);
                Repository.Save();
            }
            if (addedDetails != null && addedDetails.Count > 0)
            {
                Repository.Add(addedDetails);
                Repository.Save();
            }
            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                // Same rule as the master: null updates each changed line whole, and a list writes
                // only the named columns.
                List<Expression<Func<TDetail, object>>> columns = GetDetailUpdateProperties();
                if (columns == null)
                    Repository.Update(updatedDetails);
                else
                    Repository.UpdateProperties(updatedDetails, columns);
                Repository.Save();
            }
            // The master is written even when no line changed, with GetMasterUpdateProperties
            // choosing the columns.
            WriteColumns(master, GetMasterUpdateProperties());
            Repository.Save();
            return true;
        }

        /// <summary>
        /// Runs inside the new-sheet transaction before validation, so changes made here to the
        /// master or lines are what get validated and stored.
        /// </summary>
        protected virtual void BeforeNewSave(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }

        /// <summary>
        /// Runs after SaveNew in the same transaction; returning false with err leaves the new
        /// sheet uncommitted.
        /// </summary>
        protected virtual bool AfterNewSave(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>
        /// Runs inside the update transaction, after validation and before SaveUpdate.
        /// </summary>
        protected virtual void BeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo)
        {
        }

        /// <summary>
        /// Runs after SaveUpdate in the same transaction; returning false leaves the update
        /// uncommitted.
        /// </summary>
        protected virtual bool AfterUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return true;
        }

        #endregion

        #region 审核、终止、打印次数、删除

        /// <summary>审核单据; null with the reason in err on failure.</summary>
        public virtual TMasterDTO ApproveSheet(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, string operId, string operName,
            string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            try
            {
                TMaster master = CreateApproveMaster(mstDTO, operId, branchNo);
                List<TDetail> details = detDTOs.Select(d => CreateDetail(master, d)).ToList();
                // Validation runs before the transaction. BeforeApprove can still refuse, with
                // err, from inside it.
                if (!SheetValidator.ValidateBeforeApprove(master, details, ref err, focus))
                    return null;
                using (var tran = Repository.Database.BeginTransaction())
                {
                    if (!BeforeApprove(master, details, operId, branchNo, ref err))
                        return null;
                    // By default only approve_flag, confirm_man and work_date are written, so
                    // other edits carried in the DTO are not stored by approval.
                    WriteColumns(master, GetMasterApproveProperties());
                    Repository.Save();
                    if (!AfterApprove(master, details, operId, branchNo, ref err))
                        return null;
                    tran.Commit();
                }
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (Exception ex)
            {
                err = Failure(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs inside the approve transaction before the columns are written; false aborts without
        /// a commit.
        /// </summary>
        protected virtual bool BeforeApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>
        /// Runs after the approve columns are saved and still inside the transaction, so false
        /// undoes the approval.
        /// </summary>
        protected virtual bool AfterApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>终止单据; null with the reason in err on failure.</summary>
        public virtual TMasterDTO StopSheet(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, string operId, string operName,
            string branchNo, string branchName, ref string err)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            try
            {
                TMaster master = CreateStopMaster(mstDTO, operId, branchNo);
                List<TDetail> details = detDTOs.Select(d => CreateDetail(master, d)).ToList();
                using (var tran = Repository.Database.BeginTransaction())
                {
                    // Here the validator runs inside the transaction, and stopping has no before
                    // or after hooks.
                    if (!SheetValidator.ValidateBeforeStop(master, details, ref err))
                        return null;
                    WriteColumns(master, GetMasterStopProperties());
                    Repository.Save();
                    tran.Commit();
                }
                DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (Exception ex)
            {
                err = Failure(ex);
                return null;
            }
        }

        /// <summary>打印次数加一 (a null count counts as 0), checked against the DTO's time_stamp.</summary>
        public virtual TMasterDTO IncPrintNum(TMasterDTO mstDTO, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            try
            {
                TMaster master = CreateIncPrintNumMaster(mstDTO, operId, branchNo);
                int? printNum = PropertyAccess.Get(master, "print_num") as int?;
                // Counts up from the value carried in the DTO, not from a fresh read of the row: a
                // DTO print_num of null gives 1, and one of 2 gives 3.
                PropertyAccess.Set(master, "print_num", (int?)(printNum.GetValueOrDefault() + 1));
                // Only print_num is marked for writing, and no transaction is opened for this
                // single update.
                Repository.UpdateProperties(master, Columns("print_num"));
                Repository.Save();
                DealIncPrintNumMasterReturnDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (Exception ex)
            {
                err = Failure(ex);
                return null;
            }
        }

        /// <summary>删除单据: the lines, then the master, in one transaction.</summary>
        public virtual bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            try
            {
                using (var tran = Repository.Database.BeginTransaction())
                {
                    // Validation runs inside the transaction before either delete, so a refusal
                    // leaves both tables untouched.
                    if (!SheetValidator.ValidateBeforeDelete(sheetNo, ref err))
                        return false;
                    // Lines are deleted before the master. The sheet number travels as the
                    // parameter @sheetNo and is not pasted into the SQL text.
                    Repository.Database.ExecuteSqlCommand(GetDeleteDetailSql(sheetNo), new SqlParameter("@sheetNo", sheetNo));
                    Repository.Database.ExecuteSqlCommand(GetDeleteMasterSql(sheetNo), new SqlParameter("@sheetNo", sheetNo));
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>删除明细的语句; the sheet number is the parameter @sheetNo.</summary>
        protected virtual string GetDeleteDetailSql(string sheetNo)
        {
            // The table name comes from the detail type's class name; the sheet_no column name is
            // fixed in the statement.
            return string.Format("DELETE FROM {0} WHERE sheet_no=@sheetNo", typeof(TDetail).Name);
        }

        /// <summary>删除主表的语句; the sheet number is the parameter @sheetNo.</summary>
        protected virtual string GetDeleteMasterSql(string sheetNo)
        {
            return string.Format("DELETE FROM {0} WHERE sheet_no=@sheetNo", typeof(TMaster).Name);
        }

        #endregion

        #region 查询

        /// <summary>
        /// 单据列表: the masters matching every where, in the given order, a 1-based page when both
        /// paging values are given; total counts all matches.
        /// </summary>
        public virtual List<TOrderDTO> GetOrders(List<Expression<Func<TMaster, bool>>> wheres, int? pageIndex, int? pageSize,
            Expression<Func<TOrderDTO, object>> orderBy, bool asc, out int total)
        {
            // Filters are applied one after another, so a row must satisfy every expression; a
            // null list returns all masters.
            IQueryable<TMaster> masters = Repository.Set<TMaster>();
            if (wheres != null)
            {
                foreach (Expression<Func<TMaster, bool>> where in wheres)
                    masters = masters.Where(where);
            }
            IQueryable<TOrderDTO> query = GetOrderDTO(masters);
            // Without orderBy, the first public property that reflection reports on TOrderDTO
            // becomes the sort key; if there is none, the query stays unsorted.
            Expression<Func<TOrderDTO, object>> order = orderBy ?? PropertyAccess.Selector<TOrderDTO>(
                typeof(TOrderDTO).GetProperties().Select(p => p.Name).FirstOrDefault());
            if (order != null)
                query = PropertyAccess.Sort(query, order, asc);
            // Counted after filtering and before paging, so total covers every match rather than
            // just the returned page.
            total = query.Count();
            return PropertyAccess.Page(query, pageIndex, pageSize).ToList();
        }

        #endregion

        private static string Failure(Exception ex)
        {
            // Walks the InnerException chain, so a concurrency exception wrapped inside other
            // exceptions is still recognised.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is OptimisticConcurrencyException || e is DbUpdateConcurrencyException)
                    return "此单据已被其它用户修改，请重新打开！";
            }
            return ex.Message;
        }
    }
}
