/*
 * Generic base for sheet services built from one master entity and its detail rows. It declares
 * the abstract members a concrete service must supply: the key column, the list projection, entity
 * and DTO mapping for new, updated and approved masters, and detail loading. It also gives virtual
 * defaults for reading details, storing new and changed sheets, building delete statements, and
 * the before and after hooks. Reads go through GetInnerDetails, whose rows GetDetailDTO maps and
 * which are then copied into a fresh list. Writes go through the inherited Repository, which saves
 * details before the master. The settings properties at the end read the inherited SysSettingSrv.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 通讯策略基类 以重用较为通用的代码
    /// </summary>
    /// <typeparam name="TMasterDTO"></typeparam>
    /// <typeparam name="TDetailDTO"></typeparam>
    /// <typeparam name="TOrderDTO"> 列表明细 通常与表头DTO有相同的内容 </typeparam>
    /// <typeparam name="TMaster"></typeparam>
    /// <typeparam name="TDetail"></typeparam>
    public abstract partial class CommunicationAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> :
        BaseGridAppService
        where TMasterDTO : CommunicationMasterDTO
        where TDetailDTO : CommunicationDetailDTO
        where TOrderDTO : BaseEntityDTO
        where TMaster : CommunicationMaster
        where TDetail : CommunicationDetail
    {
        /// <summary>
        /// Validator passed in through the constructor; subclasses reach it only through
        /// SheetValidator.
        /// </summary>
        private ICommunicationValidator<TMaster, TDetail> _sheetVal;
        /// <summary>
        /// Created by the constructor for each service instance and exposed through sysSetSrv; the
        /// settings properties at the end read base.SysSettingSrv instead.
        /// </summary>
        private ISysSettingService _sysSetSrv;

        /// <summary>
        /// 表头主键字段
        /// </summary>
        public abstract string KeyFieldName { get; }

        /// <summary>
        /// 取这些单据 对应的关键信息, 仅仅用来显示单据列表, 所以不要将历史信息和明细信息取出来
        /// 传入参数多数对应表头 关于取其他对应表信息 通过关联来实现
        /// 返回的DTO类型由用户自行确定
        /// 直系表体 要使用GetInnerMasters方法去取
        /// </summary>
        protected abstract IQueryable<TOrderDTO> GetOrderDTO(IQueryable<TMaster> masters);
        /// <summary>
        /// 获取表头的DTO
        /// </summary>
        public abstract TMasterDTO GetMaster(string sheetNo);
        /// <summary>
        /// 子类覆盖 从实体类到DTO的对应
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected abstract TMasterDTO GetMasterDTO(TMaster master);
        /// <summary>
        /// get master's sheet no ,Muti
        /// </summary>
        /// <param name="sheetNos"></param>
        /// <returns></returns>
        public abstract List<TMasterDTO> GetMasters(List<string> sheetNos);

        /// <summary>
        /// 得到具体明细转换为DTO ,子类需要进行转换
        /// </summary>
        /// <returns></returns>
        protected abstract List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details);

        /// <summary>
        /// 取这张单据的明细数据 分页 返回total表示数据总数
        /// 默认要根据采购单 order 排序
        /// </summary>
        protected abstract IQueryable<TDetail> GetInnerDetails(string sheetNo,
            int? pageIndex, int? pageSize, out int total);
        /// <summary>
        /// 取这张单据的明细数据 分页 返回total表示数据总数
        /// </summary>
        protected abstract IQueryable<TDetail> GetInnerDetails(string sheetNo,
            int? pageIndex, int? pageSize, string sort, bool asc, out int total);

        /// <summary>
        /// 获取所有的单据所有的明细
        /// </summary>
        protected abstract IQueryable<TDetail> GetInnerDetails(List<string> sheetNo);

        /// <summary>  汇总栏  返回一个集合，与明细的列头相同，下面一行作为汇总栏和合计栏 </summary>
        public abstract List<TDetailDTO> GetFooterDTO(List<TDetailDTO> details);

        /// <summary> 处理从DTO 到 Entity 如何填表头 </summary>
        protected abstract TMaster CreateNewMaster(TMasterDTO dto, string operId, string branchNo);
        /// <summary> 处理从Entity 到 DTO 如何填表头 ，此处的 Master实体 仅仅指 保存到数据库的 实体对象，而非 Expand Property </summary>
        protected abstract void DealNewReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName);


        /// <summary> 处理从Entity 到 DTO 如何填表头 </summary>
        protected abstract void DealUpdateReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName);

        /// <summary> 处理从DTO 到 Entity 如何填表头 </summary>
        protected abstract TMaster CreateUpdateMaster(TMasterDTO dto, string operId, string branchNo);
        /// <summary> 处理从DTO 到 Entity 如何填明细 </summary>
        protected abstract TDetail CreateDetail(string sheetNo, TDetailDTO dto);


        /// <summary> 处理从DTO 到 Entity 如何填表头 </summary>
        protected abstract TMaster CreateApproveMaster(TMasterDTO dto, string operId, string branchNo);
        /// <summary> 处理从Entity 到 DTO 如何填表头 </summary>
        protected abstract void DealApproveReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName);

        protected ICommunicationValidator<TMaster, TDetail> SheetValidator { get { return _sheetVal; } }
        public ISysSettingService sysSetSrv { get { return _sysSetSrv; } }
        /// <summary>
        /// Stores the validator as given, with no null check, and builds a new SysSettingService,
        /// so each service instance holds its own settings object.
        /// </summary>
        public CommunicationAppService(ICommunicationValidator<TMaster, TDetail> sheetVal)
        {
            _sheetVal = sheetVal;
            _sysSetSrv = new SysSettingService();
        }

        #region impl application public members

        /// <summary> 取单据明细 分页 </summary>
        public virtual List<TDetailDTO> GetDetails(string sheetNo,
            int? pageIndex, int? pageSize, out int total)
        {
            // All checks run before any query: an empty sheet number, a negative page index or a
            // page size of zero or less throws. Null page values pass and are handed on unchanged,
            // so GetInnerDetails decides what no paging means.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            // The result is always a new list, empty when GetDetailDTO gives null or nothing, so
            // callers never get null back.
            List<TDetailDTO> result = new List<TDetailDTO>();
            // total comes straight from GetInnerDetails; this method never changes it.
            IQueryable<TDetail> details = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);

            List<TDetailDTO> retList = GetDetailDTO(details);
            if (retList != null && retList.Any())
            {
                result.AddRange(retList);
            }

            return result;
        }
        /// <summary>
        /// Same argument checks as the overload above; this one also takes a column name and
        /// direction.
        /// </summary>
        public virtual List<TDetailDTO> GetDetails(string sheetNo,
            int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            List<TDetailDTO> result = new List<TDetailDTO>();
            // The sort key and direction go to the subclass query as well, and the mapped rows are
            // sorted again in memory below.
            IQueryable<TDetail> details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<TDetailDTO> retList = GetDetailDTO(details);
            if (retList != null && retList.Any())
            {
                result.AddRange(retList);
            }
            //下面是如果没有提供linq委托的情况下  
            result = OrderByDetailDTOList(result)(sort)(asc);
            return result;
        }

        /// <summary>
        /// Returns a curried sorter. The first call picks the key selector from the column name,
        /// and the second picks the direction and returns a new sorted list, leaving lst in its
        /// original order. A name CreateDetailDTOOrderBy does not know gives null, which is
        /// replaced by flow_id.
        /// </summary>
        protected virtual Func<string, Func<bool, List<TDetailDTO>>> OrderByDetailDTOList(List<TDetailDTO> lst)
        {
            Func<string, Func<bool, List<TDetailDTO>>> result = null;
            result =
                sort =>
                {
                    Func<TDetailDTO, object> funcOrderBy = CreateDetailDTOOrderBy(sort);
                    if (funcOrderBy == null)
                        funcOrderBy = t => t.flow_id;
                    return asc =>
                    {
                        if (asc)
                            return lst.OrderBy(funcOrderBy).ToList();
                        else
                            return lst.OrderByDescending(funcOrderBy).ToList();
                    };
                };
            return result;
        }

        /// <summary>
        /// Thin wrapper over CreateDetailOrderByExpression, which subclasses can override to add
        /// columns. In the default version "flow_id" gives an expression that builds an anonymous
        /// object holding flow_id, and any other name gives null.
        /// </summary>
        protected System.Linq.Expressions.Expression<Func<TDetail, object>> SortExpression(string order)
        {
            var orderExpreesion = CreateDetailOrderByExpression(order);
            return orderExpreesion;
        }

        /// <summary>
        /// A null or empty name becomes "flow_id". The switch knows only that one name, so any
        /// other name returns null and callers must supply their own fallback, as
        /// OrderByDetailDTOList does.
        /// </summary>
        protected virtual Func<TDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Func<TDetailDTO, object> result = null;
            order = string.IsNullOrEmpty(order) ? "flow_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "flow_id":
                        result = e => e.flow_id;
                        break;
                }
            }
            return result;
        }
        /// <summary>明细重载方法(已经采购类单据为准)</summary>
        public virtual List<TDetailDTO> GetDetails(List<string> sheetNo)
        {
            // Only null is rejected; an empty list goes to GetInnerDetails as it is, and the
            // result is mapped the same way as in the paged overloads.
            if (sheetNo == null)
                throw new ArgumentNullException("sheetNo");
            List<TDetailDTO> result = new List<TDetailDTO>();
            IQueryable<TDetail> details = GetInnerDetails(sheetNo);

            var retList = GetDetailDTO(details);
            if (retList != null && retList.Any())
            {
                result.AddRange(retList);
            }
            return result;
        }

        #endregion implement application public members 

        #region protected members

        /// <summary> 只是存储 不验货 </summary>
        protected virtual bool SaveNew(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Details are added and saved before the master, each batch with its own Save
                // call; a null or empty detail list goes straight to the master.
                if (details != null && details.Count > 0)
                {
                    Repository.Add(details);
                    Repository.Save();
                }
                Repository.Add(master);
                Repository.Save();

                return true;
            }
            catch (Exception ex)//异常捕获 error可采用ex.Message 实际情况ex.Message并非为全面的异常信息
            {
                // Any failure in either Save becomes err plus false instead of an exception, so
                // the caller must check the return value; nothing already saved is undone here.
                err = ex.Message;
                return false;
            }
        }

        /// <summary> 只是存储 不验货</summary>
        protected virtual bool SaveUpdate(TMaster master, List<TDetail> details,
            List<TDetail> addedDetails, List<TDetail> deletedDetails, List<TDetail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // Order of writes: removed details first, then added ones, then property updates of
            // existing ones, and the master last; each non-empty list gets its own Save.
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
                // The base GetDetailUpdateProperties returns null; overriding it chooses which
                // detail columns are written.
                var detailUpdatePorperties = GetDetailUpdateProperties();
                Repository.UpdateProperties(updatedDetails, detailUpdatePorperties);
                Repository.Save();
            }

            var masterUpdateProperties = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, masterUpdateProperties);
            Repository.Save();

            // Unlike SaveNew, exceptions are not caught here; they reach SaveSheet, which rolls
            // back its transaction.
            return true;
        }

        /// <summary>子类覆盖 获取表头的应该修改的属性 不需要复杂条件的时候可以返回 null</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterUpdateProperties()
        {
            return null;
        }

        /// <summary>子类覆盖 获取明细的应该修改的属性 不需要复杂条件的时候可以返回 null</summary>
        protected virtual List<Expression<Func<TDetail, object>>> GetDetailUpdateProperties()
        {
            return null;
        }

        /// <summary>实际更新订单的保存之前操作</summary>
        protected virtual void BeforeUpdateSave(TMaster master, List<TDetail> details,
            List<TDetail> addedDetails, List<TDetail> deletedDetails, List<TDetail> updatedDetails,
            string operId, string branchNo) { }
        /// <summary>实际更新订单的保存之后操作</summary>
        protected virtual bool AfterUpdateSave(TMaster master, List<TDetail> details,
            List<TDetail> addedDetails, List<TDetail> deletedDetails, List<TDetail> updatedDetails,
            string operId, string branchNo, ref string err)
        { return true; }
        /// <summary>实际更新订单的保存之前操作</summary>
        protected virtual void BeforeNewSave(TMaster master, List<TDetail> details, string operId, string branchNo) { }
        /// <summary>实际更新订单的保存之后操作</summary>
        protected virtual bool AfterNewSave(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err)
        { return true; }

        /// <summary>取订单金额属性的值</summary>
        private decimal? GetSheetAmt(TMaster mst)
        {
            // Looks the property up by name on the runtime type, so it works for any master that
            // declares sheet_amt. Without one the result is null; with one, the value goes to
            // TryDec with 0 as its second argument, so a present property always gives a non-null
            // decimal.
            System.Reflection.PropertyInfo p = mst.GetType().GetProperty("sheet_amt");
            if (p == null) return null;

            object o = p.GetValue(mst);
            decimal result = o.TryDec(0);
            return result;
        }

        /// <summary>
        /// 取订单金额属性的值
        /// 电销类型单据控制金额不同 上面的HasNamePropert不通用
        /// 例如：电销订单 控制有sub_amt 不控制 sheetamt
        /// </summary>
        private decimal? GetSheetAmtForDXLY(TMaster mst)
        {
            // Same lookup as GetSheetAmt but on sub_amt; null again means the property does not
            // exist on the master type.
            System.Reflection.PropertyInfo p = mst.GetType().GetProperty("sub_amt");
            if (p == null) return null;

            object o = p.GetValue(mst);
            decimal result = o.TryDec(0);
            return result;
        }

        /// <summary>
        /// 处理新增订单后生成DTO返回
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected virtual void DealNewReturnMasterDTOForAduit(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
            // Both properties are found by name at run time, and nothing happens unless both
            // exist. A null approve_flag leaves the DTO flag untouched; the text "2" sets
            // isAuditing to true, and any other value, such as "1", sets it to false. SetValue
            // with a bool needs isAuditing to be bool-typed, otherwise reflection throws.
            System.Reflection.PropertyInfo p = mstDTO.GetType().GetProperty("isAuditing");
            System.Reflection.PropertyInfo p2 = master.GetType().GetProperty("approve_flag");

            bool IsControllerItem = p != null && p2 != null;
            if (IsControllerItem)
            {
                var flag_value = p2.GetValue(master);
                if (flag_value != null)
                {
                    if (flag_value.ToString() == "2")
                    {
                        p.SetValue(mstDTO, true);
                    }
                    else
                    {
                        p.SetValue(mstDTO, false);
                    }
                }
            }
        }


        /// <summary>作废时刻 子类可以覆盖 默认删除明细表数据 </summary>
        protected virtual string GetDeleteDetailSql(string sheetNo)
        {
            // The table is the detail entity's class name and the column is KeyFieldName. The
            // sheet number is embedded as a quoted literal with each single quote doubled, and
            // null becomes an empty literal; for example A'1 gives WHERE key='A''1'.
            string table = typeof(TDetail).Name;

            string result = string.Format("DELETE FROM {0} WHERE {1}='{2}'", table, KeyFieldName, (sheetNo ?? string.Empty).Replace("'", "''"));
            return result;
        }

        /// <summary>作废时刻 子类可以覆盖 默认删除表头表数据 </summary>
        protected virtual string GetDeleteMasterSql(string sheetNo)
        {
            // Same shape as GetDeleteDetailSql, but against the master entity's table.
            string table = typeof(TMaster).Name;

            string result = string.Format("DELETE FROM {0} WHERE {1}='{2}'", table, KeyFieldName, (sheetNo ?? string.Empty).Replace("'", "''"));
            return result;
        }
        /// <summary>作废时刻 子类可以覆盖 默认删除审核表数据 </summary>
        protected virtual string GetDeleteAuditSql(string sheetNo)
        {
            // The audit flow table is fixed by name and keyed by sheet_no, whatever KeyFieldName
            // is.
            string sql = string.Format("DELETE FROM t_au_sheet_auditflow WHERE sheet_no='{0}'", (sheetNo ?? string.Empty).Replace("'", "''"));
            return sql;
        }
        /// <summary>作废时刻 子类可以覆盖 默认删除审核表头数据 </summary>
        protected virtual string GetDeleteAuditMasterSql(string sheetNo)
        {
            // Same as GetDeleteAuditSql, for the audit master table.
            string sql = string.Format("DELETE FROM t_au_sheet_master WHERE sheet_no='{0}'", (sheetNo ?? string.Empty).Replace("'", "''"));
            return sql;
        }
        /// <summary>作废时刻 子类可以覆盖 </summary>
        protected virtual void BeforeDelete(string sheetNo, string operId, string branchNo) { }
        /// <summary>作废时刻 子类可以覆盖 </summary>
        protected virtual void AfterDelete(string sheetNo, string operId, string branchNo) { }

        /// <summary> 审核时刻 子类可以覆盖 </summary>
        protected virtual bool BeforeApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err) { return true; }
        /// <summary> 审核时刻 子类可以覆盖 </summary>
        protected virtual bool AfterApprove(TMaster master, List<TDetail> details, string operId, string branchNo, ref string err) { return true; }

        /// <summary>子类覆盖 获取表头的应该修改的属性 不需要复杂条件的时候可以返回 null</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterApproveProperties()
        {
            return null;
        }
        /// <summary>子类覆盖 获取明细的应该修改的属性 不需要复杂条件的时候可以返回 null</summary>
        protected virtual List<Expression<Func<TDetail, object>>> GetDetailApproveProperties()
        {
            return null;
        }

        #endregion protected members

        #region 终止单据


        /// <summary>批量终止单据(审核、验收、完结、作废状态单据不能终止)</summary>
        public virtual bool BatchStopSheet(List<string> sheetNoList, string operId, string operName,
            string branchNo, string branchName, ref string err)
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

        /// <summary>子类覆盖 从DTO到实体类的转换 此处为母单专用的转换</summary>
        protected virtual TMaster CreateStopMaster(TMasterDTO dto, string operId, string branchNo)
        {
            // The default returns null; the stop path builds its details from the returned
            // master's primary_key, so services that stop sheets override this.
            return null;
        }
        /// <summary>子类覆盖 获取表头的应该修改的属性 不需要复杂条件的时候可以返回 null</summary>
        protected virtual List<Expression<Func<TMaster, object>>> GetMasterStopProperties()
        {
            return null;
        }

        /// <summary>处理从Entity 到 DTO 如何填表头 </summary>
        protected virtual void DealStopReturnMasterDTO(TMasterDTO mstDTO, TMaster master, string operId, string operName, string branchNo, string branchName)
        {
        }


        #endregion


        /// <summary>作废时刻 子类可以覆盖 </summary>
        protected virtual void BeforeStop(TMaster master, List<TDetail> details, string operId, string branchNo) { }
        /// <summary>作废时刻 子类可以覆盖 </summary>
        protected virtual void AfterStop(TMaster master, List<TDetail> details, string operId, string branchNo) { }

        /// <summary>
        /// These call SysSettingSrv from the base class on every read, not the sysSetSrv instance
        /// made in the constructor; PrintBranch and AutoSave are fixed to false.
        /// </summary>
        public double PrintDetailFontSize { get { return base.SysSettingSrv.PrintDetailFontSize(); } }
        public bool PrintAfterApprove { get { return base.SysSettingSrv.PrintableAfterApprove(); } }
        public bool PromptApproveAfterSave { get { return base.SysSettingSrv.PromptApproveAfterSave(); } }
        public bool PrintBranch { get { return false; } }
        public bool AutoSave { get { return false; } }
        public int QueryDayRange { get { return base.SysSettingSrv.SheetQueryDayRange(); } }

    }
}
