/*
 * Runs the hooks of an order-sheet service for sheets of type "DY", around saving, approving and
 * stopping a sheet. After a new or updated save, it finds detail items flagged as bundles ("1")
 * and, if the Open_Auto_Process setting is "1", items flagged as auto-process ("P"), and runs a
 * stored procedure for the sheet number when any are found. Before approval it drops zero-quantity
 * rows and saves that change. After approval it updates an order state when a voucher number
 * exists. The other overrides build the approve and stop master entities, pick which columns get
 * written, and fill the DTO sent back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Net.Http;
using System.Data;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        /// <summary>
        /// 获取更新时，明细需要更新的字段,如果返回null或者empty，则表示更新所有字段；
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Only these detail columns are written on an update save, so a new detail field must
            // be added here or it will not persist.
            return new List<Expression<Func<t_pm_sheet_detail, object>>>()
            {
                e=>e.item_no,e=>e.large_qty,e=>e.memo,
                e=>e.order_qty,e=>e.orgi_price,e=>e.produce_date,
                e=>e.real_qty,e=>e.row_id,e=>e.sale_price,
                e=>e.send_qty,e=>e.sheet_no,e=>e.sub_amt,
                e=>e.tax,e=>e.valid_price,
            };
        }
        /// <summary>
        /// 保存商品定货单成功后，是否生成捆绑组件
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
             // The bundle conversion runs first, then the optional auto-process conversion, then
             // the base hook; if a helper returns false, the base hook is skipped.
             if (!CombineStaToComponent(master, details, ref err))
                return false;

            //支持商品要货自动加工单
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")     //如果开启了自动加工单要求生产部货
            {
                // The setting defaults to "0", and only the exact value "1" turns the auto-process
                // conversion on.
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }           

            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        /// <summary>
        /// 修改商品定货单成功后，是否生成捆绑组件
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // The update path runs the same conversions as a new save, against the full detail
            // list rather than only the added or changed rows.
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            //支持商品要货自动加工单
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")     //如果开启了自动加工单要求生产部货
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }    

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        /// <summary>
        /// 捆绑商品变成成分商品要货
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            // The Contains filter limits the query to items on this sheet that the item table
            // marks with combine_sta "1". A repeated item_no in the details still matches its item
            // rows only once.
            var itemNos = details.Select(e => e.item_no).ToList();

            var list = this.Repository.t_bd_item_info.Where(i=>i.combine_sta=="1" && itemNos.Contains(i.item_no)).Select(i=>i.item_no).ToList();

            if (list!=null && list.Count>0)
            {
                // err gets a notice naming the matched items, though the method still returns
                // true. For example, items A01 and B02 produce 【A01,B02】 in the message.
                string itemNosStr = string.Join(",",list.ToArray());
                err = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品做要货!", itemNosStr);

                // The procedure receives only the trimmed sheet number, not the matched items. It
                // therefore works on whatever details are already stored for that sheet.
                SqlParameter[] parameters = new SqlParameter[] { 
                new SqlParameter("@sheet_no",SqlDbType.VarChar,20)};
                parameters[0].Value = master.sheet_no.Trim();

                var effect = this.Repository.Database.ExecuteSqlCommand(
                    "exec dbo.pr_pm_combitem @sheet_no", parameters);
            }
            return true;
        }
        /// <summary>
        /// 自动加工组件商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            var itemNos = details.Select(e => e.item_no).ToList();

            // This is the same lookup as the bundle check, but for items whose combine_sta is "P".
            // Those items are sent to the auto-process procedure.
            var list = this.Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no).ToList();

            if (list != null && list.Count > 0)
            {
                string itemNosStr = string.Join(",", list.ToArray());
                // As in the bundle case, err holds an informational notice while the result stays
                // true.
                err = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品做要货!", itemNosStr);

                SqlParameter[] parameters = new SqlParameter[] { 
                new SqlParameter("@sheet_no",SqlDbType.VarChar,20)};
                parameters[0].Value = master.sheet_no.Trim();

                var effect = this.Repository.Database.ExecuteSqlCommand(
                    "exec dbo.pr_pm_autoprocess_combitem @sheet_no", parameters);
            }
            return true;
        }
        /// <summary>
        /// 创建审核实体
        /// </summary>
        /// <param name="dto">Master数据传输对象</param>
        /// <returns>Master实体</returns>
        protected override t_pm_sheet_master CreateApproveMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master, with no exception.
            if (dto == null)
                return null;
            // This entity mostly identifies the row. Of its fields, only approve_flag, confirm_man
            // and work_date are listed for writing, and the approver and approval time come from
            // the operator and the current clock.
            return new t_pm_sheet_master()
            {
                sheet_no = dto.sheet_no,

                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                supcust_no = dto.sup_no,                

                valid_date = dto.valid_date,
                order_man = dto.order_man,

                time_stamp = dto.time_stamp,
                 voucher_no = dto.voucher_no,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                trans_no = "DY"
                
            };
        }
        /// <summary>
        /// 处理审核后需要反馈的信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            //反馈需要的信息
            mstDTO.work_date = master.work_date;
            // The approval time is read back from the master, so the caller gets the same
            // work_date that was stamped in CreateApproveMaster.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        /// <summary>
        /// 返回审核时需要更新的实体属性；如果返回null，则表示全部字段需要更新；
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            // These columns match the ones CreateApproveMaster fills with approval data; the other
            // fields it sets are not listed here.
            return new List<Expression<Func<t_pm_sheet_master, object>>>()
            { 
                e=>e.approve_flag,e=>e.confirm_man,e=>e.work_date               
            };
        }
        /// <summary>
        /// 审核前的操作（注：在该阶段时，明细中已经把数量为0的明细删除）；
        /// </summary>
        /// <param name="master">操作实体</param>
        /// <param name="details">操作明细集合</param>
        /// <param name="operId">操作用户</param>
        /// <param name="branchNo">机构编号</param>
        /// <param name="err">操作不成功的原因</param>
        /// <returns>操作是否成功</returns>
        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Zero-quantity rows are collected into a separate list first, so that removing
                // them from details does not change the collection while it is being enumerated.
                // Removing them also changes the list the caller passed in.
                var x_detailsLst = details.Where(x => x.real_qty == 0).ToList();
                if (x_detailsLst != null && x_detailsLst.Count > 0) 
                {
                    foreach (var deail in x_detailsLst)
                    {
                        // Example: three rows, one with real_qty 0. That row is removed, two
                        // remain, and the removed row is passed to validation and saving in the
                        // deleted-rows position.
                        details.Remove(deail);
                    }
                    // If every row had quantity 0, approval stops with an error and nothing is
                    // saved.
                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    else {
                        // The sheet is validated as an update save in which the zero rows are
                        // deletions. A validation failure ends the approval with the validator's
                        // message.
                        if (!base.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, x_detailsLst, ref err, null))
                        {
                            return false;
                        }
                        // The deletion is saved before approval continues, so the stored sheet
                        // matches the trimmed details.
                        if (!SaveUpdate(master, details, null, x_detailsLst, null, operId, branchNo, ref err))
                        {
                            return false;
                        }
                    }
                }

                //支持商品要货自动加工单
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")     //如果开启了自动加工单要求生产部货
                {
                    // With the setting on, the auto-process procedure runs again at approval, even
                    // if a save has already run it for this sheet.
                    if (!AutoProcessToComponent(master, details, ref err))
                        return false;
                }    

                // The base approval check runs only after the trimming and conversion steps have
                // succeeded.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }

            catch (Exception ex)
            {
                // Any exception in the steps above becomes the error text and a false result,
                // instead of propagating.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Only sheets carrying a voucher number trigger the order-state update; both numbers
            // are trimmed first. The update's outcome is not checked, and the base hook runs
            // either way.
            if (!string.IsNullOrEmpty(master.voucher_no))
            {
                UpdateWeiXinOrderState(master.voucher_no.Trim(), master.sheet_no.Trim());
            }

            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 创建终止实体
        /// </summary>
        /// <param name="dto">Master数据传输对象</param>
        /// <returns>Master实体</returns>
        protected override t_pm_sheet_master CreateStopMaster(DYMasterDTO dto, string operId, string branchNo)
        {
            // As with approval, a null DTO returns null.
            if (dto == null)
                return null;
            // Setting order_status to Stop is the actual stop action. The other fields identify
            // the sheet, and only order_status is listed for writing.
            return new t_pm_sheet_master()
            {
                sheet_no = dto.sheet_no,

                branch_no = dto.branch_no,
                supcust_no = dto.sup_no,                

                order_man = dto.order_man,

                time_stamp = dto.time_stamp,

                order_status = OrderStatus.Stop
            };
        }
        /// <summary>
        /// 返回终止时需要更新的实体属性；如果返回null，则表示全部字段需要更新；
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterStopProperties()
        {
            // Only order_status is written when a sheet is stopped; other changes on the stop
            // entity are not saved.
            return new List<Expression<Func<t_pm_sheet_master, object>>>()
            { 
                e=>e.order_status
            };
        }
        /// <summary>
        /// 处理终止后需要反馈的信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealStopReturnMasterDTO(DYMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The stopping operator is reported back as the modifier, along with the master's
            // time_stamp.
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
    }
}
