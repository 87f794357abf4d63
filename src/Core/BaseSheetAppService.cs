using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 单据应用服务基类：a sheet with one master row and its detail lines. It drives saving (new
    /// or update), approving, stopping, deleting and reading a sheet; the sheet services supply the
    /// conversions between DTOs and entities and hook into each step.
    /// </summary>
    /// <typeparam name="TMasterDTO">单据主单DTO类型</typeparam>
    /// <typeparam name="TDetailDTO">单据明细DTO类型</typeparam>
    /// <typeparam name="TOrderDTO">单据列表DTO类型</typeparam>
    /// <typeparam name="TMaster">单据主表实体类型</typeparam>
    /// <typeparam name="TDetail">单据明细实体类型</typeparam>
    public abstract partial class BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> : BaseAppService
        where TMasterDTO : BaseSheetMasterDTO
        where TDetailDTO : BaseSheetDetailDTO
        where TMaster : class
        where TDetail : class
    {
        /// <summary>Message of a save or approval that lost the time_stamp check.</summary>
        protected const string ConcurrencyMessage = "此单据已被其它用户修改，请重新打开！";

        private const string SheetNoColumn = "sheet_no";
        private const string FlowIdColumn = "flow_id";

        private readonly ISheetValidator<TMaster, TDetail> _sheetVal;

        /// <summary>单号服务：makes the numbers of new sheets.</summary>
        protected ISheetNoService _sheetNoSrv;

        /// <summary>
        /// A sheet service without a validator of its own gets the shared sheet checks: a stored
        /// sheet must exist and be neither approved nor stopped to be changed, approved or deleted.
        /// </summary>
        protected BaseSheetAppService()
            : this(new SharedSheetValidator())
        {
        }

        protected BaseSheetAppService(ISheetValidator<TMaster, TDetail> sheetVal)
        {
            if (sheetVal == null)
                throw new ArgumentNullException("sheetVal");
            _sheetVal = sheetVal;
            _sheetNoSrv = new SheetNoService();
        }

        private sealed class SharedSheetValidator : BaseBusinessValidator<TMaster, TDetail>
        {
        }

        /// <summary>单据验证器：the validator handed to the constructor.</summary>
        protected ISheetValidator<TMaster, TDetail> SheetValidator
        {
            get { return _sheetVal; }
        }

        #region 子类实现的转换

        /// <summary>新单：DTO 到主表实体；the sheet number is made here.</summary>
        protected abstract TMaster CreateNewMaster(TMasterDTO dto, string operId, string branchNo);

        /// <summary>修改：DTO 到主表实体。</summary>
        protected abstract TMaster CreateUpdateMaster(TMasterDTO dto, string operId, string branchNo);

        /// <summary>DTO 到明细实体。</summary>
        protected abstract TDetail CreateDetail(string sheetNo, TDetailDTO dto);

        /// <summary>审核：DTO 到明细实体, for the sheet number the line carries.</summary>
        protected virtual TDetail CreateApproveDetail(TDetailDTO dto)
        {
            return CreateDetail(dto.sheet_no, dto);
        }

        /// <summary>汇总栏：rows with the same columns as the details, shown under them as totals.</summary>
        public abstract List<TDetailDTO> GetFooterDTO(List<TDetailDTO> details);

        /// <summary>
        /// 审核：DTO 到主表实体. By default the update master with approve_flag, confirm_man and
        /// work_date set for the approving operator.
        /// </summary>
        protected virtual TMaster CreateApproveMaster(TMasterDTO dto, string operId, string branchNo)
        {
            TMaster master = CreateUpdateMaster(dto, operId, branchNo);
            PropertyAccess.Set(master, "approve_flag", ApproveFlag.Approved);
            PropertyAccess.Set(master, "confirm_man", operId);
            PropertyAccess.Set(master, "work_date", (DateTime?)DateTime.Now);
            return master;
        }

        /// <summary>
        /// 终止：the stored master of the sheet with order_status set to stopped.
        /// </summary>
        protected virtual TMaster CreateStopMaster(TMasterDTO dto, string operId, string branchNo)
        {
            TMaster master = FindMaster(dto.sheet_no);
            if (master != null)
                PropertyAccess.Set(master, "order_status", OrderStatus.Stop);
            return master;
        }

        /// <summary>
        /// 打印次数：a master carrying the key, time_stamp and current print_num of the DTO.
        /// </summary>
        protected virtual TMaster CreateIncPrintNumMaster(TMasterDTO dto, string operId, string branchNo)
        {
            return PropertyAccess.Copy(dto, Activator.CreateInstance<TMaster>());
        }

        /// <summary>主表实体到 DTO：the columns of the same name.</summary>
        protected virtual TMasterDTO GetMasterDTO(TMaster master)
        {
            return master == null ? null : PropertyAccess.Copy(master, Activator.CreateInstance<TMasterDTO>());
        }

        /// <summary>明细实体到 DTO：the columns of the same name.</summary>
        protected virtual List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details)
        {
            return details.ToList().Select(d => PropertyAccess.Copy(d, Activator.CreateInstance<TDetailDTO>())).ToList();
        }

        /// <summary>单据列表：each master projected into a TOrderDTO by column name.</summary>
        protected virtual IQueryable<TOrderDTO> GetOrderDTO(IQueryable<TMaster> masters)
        {
            return PropertyAccess.Project<TMaster, TOrderDTO>(masters);
        }

        /// <summary>新单保存后：the saved master's columns, and the operator, back into the DTO.</summary>
        protected virtual void DealNewReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            ReturnSaved(mstDTO, master, operId, operName);
        }

        /// <summary>修改保存后：as for a new sheet.</summary>
        protected virtual void DealUpdateReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            ReturnSaved(mstDTO, master, operId, operName);
        }

        /// <summary>审核后：the approved master's columns and the approver into the DTO.</summary>
        protected virtual void DealApproveReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            PropertyAccess.Copy(master, mstDTO);
            PropertyAccess.Set(mstDTO, "confirm_man", operId);
            PropertyAccess.Set(mstDTO, "confirm_manName", operName);
            PropertyAccess.Set(mstDTO, "isApproved", true);
        }

        /// <summary>终止后：the stopped master's columns into the DTO.</summary>
        protected virtual void DealStopReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            PropertyAccess.Copy(master, mstDTO);
        }

        /// <summary>打印次数增加后：the new print_num and time_stamp into the DTO.</summary>
        protected virtual void DealIncPrintNumMasterReturnDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.print_num = PropertyAccess.Get(master, "print_num") as int?;
            mstDTO.time_stamp = PropertyAccess.Get(master, "time_stamp") as byte[];
        }

        private static void ReturnSaved(TMasterDTO mstDTO, TMaster master, string operId, string operName)
        {
            PropertyAccess.Copy(master, mstDTO);
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
        }

        #endregion

        #region 写入的列

        /// <summary>修改时写入的主表列；null writes every column.</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterUpdateProperties()
        {
            return null;
        }

        /// <summary>修改时写入的明细列；null writes every column.</summary>
        protected virtual List<Expression<Func<TDetail, object>>> GetDetailUpdateProperties()
        {
            return null;
        }

        /// <summary>审核时写入的主表列：approve_flag, confirm_man and work_date, those the master has.</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterApproveProperties()
        {
            return Columns<TMaster>("approve_flag", "confirm_man", "work_date");
        }

        /// <summary>终止时写入的主表列：order_status.</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterStopProperties()
        {
            return Columns<TMaster>("order_status");
        }

        private static List<Expression<Func<T, object>>> Columns<T>(params string[] names)
        {
            return names.Select(n => PropertyAccess.Selector<T>(n)).Where(e => e != null).ToList();
        }

        private void WriteColumns<T>(T entity, List<Expression<Func<T, object>>> columns) where T : class
        {
            if (columns == null)
                Repository.Update(entity);
            else
                Repository.UpdateProperties(entity, columns);
        }

        private void WriteColumns<T>(List<T> entities, List<Expression<Func<T, object>>> columns) where T : class
        {
            if (columns == null)
                Repository.Update(entities);
            else
                Repository.UpdateProperties(entities, columns);
        }

        #endregion

        #region 保存

        /// <summary>
        /// 保存单据. An empty sheet_no saves a new sheet, any other an update in which the added,
        /// deleted and updated lines are written (a null list is left alone).
        /// </summary>
        /// <returns>the DTO filled from the saved sheet; null on failure, with the reason in err</returns>
        public virtual TMasterDTO SaveSheet(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, List<TDetailDTO> addedDetDTOs,
            List<TDetailDTO> deletedDetDTOs, List<TDetailDTO> updatedDetDTOs, string operId, string operName,
            string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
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
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    TMaster master = CreateNewMaster(mstDTO, operId, branchNo);
                    string sheetNo = SheetNoOf(master);
                    List<TDetail> details = detDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        BeforeNewSave(master, details, operId, branchNo);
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
                    string sheetNo = SheetNoOf(master);
                    List<TDetail> details = detDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                    List<TDetail> addedDetails = addedDetDTOs == null ? null : addedDetDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                    List<TDetail> deletedDetails = deletedDetDTOs == null ? null : deletedDetDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                    List<TDetail> updatedDetails = updatedDetDTOs == null ? null : updatedDetDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus))
                        return null;
                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        CheckTimeStamp(master);
                        BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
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
                err = IsConcurrencyConflict(ex) ? ConcurrencyMessage : ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Writes a new sheet: the master, then its lines. A failure returns false with the reason
        /// in err.
        /// </summary>
        protected virtual bool SaveNew(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            try
            {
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
                if (IsConcurrencyConflict(ex))
                    throw;
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes an update: the deleted lines are removed, the added ones inserted, the updated
        /// ones and the master written (the columns of Get*UpdateProperties). details, the lines
        /// kept, is not written itself.
        /// </summary>
        protected virtual bool SaveUpdate(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo, ref string err)
        {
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
                WriteColumns(updatedDetails, GetDetailUpdateProperties());
                Repository.Save();
            }
            WriteColumns(master, GetMasterUpdateProperties());
            Repository.Save();
            return true;
        }

        /// <summary>新单保存前，事务内、验证前。</summary>
        protected virtual void BeforeNewSave(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }

        /// <summary>新单保存后，事务内；false rolls the save back.</summary>
        protected virtual bool AfterNewSave(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>修改保存前，事务内（验证已通过）。</summary>
        protected virtual void BeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo)
        {
        }

        /// <summary>修改保存后，事务内；false rolls the save back.</summary>
        protected virtual bool AfterUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return true;
        }

        #endregion

        #region 审核、终止、打印次数

        /// <summary>审核单据. Returns the DTO filled from the approved sheet, or null with the reason in err.</summary>
        public virtual TMasterDTO ApproveSheet(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, string operId, string operName,
            string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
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
                TMaster master = CreateApproveMaster(mstDTO, operId, branchNo);
                string sheetNo = SheetNoOf(master);
                List<TDetail> details = detDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                if (!SheetValidator.ValidateBeforeApprove(master, details, ref err, focus))
                    return null;
                using (var tran = Repository.Database.BeginTransaction())
                {
                    CheckTimeStamp(master);
                    if (!BeforeApprove(master, details, operId, branchNo, ref err))
                        return null;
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
                err = IsConcurrencyConflict(ex) ? ConcurrencyMessage : ex.Message;
                return null;
            }
        }

        /// <summary>审核前，事务内；false stops the approval.</summary>
        protected virtual bool BeforeApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>审核后，事务内；false rolls the approval back.</summary>
        protected virtual bool AfterApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }

        /// <summary>终止单据. Returns the DTO filled from the stopped sheet, or null with the reason in err.</summary>
        public virtual TMasterDTO StopSheet(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, string operId, string operName,
            string branchNo, string branchName, ref string err)
        {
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
                TMaster master = CreateStopMaster(mstDTO, operId, branchNo);
                if (master == null)
                {
                    err = "单据已被删除，请刷新！";
                    return null;
                }
                string sheetNo = SheetNoOf(master);
                List<TDetail> details = detDTOs.Select(d => CreateDetail(sheetNo, d)).ToList();
                using (var tran = Repository.Database.BeginTransaction())
                {
                    if (!SheetValidator.ValidateBeforeStop(master, details, ref err))
                        return null;
                    BeforeStop(master, details, operId, branchNo);
                    WriteColumns(master, GetMasterStopProperties());
                    Repository.Save();
                    tran.Commit();
                }
                AfterStop(master, details, operId, branchNo);
                DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (Exception ex)
            {
                err = IsConcurrencyConflict(ex) ? ConcurrencyMessage : ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 批量终止单据: each sheet is stopped with its stored master and lines; the first one that
        /// fails ends the run with its reason in err.
        /// </summary>
        public virtual bool BatchStopSheet(List<string> sheetNoList, string operId, string operName,
            string branchNo, string branchName, ref string err)
        {
            if (sheetNoList == null)
                throw new ArgumentNullException("sheetNoList");
            foreach (string sheetNo in sheetNoList)
            {
                TMasterDTO mstDTO = GetMaster(sheetNo);
                if (mstDTO == null)
                {
                    err = "单据已被删除，请刷新！";
                    return false;
                }
                List<TDetailDTO> detDTOs = GetDetails(new List<string> { sheetNo });
                if (StopSheet(mstDTO, detDTOs, operId, operName, branchNo, branchName, ref err) == null)
                    return false;
            }
            return true;
        }

        /// <summary>终止前，事务内。</summary>
        protected virtual void BeforeStop(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }

        /// <summary>终止后，提交之后。</summary>
        protected virtual void AfterStop(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }

        /// <summary>
        /// 打印次数加一: print_num of the sheet goes up by one (a null count counts as 0), checked
        /// against the time_stamp the DTO carries.
        /// </summary>
        public virtual TMasterDTO IncPrintNum(TMasterDTO mstDTO, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            try
            {
                TMaster master = CreateIncPrintNumMaster(mstDTO, operId, branchNo);
                int? printNum = PropertyAccess.Get(master, "print_num") as int?;
                PropertyAccess.Set(master, "print_num", (int?)(printNum.GetValueOrDefault() + 1));
                Repository.UpdateProperties(master, Columns<TMaster>("print_num"));
                Repository.Save();
                DealIncPrintNumMasterReturnDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (Exception ex)
            {
                err = IsConcurrencyConflict(ex) ? ConcurrencyMessage : ex.Message;
                return null;
            }
        }

        #endregion

        #region 删除

        /// <summary>删除单据: the lines, then the master, in one transaction.</summary>
        public virtual bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            try
            {
                using (var tran = Repository.Database.BeginTransaction())
                {
                    if (!SheetValidator.ValidateBeforeDelete(sheetNo, ref err))
                        return false;
                    BeforeDelete(sheetNo, operId, branchNo);
                    Repository.Database.ExecuteSqlCommand(GetDeleteDetailSql(sheetNo), new SqlParameter("@sheetNo", sheetNo));
                    Repository.Database.ExecuteSqlCommand(GetDeleteMasterSql(sheetNo), new SqlParameter("@sheetNo", sheetNo));
                    tran.Commit();
                }
                AfterDelete(sheetNo, operId, branchNo);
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
            return string.Format("DELETE FROM {0} WHERE sheet_no=@sheetNo", typeof(TDetail).Name);
        }

        /// <summary>删除主表的语句; the sheet number is the parameter @sheetNo.</summary>
        protected virtual string GetDeleteMasterSql(string sheetNo)
        {
            return string.Format("DELETE FROM {0} WHERE sheet_no=@sheetNo", typeof(TMaster).Name);
        }

        /// <summary>删除前，事务内。</summary>
        protected virtual void BeforeDelete(string sheetNo, string operId, string branchNo)
        {
        }

        /// <summary>删除后，提交之后。</summary>
        protected virtual void AfterDelete(string sheetNo, string operId, string branchNo)
        {
        }

        #endregion

        #region 查询

        /// <summary>获取主单, or null when no sheet has this number.</summary>
        public virtual TMasterDTO GetMaster(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            TMaster master = FindMaster(sheetNo);
            return master == null ? null : MasterDTO(master);
        }

        /// <summary>
        /// The DTO GetMasterDTO makes of a master, with the columns it leaves empty filled from the
        /// master by name (the sheets whose GetMasterDTO only creates the DTO leave them all to this).
        /// </summary>
        private TMasterDTO MasterDTO(TMaster master)
        {
            return PropertyAccess.CopyMissing(master, GetMasterDTO(master));
        }

        /// <summary>获取多张主单。</summary>
        public virtual List<TMasterDTO> GetMasters(List<string> sheetNos)
        {
            if (sheetNos == null)
                throw new ArgumentNullException("sheetNos");
            return Repository.Set<TMaster>().Where(PropertyAccess.IsIn<TMaster>(SheetNoColumn, sheetNos)).ToList()
                .Select(MasterDTO).ToList();
        }

        /// <summary>
        /// 单据列表: the masters matching every where, projected by GetOrderDTO, in the given order
        /// (newest oper_date first when none is given); a 1-based page when both paging values are
        /// given. total counts all matches.
        /// </summary>
        public virtual List<TOrderDTO> GetOrders(List<Expression<Func<TMaster, bool>>> wheres, int? pageIndex, int? pageSize,
            Expression<Func<TOrderDTO, object>> orderBy, bool asc, out int total)
        {
            IQueryable<TMaster> masters = Repository.Set<TMaster>();
            if (wheres != null)
            {
                foreach (Expression<Func<TMaster, bool>> where in wheres)
                    masters = masters.Where(where);
            }
            IQueryable<TOrderDTO> query;
            if (orderBy == null)
            {
                Expression<Func<TMaster, object>> byDate = PropertyAccess.Selector<TMaster>("oper_date") ?? PropertyAccess.Selector<TMaster>(SheetNoColumn);
                query = GetOrderDTO(byDate == null ? masters : PropertyAccess.Sort(masters, byDate, false));
            }
            else
            {
                query = PropertyAccess.Sort(GetOrderDTO(masters), orderBy, asc);
            }
            total = query.Count();
            return PropertyAccess.Page(query, pageIndex, pageSize).ToList();
        }

        /// <summary>取单据明细，分页; total counts all lines of the sheet.</summary>
        public virtual List<TDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            List<TDetailDTO> details = GetDetailDTO(GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total)) ?? new List<TDetailDTO>();
            FillItemDescriptions(details);
            return OrderByDetailDTOList(details)(sort)(asc);
        }

        /// <summary>取多张单据的全部明细（打印用）。</summary>
        public virtual List<TDetailDTO> GetDetails(List<string> sheetNos)
        {
            if (sheetNos == null)
                throw new ArgumentNullException("sheetNos");
            List<TDetailDTO> details = GetDetailDTO(GetInnerDetails(sheetNos)) ?? new List<TDetailDTO>();
            FillItemDescriptions(details);
            return details;
        }

        /// <summary>
        /// Item lines (BaseBusinessDetailDTO) without an item name take the item's name, own code, size and unit
        /// where they have none; lines that carry a name keep theirs.
        /// </summary>
        protected void FillItemDescriptions(List<TDetailDTO> lines)
        {
            List<BaseBusinessDetailDTO> unnamed = lines.OfType<BaseBusinessDetailDTO>().Where(l => string.IsNullOrEmpty(l.item_name)).ToList();
            List<string> itemNos = unnamed.Select(l => l.item_no).Distinct().ToList();
            if (itemNos.Count == 0)
                return;
            var items = Repository.t_bd_item_info.Where(i => itemNos.Contains(i.item_no))
                .Select(i => new { i.item_no, i.item_name, i.item_subno, i.item_size, i.unit_no }).ToList();
            foreach (BaseBusinessDetailDTO line in unnamed)
            {
                var item = items.FirstOrDefault(i => i.item_no == line.item_no);
                if (item == null)
                    continue;
                line.item_name = item.item_name;
                line.item_subno = line.item_subno ?? item.item_subno;
                line.item_size = line.item_size ?? item.item_size;
                line.unit_no = line.unit_no ?? item.unit_no;
            }
        }

        /// <summary>取一张单据的全部明细。</summary>
        public virtual List<TDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            return GetDetails(new List<string> { sheetNo });
        }

        /// <summary>
        /// The lines of one sheet, ordered by CreateDetailOrderByExpression, one 1-based page when
        /// both paging values are given.
        /// </summary>
        protected virtual IQueryable<TDetail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            IQueryable<TDetail> details = Repository.Set<TDetail>().Where(PropertyAccess.IsEqual<TDetail, string>(SheetNoColumn, sheetNo));
            total = details.Count();
            Expression<Func<TDetail, object>> order = CreateDetailOrderByExpression(sort);
            if (order != null)
                details = PropertyAccess.Sort(details, order, asc);
            return PropertyAccess.Page(details, pageIndex, pageSize);
        }

        /// <summary>The lines of all these sheets, by sheet and line.</summary>
        protected virtual IQueryable<TDetail> GetInnerDetails(List<string> sheetNos)
        {
            IQueryable<TDetail> details = Repository.Set<TDetail>().Where(PropertyAccess.IsIn<TDetail>(SheetNoColumn, sheetNos));
            Expression<Func<TDetail, object>> order = CreateDetailOrderByExpression(FlowIdColumn);
            return order == null ? details : PropertyAccess.Sort(details, order, true);
        }

        /// <summary>
        /// 明细排序（数据库）: the line column of that name, else flow_id.
        /// </summary>
        protected virtual Expression<Func<TDetail, object>> CreateDetailOrderByExpression(string order)
        {
            return PropertyAccess.Selector<TDetail>(order) ?? PropertyAccess.Selector<TDetail>(FlowIdColumn);
        }

        /// <summary>
        /// 明细排序（内存）: the DTO column of that name, else flow_id.
        /// </summary>
        protected virtual Func<TDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Expression<Func<TDetailDTO, object>> selector = PropertyAccess.Selector<TDetailDTO>(order);
            if (selector != null)
                return selector.Compile();
            return d => d.flow_id;
        }

        /// <summary>
        /// Sorts the lines in memory, curried: first the sort name, then the direction, e.g.
        /// OrderByDetailDTOList(rows)("flow_id")(false).
        /// </summary>
        protected virtual Func<string, Func<bool, List<TDetailDTO>>> OrderByDetailDTOList(List<TDetailDTO> lst)
        {
            return sort =>
            {
                Func<TDetailDTO, object> key = CreateDetailDTOOrderBy(sort) ?? (d => d.flow_id);
                return asc => asc ? lst.OrderBy(key).ToList() : lst.OrderByDescending(key).ToList();
            };
        }

        /// <summary>The database sort of the lines for this column.</summary>
        protected Expression<Func<TDetail, object>> SortExpression(string order)
        {
            return CreateDetailOrderByExpression(order);
        }

        /// <summary>
        /// 单号列表: sheet_no (trimmed), oper_date and memo of each master, for the sheet-number
        /// pickers.
        /// </summary>
        public virtual List<object> Convert2SheetNoDTO(IQueryable<TMaster> masters)
        {
            return Convert2SheetNoDTO<TMaster>(masters);
        }

        /// <summary>单号列表 of masters of another sheet type.</summary>
        protected List<object> Convert2SheetNoDTO<T>(IQueryable<T> masters) where T : class
        {
            return masters.ToList().Select(m => (object)new Dictionary<string, object>
            {
                { SheetNoColumn, (PropertyAccess.Get(m, SheetNoColumn) as string ?? string.Empty).Trim() },
                { "oper_date", PropertyAccess.Get(m, "oper_date") },
                { "memo", PropertyAccess.Get(m, "memo") }
            }).ToList();
        }

        #endregion

        #region 打印、导入

        /// <summary>单据打印时是否隐藏明细。</summary>
        public virtual bool SheetPrtHideDetail
        {
            get { return false; }
        }

        /// <summary>导入商品时是否按选择的列（编码、货号、条码）匹配，见 GetImportChooseFlag。</summary>
        public virtual bool ImportChoose
        {
            get { return false; }
        }

        /// <summary>The column the client chose to match imported items on (the primaryKey value).</summary>
        protected ImportChooseFlag GetImportChooseFlag(int primaryKey)
        {
            return Enum.IsDefined(typeof(ImportChooseFlag), primaryKey) ? (ImportChooseFlag)primaryKey : ImportChooseFlag.None;
        }

        /// <summary>
        /// 小票打印内容: the sheet number, operator, date, line count, amount and memo as an HTML
        /// table laid out by printDto.
        /// </summary>
        public virtual void CreatePosPrintContent(PosPrintDTO printDto, TMasterDTO master, List<TDetailDTO> details)
        {
            var sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + WebUtility.HtmlEncode(printDto.title) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            foreach (KeyValuePair<string, string> line in PrintLines(master, details))
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(line.Key) + "</td><td align=\"right\">" + WebUtility.HtmlEncode(line.Value) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>蓝牙打印内容 (UTF-8 text, 32 columns), with the same lines as the receipt.</summary>
        public virtual string CreateBluetoothPrintContent(TMasterDTO master, List<TDetailDTO> details)
        {
            var btp = new BluetoothPrintHelper();
            var result = new List<byte>();
            result.AddRange(btp.GetText(btp.DashLine));
            foreach (KeyValuePair<string, string> line in PrintLines(master, details))
                result.AddRange(btp.GetTwoColumn(line.Key, line.Value + "\n"));
            result.AddRange(btp.GetText(btp.DashLine));
            return Encoding.UTF8.GetString(result.ToArray());
        }

        private static List<KeyValuePair<string, string>> PrintLines(TMasterDTO master, List<TDetailDTO> details)
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("No:", master.sheet_no),
                new KeyValuePair<string, string>("制单人:", master.oper_name),
                new KeyValuePair<string, string>("制单日期:", master.oper_date.HasValue ? master.oper_date.Value.ToString("yyyy-MM-dd HH:mm") : string.Empty),
                new KeyValuePair<string, string>("行数:", (details == null ? 0 : details.Count).ToString()),
                new KeyValuePair<string, string>("金额:", master.sheet_amt.HasValue ? master.sheet_amt.Value.ToString("0.00") : string.Empty),
                new KeyValuePair<string, string>("备注:", master.memo)
            };
        }

        #endregion

        #region 工具

        /// <summary>Whether the database holds a stored procedure of this name.</summary>
        protected bool GetExistProc(string procName)
        {
            return Repository.Database.SqlQuery<int>(
                "SELECT COUNT(1) FROM sysobjects WHERE id = OBJECT_ID(@procName) AND type = 'P'",
                new SqlParameter("@procName", procName ?? string.Empty)).FirstOrDefault() > 0;
        }

        /// <summary>Copies the properties of the same name from source to dest; returns dest.</summary>
        protected TDest Mapper<TSource, TDest>(TSource source, TDest dest)
        {
            return PropertyAccess.Copy(source, dest);
        }

        /// <summary>The stored master with this sheet number, tracked by the repository, or null.</summary>
        protected TMaster FindMaster(string sheetNo)
        {
            return Repository.Set<TMaster>().Where(PropertyAccess.IsEqual<TMaster, string>(SheetNoColumn, sheetNo)).FirstOrDefault();
        }

        /// <summary>
        /// The stamp check: a master that carries the time_stamp the client read must still have
        /// that stamp in the database, else someone else changed the sheet in between.
        /// </summary>
        private void CheckTimeStamp(TMaster master)
        {
            byte[] read = PropertyAccess.Get(master, "time_stamp") as byte[];
            string sheetNo = SheetNoOf(master);
            if (read == null || string.IsNullOrEmpty(sheetNo))
                return;
            byte[] stored = Repository.Database.SqlQuery<byte[]>(
                string.Format("SELECT time_stamp FROM {0} WHERE sheet_no=@sheetNo", typeof(TMaster).Name),
                new SqlParameter("@sheetNo", sheetNo)).FirstOrDefault();
            if (stored != null && !stored.SequenceEqual(read))
                throw new OptimisticConcurrencyException(ConcurrencyMessage);
        }

        private static string SheetNoOf(TMaster master)
        {
            return PropertyAccess.Get(master, SheetNoColumn) as string;
        }

        /// <summary>
        /// A write that found the row changed since it was read (time_stamp) is reported as an
        /// OptimisticConcurrencyException by the object layer and wrapped in a
        /// DbUpdateConcurrencyException by DbContext.
        /// </summary>
        protected static bool IsConcurrencyConflict(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (e is OptimisticConcurrencyException || e is DbUpdateConcurrencyException)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
