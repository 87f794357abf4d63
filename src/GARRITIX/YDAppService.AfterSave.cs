/*
 * Runs the after-save steps for this kind of sheet and lists the master and detail columns an
 * update may write. After a new sheet or an updated sheet is saved, both hooks do the same three
 * steps in order: CombineStaToComponent, then AutoProcessToComponent when the Open_Auto_Process
 * setting is "1", then the base hook. Any step that returns false stops the chain at once, and
 * that false is returned to the caller with err as the failing step left it.
 */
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
    public partial class YDAppService
    {
        #region 服务字段

        private IYDSetting _ydSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _grantSrv;
        #endregion

        #region 构造方法
        #endregion

        #region 重写属性
        /// <summary>
        /// Gives the base SheetValidator as IYDValidator; a plain cast, so reading it throws
        /// InvalidCastException if the validator is some other type.
        /// </summary>
        protected virtual IYDValidator Validator
        {
            get
            {
                return (IYDValidator)base.SheetValidator;
            }
        }
        #endregion

        #region 重写基类方法




        /// <summary>
        /// Builds a new list on each call, one selector per master column that an update is meant
        /// to write; a master column not named here is left out of that set.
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
        /// Does the same for detail rows; each lambda picks one t_pm_sheet_detail column to include
        /// when detail rows are updated.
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
            // Runs first for every new sheet; if it fails, neither auto processing nor the base
            // hook runs.
            if (this.CombineStaToComponent(master, details, ref err) == false) return false;
            // Compares with the exact string "1", so any other value, such as "0", skips auto
            // processing and goes straight to the base hook.
            if (this.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (this.AutoProcessToComponent(master, details, ref err) == false) return false;
            }
            // Reached only after every step above has succeeded, so the base post-save logic runs
            // last.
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
            // Same order as for a new sheet; the full details list is passed here, not only the
            // added, deleted or updated rows.
            if (this.CombineStaToComponent(master, details, ref err) == false) return false;
            if (this.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (this.AutoProcessToComponent(master, details, ref err) == false) return false;
            }
            // The change lists go only to the base hook; the two steps above see just the master
            // and its full detail list.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #endregion

    }
}
