/*
 * Extends the DI sheet service with the hooks its base class calls around saving and approving a
 * sheet. After a new or updated save, detail items whose item record has combine_sta "1" trigger
 * the combination stored procedure. When the Open_Auto_Process setting is "1", items with
 * combine_sta "P" then trigger the auto-process procedure, and only after that does the base hook
 * run. Approval builds a reduced master entity, strips zero-quantity lines and re-saves the sheet
 * before the base check, then optionally writes a difference sheet and updates branch prices. Each
 * hook stops at the first step that returns false, leaving its reason in err.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DIAppService
    {
        /// <summary>
        /// Gives the base class the detail columns to write when a sheet is update-saved.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_im_sheet_detail, object>>>() 
            {
               e=>e.item_no,
               e=>e.large_qty,
               e=>e.memo,
               e=>e.order_qty,
               e=>e.orgi_price,
               e=>e.produce_date,
               e=>e.valid_date,
               e=>e.real_qty,
               e=>e.sale_price,
               e=>e.sheet_no,
               e=>e.sub_amt,
               e=>e.tax,
               e=>e.item_barcode,
               e=>e.valid_price,
            };
        }

        /// <summary>
        /// The combination step runs first; a false result returns before auto-processing and
        /// before the base hook.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            // The setting is read with default "0", so auto-processing runs only when the stored
            // value is exactly "1".
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }

           return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Same sequence as after a new save; the added, deleted and updated lists are not used
        /// here and are only forwarded to the base hook.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 入库时填写组合改变的捆绑商品转成成分做效期和成本的计算
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string  msg)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // Finds which of the sheet's item numbers are marked combine_sta "1", filtering by the
            // item list in the query; if nothing matches, no procedure is called.
            var queryCombitem = from i in Repository.t_bd_item_info
                                where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                                select i.item_no;

            var combitemNos = queryCombitem.ToList();
            if (combitemNos != null && combitemNos.Count > 0)
            {
                string combitemNoStr = string.Join(",", combitemNos.ToArray());
                // The notice is written to msg even though the method returns true, so callers can
                // find text in err after a successful save.
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品入库!", combitemNoStr);
                SqlParameter[] paras = {
                                           new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                                           new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                                       };
                // sheet_no is trimmed before binding, and tempsheet_no is bound as an empty
                // string.
                paras[0].Value = master.sheet_no.Trim();
                paras[1].Value = string.Empty;
                int sk = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", paras);

                //刷新下主单的time_stamp
                var currMst = Repository.t_im_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (currMst != null)
                {
                    master.time_stamp = currMst.time_stamp;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Mirrors CombineStaToComponent for items with combine_sta "P" and calls the auto-process
        /// procedure, but does not copy a fresh time_stamp back onto the master afterwards.
        /// </summary>
        bool AutoProcessToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {

            var itemNos = details.Select(e => e.item_no).ToList();
            var queryCombitem = from i in Repository.t_bd_item_info
                                where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                                select i.item_no;

            var combitemNos = queryCombitem.ToList();
            if (combitemNos != null && combitemNos.Count > 0)
            {
                string combitemNoStr = string.Join(",", combitemNos.ToArray());
                msg = string.Format("商品【{0}】是加工商品，将被转换成成分商品入库!", combitemNoStr);
                SqlParameter[] paras = {
                                           new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                                           new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                                       };
                paras[0].Value = master.sheet_no.Trim();
                paras[1].Value = string.Empty;
                int sk = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", paras);
                return true;
            }
            return true;
        }

        #region 审核相关订正
        /// <summary>
        /// Builds a new master from the DTO's keys, time_stamp and approval fields instead of
        /// loading the stored row; a null dto yields null.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(DIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            return new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                voucher_no = dto.voucher_no,
                trans_no = "DI",
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = Domain.Core.ApproveFlag.Approved
            };
        }

        /// <summary>
        /// Echoes the approval result back into the caller's DTO, including the time_stamp now on
        /// the master.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(DIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Names the same three approval columns that CreateApproveMaster fills: approve_flag,
        /// confirm_man and work_date.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_im_sheet_master, object>>>() 
            {
               e => e.approve_flag,
               e => e.confirm_man,
               e => e.work_date
            };
        }

        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details,
           string operId, string branchNo, ref string err)
        {
            try
            {

                //大于零的记录，就是把录入0的商品从明细单中移除，这些可能是来录入时未输入的初始化商品，
                var zeroQtyDetails = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                if (zeroQtyDetails != null && zeroQtyDetails.Count > 0)
                {
                    foreach (var zeroQtyDetail in zeroQtyDetails)
                    {
                        details.Remove(zeroQtyDetail);
                    }
                    // If every line had zero quantity, nothing is left to approve.
                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }


                    // The trimmed list is validated together with the removed rows and then saved
                    // through SaveUpdate, so the stored sheet matches what approval will check;
                    // this runs only when zero lines were found.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroQtyDetails, ref err, null))
                    {
                        return false;
                    }
                    //保存修改
                    if (!this.SaveUpdate(master, details, null, zeroQtyDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception from removal, validation or saving becomes a false result with its
                // message in err instead of propagating.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details,
          string operId, string branchNo, ref string err)
        {
            #region 处理差异单据。【注：该操作会调用另外一个方法，所以调用方法不可以通过事务统一管理】

            // Both follow-up steps are switched by _diSetSrv settings. The difference sheet is
            // written before prices are updated, and a failure in either returns false without
            // calling the base hook.
            if (_diSetSrv.DiDifference())
            {
                //准备数据
                if (!SaveDifferSheet(master, details, operId, branchNo, ref err, null))
                {
                    return false;
                }
            }

            #endregion

            #region DI审核调用调用自动更新门店商品零售价。【注：该操作会调用另外一个方法，所以调用方法不可以通过事务统一管理】

            if (_diSetSrv.DiAutoPrice())
            {
                if (!AutoUpdateBranchPrice(master, details, operId, branchNo, ref err, null))
                {
                    return false;
                }
            }

            #endregion

            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion
    }
}
