using Evmetor.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 专柜要货应用服务实现类
    /// </summary>
    public partial class YDAppService : BaseBusinessAppService<YDMasterDTO, YDDetailDTO, YDOrderDTO, YDItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region 服务字段

        private IYDSetting _ydSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _grantSrv;
        #endregion

        #region 构造方法
        /// <summary>
        /// 实例化YDAppService类的新实例
        /// </summary>
        public YDAppService()
            : base(new YDValidator())
        {
            _ydSetSrv = new YDSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
        }
        #endregion

        #region 重写属性
        protected virtual IYDValidator Validator
        {
            get
            {
                // The constructor passes a YDValidator, so this cast holds; a validator of another
                // type would throw InvalidCastException.
                return (IYDValidator)base.SheetValidator;
            }
        }
        #endregion

        #region 重写基类方法

        /// <summary>
        /// 保存单据之前
        /// </summary>
        /// <param name="master">单据主档实体</param>
        /// <param name="details">单据明细实体集合</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">门店号</param>
        protected override void BeforeNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (t_pm_sheet_detail dtl in details)
            {
                // Empty price or quantity counts as zero, so a line always gets an amount: price
                // 2.5 × qty 4 gives 10, and a null quantity gives 0. Any sub_amt sent by the
                // client is overwritten here.
                dtl.sub_amt = dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// 更新单据之前
        /// </summary>
        /// <param name="master">单据主档实体</param>
        /// <param name="details">单据明细实体集合</param>
        /// <param name="addedDetails">单据新增的明细实体集合</param>
        /// <param name="deletedDetails">单据删除的明细实体集合</param>
        /// <param name="updatedDetails">单据修改的明细实体集合</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">门店号</param>
        protected override void BeforeUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists are replaced with empty ones, so the loops below do not
            // throw and the base receives empty lists instead of null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }
            // The amount is recomputed on every collection that can reach the database, so an
            // edited price or quantity never keeps a stale sub_amt.
            foreach (t_pm_sheet_detail dtl in details)
            {
                dtl.sub_amt = dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
            }
            foreach (t_pm_sheet_detail dtl in addedDetails)
            {
                dtl.sub_amt = dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
            }
            foreach (t_pm_sheet_detail dtl in updatedDetails)
            {
                dtl.sub_amt = dtl.valid_price.GetValueOrDefault() * dtl.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails,
                updatedDetails, operId, branchNo);
        }
        /// <summary>
        /// 根据主档表单数据传输对象创建要货单主档实体并给缺省值
        /// </summary>
        /// <param name="dto">要货单主档表单数据传输对象</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="branchNo">操作系统运行所在的门店号</param>
        /// <returns>要货单主档实体</returns>
        protected override t_pm_sheet_master CreateNewMaster(YDMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception.
            if (dto == null)
            {
                return null;
            }
            // Status, direction and type are always fixed here; values for them in the DTO are not
            // read.
            t_pm_sheet_master master = new t_pm_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                d_branch_no = dto.d_branch_no,
                valid_date = dto.valid_date,
                oper_date =dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("YD", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,  // 默认未要货
                db_no = "+",      // +加送 -扣送
                trans_no = "YD",       // YD专柜要货
            };

            return master;
        }

        /// <summary>
        /// 根据修改单据主档表单数据传输对象创建新的单据主档实体
        /// </summary>
        /// <param name="dto">单据主档表单数据传输对象</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="branchNo">操作系统运行所在的门店号</param>
        /// <returns>新的单据主档实体</returns>
        protected override t_pm_sheet_master CreateUpdateMaster(YDMasterDTO dto, string operId, string branchNo)
        {
            // Unlike creation there is no null check; a null DTO throws NullReferenceException
            // here.
            t_pm_sheet_master master = new t_pm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                valid_date = dto.valid_date,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,
            };

            return master;
        }
        /// <summary>
        /// 处理创建要货单后返回前端的主档DTO，在这里可重新构建主档DTO，也可以在传引用的对象上将某些属性赋回值
        /// </summary>
        /// <param name="mstDTO">自动创建的主档数据传输对象</param>
        /// <param name="master">要货单主档实体</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员姓名</param>
        /// <param name="branchNo">操作系统运行所在的门店号</param>
        /// <param name="branchName">操作系统运行所在的门店名称</param>
        protected override void DealNewReturnMasterDTO(YDMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The generated sheet number and time stamp go back to the client so it can send them
            // with a later update.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// 处理更新要货单后返回前端的主档DTO，在这里可重新构建主档DTO，也可以在传引用的对象上将某些属性赋回值
        /// </summary>
        /// <param name="mstDTO">自动创建的主档数据传输对象</param>
        /// <param name="master">要货单主档实体</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员姓名</param>
        /// <param name="branchNo">操作系统运行所在的门店号</param>
        /// <param name="branchName">操作系统运行所在的门店名称</param>
        protected override void DealUpdateReturnMasterDTO(YDMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 创建要货单明细表实体并给缺省值
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dto">要货单明细表单数据传输对象</param>
        /// <returns>要货单明细实体</returns>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, YDDetailDTO dto)
        {
            t_pm_sheet_detail detail = new t_pm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sale_price = dto.sale_price,
                send_qty = dto.send_qty,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_price = dto.price ?? 0,
                package_ratio = dto.package_ratio,
            };
            return detail;
        }
        /// <summary>
        /// Only the properties returned here are written on update; a changed property missing from
        /// this list keeps its stored value.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List< Expression< Func< t_pm_sheet_master, object >>> bp = new List<Expression<Func<t_pm_sheet_master, object>>>();
            bp.Add(e => e.branch_no);
            bp.Add(e => e.memo);
            bp.Add(e => e.modified_date);
            bp.Add(e => e.modified_id);
            bp.Add(e => e.order_man);
            bp.Add(e => e.sheet_amt);
            bp.Add(e => e.supcust_no);
            bp.Add(e => e.pay_date);
            bp.Add(e => e.work_date);
            bp.Add(e => e.sheet_amt);
            bp.Add(e => e.voucher_no);
            bp.Add(e => e.sale_way);
            bp.Add(e => e.d_branch_no);
            bp.Add(e => e.valid_date);
            return bp;
        }

        /// <summary>
        /// sub_amt and valid_price must stay listed, or the amounts recomputed before saving are
        /// not stored on update.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List< Expression< Func< t_pm_sheet_detail, object >>> bp = new List<Expression<Func<t_pm_sheet_detail, object>>>();
            bp.Add(e => e.item_no);
            bp.Add(e => e.large_qty);
            bp.Add(e => e.memo);
            bp.Add(e => e.order_qty);
            bp.Add(e => e.orgi_price);
            bp.Add(e => e.produce_date);
            bp.Add(e => e.real_qty);
            bp.Add(e => e.row_id);
            bp.Add(e => e.sale_price);
            bp.Add(e => e.send_qty);
            bp.Add(e => e.sheet_no);
            bp.Add(e => e.sub_amt);
            bp.Add(e => e.tax);
            bp.Add(e => e.valid_price);
            return bp;
        }

        /// <summary>
        /// 保存之后
        /// </summary>
        /// <param name="master">单据主档实体</param>
        /// <param name="details">单据明细实体集合</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="err">错误消息</param>
        /// <returns>后置处理是否成功</returns>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Combining must succeed first; on failure err carries the message and neither auto
            // processing nor the base step runs.
            if (this.CombineStaToComponent(master, details, ref err) == false) return false;
            // Automatic processing runs only when the system value is exactly "1"; a missing
            // setting falls back to "0" and skips it.
            if (this.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (this.AutoProcessToComponent(master, details, ref err) == false) return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 更新之后
        /// </summary>
        /// <param name="master">单据主档实体</param>
        /// <param name="details">单据明细实体集合</param>
        /// <param name="addedDetails">单据新增的明细实体集合</param>
        /// <param name="deletedDetails">单据删除的明细实体集合</param>
        /// <param name="updatedDetails">单据修改的明细实体集合</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">门店号</param>
        /// <param name="err">错误消息</param>
        /// <returns>后置处理是否成功</returns>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Same order as after a new save: combine, then optional auto processing, then the
            // base step, each stopping the chain on failure.
            if (this.CombineStaToComponent(master, details, ref err) == false) return false;
            // Automatic processing runs only when the system value is exactly "1"; a missing
            // setting falls back to "0" and skips it.
            if (this.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (this.AutoProcessToComponent(master, details, ref err) == false) return false;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #endregion

    }
}
