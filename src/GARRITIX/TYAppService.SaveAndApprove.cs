/*
 * Supplies the sheet-specific overrides used for saving, updating and approving t_im_sheet_master
 * and t_im_sheet_detail records. It turns detail DTOs into detail entities, lists the master and
 * detail columns written on update and on approval, and copies values from the saved master back
 * into the DTO returned to the caller. Before approval it drops rows whose real_qty is exactly
 * zero. If it dropped any, it validates and saves the sheet again before the base approval check
 * runs. Failures come back as a false result with text in err instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class TYAppService

    {
        #region 属性和构造函数
        //验证落单服务
        private IDOSetting _doSetSrv;
        /// <summary>
        /// 获取验证服务
        /// </summary>
        protected virtual ITYValidator Validator
        {
            // The explicit cast throws InvalidCastException, rather than returning null, if
            // SheetValidator holds an object that does not implement ITYValidator.
            get { return (ITYValidator)SheetValidator; }
        }


        /// <summary>
        /// A fresh TYValidator goes to the base constructor, so each service instance gets its own
        /// validator, setting service and sheet-number service.
        /// </summary>
        public TYAppService()
            : base(new TYValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }
        #endregion

        #region 保存和获取单据相关信息函数

        #endregion

        #region 新增/修改返回重新处理Dto

        /// <summary>
        /// 新增完成后，根据保存的单据主表和dto，处理返回给前台的单据主表dto
        /// </summary>
        /// <param name="mstDTO">预返回的单据主表dto</param>
        /// <param name="master">保存成功的单据主表实体</param>
        /// <param name="operId">操作人</param>
        /// <param name="operName">操作人姓名</param>
        /// <param name="branchNo">当前机构</param>
        /// <param name="branchName">当前机构名称</param>
        protected override void DealNewReturnMasterDTO(TYMasterDTO mstDTO, t_im_sheet_master master,
                                                        string operId, string operName, string branchNo, string branchName)
        {
            // Sheet number, time stamp, amount and print count come from the saved entity, so the
            // caller sees the stored values rather than what it sent; operator fields come from
            // the parameters, and branchNo and branchName are not used.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 修改完成后，根据保存的单据主表和dto，处理返回给前台的单据主表dto
        /// </summary>
        /// <param name="mstDTO">预返回的单据主表dto</param>
        /// <param name="master">保存成功的单据主表实体</param>
        /// <param name="operId">操作人</param>
        /// <param name="operName">操作人姓名</param>
        /// <param name="branchNo">当前机构</param>
        /// <param name="branchName">当前机构名称</param>
        protected override void DealUpdateReturnMasterDTO(TYMasterDTO mstDTO, t_im_sheet_master master,
                                                          string operId, string operName, string branchNo, string branchName)
        {
            // After an update only modify_name and time_stamp are refreshed; the time stamp comes
            // from the saved master so the caller holds the stored value.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion

        #region 单据相关信息处理函数
        /// <summary>
        /// 根据dto创建单据明细
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="dto">明细dto</param>
        /// <returns>单据明细</returns>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TYDetailDTO dto)
        {
            // order_qty is always 0 on a new row, and valid_price is filled from dto.price, not
            // from a valid_price field; orgi_price is not set here, so it keeps whatever default
            // the entity type gives it.
            t_im_sheet_detail detail = new t_im_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sheet_no = sheetNo,
                order_qty = 0,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_date = dto.valid_date,
                valid_price = dto.price,
            };
            return detail;
        }

        /// <summary>
        /// 获取需要保存的单据主表列
        /// </summary>
        /// <returns>获取需要保存的单据主表列</returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // These are the master columns named for an update save; approval columns such as
            // approve_flag and confirm_man are listed separately in GetMasterApproveProperties.
            List<Expression<Func<t_im_sheet_master, object>>> props =
                new List<Expression<Func<t_im_sheet_master, object>>>
                {
                    e => e.branch_no,      
                    e => e.memo,
                    e => e.order_man, 
                    e => e.sheet_amt,
                    e => e.supcust_no,
                    e => e.pay_date,
                    e => e.work_date,        //过账日期
                    e => e.sheet_amt,
                    e => e.voucher_no,
                    e => e.sale_way,
                };
            return props;
        }

        /// <summary>
        /// 获取需要保存的单据明细列
        /// </summary>
        /// <returns>获取需要保存的单据明细列</returns>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // The list includes order_qty and orgi_price, so an update writes whatever those
            // fields hold; rows built by CreateDetail carry order_qty 0 and an unset orgi_price.
            List<Expression<Func<t_im_sheet_detail, object>>> props =
                new List<Expression<Func<t_im_sheet_detail, object>>>
                {
                    e => e.item_no,
                    e => e.large_qty,
                    e => e.memo,
                    e => e.order_qty,
                    e => e.orgi_price,
                    e => e.produce_date,
                    e => e.real_qty,
                    e => e.sale_price,
                    e => e.sheet_no,
                    e => e.sub_amt,
                    e => e.valid_date,
                    e => e.tax,
                    e => e.valid_price,
                };
            return props;
        }

        
        /// <summary>
        /// 保存单据后执行一些额外的操作，主要用于一些异常处理
        /// </summary>
        /// <param name="master">保存的单据主表</param>
        /// <param name="details">保存的单据明细表</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">当前机构代码</param>
        /// <param name="err">出错信息</param>
        /// <returns>是否成功</returns>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details,
                                             string operId, string branchNo, ref string err)
        {
            // Adds nothing to the base behaviour; it is the place to put extra steps after a new
            // sheet is saved.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 修改单据后执行一些额外的操作，主要用于一些异常处理
        /// </summary>
        /// <param name="master">修改的单据主表</param>
        /// <param name="details">修改后单据全部明细表</param>
        /// <param name="addedDetails">新增的单据明细表</param>
        /// <param name="deletedDetails">需要删除的单据明细表</param>
        /// <param name="updatedDetails">需要修改的单据明细表</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">当前机构</param>
        /// <param name="err">出错信息</param>
        /// <returns>是否成功</returns>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details,
                                                 List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails,
                                                 List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Passes the full, added, deleted and updated detail lists to the base unchanged; it
            // is the place to put extra steps after an update.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }


        /// <summary>
        /// 审核完成后，根据保存的单据主表和dto，处理返回给前台的单据主表dto
        /// </summary>
        /// <param name="mstDTO">预返回的单据主表dto</param>
        /// <param name="master">保存成功的单据主表实体</param>
        /// <param name="operId">操作人</param>
        /// <param name="operName">操作人姓名</param>
        /// <param name="branchNo">当前机构</param>
        /// <param name="branchName">当前机构名称</param>
        protected override void DealApproveReturnMasterDTO(TYMasterDTO mstDTO, t_im_sheet_master master,
                                                           string operId, string operName, string branchNo, string branchName)
        {
            // isApproved is set to true without checking master, and confirm_man receives the
            // operator id while confirm_manName receives the operator name.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 获取需要进行审核修改的列
        /// </summary>
        /// <returns>获取需要进行审核修改的列</returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Approval names only these three columns, so the other master fields are not listed
            // for writing during approval.
            List<Expression<Func<t_im_sheet_master, object>>> props =
                new List<Expression<Func<t_im_sheet_master, object>>>
                {
                    e => e.approve_flag,            // '审核标志（0未审 1已审 2删除）',
                    e => e.confirm_man,             // '审核人',
                    e => e.work_date,               // '过账日期',
                };
            return props;
        }

        /// <summary>
        /// 审核单据之前执行的事件
        /// </summary>
        /// <param name="master">审核的单据主表</param>
        /// <param name="details">审核的单据明细表</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">当前机构代码</param>
        /// <param name="err">出错信息</param>
        /// <returns>是否成功</returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception, including one from validation or SaveUpdate, ends up in err with a
            // false result instead of propagating.
            try
            {
                 //移除数量为0的
                var zeroDetail = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                // ToList never returns null, so in practice the Count test alone decides whether
                // the extra save runs.
                if (zeroDetail != null && zeroDetail.Count > 0)
                {
                    //移除数据为0的明细
                    foreach (var detail in zeroDetail)
                    {
                        // Removal changes the caller's list in place, so the same trimmed list is
                        // what the base approval and any later step see.
                        details.Remove(detail);
                    }
                    // If every row had zero quantity, nothing is left to approve, and approval
                    // stops with an error asking the user to enter quantities.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //保存审核的单据
                    if (SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroDetail, ref err, null) == false)
                    {
                        return false;
                    }
                    // A false from validation or from SaveUpdate returns false with err as that
                    // step left it, so the approval never reaches the base check.
                    if (SaveUpdate(master, details, null, zeroDetail, null, operId, branchNo, ref err) == false)
                    {
                        return false;
                    }
                }                               
                // The base check receives the trimmed details, so zero-quantity rows do not take
                // part in it.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; the stack trace and inner exceptions are
                // lost.
                err = ex.Message;
                return false;
            }
        }


        #region 辅助函数
        /// <summary>
        /// 创建调入单草稿主表
        /// </summary>
        /// <param name="master">进货单主表</param> 
        /// <returns>保存好的单据主表</returns>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            // Only voucher_no is filled, linking the new master to the source sheet number; this
            // method returns the entity without saving it.
            t_im_sheet_master m = new t_im_sheet_master
            {
                voucher_no = master.sheet_no,
            };
            return m;
        }
        #endregion
        #endregion

        /// <summary>
        /// 审核成功后执行的事件
        /// </summary>
        /// <param name="master">审核的单据主表</param>
        /// <param name="details">审核的单据明细表</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">当前机构代码</param>
        /// <param name="err">出错信息</param>
        /// <returns>是否成功</returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing to the base behaviour; it is the place to put extra steps after a
            // successful approval.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
    }
}
