/*
 * Generic base for services that handle a sheet made of one master record and its detail rows.
 * Concrete services implement the abstract mapping and query members, and this class drives the
 * shared workflows. Listing and detail reads query through the inherited Repository, project with
 * GetOrderDTO or GetDetailDTO, and return new lists. The save, delete, approve and stop workflows
 * map DTOs to entities where needed, ask the injected validator, call a before hook, and write
 * through Repository inside a database transaction; after hooks and DTO refresh sit around the
 * commit. These workflows report failures as a null DTO or false with err set, while missing
 * required arguments throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.SqlClient;
using System.Reflection;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 业务单据应用服务
    /// </summary>
    /// <typeparam name="TMasterDTO">单据主单DTO类型</typeparam>
    /// <typeparam name="TDetailDTO">单据DTO类型</typeparam>
    /// <typeparam name="TOrderDTO">单据列表DTO类型</typeparam>
    /// <typeparam name="TMaster">单据主表实体类型</typeparam>
    /// <typeparam name="TDetail">单据实体类型</typeparam>
    public abstract class CommunicationAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
        : BaseGridAppService
        where TMasterDTO : CommunicationMasterDTO
        where TDetailDTO : CommunicationDetailDTO
        where TOrderDTO : BaseEntityDTO
        where TMaster : CommunicationMaster
        where TDetail : CommunicationDetail
    {
        #region members..

        /// <summary>
        /// 单据验证器
        /// </summary>
        private ICommunicationValidator<TMaster, TDetail> _sheetVal;
        /// <summary>
        /// 系统参数服务
        /// </summary>
        private ISysSettingService _sysSetSrv;

        #endregion

        #region constructors..

        /// <summary>
        /// Keeps the validator as given (every write workflow calls it without a null check) and
        /// creates its own SysSettingService; the settings properties below use the base class's
        /// SysSettingSrv instead.
        /// </summary>
        public CommunicationAppService(
            ICommunicationValidator<TMaster, TDetail> sheetVal
            )
        {            
            _sheetVal = sheetVal;
            _sysSetSrv = new SysSettingService();
        }

        #endregion

        #region 抽象方法.

        /// <summary>
        /// 单号关键字
        /// </summary>
        public abstract string KeyFieldName { get; }
        /// <summary>
        /// 获取单据列表
        /// </summary>
        /// <param name="masters">表单列表</param>
        /// <returns></returns>
        protected abstract IQueryable<TOrderDTO> GetOrderDTO(IQueryable<TMaster> masters);
        /// <summary>
        /// 获取主单
        /// </summary>
        /// <param name="sheetNo">主单单号</param>
        /// <returns></returns>
        public abstract TMasterDTO GetMaster(string sheetNo);
        /// <summary>
        /// 获取主单DTO
        /// </summary>
        /// <param name="master">主单</param>
        /// <returns></returns>
        protected abstract TMasterDTO GetMasterDTO(TMaster master);
        /// <summary>
        /// 获取主单列表
        /// </summary>
        /// <param name="sheetNos">主单单号</param>
        /// <returns></returns>
        public abstract List<TMasterDTO> GetMasters(List<string> sheetNos);
        /// <summary>
        /// 获取单据DTO列表
        /// </summary>
        /// <param name="details">单据</param>
        /// <returns></returns>
        protected abstract List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details);
        /// <summary>
        /// 查询单据
        /// </summary>
        /// <param name="sheetNo">单号</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total">总记录数</param>
        /// <returns></returns>
        protected abstract IQueryable<TDetail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total);
        /// <summary>
        /// Sorted variant of GetInnerDetails. It receives the column name and direction from
        /// GetDetails so the subclass can order before paging, and it sets total like the overload
        /// above.
        /// </summary>
        protected abstract IQueryable<TDetail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize,
                                                               string sort, bool asc, out int total);
        /// <summary>
        /// 获取看打印单据，可以是返回打印单的合并model，在report设计时进行group
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected abstract IQueryable<TDetail> GetInnerDetails(List<string> sheetNo);
        /// <summary>
        /// 获取表尾数据
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public abstract List<TDetailDTO> GetFooterDTO(List<TDetailDTO> details);
        /// <summary>
        /// 创建新单
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected abstract TMaster CreateNewMaster(TMasterDTO dto, string operId, string branchNo);
        /// <summary>
        /// 创建新单主单返回
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected abstract void DealNewReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId,
                                                       string operName, string branchNo, string branchName);
        /// <summary>
        /// 更新单据主单返回
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected abstract void DealUpdateReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId,
                                                          string operName, string branchNo, string branchName);
        /// <summary>
        /// 创建更新主单
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected abstract TMaster CreateUpdateMaster(TMasterDTO dto, string operId, string branchNo);
        /// <summary>
        /// 添加单据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected abstract TDetail CreateDetail(string sheetNo, TDetailDTO dto);

        /// <summary>
        /// 创建审核主单
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected abstract TMaster CreateApproveMaster(TMasterDTO dto, string operId, string branchNo);
        /// <summary>
        /// 审核单据主单返回
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected abstract void DealApproveReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId,
                                                           string operName, string branchNo, string branchName);

        #endregion


        #region service members..

        /// <summary>
        /// Lets subclasses reach the validator stored by the constructor; the base workflows use
        /// the field directly.
        /// </summary>
        protected ICommunicationValidator<TMaster, TDetail> SheetValidator
        {
            get { return _sheetVal; }
        }
        
        #endregion

        /// <summary>
        /// Exposes the settings service built in the constructor.
        /// </summary>
        public ISysSettingService sysSetSrv { get { return _sysSetSrv; } }

        #region Sheet virtual..

        /// <summary>
        /// 获取单据列表
        /// </summary>
        /// <param name="wheres">单据条件</param>
        /// <param name="pageIndex">分页索引，首页为0</param>
        /// <param name="pageSize">分页大小，为null时则以指定的total为准</param>
        /// <param name="orderBy">排序属性</param>
        /// <param name="asc">升序还是降序</param>
        /// <param name="total">总记录数</param>
        /// <returns>单据列表</returns>
        public virtual List<TOrderDTO> GetOrders(List<Expression<Func<TMaster, bool>>>wheres, int? pageIndex, 
            int? pageSize, Expression<Func<TOrderDTO, object>> orderBy, bool asc, out int total)
        {
            // Checks run before any query; a null pageIndex or pageSize is allowed and passed
            // through.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<TOrderDTO> ret = new List<TOrderDTO>();
            // Filtering and ordering by oper_date descending go to Repository.Query before
            // projection, and total is set there; the page too when no orderBy is given. An orderBy
            // is applied later, to the projected query built on these masters, and then paged.
            var masters = Repository.Query<TMaster, DateTime?>(wheres, e => e.oper_date, false, orderBy == null ? pageIndex : null, orderBy == null ? pageSize : null, out total);
            // GetOrderDTO turns the master query into the list DTO query. It stays an IQueryable,
            // so the ordering and paging below are composed onto it before ToList runs it.
            var query = GetOrderDTO(masters);
            if (orderBy != null)
            {
                if (asc)
                {
                    query = query.OrderBy(orderBy);
                }
                else
                {
                    query = query.OrderByDescending(orderBy);
                }
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    query = query.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
                }
            }
            // ToList runs the composed query once, and the rows are copied into a new list, so no
            // matches give an empty list rather than null.
            var list = query.ToList();
            if (list != null && list.Count > 0)
            {
                ret.AddRange(list);
            }
            return ret;
        }
        /// <summary>
        /// 获取单据
        /// </summary>
        /// <param name="sheetNo">单号</param>
        ///<param name="pageIndex"></param>
        ///<param name="pageSize"></param>
        /// <param name="total">总记录数</param>
        /// <returns>单据</returns>
        public virtual List<TDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, 
            out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            // Always returns a new list; a null or empty result from GetDetailDTO gives an empty
            // list, and total is whatever GetInnerDetails wrote.
            List<TDetailDTO> ret = new List<TDetailDTO>();
            var innerDetails = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var details = GetDetailDTO(innerDetails);
            if (details != null && details.Any())
            {
                ret.AddRange(details);
            }
            return ret;
        }
        public virtual List<TDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize,
            string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<TDetailDTO> ret = new List<TDetailDTO>();
            // The subclass query receives sort and asc and applies paging; the page is then sorted
            // again in memory, so only the rows of this page are reordered.
            var innerDetails = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var details = GetDetailDTO(innerDetails);
            if (details != null && details.Any())
            {
                ret.AddRange(details);
            }

            // OrderByDetailDTOList returns a function of the column name, which returns a function
            // of the direction. For example, sort "flow_id" with asc true gives the page by
            // ascending flow_id, and an unknown name falls back to flow_id too.
            Func<string, Func<bool, List<TDetailDTO>>> func = OrderByDetailDTOList(ret);
            ret = func(sort)(asc);

            return ret;
        }
        /// <summary>
        /// 排序明细list
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        protected virtual Func<string, Func<bool, List<TDetailDTO>>> OrderByDetailDTOList(List<TDetailDTO> lst)
        {
            // Nothing is sorted until both calls are made. The lambdas capture lst, and each final
            // call returns a new list while lst keeps its order.
            Func<string, Func<bool, List<TDetailDTO>>> ret = null;

            ret =
                (sort) =>
                {
                    Func<TDetailDTO, object> funcOrderBy = CreateDetailDTOOrderBy(sort);
                    if (funcOrderBy == null)
                        funcOrderBy = (t) => t.flow_id;

                    return
                        (asc) =>
                            {
                                if (asc)
                                    return lst.OrderBy(funcOrderBy).ToList();
                                else
                                    return lst.OrderByDescending(funcOrderBy).ToList();
                            };
                };
            return ret;
        }
        /// <summary>
        /// 根据选择字段拼接排序语句
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected Expression<Func<TDetail, object>> SortExpression(string order)
        {
            // Non-virtual entry point for subclass queries; the column mapping itself lives in the
            // overridable CreateDetailOrderByExpression.
            Expression<Func<TDetail, object>> ret = CreateDetailOrderByExpression(order);
            return ret;
        }
        /// <summary>
        /// 明细表排序表达式
        /// </summary>
        /// <param name="order">排序字段名称</param>
        /// <returns></returns>
        protected virtual Expression<Func<TDetail, object>> CreateDetailOrderByExpression(string order)
        {
            // Unlike the DTO version, a null or empty name is not defaulted here: it returns null,
            // as does any name other than flow_id. The flow_id case wraps the value in an
            // anonymous object, which the object-returning expression carries.
            Expression<Func<TDetail, object>> ret = null;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "flow_id":
                        ret = e => new { e.flow_id };
                        break;
                }
            }
            return ret;
        }
        protected virtual Func<TDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Func<TDetailDTO, object> ret = null;

            // A null or empty name is treated as flow_id, so the default sort is by flow_id; any
            // other unknown name still returns null.
            order = (string.IsNullOrEmpty(order) == true) ? "flow_id" : order;

            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "flow_id":
                        ret = (e) => e.flow_id;
                        break;
                }
            }
            return ret;
        }
        
        /// <summary>
        /// 获取打印单据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public virtual List<TDetailDTO> GetDetails(List<string> sheetNo)
        {
            // Only a null list is rejected; the list goes to GetInnerDetails unchanged, and the
            // mapped rows come back in a new list.
            if (sheetNo == null)
                throw new ArgumentNullException("sheetNo");

            List<TDetailDTO> ret = new List<TDetailDTO>();
            var innerDetails = GetInnerDetails(sheetNo);
            var details = GetDetailDTO(innerDetails);
            if (details != null && details.Any())
            {
                ret.AddRange(details);
            }
            return ret;
        }        

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="mstDTO">单据主单</param>
        /// <param name="detDTOs">单据明细</param>
        /// <param name="addedDetDTOs">已添加明细项</param>
        /// <param name="deletedDetDTOs">已删除明细项</param>
        /// <param name="updatedDetDTOs">已更新明细项(已存在)</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员姓名</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="branchName">机构名称</param>
        /// <param name="err">错误信息</param>
        /// <param name="focus"></param>
        /// <returns>null表示失败,not null表示成功</returns>
        public virtual TMasterDTO SaveSheet(TMasterDTO mstDTO, 
            List<TDetailDTO> detDTOs, 
            List<TDetailDTO> addedDetDTOs,
            List<TDetailDTO> deletedDetDTOs,
            List<TDetailDTO> updatedDetDTOs,
            string operId, string operName, string branchNo, string branchName, ref string err,
            FocusHelper focus = null
            )
        {
            // These four arguments are required before anything is mapped; operName, branchName
            // and the three change lists may be null.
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
                // An empty primary_key on the DTO marks a sheet that was never saved and takes the
                // insert path; any other value takes the update path.
                if (string.IsNullOrEmpty(mstDTO.primary_key))
                {
                    var master = this.CreateNewMaster(mstDTO, operId, branchNo);
                    // Each detail is bound to the new master's primary_key, read after
                    // CreateNewMaster, so details get whatever key that method assigned.
                    var details = detDTOs.Select(d => this.CreateDetail(master.primary_key, d)).ToList();
                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            // BeforeNewSave runs before validation and inside the transaction, so
                            // the validator sees any change the hook makes to master or details.
                            BeforeNewSave(master, details, operId, branchNo);
                            if (!_sheetVal.ValidateBeforeNewSave(master, details, ref err, focus))
                                return default(TMasterDTO);
                            if (!SaveNew(master, details, operId, branchNo, ref err))
                                return null;
                            if (!AfterNewSave(master, details, operId, branchNo, ref err))
                                return null;
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rolls back, then rethrows so the outer handlers below can turn
                            // concurrency conflicts and other errors into err and a null result.
                            tran.Rollback();
                            throw ex;
                        }
                    }
                    // Runs after the commit and outside the transaction. It fills the caller's DTO
                    // from the saved master, and that same DTO instance is what the method
                    // returns.
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else
                {
                    var master = this.CreateUpdateMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(d => this.CreateDetail(master.primary_key, d)).ToList();
                    // Null change lists stay null rather than becoming empty; SaveUpdate skips any
                    // list that is null or empty.
                    var addedDetails = addedDetDTOs == null ? null : addedDetDTOs.Select(d => this.CreateDetail(master.primary_key, d)).ToList();
                    var deletedDetails = deletedDetDTOs == null ? null : deletedDetDTOs.Select(d => this.CreateDetail(master.primary_key, d)).ToList();
                    var updatedDetails = updatedDetDTOs == null ? null : updatedDetDTOs.Select(d => this.CreateDetail(master.primary_key, d)).ToList();                    
                    // On this path validation runs before the transaction opens and before
                    // BeforeUpdateSave, so it sees the entities exactly as CreateUpdateMaster and
                    // CreateDetail built them. The validator takes the updated list before the
                    // deleted one, unlike the hooks.
                    if (!_sheetVal.ValidateBeforeUpdateSave(master, details, addedDetails,
                        updatedDetails, deletedDetails, ref err, focus))
                        return default(TMasterDTO);
                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
                            if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                                return null;
                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                                return null;
                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            throw ex;
                        }
                    }
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                // A concurrency conflict from any step, rethrown by the inner handler, becomes a
                // fixed message asking the user to reopen the sheet.
                err = "此单据已被其它用户修改，请重新打开！";
                return default(TMasterDTO);
            }
            catch (Exception ex)
            {
                // Any other exception becomes its message in err; the caller sees only the null
                // return.
                err = ex.Message;
                return default(TMasterDTO);
            }
        }
        /// <summary>
        /// 保存新单据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool SaveNew(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Details are added and saved before the master, each with its own Save; a null or
                // empty detail list saves only the master.
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }
                Repository.Add(master);
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                // Errors come back through err and false, not as exceptions; SaveSheet then
                // returns without committing.
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 保存修改的单据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool SaveUpdate(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo,
            ref string err)
        {
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // Order of writes: removed details, then new details, then changed details, then the
            // master; each non-empty list has its own Save. Exceptions are not caught, so they
            // reach SaveSheet's handler, which rolls back.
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
                // Only the properties listed by GetDetailUpdateProperties are handed to
                // UpdateProperties; the base list is null, and subclasses override it to choose
                // the columns.
                var list = GetDetailUpdateProperties();
                Repository.UpdateProperties(updatedDetails, list);
                Repository.Save();
            }
            // The master is updated on every call, even when no detail list changed.
            var masterPropList = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, masterPropList);
            Repository.Save();
            return true;
        }
        /// <summary>
        /// 获取主单属性
        /// </summary>
        /// <returns></returns>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterUpdateProperties()
        {
            return null;
        }
        /// <summary>
        /// 返回的明细更新属性列表
        /// </summary>
        /// <returns></returns>
        protected virtual List<Expression<Func<TDetail, object>>> GetDetailUpdateProperties()
        {
            return null;
        }
        /// <summary>
        /// 保存修改之前
        /// </summary>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected virtual void BeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails, List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo)
        {
        }
        /// <summary>
        /// 保存修改之后,对单据的改变必须在此函数中进行
        /// </summary>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected virtual bool AfterUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails, List<TDetail> deletedDetails, List<TDetail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return true;
        }
        /// <summary>
        /// 保存新增之前
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected virtual void BeforeNewSave(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }
        /// <summary>
        /// 保存之后,对单据的改变必须在此函数中进行
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected virtual bool AfterNewSave(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }
        private decimal? GetSheetAmt(TMaster mst)
        {
            // Looks up sheet_amt by name on the runtime type. A missing property gives null; a
            // present one always yields a decimal from SIConverter.TryDec, called with 0M as its
            // second argument.
            PropertyInfo prop = mst.GetType().GetProperty("sheet_amt");
            if (prop == null)
                return default(decimal?);
            object val = prop.GetValue(mst);
            decimal ret = SIConverter.TryDec(val, 0M);
            return ret;
        }
        private decimal? GetSheetAmtForDXLY(TMaster mst)
        {
            // Same as GetSheetAmt but reads sub_amt; null means the master type has no such
            // property.
            PropertyInfo prop = mst.GetType().GetProperty("sub_amt");
            if (prop == null)
                return default(decimal?);
            object val = prop.GetValue(mst);
            decimal ret = SIConverter.TryDec(val, 0M);
            return ret;
        }


        /// <summary>
        /// 创建单据后的DTO处理
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected virtual void DealNewReturnMasterDTOForAduit(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            // Works only when the DTO has isAuditing and the master has approve_flag. A null flag
            // leaves the DTO unchanged; "2" sets isAuditing to true and any other value sets
            // false. isAuditing must be bool-typed for SetValue to accept the value.
            PropertyInfo propAduit = mstDTO.GetType().GetProperty("isAuditing");
            PropertyInfo propIsaudit = master.GetType().GetProperty("approve_flag");
            if (propAduit != null && propIsaudit != null)
            {
                object obj = propIsaudit.GetValue(master);

                if (obj != null)
                {
                    if (obj.ToString() == "2")
                    {
                        propAduit.SetValue(mstDTO, true);
                    }
                    else
                        propAduit.SetValue(mstDTO, false);
                }
            }
        }


        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">错误信息</param>
        /// <returns>是否删除成功</returns>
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
                    try
                    {
                        // Validation runs inside the transaction; a false result returns before
                        // any delete, and disposing the uncommitted transaction leaves the
                        // database unchanged.
                        if (!_sheetVal.ValidateBeforeDelete(sheetNo, ref err))
                            return false;
                        // Runs only after validation succeeds and before any delete statement.
                        BeforeDelete(sheetNo, operId, branchNo);
                        //删除明细表.
                        string sql = GetDeleteDetailSql(sheetNo);
                        // A new @sheetNo SqlParameter is created for each statement, because one
                        // parameter object can belong to only one command's parameter collection
                        // at a time.
                        Repository.Database.ExecuteSqlCommand(sql, new SqlParameter("@sheetNo", sheetNo));
                        //删除主表.
                        sql = GetDeleteMasterSql(sheetNo);
                        Repository.Database.ExecuteSqlCommand(sql, new SqlParameter("@sheetNo", sheetNo));
                        //删除审核流表.
                        sql = GetDeleteAuditSql(sheetNo);
                        Repository.Database.ExecuteSqlCommand(sql, new SqlParameter("@sheetNo", sheetNo));
                        //删除审核主表.
                        sql = GetDeleteAuditMasterSql(sheetNo);
                        Repository.Database.ExecuteSqlCommand(sql, new SqlParameter("@sheetNo", sheetNo));
                        // Commit comes before AfterDelete, so the hook runs once the four deletes
                        // are final.
                        tran.Commit();
                        AfterDelete(sheetNo, operId, branchNo);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        err = ex.Message;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from opening or disposing the transaction itself.
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 删除关联明细语句
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected virtual string GetDeleteDetailSql(string sheetNo)
        {
            var tblName = typeof (TDetail).Name;
            // The table is the detail entity's class name and the column is KeyFieldName; the
            // value comes from the @sheetNo parameter DeleteSheet supplies.
            var sql = string.Format("DELETE FROM {0} WHERE {1}=@sheetNo", tblName, KeyFieldName);
            return sql;
        }
        /// <summary>
        /// 删除关联主表语句
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected virtual string GetDeleteMasterSql(string sheetNo)
        {
            var tblName = typeof (TMaster).Name;
            // For the plan service this gives DELETE FROM t_vip_gt_plan_master WHERE
            // plan_no=@sheetNo.
            var sql = string.Format("DELETE FROM {0} WHERE {1}=@sheetNo", tblName, KeyFieldName);
            return sql;
        }
        /// <summary>
        /// 删除审核流明细关联语句
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected virtual string GetDeleteAuditSql(string sheetNo)
        {
            // Audit tables are keyed by sheet_no regardless of KeyFieldName.
            var sql = "DELETE FROM t_au_sheet_auditflow WHERE sheet_no=@sheetNo";
            return sql;
        }
        /// <summary>
        /// 删除审核主表关联语句
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected virtual string GetDeleteAuditMasterSql(string sheetNo)
        {
            var sql = "DELETE FROM t_au_sheet_master WHERE sheet_no=@sheetNo";
            return sql;
        }
        /// <summary>
        /// 删除之前
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected virtual void BeforeDelete(string sheetNo, string operId, string branchNo)
        {
        }
        /// <summary>
        /// 删除之后
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected virtual void AfterDelete(string sheetNo, string operId, string branchNo)
        {
        }
        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="detDTOs"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="err"></param>
        /// <param name="focus"></param>
        /// <returns></returns>
        public virtual TMasterDTO ApproveSheet(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, string operId,
                                               string operName, string branchNo, string branchName, ref string err
            , FocusHelper focus = null)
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
                // Mapping and validation happen before the transaction opens, so a failed check
                // returns null without touching the database.
                var master = this.CreateApproveMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => this.CreateDetail(master.primary_key, d)).ToList();
                if (!_sheetVal.ValidateBeforeApprove(master, details, ref err, focus))
                    return default(TMasterDTO);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // BeforeApprove can veto inside the transaction; returning false leaves it
                        // uncommitted, so disposal discards whatever was written through it.
                        if(!BeforeApprove(master, details, operId, branchNo, ref err))
                            return default(TMasterDTO);
                        // Only the master is written, limited to the properties
                        // GetMasterApproveProperties names; the detail entities built above go to
                        // the validator and hooks but are not saved here.
                        var list = GetMasterApproveProperties();
                        Repository.UpdateProperties(master, list);
                        Repository.Save();
                        if(!AfterApprove(master, details, operId, branchNo, ref err))
                            return default(TMasterDTO);
                        tran.Commit();
                    }
                    catch (OptimisticConcurrencyException)
                    {
                        tran.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return default(TMasterDTO);
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        err = ex.Message;
                        return default(TMasterDTO);
                    }
                }
                // Runs after the commit; it fills the caller's DTO, which is then returned as the
                // success value.
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return default(TMasterDTO);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return default(TMasterDTO);
            }
        }
        /// <summary>
        /// 审核之前
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool BeforeApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }
        /// <summary>
        /// 审核之后,对单据的改变必须在此函数中进行
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool AfterApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }
        /// <summary>
        /// 获取审核主单属性
        /// </summary>
        /// <returns></returns>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterApproveProperties()
        {
            return null;
        }
        /// <summary>
        /// 获取审核明细属性
        /// </summary>
        /// <returns></returns>
        protected virtual List<Expression<Func<TDetail, object>>> GetDetailApproveProperties()
        {
            return null;
        }        

        /// <summary>
        /// 单据批量终止
        /// </summary>
        /// <param name="sheetNoList">单号列表</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员姓名</param>
        /// <param name="branchNo">分店No</param>
        /// <param name="branchName">分店名字</param>
        /// <param name="err">错误信息</param>
        /// <returns></returns>    
        public virtual bool BatchStopSheet(List<string> sheetNoList, string operId,
                                           string operName, string branchNo, string branchName, ref string err)
        {
            if (sheetNoList == null)
                throw new ArgumentNullException("sheetNoList");
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        #endregion
        #region 20150708终止调用sheet Aduit层 缺断货登记


        /// <summary>
        /// 单据终止
        /// </summary>
        /// <param name="mstDTO">TMasterDTO</param>
        /// <param name="detDTOs">List[TDetailDTO]</param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员姓名</param>
        /// <param name="branchNo">分店No</param>
        /// <param name="branchName">分店名字</param>
        /// <param name="err">错误信息</param>
        /// <returns></returns>        
        public virtual TMasterDTO StopSheet(TMasterDTO mstDTO, List<TDetailDTO> detDTOs, string operId,
                                            string operName, string branchNo, string branchName, ref string err)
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
                // The base CreateStopMaster returns null, so this path relies on a subclass
                // override; details are keyed by the returned master's primary_key.
                var master = this.CreateStopMaster(mstDTO, operId, branchNo);
                var details = detDTOs.Select(d => this.CreateDetail(master.primary_key, d)).ToList();
                using (var tran = Repository.Database.BeginTransaction())
                {
                    // Records whether Commit already ran, so the catch never rolls back a
                    // committed transaction, which would itself throw. AfterStop and
                    // DealStopReturnMasterDTO run after the commit but inside the same try.
                    var committed = false;
                    try
                    {
                        // Validation is inside the transaction here, unlike ApproveSheet; a false
                        // result returns null and the using block disposes the uncommitted
                        // transaction.
                        if (!_sheetVal.ValidateBeforeStop(master, details, ref err))
                            return default(TMasterDTO);
                        BeforeStop(master, details, operId, branchNo);
                        var list = GetMasterStopProperties();
                        // Only the master's stop properties are written; the details are not
                        // saved.
                        Repository.UpdateProperties(master, list);
                        Repository.Save();
                        tran.Commit();
                        committed = true;
                        AfterStop(master, details, operId, branchNo);
                        DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                        return mstDTO;
                    }
                    catch (Exception ex)
                    {
                        if (!committed)
                            tran.Rollback();
                        err = ex.Message;
                        return default(TMasterDTO);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when mapping the DTOs or opening the transaction fails, before the inner
                // try starts.
                err = ex.Message;
                return default(TMasterDTO);
            }            
        }
        //订货处理的方式不同, 没有统一的stop函数, stop的业务完成后, 需要调用此方法,以便.
        protected virtual TMaster CreateStopMaster(TMasterDTO dto, string operId, string branchNo)
        {
            // The default gives null; services that support stopping override it to build a master
            // carrying the stop fields.
            return default(TMaster);
        }

        /// <summary>
        /// 获取终止单据主单属性
        /// </summary>
        /// <returns></returns>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterStopProperties()
        {
            // The base returns null, so without an override UpdateProperties gets null for the
            // stop write.
            return null;
        }
        /// <summary>
        /// 终止单据主单返回
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected virtual void DealStopReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId,
                                                           string operName, string branchNo, string branchName)
        {

        }
        /// <summary>
        /// 终止操作之前
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected virtual void BeforeStop(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }
        /// <summary>
        /// 终止操作之后
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected virtual void AfterStop(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
        }
        #endregion
        #region public属性.

        /// <summary>
        ///     获取或设置明细字体大小 -- [StringLength(4)]
        /// </summary>
        public double PrintDetailFontSize
        {
            // Read from the inherited SysSettingSrv on every access, not from the sysSetSrv field
            // built in the constructor.
            get
            {
                return SysSettingSrv.PrintDetailFontSize();
            }
        }        
        /// <summary>
        ///   是否审核之后打印 
        /// </summary>
        public bool PrintAfterApprove
        {
            get
            {
                return SysSettingSrv.PrintableAfterApprove();
            }
        }
        //是否在单据保存刷新后提示已审核,在保存后审核的情况下使用
        public bool PromptApproveAfterSave { get { return SysSettingSrv.PromptApproveAfterSave(); } }
        /// <summary>
        /// Fixed to false; no setting is consulted.
        /// </summary>
        public bool PrintBranch
        {
            get { return false; }
        }
        /// <summary>
        /// 自动保存单据操作，当打开单据后，不管用户修改或不修改，直接同步到后台，防止服务器断线的影响
        /// </summary>
        public bool AutoSave
        {
            // Fixed to false regardless of settings.
            get { return false; }
        }
        /// <summary>
        /// 查询单据时默认的日期区间
        /// </summary>
        public int QueryDayRange
        {
            // Comes from the settings service on every read.
            get { return SysSettingSrv.SheetQueryDayRange(); }
        }
        #endregion
    }
}
